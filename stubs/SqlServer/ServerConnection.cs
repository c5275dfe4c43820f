// Stand-in for SQL Server's SMO ServerConnection: "Data Source" is a folder, each database is a SQLite file
// <folder>/<name>.db, and scripts are run batch by batch after translation to SQLite.
// A plain working replacement, not Microsoft's code.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SqlServer;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        const RegexOptions Ics = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        const string Name = @"(\[(?:[^\]]|\]\])+\]|[^\s,;()]+)";

        public ServerConnection() { }

        public ServerConnection(SqlConnection sqlConnection) { ConnectionString = sqlConnection.ConnectionString; }

        public string ConnectionString { get; set; }

        /// <summary>The folder that holds the database files (the connection string's Data Source).</summary>
        public string Folder
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString ?? "" };
                object source = null;
                foreach (string key in new[] { "Data Source", "Server", "Address", "Addr", "Network Address" })
                    if (builder.TryGetValue(key, out source)) break;
                if (string.IsNullOrWhiteSpace(source as string)) throw new InvalidOperationException("The connection string has no Data Source folder.");
                return Path.GetFullPath((string)source);
            }
        }

        /// <summary>The file of a database in the folder.</summary>
        public string DatabaseFile(string database)
        {
            if (string.IsNullOrWhiteSpace(database) || database.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || database.StartsWith("."))
                throw new ArgumentException("Invalid database name '" + database + "'.");
            return Path.Combine(Folder, database + ".db");
        }

        /// <summary>Runs a T-SQL script: GO separates batches; USE, CREATE DATABASE and DROP DATABASE act on the files,
        /// every other statement runs (translated) on the current database. Returns the rows changed.</summary>
        public int ExecuteNonQuery(string sqlCommand)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString ?? "" };
            object catalog;
            string current = builder.TryGetValue("Initial Catalog", out catalog) || builder.TryGetValue("Database", out catalog) ? catalog as string : null;
            if (string.Equals(current, "master", StringComparison.OrdinalIgnoreCase)) current = null;
            int rows = 0;
            SQLiteConnection connection = null;
            try
            {
                foreach (string batch in Regex.Split(sqlCommand ?? "", @"^[ \t]*GO[ \t]*(?:\d+[ \t]*)?\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    // Procedures, functions and triggers: SQLite has none (the client does that work itself).
                    if (Regex.IsMatch(batch, @"^\s*(CREATE|ALTER)\s+(OR\s+ALTER\s+)?(PROC|PROCEDURE|FUNCTION|TRIGGER|TYPE)\b", Ics)) continue;
                    SQLiteTransaction transaction = null;
                    foreach (string statement in TSql.Statements(batch))
                        rows += Execute(statement, ref current, ref connection, ref transaction);
                    transaction?.Commit();
                }
            }
            finally { connection?.Dispose(); }
            return rows;
        }

        int Execute(string statement, ref string current, ref SQLiteConnection connection, ref SQLiteTransaction transaction)
        {
            Match m;
            if ((m = Regex.Match(statement, @"^USE\s+" + Name + @"$", Ics)).Success)
            {
                string name = TSql.Unquote(m.Groups[1].Value);
                if (string.Equals(name, "master", StringComparison.OrdinalIgnoreCase)) name = null;
                else if (!File.Exists(DatabaseFile(name))) throw new InvalidOperationException("Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
                if (!string.Equals(name, current, StringComparison.OrdinalIgnoreCase)) Close(ref connection, ref transaction);
                current = name;
                return 0;
            }
            if ((m = Regex.Match(statement, @"^IF\s+(NOT\s+)?EXISTS\s*\(\s*SELECT\s.*?\bFROM\s+(master\.)?sys\.databases\s+WHERE\s+\[?name\]?\s*=\s*N?'((?:[^']|'')*)'\s*\)\s*(.+)$", Ics)).Success)
            {
                bool exists = File.Exists(DatabaseFile(m.Groups[3].Value.Replace("''", "'")));
                return exists != m.Groups[1].Success ? Execute(m.Groups[4].Value, ref current, ref connection, ref transaction) : 0;
            }
            if (Regex.IsMatch(statement, @"^IF\b", Ics)) throw new NotSupportedException("IF statement: " + statement);
            if ((m = Regex.Match(statement, @"^CREATE\s+DATABASE\s+" + Name, Ics)).Success)
            {
                string name = TSql.Unquote(m.Groups[1].Value), file = DatabaseFile(name);
                if (File.Exists(file)) throw new InvalidOperationException("Database '" + name + "' already exists. Choose a different database name.");
                Directory.CreateDirectory(Folder);
                File.WriteAllBytes(file, new byte[0]);
                return 0;
            }
            if ((m = Regex.Match(statement, @"^DROP\s+DATABASE\s+(IF\s+EXISTS\s+)?(.+)$", Ics)).Success)
            {
                foreach (string part in m.Groups[2].Value.Split(','))
                {
                    string name = TSql.Unquote(part), file = DatabaseFile(name);
                    if (!File.Exists(file))
                    {
                        if (m.Groups[1].Success) continue;
                        throw new InvalidOperationException("Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
                    }
                    if (string.Equals(name, current, StringComparison.OrdinalIgnoreCase)) Close(ref connection, ref transaction);
                    SQLiteConnection.ClearAllPools();
                    foreach (string f in new[] { file, file + "-journal", file + "-wal", file + "-shm" }) File.Delete(f);
                }
                return 0;
            }
            if ((m = Regex.Match(statement, @"^ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+(CONSTRAINT\s+" + Name + @"\s+)?DEFAULT\s+(.+?)\s+FOR\s+" + Name + "$", Ics)).Success)
            {
                Open(current, ref connection, ref transaction);
                return AddDefault(connection, TSql.Unquote(Regex.Replace(m.Groups[1].Value, @"^(\[dbo\]|dbo)\.", "", RegexOptions.IgnoreCase)), m.Groups[4].Value, TSql.Unquote(m.Groups[5].Value));
            }
            string sql = TSql.ToSqlite(statement);
            if (sql == null) return 0;
            Open(current, ref connection, ref transaction);
            using (var command = new SQLiteCommand(sql, connection, transaction)) return Math.Max(0, command.ExecuteNonQuery());
        }

        void Open(string current, ref SQLiteConnection connection, ref SQLiteTransaction transaction)
        {
            if (current == null) throw new InvalidOperationException("No database is in use: the script needs USE [database] before its statements.");
            if (connection == null)
            {
                string file = DatabaseFile(current);
                if (!File.Exists(file)) throw new InvalidOperationException("Database '" + current + "' does not exist.");
                connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file, FailIfMissing = true }.ConnectionString);
                connection.Open();
            }
            if (transaction == null) transaction = connection.BeginTransaction();
        }

        static void Close(ref SQLiteConnection connection, ref SQLiteTransaction transaction)
        {
            transaction?.Commit();
            transaction = null;
            connection?.Dispose();
            connection = null;
        }

        // SQLite cannot add a default to an existing column; the stored table definition gets it instead
        // (a change SQLite documents as safe through writable_schema).
        static int AddDefault(SQLiteConnection connection, string table, string value, string column)
        {
            string create;
            using (var command = new SQLiteCommand("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @t COLLATE NOCASE", connection))
            {
                command.Parameters.AddWithValue("@t", table);
                create = command.ExecuteScalar() as string ?? throw new InvalidOperationException("Cannot find the object \"" + table + "\".");
            }
            string expression = Regex.Replace(TSql.ToSqlite("SELECT " + value).Substring(7), @"^\(\((.*)\)\)$", "($1)", RegexOptions.Singleline);
            if (!expression.StartsWith("(")) expression = "(" + expression + ")";
            var line = new Regex(@"^(\s*(\[" + Regex.Escape(column) + @"\]|" + Regex.Escape(column) + @")\s[^\n]*?)(,?)\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (!line.IsMatch(create)) throw new InvalidOperationException("Invalid column name '" + column + "'.");
            string changed = line.Replace(create, mm => mm.Groups[1].Value + " DEFAULT " + expression + mm.Groups[3].Value, 1);
            using (var command = new SQLiteCommand("PRAGMA writable_schema = ON; UPDATE sqlite_master SET sql = @sql WHERE type = 'table' AND name = @t COLLATE NOCASE; PRAGMA writable_schema = OFF;", connection))
            {
                command.Parameters.AddWithValue("@sql", changed);
                command.Parameters.AddWithValue("@t", table);
                command.ExecuteNonQuery();
            }
            using (var command = new SQLiteCommand("PRAGMA schema_version", connection))
            {
                long version = Convert.ToInt64(command.ExecuteScalar());
                command.CommandText = "PRAGMA schema_version = " + (version + 1);
                command.ExecuteNonQuery();
            }
            return 0;
        }

        /// <summary>The names of the databases in the folder.</summary>
        internal IEnumerable<string> DatabaseNames()
        {
            string folder = Folder;
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList()
                : new List<string>();
        }
    }
}
