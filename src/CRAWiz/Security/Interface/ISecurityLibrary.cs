/*
 * Declares the COM-visible dual interface for hashing and encryption, under a fixed interface
 * Guid.
 */
using System;
using System.Runtime.InteropServices;

namespace TALLENEX.CRAWiz.Security.Interface
{
    #region INTERFACE DEFINITIONS
    [Guid("6dac26a0-8de5-4ad6-b7ce-f68029c6d414"),
    InterfaceType(ComInterfaceType.InterfaceIsDual),
    ComVisible(true)]
    public interface ISecurityLibrary
    {
        string GenerateSalt();

        string GenerateHash(string input, string salt);

        bool ValidateHash(string hashedVal, string nonHashedVal, string salt);

        /// <summary>
        /// Encrypt and Decrypt throw until this method has been called on the same object.
        /// </summary>
        void InitEncrypt(string Vector, string Key);
        string Encrypt(string strData);
        string Decrypt(string strData);
    }
    #endregion
}
