/*
 * Gathers small helpers: a speaker class that plays a scale through the kernel32 Beep call, either
 * in place or on a background thread; a generic deep copy that round-trips an object through
 * binary serialization in memory; and a ListBox subclass that keeps its items ordered by a
 * separate order key. That key is compared as an integer or as a string. Each new item is inserted
 * before the first existing item whose key is greater. The move methods swap two neighbours' keys
 * and then reinsert both items.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace EVVETIA.GEN.Tools {
	#region Speakers
	public class mySpeaker {
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		public static extern bool Beep(int freq, int dur);

		public static readonly double Dow = 32;
		/// <summary>
		/// Each semitone multiplies the frequency by 1.0595, so Re is two semitones above Dow: 32 *
		/// 1.0595^2 ≈ 35.9.
		/// </summary>
		public static readonly double Re = Dow * Math.Pow(1.0595, 2);
		public static readonly double Mi = Dow * Math.Pow(1.0595, 4);
		public static readonly double Fa = Dow * Math.Pow(1.0595, 5);
		public static readonly double Sol = Dow * Math.Pow(1.0595, 7);
		public static readonly double La = Dow * Math.Pow(1.0595, 9);
		public static readonly double Si = Dow * Math.Pow(1.0595, 11);

		public static void TestSpeaker() {
			// Octaves run from 5 down to 1, so the scale plays from high to low. Dow scaled by 2^5
			// gives 1024 Hz and by 2^1 gives 64 Hz, and each note lasts 100 ms.
			for (double Octave = 5; Octave > 0; Octave--) {
				mySpeaker.Beep((int)(mySpeaker.Dow * Math.Pow(2, Octave)), 100);
				mySpeaker.Beep((int)(mySpeaker.Re * Math.Pow(2, Octave)), 100);
				mySpeaker.Beep((int)(mySpeaker.Mi * Math.Pow(2, Octave)), 100);
				mySpeaker.Beep((int)(mySpeaker.Fa * Math.Pow(2, Octave)), 100);
				mySpeaker.Beep((int)(mySpeaker.Sol * Math.Pow(2, Octave)), 100);
				mySpeaker.Beep((int)(mySpeaker.La * Math.Pow(2, Octave)), 100);
				mySpeaker.Beep((int)(mySpeaker.Si * Math.Pow(2, Octave)), 100);
			}
		}

		/// <summary>
		/// Holds the frequency and duration so that a parameterless ThreadStart can carry them to
		/// the new thread.
		/// </summary>
		private class Beeper {
			public int Frequence;
			public int Duree;
			public void Beeping() {
				mySpeaker.Beep(Frequence, Duree);
			}

			public Beeper(int Frequence, int Duree) {
				this.Frequence = Frequence;
				this.Duree = Duree;
			}
		}

		public static void AsyncBeep(int Frequence, int Duree) {
			Beeper beeper = new Beeper(Frequence, Duree);
			System.Threading.Thread th = new System.Threading.Thread(new System.Threading.ThreadStart(beeper.Beeping));
			// A background thread does not keep the process alive, and AsyncBeep returns without
			// waiting for the tone to finish.
			th.IsBackground = true;
			th.Start();
		}
	} // class
	#endregion

	public static class ObjectCopier {
		/// <summary>
		/// Perform a deep Copy of the object.
		/// </summary>
		/// <typeparam name="T">The type of object being copied.</typeparam>
		/// <param name="source">The object instance to copy.</param>
		/// <returns>The copied object.</returns>
		public static T Clone<T>(T source) {
			// The type check runs before the null check, so a non-serializable T throws even when
			// source is null.
			if (!typeof(T).IsSerializable) {
				throw new ArgumentException("The type must be serializable.", "source");
			}

			// Don't serialize a null object, simply return the default for that object
			if (Object.ReferenceEquals(source, null)) {
				return default(T);
			}

			IFormatter formatter = new BinaryFormatter();  // il serialise en binaire...
			Stream stream = new MemoryStream();

			using (stream) {
				formatter.Serialize(stream, source);  // serialisation
				// Rewinds the stream so that Deserialize reads from the first byte that was
				// written.
				stream.Seek(0, SeekOrigin.Begin);
				return (T)formatter.Deserialize(stream);  // deserialise !
			}
		}
	}

	#region Ordered ListBox
	public class COrdListBox : ListBox {
		private class ItemData {
			public string m_ItemText;
			public string m_ItemOrder;

			public ItemData(string str1, string str2) {
				m_ItemText = str1;
				m_ItemOrder = str2;
			}

			public override string ToString() {
				return (m_ItemText);
			}

			public bool IsLess(ItemData d, bool bNum) {
				// In numeric mode, any order key that is not an integer makes Convert.ToInt32
				// throw. In string mode, "10" sorts before "9".
				if (bNum) {
					int x = System.Convert.ToInt32(this.m_ItemOrder);
					int y = System.Convert.ToInt32(d.m_ItemOrder);
					return (x < y);
				} else {
					int res = m_ItemOrder.CompareTo(d.m_ItemOrder);
					return (res < 0);
				}
			}

			public string ItemOrder {
				get { return m_ItemOrder; }
			}
		}

		private bool bNumeric = false;

		public COrdListBox() {
			this.bNumeric = true;
			this.Sorted = false;  // je le fais maison ;-)
		}


		public COrdListBox(bool bNum) {
			this.bNumeric = bNum;
			this.Sorted = false;  // je le fais maison ;-)
		}

		public void AddOrderedItem(string ItemText, string ItemOrder) {
			ItemData data = new ItemData(ItemText, ItemOrder);

			// The count is captured before the loop, so an unchanged count means no insert
			// happened. An equal key is never less, so a duplicate key goes after the existing
			// ones.
			int max = Items.Count;
			for (int i = 0; i < Items.Count; i++) {
				if (data.IsLess((ItemData)Items[i], bNumeric)) {
					Items.Insert(i, data);
					break;
				}
			}
			if (max == Items.Count) {
				// on getting the end of the list without inserting...
				Items.Insert(max, data);
			}

		}

		/// <summary>
		/// An out-of-range index returns null instead of throwing.
		/// </summary>
		public string GetItemOrder(int index) {
			if (index < 0 || index >= Items.Count)
				return null;
			return (((ItemData)Items[index]).m_ItemText);
		}

		public void MoveUp(int index) {
			if (index < 1 || index >= Items.Count)
				return;
			ItemData data1 = (ItemData)Items[index];
			ItemData data2 = (ItemData)Items[index - 1];
			// The higher index is removed first so that index - 1 still points at the same item.
			// Each item is then reinserted with the other's key.
			Items.RemoveAt(index);
			Items.RemoveAt(index - 1);
			AddOrderedItem(data1.ToString(), data2.ItemOrder);
			AddOrderedItem(data2.ToString(), data1.ItemOrder);
		}

		public void MoveDown(int index) {
			if (index < 0 || index >= Items.Count - 1)
				return;
			ItemData data1 = (ItemData)Items[index];
			ItemData data2 = (ItemData)Items[index + 1];
			// index + 1 is removed before index so that the lower position is not shifted.
			Items.RemoveAt(index + 1);
			Items.RemoveAt(index);
			AddOrderedItem(data1.ToString(), data2.ItemOrder);
			AddOrderedItem(data2.ToString(), data1.ItemOrder);
		}
	} // end class
	#endregion
}
