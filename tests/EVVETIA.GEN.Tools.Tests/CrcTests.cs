/*
 * Tests the CRC32, CRC16 and CRC8 classes on the check string "123456789" and on empty input. Also
 * tests that EndianConverter.ReverseBytes reverses an array in place.
 */
using System.Text;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class CrcTests
    {
        static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void ChecksumsOfTheStandardCheckString()
        {
            // CRC-32/BZIP2, CRC-16/XMODEM, and CRC-8 (poly 0x07) with 0x2B xored in.
            Assert.Equal(0xFC891918u, new CRC32().CalculateCRC32(Check));
            Assert.Equal((ushort)0x31C3, new CRC16().CalculateCRC16(Check));
            Assert.Equal((byte)(0xF4 ^ 0x2B), new CRC8().CalculateCRC8(0x07, 0x00, Check));
        }

        [Fact]
        public void EmptyInputGivesTheFinalXorOfTheStartValue()
        {
            // With no bytes, only the start value and the final xor remain: 0 for CRC32 and CRC16,
            // and 0x2B for CRC8 with start value 0x00.
            Assert.Equal(0u, new CRC32().CalculateCRC32(new byte[0]));
            Assert.Equal((ushort)0, new CRC16().CalculateCRC16(new byte[0]));
            Assert.Equal((byte)0x2B, new CRC8().CalculateCRC8(0x07, 0x00, new byte[0]));
        }

        [Fact]
        public void ReverseBytesSwapsInPlace()
        {
            byte[] even = { 1, 2, 3, 4 };
            // ReverseBytes returns the array it was given. An odd length keeps its middle byte
            // where it is, and an empty array stays empty.
            Assert.Same(even, EndianConverter.ReverseBytes(even));
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, even);
            Assert.Equal(new byte[] { 3, 2, 1 }, EndianConverter.ReverseBytes(new byte[] { 1, 2, 3 }));
            Assert.Empty(EndianConverter.ReverseBytes(new byte[0]));
        }
    }
}
