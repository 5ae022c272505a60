/*
 * Unit tests run in-process for three encryption layers: SecurityLibrary's salts, hashes and AES,
 * RC4's string helpers, and CRAEncryption's round trip in both of its modes. Each test builds its
 * own objects. Only CRAEncryption carries static state (UseAES), so only that test has to lock and
 * restore it.
 */
using System;
using TALLENEX.CRAWiz.Security;
using TALLENEX.CRAWiz.Security.Interface;
using TALLENEX.Wiz.Encryption;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void SecurityLibrary_HashesAndValidates()
        {
            ISecurityLibrary security = new SecurityLibrary();
            string salt = security.GenerateSalt();
            // A salt decodes from base64 to 24 bytes, and two calls giving different salts shows
            // that a salt is not fixed.
            Assert.Equal(24, Convert.FromBase64String(salt).Length);
            Assert.NotEqual(salt, security.GenerateSalt());
            string hash = security.GenerateHash("P@ssw0rd", salt);
            // For this input the hash decodes to 180 bytes. Validation must then fail on a single
            // changed letter case and on a fresh salt.
            Assert.Equal(180, Convert.FromBase64String(hash).Length);
            Assert.True(security.ValidateHash(hash, "P@ssw0rd", salt));
            Assert.False(security.ValidateHash(hash, "P@ssw0rD", salt));
            Assert.False(security.ValidateHash(hash, "P@ssw0rd", security.GenerateSalt()));
            // An empty password gives an empty string rather than a hash.
            Assert.Equal("", security.GenerateHash("", salt));
        }

        [Fact]
        public void SecurityLibrary_AesRoundTrip()
        {
            ISecurityLibrary security = new SecurityLibrary();
            // InitEncrypt takes a 16-character and a 32-character string, and must come before
            // Encrypt or Decrypt, as the next test shows.
            security.InitEncrypt("0123456789abcdef", "0123456789abcdef0123456789abcdef");
            string encrypted = security.Encrypt("wizpassword");
            Assert.NotEqual("wizpassword", encrypted);
            Assert.Equal("wizpassword", security.Decrypt(encrypted));
            // Input that is not base64 comes out as a plain Exception whose message carries the
            // 'Error decrypting: ' prefix.
            Assert.StartsWith("Error decrypting: ", Assert.Throws<Exception>(() => security.Decrypt("not base64!")).Message);
        }

        [Fact]
        public void SecurityLibrary_RefusesToEncryptBeforeInitEncrypt()
        {
            ISecurityLibrary security = new SecurityLibrary();
            // Both directions refuse with the same message until InitEncrypt has been called.
            Assert.Equal("Encryption is not initialized.", Assert.Throws<Exception>(() => security.Encrypt("x")).Message);
            Assert.Equal("Encryption is not initialized.", Assert.Throws<Exception>(() => security.Decrypt("eA==")).Message);
        }

        [Fact]
        public void RC4_StringFormsRoundTrip()
        {
            string encrypted = RC4.Encrypt("key", "wizpassword");
            // The 11-character password comes out as 22 bytes once the base64 is decoded.
            Assert.Equal(22, Convert.FromBase64String(encrypted).Length);
            Assert.Equal("wizpassword", RC4.Decrypt("key", encrypted));
            Assert.NotEqual("wizpassword", RC4.Decrypt("other", encrypted));
            // Encode writes each byte as three decimal digits, so 65 becomes '065' and 66 becomes
            // '066'.
            Assert.Equal("065066", RC4.Encode(new byte[] { 65, 66 }));
            Assert.Equal("AB", RC4.Decode(RC4.Decode("065066")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CRAEncryption_RoundTrips(bool useAES)
        {
            // UseAES is static, so the lock keeps other holders of the same lock from seeing the
            // flag mid-change, and finally puts it back to false.
            lock (typeof(CRAEncryption))
            {
                CRAEncryption.UseAES = useAES;
                try
                {
                    // Accented letters and the euro sign come back as they went in.
                    foreach (string password in new[] { "wizpassword", "p\u00e4ssw\u00f6rd\u20ac" })
                    {
                        string encrypted = CRAEncryption.Encrypt(password);
                        Assert.NotEqual(password, encrypted);
                        Assert.Equal(password, CRAEncryption.Decrypt(encrypted));
                    }
                }
                finally { CRAEncryption.UseAES = false; }
            }
        }
    }
}
