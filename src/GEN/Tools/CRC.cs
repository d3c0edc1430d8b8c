using System;
using System.Security;
using System.Runtime.ConstrainedExecution;

namespace EVVETIA.GEN.Tools
{
	/// <summary>
	/// Summary description for CRC32.
	/// </summary>
	public class CRC32
	{
		private uint[] crc32_table = new uint[256];	

		public CRC32()
		{
		}
		/// <summary>
		/// given a buffer, calculate the crc32 and return the crc value as uint
		/// </summary>
		/// <param name="Buffer"></param>
		/// <returns></returns>
		public uint CalculateCRC32(byte[] Buffer)
		{
			// MSB-first CRC-32 over polynomial 0x04C11DB7, starting at 0xFFFFFFFF and
			// complementing the result, with no bit reflection. An empty buffer returns 0.
			byte b;
			uint crc;
			uint buflen= (uint)Buffer.Length;
							
			// The table is rebuilt on every call: 256 entries of eight shifts each.
			init_crc32();
			
			crc = 0xFFFFFFFF;
			int i = 0;
			while ( buflen-- != 0 ) 
			{
				b = Buffer[i++];
				// crc >> 24 and b are both below 256, so the index stays within the table.
				crc = (crc << 8) ^ crc32_table[(crc >> 24) ^ b];
			}
			return ~crc;
		}
		/// <summary>
		/// Initialize the crc table
		/// </summary>
		private void init_crc32() 
		{			
			uint CRC32_POLY = 0x04c11db7;
			for (uint i=0; i<256; ++i) 
			{
				uint k;
				// Entry i is byte i placed at the top of the register and run through eight shift
				// rounds.
				uint j = i << 24;
				
				k= 8;
				while(k-- != 0) 
				{
					if ((j & 0x80000000L)==0x80000000L)
						j = (j << 1) ^ CRC32_POLY;
					else
						j<<= 1;
				}
				crc32_table[i] = j;
			}
		}
	}
	/// <summary>
	/// Summary description for CRC8.
	/// </summary>
	public class CRC8
	{
		public CRC8()
		{ }

		/// <summary>
		/// MSB-first CRC-8 with a caller-supplied polynomial and start value, with 0x2B XORed into
		/// the result. E.g. with initCRC 0, an empty array or a single 0x00 byte returns 0x2B.
		/// </summary>
		public byte CalculateCRC8(byte poly, byte initCRC, byte[] data)
		{
			byte CRC = initCRC;
			int length = data.Length;
			for (int cnt = 0; cnt < length; cnt++)
			{
				CRC ^= data[cnt];
				for (int i = 0; i < 8; i++)
				{
					if ((CRC & 0x80) == 0x80) CRC = (byte)((CRC << 1) ^ poly);
					else CRC <<= 1;
				}
			}
			return ((byte)((CRC & 0xFF) ^ 0x2B));

		}



	}
	/// <summary>
	/// Summary description for CRC16.
	/// </summary>
	public class CRC16
	{
		public CRC16()
		{ }

		/// <summary>
		/// This method returns a crc value of the data in the specified array.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public UInt16 CalculateCRC16(byte[] data)
		{
			// Starts from 0. E.g. the single byte 0x01 yields 0x1021, and an empty array yields 0.
			return  accumulateCCITT_CRC16(0, data);
		}
		
		/// <summary>
		/// accumulates the crc over each byte of the data
		/// </summary>
		/// <param name="crc"></param>
		/// <param name="Data"></param>
		/// <returns></returns>
		private UInt16 accumulateCCITT_CRC16(UInt16 crc, byte[] Data)
		{
			for (int i = 0; i < Data.Length; i++)
			{
				crc = calCRC16(crc, Data[i]);
			}
			return (crc);
		}
        /// <summary>
        /// One byte step of the CCITT polynomial 0x1021, MSB first, done with shifts instead of a
        /// table. The masks keep tmp within 16 bits, so the final conversion cannot overflow.
        /// </summary>
        private UInt16 calCRC16(UInt16 crc, UInt16 c) 
        {
            UInt32 tmp;
            tmp = crc;

            //   Byte-wise swap
            tmp = ((tmp >> 8) | (tmp << 8)) & 0xFFFF;

            tmp ^= c;

            //   a
            tmp ^= ((tmp & 0xFF) >> 4);

            //   b
            tmp ^= (tmp << 12) & 0xFFFF;

            //   c
            tmp ^= ((tmp & 0xFF) << 5) & 0xFFFF;

            return System.Convert.ToUInt16((tmp & 0xFFFFL));
        }
	}
}
