/*
 * Provides salted PBKDF2 hashing and AES string encryption, with every value passed in and out as
 * a string. GenerateSalt yields a Base64 salt that GenerateHash decodes, and ValidateHash
 * recomputes the hash and compares the two strings. InitEncrypt builds one AES-CBC provider in a
 * field and sets a flag. Encrypt and Decrypt throw until that flag is set, and both use the same
 * key and IV, so text decrypts only under the Vector and Key that encrypted it.
 */
using System;
using System.Security.Cryptography;
using System.Text;


namespace TALLENEX.CRAWiz.Security
{
	internal class CryptographyHelper
	{
		#region MEMBERS
		private bool _isInitialized = false;
        /// <summary>
        /// 24 bytes is a multiple of 3, so the Base64 salt is exactly 32 characters with no
        /// padding.
        /// </summary>
        private const int SaltByteSize = 24;
        /// <summary>
        /// 180 bytes gives a 240-character Base64 hash.
        /// </summary>
        private const int HashByteSize = 180;
        private const int Pbkdf2Iterations = 1000;

		private AesCryptoServiceProvider _cryptProvider;
		#endregion

		#region HASH
		public string GenerateHash(string input, string salt)  
		{
            // Returns an empty string for an empty input or salt instead of throwing, so
            // ValidateHash then matches only an empty stored hash.
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(salt))
                return string.Empty;

            // The salt must be valid Base64, or FromBase64String throws a FormatException.
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(input, Convert.FromBase64String(salt), Pbkdf2Iterations))
                return Convert.ToBase64String(pbkdf2.GetBytes(HashByteSize));
		}

		public string GenerateSalt()
		{
            byte[] salt = new byte[SaltByteSize];
            using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
                rngCsp.GetBytes(salt);
            return Convert.ToBase64String(salt);
		}

		public bool ValidateHash(string hashedVal, string nonHashedVal, string salt)
		{
            return string.Equals(hashedVal, GenerateHash(nonHashedVal, salt));
		}
        #endregion

        #region ENCRYPTION

        public void InitEncrypt(string Vector, string Key)
        {
            _cryptProvider = new AesCryptoServiceProvider();
            _cryptProvider.BlockSize = 128;
            _cryptProvider.KeySize = 256;
            // The IV must be exactly 16 bytes in UTF-8 to match the 128-bit block, for example 16
            // ASCII characters; multibyte characters count more than once.
            _cryptProvider.IV = Encoding.UTF8.GetBytes(Vector);
            _cryptProvider.Key = Encoding.UTF8.GetBytes(Key);
            _cryptProvider.Mode = CipherMode.CBC;
            _cryptProvider.Padding = PaddingMode.PKCS7;

            // The flag is set only after every setting above has succeeded.
            _isInitialized = true;
        }

        public string Encrypt(string strData)
        {
            if (!_isInitialized)
            {
                throw (new Exception("Encryption is not initialized."));
            }

            try
            {
                // Convert the text to an array of bytes.

                ICryptoTransform cryptTransform = _cryptProvider.CreateEncryptor();
                byte[] plainVal = Encoding.UTF8.GetBytes(strData);
                // PKCS7 always pads up to the next multiple of 16, so 5 plain bytes give 16 and 16
                // plain bytes give 32.
                byte[] encryptedVal = cryptTransform.TransformFinalBlock(plainVal, 0, plainVal.Length);

                // Convert the byte array back to text.

                return Convert.ToBase64String(encryptedVal);
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that keeps only the inner message.
                throw (new Exception("Error encrypting: " + ex.Message));
            }

        }

        public string Decrypt(string strData)
        {
            if (!_isInitialized)
            {
                throw (new Exception("Encryption is not initialized."));
            }

            try
            {
                // Convert the text to an array of bytes.

                ICryptoTransform cryptTransform = _cryptProvider.CreateDecryptor();
                byte[] encryptedVal = Convert.FromBase64String(strData);
                // This throws if the key or IV differs from the one used to encrypt, because the
                // padding check then fails.
                byte[] decryptedVal = cryptTransform.TransformFinalBlock(encryptedVal, 0, encryptedVal.Length);

                // Convert the byte array back to text.

                return Encoding.UTF8.GetString(decryptedVal);
            }
            catch (Exception ex)
            {
                throw (new Exception("Error decrypting: " + ex.Message));
            }
        }
        #endregion
    }
}
