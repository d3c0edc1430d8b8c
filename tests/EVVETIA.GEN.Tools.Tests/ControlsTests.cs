/*
 * Tests ObjectCopier.Clone, a deep copy of serializable objects. Also tests COrdListBox, a list
 * box that keeps items sorted by a key given with each item and can swap neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class ControlsTests
    {
        [Serializable]
        class Order
        {
            public string Name;
            public List<int> Lines = new List<int>();
        }

        class NotSerializable
        {
        }

        [Fact]
        public void CloneIsASeparateDeepCopy()
        {
            Order source = new Order { Name = "first" };
            source.Lines.Add(1);
            // Adding to the copy's list leaves the source's list unchanged, which shows the list
            // itself was copied.
            Order copy = ObjectCopier.Clone(source);
            copy.Lines.Add(2);
            Assert.NotSame(source, copy);
            Assert.Equal("first", copy.Name);
            Assert.Equal(new[] { 1 }, source.Lines);
            Assert.Equal(new[] { 1, 2 }, copy.Lines);

            Assert.Null(ObjectCopier.Clone<Order>(null));
            // Cloning null gives null. A type without [Serializable] throws an ArgumentException
            // whose ParamName is source.
            Assert.Equal("source", Assert.Throws<ArgumentException>(() => ObjectCopier.Clone(new NotSerializable())).ParamName);
        }

        /// <summary>
        /// The item texts in display order.
        /// </summary>
        static string[] Texts(COrdListBox box)
        {
            return box.Items.Cast<object>().Select(i => i.ToString()).ToArray();
        }

        [Fact]
        public void NumericKeysOrderTheItems()
        {
            COrdListBox box = new COrdListBox();
            // Keys compare as numbers by default, so 10 sorts after 2, and a second key of 2 goes
            // after the first one.
            box.AddOrderedItem("ten", "10");
            box.AddOrderedItem("two", "2");
            box.AddOrderedItem("one", "1");
            box.AddOrderedItem("two again", "2");
            Assert.Equal(new[] { "one", "two", "two again", "ten" }, Texts(box));
            // GetItemOrder(1) gives the text at that place, "two"; indexes -1 and 4 lie outside
            // the four items and give null.
            Assert.Equal("two", box.GetItemOrder(1));
            Assert.Null(box.GetItemOrder(-1));
            Assert.Null(box.GetItemOrder(4));
        }

        [Fact]
        public void TextKeysSortAsText()
        {
            // With false, keys sort as text: "10" comes before "9" because '1' is before '9', and
            // digits come before letters.
            COrdListBox box = new COrdListBox(false);
            box.AddOrderedItem("b", "b");
            box.AddOrderedItem("nine", "9");
            box.AddOrderedItem("a", "a");
            box.AddOrderedItem("ten", "10");
            Assert.Equal(new[] { "ten", "nine", "a", "b" }, Texts(box));
        }

        [Fact]
        public void MoveUpAndDownSwapNeighboursButNotPastTheEnds()
        {
            COrdListBox box = new COrdListBox();
            box.AddOrderedItem("a", "1");
            box.AddOrderedItem("b", "2");
            box.AddOrderedItem("c", "3");
            // MoveUp(2) swaps c with b above it, and MoveDown(0) swaps c with a below it. Moving
            // the top item up or the bottom one down changes nothing.
            box.MoveUp(2);
            Assert.Equal(new[] { "a", "c", "b" }, Texts(box));
            box.MoveDown(0);
            Assert.Equal(new[] { "c", "a", "b" }, Texts(box));
            box.MoveUp(0);
            box.MoveDown(2);
            Assert.Equal(new[] { "c", "a", "b" }, Texts(box));
        }
    }
}
