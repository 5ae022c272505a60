/*
 * Exposes the cryptography helper to COM under a ProgId, with every method forwarding to one
 * private helper instance. Because ClassInterfaceType.None is set, COM clients see only the
 * ISecurityLibrary members. Encryption state set through InitEncrypt therefore lives inside a
 * single COM object.
 */
using System;
using System.Runtime.InteropServices;
using TALLENEX.CRAWiz.Security.Interface;

// This is a C# DLL that is exposed to COM to perform various security
// related tasks. Has to be registered with the COM registry.
namespace TALLENEX.CRAWiz.Security
{
    #region IMPLEMENTATIONS
    [Guid("c42d4533-681b-492c-bd24-ee273f58731a"),
    ProgId("TALLENEX.CRAWiz.Security"),
    ClassInterface(ClassInterfaceType.None),
    ComVisible(true)]
    public class SecurityLibrary : ISecurityLibrary
    {
        /// <summary>
        /// Each SecurityLibrary object owns its own helper, so InitEncrypt on one object has no
        /// effect on another.
        /// </summary>
        private CryptographyHelper _cryptography = new CryptographyHelper();
        public string GenerateHash(string input, string salt)
        {
            return _cryptography.GenerateHash(input, salt);
        }

        public string GenerateSalt()
        {
            return _cryptography.GenerateSalt();
            
        }

        public bool ValidateHash(string hashedVal, string nonHashedVal, string salt)
        {
            return _cryptography.ValidateHash(hashedVal, nonHashedVal, salt);
        }

        /// <summary>
        /// Call this method before Encrypt or Decrypt on the same object.
        /// </summary>
        public void InitEncrypt(string Vector, string Key)
        {
            _cryptography.InitEncrypt(Vector, Key);
        }

        public string Encrypt(string strData)
        {
            return _cryptography.Encrypt(strData);
        }

        public string Decrypt(string strData)
        {
            return _cryptography.Decrypt(strData);
        }
    }
    #endregion
}
