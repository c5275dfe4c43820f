// Stand-in for SQL Server's SMO ServerConnection: a thin client over System.Data.SqlClient, as SMO is. Scripts are
// split at GO and each batch is sent to the server. A plain working replacement, not Microsoft's code.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        readonly SqlConnection connection = new SqlConnection();

        public ServerConnection() { }

        public ServerConnection(SqlConnection sqlConnection) { connection = sqlConnection; }

        public string ConnectionString
        {
            get { return connection.ConnectionString; }
            set { connection.ConnectionString = value; }
        }

        /// <summary>Runs a T-SQL script, batch by batch (GO separates them). Returns the rows changed.</summary>
        public int ExecuteNonQuery(string sqlCommand)
        {
            int rows = 0;
            Run(connection =>
            {
                foreach (string batch in Regex.Split(sqlCommand ?? "", @"^[ \t]*GO[ \t]*(?:\d+[ \t]*)?\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    if (batch.Trim().Length > 0)
                        using (var command = new SqlCommand(batch, connection))
                            rows += Math.Max(0, command.ExecuteNonQuery());
            });
            return rows;
        }

        /// <summary>Runs an action on the open connection (opened for it, if it was closed).</summary>
        internal void Run(Action<SqlConnection> action)
        {
            bool open = connection.State == ConnectionState.Open;
            if (!open) connection.Open();
            try { action(connection); }
            finally { if (!open) connection.Close(); }
        }
    }
}
