// Stand-in for Microsoft SQL Server, which can't be had on these machines: a small TDS 7.4 server
// for System.Data.SqlClient that keeps its data in SQLite. It is not SQL Server; it takes only the
// T-SQL that the project's schema and code send.
// Usage: SqlServer <port> <SQLite database file> <schema file>
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: SqlServer <port> <SQLite database file> <schema file>");
            return 2;
        }
        var engine = new Engine(args[1]);
        engine.EnsureSchema(args[2]);

        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0] + ", data in " + args[1]);
        int spid = 50;
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            var session = new TdsSession(client, engine.OpenSession(), ++spid);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }
}
