using CRAWizConnector;
using System.Security.Cryptography;
using System.Text;
using TALLENEX.Wiz.Encryption;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    /// <summary>/ENCRYPTED: the password decrypted by CRAEncryptionHelper through the CryptoAPI stand-in.</summary>
    [Collection("SqlServer")]
    public class EncryptedPasswordTests
    {
        public EncryptedPasswordTests() { StandIn.Reset(); }

        // CryptoAPI's way: RC4 keyed with the MD5 of the key, written as three-digit codes.
        private static string Encrypt(string key, string password)
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(key));
            return RC4.Encode(RC4.Encrypt(hash, Encoding.ASCII.GetBytes(password)));
        }

        private static Updater Update(string encrypted)
        {
            return Updater.Run("/SERVER:" + StandIn.Server, "/DATABASE:General", "/USER:" + StandIn.User, "/PWD:" + encrypted, "/ENCRYPTED:YES", "/SILENT");
        }

        [Fact]
        public void EncryptedPassword_LogsIn()
        {
            UpdateTests.AssertGeneralUpdated(Update(Encrypt("<encryption-key>", StandIn.Password)));
        }

        [Fact]
        public void PasswordEncryptedWithAnotherKey_FailsTheLogin()
        {
            // This key's wrong decryption stays printable ASCII, which Mono's marshalling can hand back.
            string encrypted = Encrypt("another-key-21301", StandIn.Password);
            Updater run = Update(encrypted);
            Assert.Equal(-1, run.ExitCode);
            Assert.Contains("[ERROR!] Login failed for user 'aporuser'.", run.Log);

            // Handed that key after Init, DecryptString derives its session key from it.
            CRAEncryptionHelper helper = new CRAEncryptionHelper();
            helper.Init();
            string key = "another-key-21301";
            Assert.Equal(StandIn.Password, helper.DecryptString(ref encrypted, ref key));
            helper.Release();
        }
    }
}
