// Stand-in for Microsoft SQL Server: Windows login (integrated security). LOGIN7's SSPI data and
// the SSPI messages that follow are handed to .NET's NegotiateAuthentication acting as the server,
// with the keytab named by KRB5_KTNAME; the session then works as the PostgreSQL role of the
// principal's user name, reached over PostgreSQL's local socket (see stubs/Kerberos/setup.sh).
using System.Net.Security;

namespace SqlServerStandIn;

public partial class Session
{
    private static readonly string PgSocket = Environment.GetEnvironmentVariable("PGSOCKET") ?? "/var/run/postgresql";

    /// <summary>Runs the SSPI exchange; false, with the login failure written, when it does not complete.</summary>
    private bool Authenticate(byte[] login, TokenWriter w)
    {
        int offset = BitConverter.ToUInt16(login, 78), length = BitConverter.ToUInt16(login, 80);
        if (length == 0xFFFF) length = BitConverter.ToInt32(login, 90);
        byte[] token = login.AsSpan(offset, length).ToArray();
        using NegotiateAuthentication auth = new NegotiateAuthentication(new NegotiateAuthenticationServerOptions());
        while (true)
        {
            byte[] reply = auth.GetOutgoingBlob(token, out NegotiateAuthenticationStatusCode status);
            if (status == NegotiateAuthenticationStatusCode.Completed) break;
            if (status != NegotiateAuthenticationStatusCode.ContinueNeeded)
            {
                w.Error(18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication. (" + status + ")");
                w.Done(TokenWriter.DONE, TokenWriter.DONE_ERROR, null);
                return false;
            }
            TokenWriter sspi = new TokenWriter();
            sspi.Byte(0xED);
            sspi.UInt16((ushort)reply.Length);
            sspi.Bytes(reply);
            _tds.Write(0x04, sspi.ToArray());
            (byte type, _, byte[] next) = _tds.Read();
            if (type != 0x11 || next == null) throw new IOException("The SSPI exchange was broken off.");
            token = next;
        }
        // user@REALM or DOMAIN\\user: the user name is the role.
        string name = auth.RemoteIdentity.Name;
        _user = name.Split('@')[0].Split('\\').Last();
        _password = null;
        return true;
    }
}
