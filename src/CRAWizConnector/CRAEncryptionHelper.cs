/*
 * Encrypts and decrypts strings through the Windows CryptoAPI in advapi32, using an RC4 session
 * key derived from the MD5 hash of the key string held in m_Key. Init acquires a provider context,
 * hashes m_Key and derives hKey, so it must run before EncryptString or DecryptString, and Release
 * frees those handles afterwards. Encrypted bytes are made printable by Encode, which writes each
 * character as a three-digit decimal code, and Decode reverses that before decryption. Setting Key
 * after Init rebuilds the session key in place. Errors are written to the "CRAWizConnector" event
 * log and rethrown.
 */
namespace CRAWizConnector
{
    using Microsoft.VisualBasic;
    using System.Runtime.InteropServices;
    using System;
    using Microsoft.VisualBasic.CompilerServices;
    using System.Diagnostics;

    public class CRAEncryptionHelper
    {
        private const int ALG_CLASS_DATA_ENCRYPT = 0x6000;
        private const int ALG_CLASS_HASH = 0x8000;
        private const int ALG_SID_MD5 = 3;
        private const int ALG_SID_RC4 = 1;
        private const int ALG_TYPE_ANY = 0;
        private const int ALG_TYPE_STREAM = 0x800;
        /// <summary>
        /// Algorithm ids combine class, type and sub-id: MD5 is 0x8000 | 0 | 3 = 0x8003 and RC4 is
        /// 0x6000 | 0x800 | 1 = 0x6801.
        /// </summary>
        private const int CALG_MD5 = 0x8003;
        private const int CALG_RC4 = 0x6801;
        private const int CRYPT_MACHINE_KEYSET = 0x20;
        private const int CRYPT_NEWKEYSET = 8;
        private const int CRYPT_VERIFYCONTEXT = -268435456;
        /// <summary>
        /// Init passes this to CryptDeriveKey, so it picks the cipher for both directions, and
        /// changing it leaves text encrypted under the old value undecryptable.
        /// </summary>
        private const int ENCRYPT_ALGORITHM = 0x6801;
        private const short ERROR_BUSY = 170;
        private const short ERROR_INVALID_HANDLE = 6;
        private const short ERROR_INVALID_PARAMETER = 0x57;
        private const short ERROR_NOT_ENOUGH_MEMORY = 8;
        /// <summary>
        /// Native handles stored as int, where zero means not acquired; Release and the Key setter
        /// both test for zero.
        /// </summary>
        private int hCryptProv;
        private int hHash;
        private int hKey;
        private const string KEY_CONTAINER = "Metallica";
        /// <summary>
        /// Key material that Init hashes; Class_Initialize gives the default, and the Key setter
        /// replaces it.
        /// </summary>
        private string m_Key;
        private const int NTE_BAD_ALGID = -2146893816;
        private const int NTE_BAD_DATA = -2146893819;
        private const int NTE_BAD_FLAGS = -2146893815;
        private const int NTE_BAD_HASH = -2146893822;
        private const int NTE_BAD_HASH_STATE = -2146893812;
        private const int NTE_BAD_KEY = -2146893821;
        private const int NTE_BAD_KEYSET = -2146893802;
        private const int NTE_BAD_KEYSET_PARAM = -2146893793;
        private const int NTE_BAD_LEN = -2146893820;
        private const int NTE_BAD_PROV_TYPE = -2146893804;
        private const int NTE_BAD_SIGNATURE = -2146893818;
        private const int NTE_BAD_UID = -2146893823;
        private const int NTE_DOUBLE_ENCRYPT = -2146893806;
        private const int NTE_EXISTS = -2146893809;
        private const int NTE_FAIL = -2146893792;
        private const int NTE_KEYSET_ENTRY_BAD = -2146893798;
        private const int NTE_KEYSET_NOT_DEF = -2146893799;
        private const int NTE_NO_MEMORY = -2146893810;
        private const int NTE_PROV_DLL_NOT_FOUND = -2146893794;
        private const int NTE_PROV_TYPE_ENTRY_BAD = -2146893800;
        private const int NTE_PROV_TYPE_NO_MATCH = -2146893797;
        private const int NTE_PROV_TYPE_NOT_DEF = -2146893801;
        private const int NTE_PROVIDER_DLL_FAIL = -2146893795;
        private const int NTE_SIGNATURE_FILE_BAD = -2146893796;
        private const int PROV_RSA_FULL = 1;
        private const string SERVICE_PROVIDER = "Microsoft Enhanced Cryptographic Provider v1.0";

        /// <summary>
        /// The VBByRefStr string parameters are marshalled as writable buffers whose contents are
        /// copied back, which is how CryptEncrypt and CryptDecrypt return their output in the
        /// caller's string.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint="CryptAcquireContextA", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int CryptAcquireContext(ref int phProv, ref VariantType pszContainer, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszProvider, int dwProvType, int dwFlags);
        [DllImport("advapi32.dll", EntryPoint="CryptCreateHash", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int CryptCreateHash(int hProv, int Algid, int hKey, int dwFlags, ref int phHash);
        [DllImport("advapi32.dll", EntryPoint="CryptDecrypt", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int CryptDecrypt(int hKey, int hHash, int Final, int dwFlags, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pbData, ref int pdwDataLen);
        [DllImport("advapi32.dll", EntryPoint="CryptDeriveKey", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int CryptDeriveKey(int hProv, int Algid, int hBaseData, int dwFlags, ref int phKey);
        [DllImport("advapi32.dll", EntryPoint="CryptDestroyHash", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int CryptDestroyHash(int hHash);
        [DllImport("advapi32.dll", EntryPoint="CryptDestroyKey", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int CryptDestroyKey(int hKey);
        [DllImport("advapi32.dll", EntryPoint="CryptEncrypt", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int CryptEncrypt(int hKey, int hHash, int Final, int dwFlags, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pbData, ref int pdwDataLen, int dwBufLen);
        [DllImport("advapi32.dll", EntryPoint="CryptHashData", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int CryptHashData(int hHash, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pbData, int dwDataLen, int dwFlags);
        [DllImport("advapi32.dll", EntryPoint="CryptReleaseContext", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int CryptReleaseContext(int hProv, int dwFlags);
        [DllImport("kernel32.dll", EntryPoint="GetLastError", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern int GetLastError();

        /// <summary>
        /// Only the default key is set here; no CryptoAPI handle exists until Init is called.
        /// </summary>
        public CRAEncryptionHelper()
        {
            this.Class_Initialize();
        }

        private void Class_Initialize()
        {
            this.m_Key = "<encryption-key>";
        }

        /// <summary>
        /// Reads the input three characters at a time, turns each group into a number with Val and
        /// then into a character with Chr; for example "072105" becomes 72 and 105, giving "Hi". A
        /// short final group is read as it stands.
        /// </summary>
        private string Decode(ref string strInput)
        {
            try
            {
                string decoded = string.Empty;
                int length = Strings.Len(strInput);
                for (int i = 1; i <= length; i += 3)
                {
                    decoded += Strings.Chr((int) Math.Round(Conversion.Val(Strings.Mid(strInput, i, 3))));
                }
                return decoded;
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                EventLog.WriteEntry("CRAWizConnector", exception.Message, EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// A non-empty Password goes through the Key setter, so the session key is rebuilt if Init
        /// has already run; Text must be output of Encode, which is undone before decrypting.
        /// </summary>
        public string DecryptString(ref string Text, [Optional, DefaultParameterValue("")] ref string Password)
        {
            if (Strings.Len(Password) > 0)
            {
                this.Key = Password;
            }
            bool encrypt = false;
            return this.EncryptDecrypt(this.Decode(ref Text), ref encrypt);
        }

        /// <summary>
        /// Writes each character's Asc code as three digits, so "Hi" becomes "072105" and the
        /// output is three times as long as the input.
        /// </summary>
        private string Encode(ref string strInput)
        {
            try
            {
                string encoded = string.Empty;
                int length = Strings.Len(strInput);
                for (int i = 1; i <= length; i++)
                {
                    encoded += Strings.Format(Strings.Asc(Strings.Mid(strInput, i, 1)), "000");
                }
                return encoded;
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                EventLog.WriteEntry("CRAWizConnector", exception.Message, EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Runs one CryptoAPI call with Final set to 1 on the whole string, with Text serving as
        /// both input and output buffer; the same session key serves both directions.
        /// </summary>
        private string EncryptDecrypt(string Text, ref bool Encrypt)
        {
            try
            {
                int errorCode;
                int result;
                // The data length starts as the string length and is also the buffer size given to
                // CryptEncrypt, so the output has to fit in the input's length.
                int dwDataLen = Strings.Len(Text);
                if (Encrypt)
                {
                    result = CryptEncrypt(this.hKey, 0, 1, 0, ref Text, ref dwDataLen, dwDataLen);
                    // The error code is read right after the call because SetLastError is set, and
                    // a later call could replace it.
                    errorCode = Marshal.GetLastWin32Error();
                    if (result == 0)
                    {
                        // Raise throws, so the failure reaches the catch below and is logged and
                        // rethrown like any other exception.
                        Information.Err().Raise(Constants.vbObjectError, null, "Error during CryptEncrypt, return code: " + StringType.FromInteger(result) + ", error code: " + StringType.FromInteger(errorCode), null, null);
                    }
                }
                else
                {
                    result = CryptDecrypt(this.hKey, 0, 1, 0, ref Text, ref dwDataLen);
                    errorCode = Marshal.GetLastWin32Error();
                    if (result == 0)
                    {
                        Information.Err().Raise(Constants.vbObjectError, null, "Error during CryptDecrypt, return code: " + StringType.FromInteger(result) + ", error code: " + StringType.FromInteger(errorCode), null, null);
                    }
                }
                // The API writes back the byte count it produced, and the string is cut to that
                // length.
                return Strings.Left(Text, dwDataLen);
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                EventLog.WriteEntry("CRAWizConnector", exception.Message, EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Encrypts first and then encodes, so the result contains only digits; DecryptString
        /// undoes the two steps in reverse order.
        /// </summary>
        public string EncryptString(ref string Text, [Optional, DefaultParameterValue("")] ref string Password)
        {
            if (Strings.Len(Password) > 0)
            {
                this.Key = Password;
            }
            bool encrypt = true;
            string str = this.EncryptDecrypt(Text, ref encrypt);
            return this.Encode(ref str);
        }

        /// <summary>
        /// The steps must run in this order: a context, an MD5 hash object on it, the hash of
        /// m_Key, then an RC4 key derived from that hash. A failure raises an error that is logged
        /// and rethrown, and the handles acquired up to that point stay set for Release.
        /// </summary>
        public void Init()
        {
            try
            {
                VariantType container = VariantType.Empty;
                string pszProvider = SERVICE_PROVIDER;
                // The empty container together with CRYPT_VERIFYCONTEXT asks for a context that
                // uses no stored key container.
                if (CryptAcquireContext(ref this.hCryptProv, ref container, ref pszProvider, PROV_RSA_FULL, CRYPT_VERIFYCONTEXT) == 0)
                {
                    int lastDllError = Information.Err().LastDllError;
                    Information.Err().Raise(Constants.vbObjectError, "clsEncryption.Init", "Error during CryptAcquireContext for a new key container (" + Conversion.Hex(lastDllError) + ").\r\nA container with this name probably already exists.", null, null);
                }
                if (CryptCreateHash(this.hCryptProv, CALG_MD5, 0, 0, ref this.hHash) == 0)
                {
                    Information.Err().Raise(Constants.vbObjectError, null, "Could not create a Hash Object (CryptCreateHash API)", null, null);
                }
                // Only the characters of m_Key are hashed, so the same key string always derives
                // the same session key.
                if (CryptHashData(this.hHash, ref this.m_Key, Strings.Len(this.m_Key), 0) == 0)
                {
                    Information.Err().Raise(Constants.vbObjectError, null, "Could not calculate a Hash Value (CryptHashData API)", null, null);
                }
                if (CryptDeriveKey(this.hCryptProv, ENCRYPT_ALGORITHM, this.hHash, 0, ref this.hKey) == 0)
                {
                    Information.Err().Raise(Constants.vbObjectError, null, "Could not create a session key (CryptDeriveKey API)", null, null);
                }
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                EventLog.WriteEntry("CRAWizConnector", exception.Message, EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Frees the key before the hash and the hash before the context, skipping any handle that
        /// is zero.
        /// </summary>
        public void Release()
        {
            try
            {
                if (this.hKey != 0)
                {
                    CryptDestroyKey(this.hKey);
                }
                if (this.hHash != 0)
                {
                    CryptDestroyHash(this.hHash);
                }
                if (this.hCryptProv != 0)
                {
                    CryptReleaseContext(this.hCryptProv, 0);
                }
            }
            catch (Exception exception)
            {
                ProjectData.SetProjectError(exception);
                EventLog.WriteEntry("CRAWizConnector", exception.Message, EventLogEntryType.Error);
                throw;
            }
        }

        public string Key
        {
            set
            {
                // The comparison is binary, and an unchanged value leaves the handles untouched,
                // so passing the same password on every call causes no re-derivation.
                if (StringType.StrCmp(this.m_Key, value, false) != 0)
                {
                    this.m_Key = value;
                    // The session key is derived from m_Key in Init, so a key set after Init derives it anew.
                    if (this.hCryptProv != 0)
                    {
                        this.Release();
                        this.Init();
                    }
                }
            }
        }
    }
}
