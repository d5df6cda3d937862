// SqlServer: a stand-in for Microsoft SQL Server, used for running and testing this project on Linux,
// where SQL Server cannot be had. It is not SQL Server and does not try to be one in general.
//
// It listens on 127.0.0.1 and speaks enough of TDS 7.4 for System.Data.SqlClient (Mono 6.8) and
// Dapper: PRELOGIN without encryption or MARS, LOGIN7 (any user and password), SQL batches, RPC
// sp_executesql with typed parameters and transaction-manager requests. Each statement runs on
// SQLite (one database file per Initial Catalog, in the data folder) after the T-SQL that the
// project sends has been translated (see Sql.cs and Engine.cs; notes/sql-surface.md lists it).
//
// Usage: dotnet SqlServer.dll <port> <dataFolder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: dotnet SqlServer.dll <port> <dataFolder>");
                return 2;
            }
            string folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(folder);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", databases in " + folder);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, folder).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
