// Stand-in for SQL Server's SMO Server and Database: the databases the server lists in sys.databases.
// A plain working replacement, not Microsoft's code.
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        readonly ServerConnection connection;

        public Server(ServerConnection serverConnection) { connection = serverConnection; }

        /// <summary>The databases now on the server.</summary>
        public IEnumerable<Database> Databases
        {
            get
            {
                var databases = new List<Database>();
                connection.Run(sqlConnection =>
                {
                    using (var command = new SqlCommand("SELECT name FROM sys.databases", sqlConnection))
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            databases.Add(new Database { Name = reader.GetString(0) });
                });
                return databases;
            }
        }
    }

    public class Database
    {
        public string Name { get; set; }
    }
}
