/*
 * Encrypts and decrypts strings with one of two schemes chosen by a process-wide switch. With
 * UseAES set, calls go to a security library object prepared once in the static constructor with a
 * fixed vector and key. Otherwise the text goes through RC4 keyed with an MD5 hash of a fixed key
 * and is carried as three-digit decimal bytes. Because the switch is static, setting it anywhere
 * (CRAConnection.Init does) changes every later call in the process.
 */
namespace TALLENEX.Wiz.Encryption
{
    public static class CRAEncryption
    {
        #region --private string members--
        private const string m_Key = "RC4_KEY_PLACEHOLDER";
        #endregion
        #region --AES variable--
        private const string _vector = "AES_IV_PLACEHOLD";
        private const string _key = "AES_KEY_PLACEHOLDER_PADDED_TO_32";
        #endregion
        #region --parameters members--
        private static TALLENEX.CRAWiz.Security.SecurityLibrary _securityLibrary;
        private static bool _useAES = false;
        public static bool UseAES
        {
            get { return _useAES; }
            set { _useAES = value; }
        }
        #endregion
        #region --class constructors--
        static CRAEncryption()
        {
            _useAES = false;
            InitializeEncryption();
        }
        #endregion
        #region --private methods--
        private static void InitializeEncryption() 
        {
            _securityLibrary = new CRAWiz.Security.SecurityLibrary();
            _securityLibrary.InitEncrypt(_vector, _key);
        }

        // Create an MD5 hash of the key to be used in RC4 Encryption
        private static byte[] GetKeyHash()
        {
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(m_Key);
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            return md5.ComputeHash(inputBytes);
        }
        #endregion
        #region --Decrypt and Encrypt methods--
        /// <summary>
        /// On the RC4 path, Decode turns each three-digit group back into a byte, and RC4 with the
        /// 16-byte key hash restores the plain bytes, which are read as UTF-8. The input length
        /// must be a multiple of three.
        /// </summary>
        public static string Decrypt(string encrypted)
        {
            if (_useAES)
                return _securityLibrary.Decrypt(encrypted);
            else
            {
                byte[] RC4_Encrypted = TALLENEX.Wiz.Encryption.RC4.Decode(encrypted);
                byte[] RC4_Decrypted = TALLENEX.Wiz.Encryption.RC4.Decrypt(GetKeyHash(), RC4_Encrypted);
                return System.Text.Encoding.UTF8.GetString(RC4_Decrypted);
            }
        }

        /// <summary>
        /// Reverses Decrypt: UTF-8 bytes, then RC4, then each byte written as three digits, so the
        /// output is three characters per encrypted byte.
        /// </summary>
        public static string Encrypt(string decrypted)
        {
            if (_useAES)
                return _securityLibrary.Encrypt(decrypted);
            else
            {
                byte[] RC4_Encoded = System.Text.Encoding.UTF8.GetBytes(decrypted);
                byte[] RC4_Encrypted = TALLENEX.Wiz.Encryption.RC4.Encrypt(GetKeyHash(), RC4_Encoded);
                return TALLENEX.Wiz.Encryption.RC4.Encode(RC4_Encrypted);
            }
        }
        #endregion
    }
}
