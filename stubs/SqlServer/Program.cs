// Stand-in for Microsoft SQL Server: a small TDS server on 127.0.0.1 that hands every statement
// to PostgreSQL. Usage: SqlServer PORT. PostgreSQL is reached at PGHOST/PGPORT (127.0.0.1:5432).
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        string pgHost = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1";
        int pgPort = int.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432");
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Task.Run(() => new Session(client, pgHost, pgPort).Run());
        }
    }
}
