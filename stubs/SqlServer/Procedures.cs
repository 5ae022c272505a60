// Stand-in for Microsoft SQL Server: stored procedures, called by EXEC or as RPC requests.
namespace SqlServerStandIn;

public partial class Session
{
    private void Rpc(byte[] data, TokenWriter w)
    {
        Fail(w, 50000, "RPC requests are not supported.", false);
    }

    private bool CallProcedure(string name, List<string> args, TokenWriter w, ushort status)
    {
        Fail(w, 2812, "Could not find stored procedure '" + name + "'.", false);
        return false;
    }
}
