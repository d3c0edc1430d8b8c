/*
 * Wraps Triple DES in ECB mode with PKCS7 padding behind settable properties: callers set
 * EncryptMode to TRIPLEDES, the three 8-byte key parts and IncomingData, call Encrypt or Decrypt,
 * then read OutgoingDataArray, OutgoingDataString and StatusMessage. Both public methods run
 * ValidateAttributes and then a private routine that joins the key parts into one 24-byte key,
 * builds a fresh provider and transform, and releases them in a finally block. Text becomes bytes
 * as UTF-8 or ASCII according to UseUTF8, and ciphertext travels as Base64. Failures inside these
 * calls are caught and reported through a false return and StatusMessage rather than thrown.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.ServiceProcess;

using System.Net.Sockets;

using System.Security;

namespace EVVETIA.GEN.Tools
{
    public class SYMELOR_NETCryptoServices
    {
        // **  Private Constants ** //
        private const string m_ClassNameDot = "CKABAVIPCryptoServices.";
        private const string m_ExceptCaughtMesg = " Exception caught, Message: ";

        // ** Private Variables ** //
        private eEncryptMode m_eEncryptMode;
        /// <summary>
        /// Three 8-byte parts of the Triple DES key; both routines copy them in order into bytes
        /// 0-7, 8-15 and 16-23 of the combined key.
        /// </summary>
        private byte[] m_3DESKey1, m_3DESKey2, m_3DESKey3;
        private byte[] m_EncryptionKey;
        private string m_sEncryptionKey;
        private bool m_bUseKeyHashing = false;
        /// <summary>
        /// Chooses UTF-8 over ASCII both when encoding plain text before encryption and when
        /// decoding after decryption, so both sides must use the same setting; ASCII maps
        /// characters outside 0-127 to '?' in either direction.
        /// </summary>
        private bool m_UseUTF8;
        private string m_IncomingData;
        /// <summary>
        /// Shared result buffer holding ciphertext after Encrypt and plain bytes after Decrypt; it
        /// is not reset before a call starts.
        /// </summary>
        private byte[] m_OutgoingDataArray;
        private string m_OutgoingDataString;
        /// <summary>
        /// Holds the last error text or "Success"; calls never clear it first, so read it right
        /// after the call whose outcome matters.
        /// </summary>
        private string m_StatusMessage;

        /// <summary>
        /// Settable only through TestInputToDecrypt and never reset by this class, so once set it
        /// governs every later Decrypt.
        /// </summary>
        private byte[] m_TestInputToDecrypt;
        private byte[] m_HardCodedInputValue = null;

        private byte[] m_EncryptedDataArray;
        private byte[] m_DecryptedDataArray;

        /// <summary>
        /// Shared ASCII codec created in Init and used whenever UseUTF8 is false.
        /// </summary>
        private ASCIIEncoding objASCIIEncoding = null;

        /// <summary>
        /// Providers
        /// </summary>
        private System.Security.Cryptography.MD5CryptoServiceProvider m_objMD5CryptoProvider;
        /// <summary>
        /// The 3DES provider and its transform are created anew for each encrypt or decrypt and
        /// dropped by DisposeCryptoProviders when that call ends.
        /// </summary>
        private System.Security.Cryptography.TripleDESCryptoServiceProvider m_obj3DESCryptoProvider;
        private System.Security.Cryptography.ICryptoTransform m_objICryptoTransform;

        // ** Public Constructor ** //

        public SYMELOR_NETCryptoServices()
        {
            Init();
        }
        public byte[] EncryptionKey
        {
            get
            {
                return m_EncryptionKey;
            }
        }

        public byte[] OutgoingDataArray
        {
            get
            {
                return m_OutgoingDataArray;
            }
        }

        public string OutgoingDataString
        {
            get
            {
                return m_OutgoingDataString;
            }
        }

        public String StatusMessage
        {
            get
            {
                return m_StatusMessage;
            }
        }

        /// <summary>
        /// Only TRIPLEDES is handled; Init sets None, which makes Encrypt and Decrypt fail
        /// validation until this is changed.
        /// </summary>
        public eEncryptMode EncryptMode
        {
            get 
            {
                return m_eEncryptMode;
            }
            set
            {
                m_eEncryptMode = value;
            }
        }

        public String sEncryptionKey
        {
            get
            {
                return m_sEncryptionKey;
            }
            set
            {
                m_sEncryptionKey = value;
            }
        }

        public bool UseKeyHashing
        {
            get
            {
                return m_bUseKeyHashing;
            }
            set
            {
                m_bUseKeyHashing = value;
            }
        }

        public bool UseUTF8
        {
            get
            {
                return m_UseUTF8;
            }
            set
            {
                m_UseUTF8 = value;
            }
        }

        /// <summary>
        /// Plain text for Encrypt or Base64 ciphertext for Decrypt; it must be non-null and
        /// non-empty for validation to pass, even when TestInputToDecrypt supplies the ciphertext.
        /// </summary>
        public String IncomingData
        {
            get
            {
                return m_IncomingData;
            }
            set
            {
                m_IncomingData = value;
            }
        }

        // Add accessors for test input data

        public byte[] TestInputToDecrypt
        {
            set
            {
                m_TestInputToDecrypt = value;
            }

        }

        // Add accessors for 3DES keys
        public byte[] DESKey1
        {
            get
            {
                return m_3DESKey1;
            }
            // The setter keeps the caller's array itself, so later edits to that array change the
            // key; a null value throws NullReferenceException from the length check, and any
            // length other than 8 throws an Exception.
            set
            {
                if (value.Length == 8)
                    m_3DESKey1 = value;
                else
                    throw new Exception("DESKey1 value must be 8 bytes long.");
            }
        }

        public byte[] DESKey2
        {
            get
            {
                return m_3DESKey2;
            }
            // Same 8-byte rule as DESKey1; this part fills bytes 8-15 of the combined key.
            set
            {
                if (value.Length == 8)
                    m_3DESKey2 = value;
                else
                    throw new Exception("DESKey2 value must be 8 bytes long.");
            }
        }

        public byte[] DESKey3
        {
            get
            {
                return m_3DESKey3;
            }
            // Same 8-byte rule; this part fills bytes 16-23 of the combined key.
            set
            {
                if (value.Length == 8)
                    m_3DESKey3 = value;
                else
                    throw new Exception("DESKey3 value must be 8 bytes long.");
            }
        }

        /// <summary>
        /// Returns true only when validation passes and EncryptData_3DES succeeds; on false the
        /// reason is left in StatusMessage by whichever step failed.
        /// </summary>
        public bool Encrypt()
        {
            bool bSuccess = false;

            if (ValidateAttributes() == true)
            {
                switch (m_eEncryptMode)
                {
                    case eEncryptMode.TRIPLEDES:

                        bSuccess = EncryptData_3DES();

                        break;
                    default:
                        break;
                }
            }
            else
                bSuccess = false;

            // Only success overwrites the status here; on failure the message written by
            // validation or the 3DES routine remains.
            if (bSuccess == true)
                m_StatusMessage = "Success";

            return bSuccess;
        }

        /// <summary>
        /// Mirror of Encrypt: validation, then DecryptData_3DES, whose decoded plain text ends up
        /// in OutgoingDataString.
        /// </summary>
        public bool Decrypt()
        {
            bool bSuccess = false;

            if (ValidateAttributes() == true)
            {
                switch (m_eEncryptMode)
                {
                    case eEncryptMode.TRIPLEDES:

                        bSuccess = DecryptData_3DES();

                        break;

                    default:

                        break;
                }
            }
            else
                bSuccess = false;

            if (bSuccess == true)
                m_StatusMessage = "Success";

            return bSuccess;
        }

        /// <summary>
        /// Resets mode, data, result and status fields to empty defaults; it runs only from the
        /// constructor, so a reused instance keeps results and status from earlier calls.
        /// </summary>
        private void Init()
        {
            try
            {
                //
                // This is a hardcoded test value
                //
                m_HardCodedInputValue = new byte[13];
                m_HardCodedInputValue[0] = 0x01;
                m_HardCodedInputValue[1] = 0x02;
                m_HardCodedInputValue[2] = 0x03;
                m_HardCodedInputValue[3] = 0x04;
                m_HardCodedInputValue[4] = 0x05;
                m_HardCodedInputValue[5] = 0x06;
                m_HardCodedInputValue[6] = 0x07;
                m_HardCodedInputValue[7] = 0x08;
                m_HardCodedInputValue[8] = 0x09;
                m_HardCodedInputValue[9] = 0x00;
                m_HardCodedInputValue[10] = 0x01;
                m_HardCodedInputValue[11] = 0x02;
                m_HardCodedInputValue[12] = 0x03;

                // ** Class Initializer ** //
                m_eEncryptMode = eEncryptMode.None;
                m_EncryptionKey = null;
                m_IncomingData = string.Empty;
                m_OutgoingDataArray = null;
                m_OutgoingDataString = string.Empty;
                m_StatusMessage = string.Empty;

                objASCIIEncoding = new ASCIIEncoding();

                m_objMD5CryptoProvider = null;
                m_obj3DESCryptoProvider = null;
                m_objICryptoTransform = null;

                // Init 3DES Keys
                m_3DESKey1 = new byte[8];
                m_3DESKey2 = new byte[8];
                m_3DESKey3 = new byte[8];

            }
            catch (Exception error)
            {
                m_StatusMessage = m_ClassNameDot + "Inti()" + m_ExceptCaughtMesg + error.Message;
            }
        }

        /// <summary>
        /// True only for TRIPLEDES; every other mode, including the initial None, is unsupported.
        /// </summary>
        private bool CryptoModeSupported()
        {
            bool bSupported = false;

            switch (m_eEncryptMode)
            {
                case eEncryptMode.TRIPLEDES:

                    bSupported = true;

                    break;
                default:

                    break;

            }

            return bSupported;
        }

        /// <summary>
        /// Passes only when the mode is TRIPLEDES, IncomingData is non-empty and each key part is
        /// exactly 8 bytes. A null IncomingData makes Equals throw, which the catch turns into a
        /// false result with the exception text in StatusMessage.
        /// </summary>
        private bool ValidateAttributes()
        {
            bool bValidated = false;

            try
            {
                if (CryptoModeSupported() == true)
                {
                    switch (m_eEncryptMode)
                    {
                        case eEncryptMode.TRIPLEDES:
                            {
                                if (m_IncomingData.Equals((string.Empty)) == false)
                                {
                                    if (m_3DESKey1.Length == 8)
                                    {
                                        if (m_3DESKey2.Length == 8)
                                        {
                                            if (m_3DESKey3.Length == 8)
                                            {

                                                bValidated = true;

                                            }
                                        }
                                    }
                                }

                            }
                            break;
                        default:
                            break;
                    }
                }

                if (bValidated == false)
                    m_StatusMessage = m_ClassNameDot + "ValidateAttributes(): " + "Could not validate attributes";

            }
            catch (Exception error)
            {
                m_StatusMessage = m_ClassNameDot + "ValidateAttributes()" + m_ExceptCaughtMesg + error.Message;
            }
            finally
            {
            }
            return bValidated;
        }


        /// <summary>
        /// Returns the 16-byte MD5 digest of raw bytes, creating the provider on first use; returns
        /// null and sets StatusMessage if hashing throws.
        /// </summary>
        private byte[] ComputeHash(byte[] inData)
        {
            byte[] outBuffer = null;

            try
            {
                if (m_objMD5CryptoProvider == null)
                    m_objMD5CryptoProvider = new MD5CryptoServiceProvider();


                outBuffer = m_objMD5CryptoProvider.ComputeHash(inData);
            }
            catch (Exception error)
            {
                m_StatusMessage = m_ClassNameDot + "ComputeHash()" + m_ExceptCaughtMesg + error.Message;
            }

            return outBuffer;
        }

        /// <summary>
        /// String overload that encodes with UTF-8 or ASCII per UseUTF8 before hashing, so text
        /// with non-ASCII characters hashes differently when the flag changes.
        /// </summary>
        private byte[] ComputeHash(String inData)
        {
            byte[] outBuffer = null;

            try
            {
                if (m_objMD5CryptoProvider == null)
                    m_objMD5CryptoProvider = new MD5CryptoServiceProvider();


                if (m_UseUTF8 == true)
                    outBuffer = m_objMD5CryptoProvider.ComputeHash(UTF8Encoding.UTF8.GetBytes(inData));
                else
                    outBuffer = m_objMD5CryptoProvider.ComputeHash(objASCIIEncoding.GetBytes(inData));

            }
            catch (Exception error)
            {
                m_StatusMessage = m_ClassNameDot + "ComputeHash()" + m_ExceptCaughtMesg + error.Message;
            }

            return outBuffer;
        }

        /// <summary>
        /// Called from the finally blocks of both 3DES routines, so it runs after success and
        /// failure alike; it disposes the transform and drops the provider references so the next
        /// call builds fresh ones.
        /// </summary>
        private void DisposeCryptoProviders()
        {
            try
            {
                if (m_objICryptoTransform != null)
                    m_objICryptoTransform.Dispose();

                if (m_objMD5CryptoProvider != null)
                    m_objMD5CryptoProvider = null;

                if (m_obj3DESCryptoProvider != null)
                    m_obj3DESCryptoProvider = null;
            }
            catch (Exception error)
            {
                m_StatusMessage = m_ClassNameDot + "DisposeCryptoProviders()" + m_ExceptCaughtMesg + error.Message;
            }

        }
        /// <summary>
        /// Encodes IncomingData, assembles the 24-byte key, encrypts in one TransformFinalBlock
        /// call and publishes raw and Base64 results. PKCS7 pads to the next multiple of 8: a
        /// 13-byte input gives 16 cipher bytes, and a 16-byte input gives 24 because a full pad
        /// block is added.
        /// </summary>
        private bool EncryptData_3DES()
        {
            bool bSuccess = false;
            byte[] dataBytes = null;
            byte[] keyBytes = null;

            try
            {

                if (m_UseUTF8 == true)
                    dataBytes = UTF8Encoding.UTF8.GetBytes(m_IncomingData);
                else
                    dataBytes = objASCIIEncoding.GetBytes(m_IncomingData);

                // DecryptData_3DES builds the same Key1, Key2, Key3 layout, which is what lets a
                // message encrypted here decrypt there.
                keyBytes = new byte[24];

                // Copy key data into one combined unsigned byte array
                for (int i = 0; i < 24; i++)
                {
                    if (i < 8)
                    {
                        keyBytes[i] = m_3DESKey1[i];
                    }
                    else if (i >= 8 && i < 16)
                    {
                        keyBytes[i] = m_3DESKey2[i - 8];
                    }
                    else if (i >= 16 && i < 24)
                    {
                        keyBytes[i] = m_3DESKey3[i - 16];
                    }
                }

                try
                {
                    m_obj3DESCryptoProvider = new TripleDESCryptoServiceProvider();

                    // KeySize is set before Key because changing KeySize discards any key already
                    // assigned; 24 bytes times 8 gives 192 bits.
                    m_obj3DESCryptoProvider.KeySize = keyBytes.Length * 8;

                    m_obj3DESCryptoProvider.Key = keyBytes;

                    // ECB uses no IV, so only the key has to match on the Decrypt side.
                    m_obj3DESCryptoProvider.Mode = CipherMode.ECB;

                    m_obj3DESCryptoProvider.Padding = PaddingMode.PKCS7;

                    try
                    {
                        m_objICryptoTransform = m_obj3DESCryptoProvider.CreateEncryptor();


                        m_OutgoingDataArray = m_objICryptoTransform.TransformFinalBlock(dataBytes, 0, dataBytes.Length);

                        // Releases the provider's resources right after use; the transform itself
                        // is disposed later in DisposeCryptoProviders.
                        m_obj3DESCryptoProvider.Clear();
                    }
                    catch (ArgumentException e)
                    {
                        m_StatusMessage = m_ClassNameDot + "EncryptData_3DES() TransformFinalBlock " + m_ExceptCaughtMesg + e.Message;
                    }

                    // Base64 turns every 3 bytes into 4 characters, so 16 cipher bytes become a
                    // 24-character string.
                    if (m_OutgoingDataArray != null)
                    {
                        // Convert data block to Base64 string
                        m_OutgoingDataString = Convert.ToBase64String(m_OutgoingDataArray, 0, m_OutgoingDataArray.Length);

                        // The debug dump that follows lists the fixed 13-byte array from Init as
                        // its input rather than dataBytes, next to the real cipher bytes.
                        m_EncryptedDataArray = m_OutgoingDataArray;

                        /// DEBUG Start of code

                        WriteResultToDebugFile("Encrypt Data", m_HardCodedInputValue,
                            keyBytes, m_EncryptedDataArray);

                        /// DEBUG End of code

                        bSuccess = true;
                    }
                    else
                    {
                        // Appends rather than overwrites, so any earlier text in StatusMessage
                        // stays in front of this one.
                        m_StatusMessage += "\r\n" + m_ClassNameDot + "EncryptData_3DES()" +
                            " ResultArray is null";
                    }
                }
                catch (Exception innerError)
                {
                    // Covers provider setup, including a key the provider refuses, and the debug
                    // dump; encoding and key assembly failures reach the outer handler instead.
                    m_StatusMessage = m_ClassNameDot + "EncryptData_3DES() inner" + m_ExceptCaughtMesg + innerError.Message;
                }

            }

            catch (Exception error)
            {
                m_StatusMessage = m_ClassNameDot + "EncryptData_3DES()" + m_ExceptCaughtMesg + error.Message;
            }

            finally
            {
                // Runs on every exit path, including caught failures, so the provider references
                // are dropped after each call.
                DisposeCryptoProviders();
            }

            return bSuccess;
        }

        /// <summary>
        /// Reverses EncryptData_3DES with the same key layout, ECB and PKCS7, then decodes the
        /// plain bytes into OutgoingDataString. A wrong key or altered ciphertext usually shows up
        /// as a padding CryptographicException from TransformFinalBlock, caught by the inner
        /// handler.
        /// </summary>
        private bool DecryptData_3DES()
        {
            bool bSuccess = false;
            byte[] dataBytes = null;
            byte[] keyBytes = null;

            // Invalid Base64 in IncomingData throws FormatException on the first step, which the
            // outer catch records.
            try
            {

                // The test input, when set, is decrypted in place of the base64 IncomingData.
                dataBytes = m_TestInputToDecrypt ?? Convert.FromBase64String(m_IncomingData);

                keyBytes = new byte[24];

                // Copy key data into one combined unsigned byte array
                for (int i = 0; i < 24; i++)
                {
                    if (i < 8)
                    {
                        keyBytes[i] = m_3DESKey1[i];
                    }
                    else if (i >= 8 && i < 16)
                    {
                        keyBytes[i] = m_3DESKey2[i - 8];
                    }
                    else if (i >= 16 && i < 24)
                    {
                        keyBytes[i] = m_3DESKey3[i - 16];
                    }
                }

                try
                {
                    m_obj3DESCryptoProvider = new TripleDESCryptoServiceProvider();

                    m_obj3DESCryptoProvider.KeySize = keyBytes.Length * 8;

                    m_obj3DESCryptoProvider.Key = keyBytes;

                    m_obj3DESCryptoProvider.Mode = CipherMode.ECB;

                    m_obj3DESCryptoProvider.Padding = PaddingMode.PKCS7;

                    m_objICryptoTransform = m_obj3DESCryptoProvider.CreateDecryptor();

                    // The decryptor expects a multiple of 8 bytes and strips the padding: 16
                    // cipher bytes ending in 3 pad bytes yield 13 plain bytes.
                    m_OutgoingDataArray = m_objICryptoTransform.TransformFinalBlock(dataBytes, 0, dataBytes.Length);

                    m_obj3DESCryptoProvider.Clear();

                    if (m_OutgoingDataArray != null)
                    {
                        // Must match the encoding used when encrypting, or non-ASCII text comes
                        // back altered.
                        if (m_UseUTF8 == true)
                            m_OutgoingDataString = UTF8Encoding.UTF8.GetString(m_OutgoingDataArray);
                        else
                            m_OutgoingDataString = objASCIIEncoding.GetString(m_OutgoingDataArray);

                        m_DecryptedDataArray = m_OutgoingDataArray;

                        /// DEBUG Start of code

                        // As in Encrypt, the fixed test value stands in for the plain text.
                        WriteResultToDebugFile("Decrypt Data", dataBytes,
                            keyBytes, m_HardCodedInputValue);

                        /// DEBUG End of code

                        bSuccess = true;
                    }
                    else
                    {
                        // Unlike the matching branch in encryption, this overwrites StatusMessage
                        // instead of appending.
                        m_StatusMessage = m_ClassNameDot + "DecryptData_3DES()" +
                            " ResultArray is null";
                    }
                }
                catch (Exception innerError)
                {
                    m_StatusMessage = m_ClassNameDot + "DecryptData_3DES() inner" + m_ExceptCaughtMesg + innerError.Message;
                }

            }

            catch (Exception error)
            {
                m_StatusMessage = m_ClassNameDot + "DecryptData_3DES()" + m_ExceptCaughtMesg + error.Message;
            }

            finally
            {
                DisposeCryptoProviders();
            }

            return bSuccess;
        }

        /// <summary>
        /// Builds a text report with each array's length and bytes in hex, then hands it to
        /// EVVETIATools.WriteToDebugFile; the key appears only as a length. {0:X} adds no leading
        /// zero, so 0x05 prints as 0x5 and 0x1F as 0x1F. An exception here lands in the caller's
        /// inner catch before bSuccess is set, so the call reports failure even though results were
        /// already stored.
        /// </summary>
        private void WriteResultToDebugFile(string calledFrom, byte[] inputData, byte[] keyData, byte[] outgoingData)
        {
            string resultStr = string.Empty;
            int i = 0;

            resultStr = "\r\n ***** Called From: " + calledFrom + " *****\r\n\r\n";

            resultStr += "  - inputData byte array length: " + inputData.Length + "\r\n";

            for (i = 0; i < inputData.Length; i++)
                resultStr += "    - inputData[" + i.ToString() + "] = 0x" + String.Format("{0:X}", inputData[i]) +
                    "\r\n";

            resultStr += "\r\n";
            i = 0;

            resultStr += "  - keyData byte array length: " + keyData.Length + "\r\n";

            resultStr += "\r\n";
            i = 0;

            resultStr += "  - outgoingData byte array length: " + outgoingData.Length + "\r\n";

            for (i = 0; i < outgoingData.Length; i++)
                resultStr += "    - outgoingData[" + i.ToString() + "] = 0x" + String.Format("{0:X}", outgoingData[i]) +
                    "\r\n";

            resultStr += "\r\n" +
                "******************************************************************************";

            EVVETIATools.WriteToDebugFile(resultStr);

        }

    }

}
