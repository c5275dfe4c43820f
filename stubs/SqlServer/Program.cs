// Stand-in for SQL Server: the server program. A plain working replacement, not Microsoft's code.
// Usage: SqlServer.exe [folder] [port]   (defaults: /var/tmp/selvinix, 1433); each database is <folder>/<name>.db
using System;
using System.Globalization;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : "/var/tmp/selvinix";
            int port = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 1433;
            var server = new TdsServer(folder);
            server.Start(port);
            Console.WriteLine("SQL Server stand-in listening on localhost," + server.Port + " (databases: " + folder + "). Press Enter to stop.");
            // Without a console (started in the background) it runs until it is killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
        }
    }
}
