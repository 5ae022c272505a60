using CRAWizConnector;
using TALLENEX.Wiz.Encryption;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    /// <summary>The CRA profile: /SERVER alone, the login read from objectstore.</summary>
    [Collection("SqlServer")]
    public class CraProfileTests
    {
        // The login CRAConnection makes to objectstore when it finds no CRAWiz.ini.
        private static readonly string ObjectStore = StandIn.ConnectionString("objectstore", "crawiz", "PASSWORD_PLACEHOLDER");

        public CraProfileTests() { StandIn.Reset(); }

        [Fact]
        public void ServerAlone_UpdatesGeneralWithTheLoginFromTheProcedure()
        {
            UpdateTests.AssertGeneralUpdated(Updater.Run("/SERVER:" + StandIn.Server, "/SILENT"));
        }

        [Fact]
        public void WithoutTheProcedure_TheLoginComesFromProperties()
        {
            StandIn.Execute(ObjectStore, "DROP PROCEDURE wiz_util_GetPostLogIn");
            // With the procedure gone, GetWizUserName still finds wizuser in objectstore.
            Assert.Equal("wizuser", new Configuration().GetWizUserName(ObjectStore));
            UpdateTests.AssertGeneralUpdated(Updater.Run("/SERVER:" + StandIn.Server, "/SILENT"));
        }

        [Fact]
        public void GetWizPassword_FallsBackToRC4ForAPasswordStoredTheOlderWay()
        {
            // The lock on CRAEncryption's type serializes tests that change the static UseAES
            // flag. With the flag false, Encrypt gives the RC4 form of 24 digits.
            lock (typeof(CRAEncryption))
            {
                CRAEncryption.UseAES = false;
                string rc4 = CRAEncryption.Encrypt("WizPass1");
                Assert.Matches("^[0-9]{24}$", rc4);
                StandIn.Execute(ObjectStore, "UPDATE Properties SET Value = '" + rc4 + "' WHERE Property = 'password'");
                Assert.Equal("WizPass1", new Configuration().GetWizPassword(ObjectStore));
                // Decrypting the older form must leave UseAES as it was, false.
                Assert.False(CRAEncryption.UseAES);
            }
        }
    }
}
