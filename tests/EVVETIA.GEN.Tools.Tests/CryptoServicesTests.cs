/*
 * Tests SYMELOR_NETCryptoServices in 3DES mode. Text set in IncomingData is encrypted to base64,
 * then decrypted back, and the result is read from OutgoingDataString and OutgoingDataArray. Each
 * call reports through its bool return and StatusMessage. Every instance gets the same three
 * 8-byte keys.
 */
using System;
using System.IO;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class CryptoServicesTests
    {
        /// <summary>
        /// Builds an instance in TRIPLEDES mode with three fixed 8-byte keys. UseUTF8 picks UTF-8
        /// for the text, which Utf8KeepsWhatAsciiLoses relies on.
        /// </summary>
        static SYMELOR_NETCryptoServices NewTripleDes(bool utf8)
        {
            SYMELOR_NETCryptoServices crypto = new SYMELOR_NETCryptoServices();
            crypto.EncryptMode = eEncryptMode.TRIPLEDES;
            crypto.UseUTF8 = utf8;
            crypto.DESKey1 = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            crypto.DESKey2 = new byte[] { 9, 10, 11, 12, 13, 14, 15, 16 };
            crypto.DESKey3 = new byte[] { 17, 18, 19, 20, 21, 22, 23, 24 };
            return crypto;
        }

        /// <summary>Decrypts the base64 text that Encrypt gave, or the cipher bytes as test input.</summary>
        static string RoundTrip(string text, bool utf8, bool testInput = false)
        {
            SYMELOR_NETCryptoServices crypto = NewTripleDes(utf8);
            crypto.IncomingData = text;
            Assert.True(crypto.Encrypt());
            Assert.Equal("Success", crypto.StatusMessage);
            // OutgoingDataString holds the cipher as base64, and OutgoingDataArray holds the same
            // bytes.
            byte[] cipher = Convert.FromBase64String(crypto.OutgoingDataString);
            Assert.Equal(crypto.OutgoingDataArray, cipher);
            // 3DES works on 8-byte blocks, so the cipher length is a multiple of 8.
            Assert.Equal(0, cipher.Length % 8);

            SYMELOR_NETCryptoServices decrypt = NewTripleDes(utf8);
            // With testInput, the cipher bytes go in through TestInputToDecrypt, and IncomingData
            // gets text that is not base64, which Decrypt does not read.
            decrypt.IncomingData = testInput ? "not base64, not read" : crypto.OutgoingDataString;
            if (testInput) decrypt.TestInputToDecrypt = cipher;
            Assert.True(decrypt.Decrypt());
            return decrypt.OutgoingDataString;
        }

        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            Assert.Equal("Hello, 3DES", RoundTrip("Hello, 3DES", false));
            Assert.Equal("Hello, 3DES", RoundTrip("Hello, 3DES", false, true));

            // The debug file does not get the decrypted text ('H' is 0x48).
            string debug = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "Debug.txt");
            // Only the last decrypt's debug output is checked. It reports the output length, but
            // no byte dump starting with the text's first byte.
            string lastDecrypt = debug.Substring(debug.LastIndexOf("Called From: Decrypt Data"));
            Assert.Contains("outgoingData byte array length: ", lastDecrypt);
            Assert.DoesNotContain("outgoingData[0] = 0x48", lastDecrypt);
        }

        [Fact]
        public void Utf8KeepsWhatAsciiLoses()
        {
            // ü, ß and € only come back when UTF-8 is used.
            Assert.Equal("Grüße €", RoundTrip("Grüße €", true));
        }

        [Fact]
        public void KeysMustBeEightBytes()
        {
            SYMELOR_NETCryptoServices crypto = new SYMELOR_NETCryptoServices();
            // Each key setter throws a plain Exception unless the value is exactly 8 bytes, so
            // lengths 7, 9 and 16 all fail.
            Assert.Equal("DESKey1 value must be 8 bytes long.", Assert.Throws<Exception>(() => crypto.DESKey1 = new byte[7]).Message);
            Assert.Equal("DESKey2 value must be 8 bytes long.", Assert.Throws<Exception>(() => crypto.DESKey2 = new byte[9]).Message);
            Assert.Equal("DESKey3 value must be 8 bytes long.", Assert.Throws<Exception>(() => crypto.DESKey3 = new byte[16]).Message);
        }

        [Fact]
        public void NoModeOrNoInputFails()
        {
            SYMELOR_NETCryptoServices crypto = NewTripleDes(false);
            // Encrypt returns false with mode None, and also with empty input, which StatusMessage
            // reports as failed validation.
            crypto.EncryptMode = eEncryptMode.None;
            crypto.IncomingData = "text";
            Assert.False(crypto.Encrypt());
            crypto.EncryptMode = eEncryptMode.TRIPLEDES;
            crypto.IncomingData = "";
            Assert.False(crypto.Encrypt());
            Assert.EndsWith("Could not validate attributes", crypto.StatusMessage);

            // Decrypt of IncomingData that is no ciphertext reports the failure in StatusMessage.
            SYMELOR_NETCryptoServices decrypt = NewTripleDes(false);
            decrypt.IncomingData = "text";
            Assert.False(decrypt.Decrypt());
            Assert.Contains("DecryptData_3DES()", decrypt.StatusMessage);
        }
    }
}
