using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.SqlServer.Management.Common;
using Newtonsoft.Json.Linq;
using PTServer;
using SqlServer;
using TelreVo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>
    /// What the sync client meets at a till: a fresh client database made from PTDatabase.sql through the
    /// SQL Server stand-in, and the API stand-in on a free port, signed in to.
    /// </summary>
    public class SyncEnvironment : IDisposable
    {
        /// <summary>
        /// The SQL Server stand-in on a free port, its databases in the test's folder (where PTEntities points)
        /// </summary>
        private static readonly TdsServer SqlServer = StartSqlServer(Folder);

        public const string Header = "Authorization";
        public const string Prefix = "Bearer";
        public const int PosId = 1;

        public readonly ApiServer Server = new ApiServer();
        public readonly TelreVoClass Sync = new TelreVoClass();
        public readonly string Token;

        public SyncEnvironment()
        {
            // Server must be started before the token request, because Url is read from
            // Server.BaseUrl.
            Server.Start(FreePort(), Path.Combine(Folder, "ptserver-data.json"));
            // One token per fixture, reused by every test that shares this environment.
            Token = Sync.ReceiveAccessToken("apiuser", "apipass", Url);
            NewDatabase();
        }

        public string Url { get { return Server.BaseUrl; } }

        public static string Folder { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        /// <summary>
        /// The stand-in's own rows of a collection (Collection gives a copy), for a test to change the server's data;
        /// a row stamped "_updatedAt" = Now counts as changed now
        /// </summary>
        public JArray Rows(string collection)
        {
            // Reaches the private field by reflection, so edits land in the rows the server
            // answers from. An unknown collection name throws KeyNotFoundException.
            return ((Dictionary<string, JArray>)typeof(ApiServer).GetField("_collections", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server))[collection];
        }

        /// <summary>
        /// Uses the server's own format and the invariant culture, so the stamp reads the same on
        /// any machine culture.
        /// </summary>
        public static string Now { get { return DateTime.Now.ToString(ApiServer.DateFormat, CultureInfo.InvariantCulture); } }

        /// <summary>
        /// Drops the client database and makes it anew, as GarveRex's "Create Database(s)" does
        /// </summary>
        public static void NewDatabase()
        {
            var connection = new ServerConnection { ConnectionString = ConnectionString(SqlServer) };
            // Switches to master first so the connection is not using the database it drops. The
            // GO separators split the text into batches for ServerConnection.
            connection.ExecuteNonQuery("USE [master]\r\nGO\r\nIF EXISTS ( SELECT [name] FROM sys.databases WHERE [name] = 'SelviNix' )\r\nDROP DATABASE [SelviNix]\r\nGO");
            // Runs only after the drop, since the script makes the database anew.
            connection.ExecuteNonQuery(File.ReadAllText(Path.Combine(Folder, "PTDatabase.sql")));
        }

        public static TdsServer StartSqlServer(string folder)
        {
            var server = new TdsServer(folder);
            // Port 0 lets the system choose a port; ConnectionString reads the chosen one from
            // Port.
            server.Start(0);
            return server;
        }

        /// <summary>
        /// A SQL login to the server's master database, as GarveRex's settings make it
        /// </summary>
        public static string ConnectionString(TdsServer server)
        {
            return "Data Source=localhost," + server.Port + ";Initial Catalog=master;User id=sa;Password=sa;";
        }

        private static int FreePort()
        {
            // Binding port 0 on loopback makes the system hand out an unused port, which is then
            // released for ApiServer to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Only the API server is stopped here; the static SQL server is shared by every
            // fixture in the run.
            Server.Stop();
        }
    }
}
