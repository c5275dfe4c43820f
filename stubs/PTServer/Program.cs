// Stand-in for the product's sync API server (PT-Server): a plain working replacement.
// Usage: PTServer.exe [port] [data file]   (defaults: 8054, ptserver-data.json beside the program)
using System;
using System.Globalization;
using System.Threading;

namespace PTServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8054;
            string dataFile = args.Length > 1 ? args[1] : ApiServer.DefaultDataFile;
            var server = new ApiServer();
            server.Start(port, dataFile);
            Console.WriteLine("PT-Server stand-in listening on " + server.BaseUrl + " (data: " + dataFile + "). Press Enter to stop.");
            // Without a console (started in the background) it runs until it is killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
        }
    }
}
