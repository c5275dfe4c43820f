// Stand-in for SQL Server: one client session of the server. Each database is a SQLite file <folder>/<name>.db;
// USE, CREATE DATABASE and DROP DATABASE act on the files, sys.databases is read from the folder, and every other
// statement runs translated to SQLite on the session's database. A plain working replacement, not Microsoft's code.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServer
{
    /// <summary>What one statement gives: the rows it read (Columns null when it reads none) and the rows it counts.</summary>
    public sealed class Result
    {
        public string[] Columns;
        public List<object[]> Rows = new List<object[]>();
        public int Count;
    }

    public sealed class Session
    {
        const RegexOptions Ics = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        const string Name = @"(\[(?:[^\]]|\]\])+\]|[^\s,;()]+)";

        readonly string folder;
        readonly string login;
        string current;
        SQLiteConnection connection;
        SQLiteTransaction transaction;

        /// <summary>A session on the databases of a folder, in the database of the login (null or master: none).</summary>
        public Session(string folder, string database)
        {
            this.folder = Path.GetFullPath(folder);
            login = string.Equals(database, "master", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(database) ? null : database;
            Reset();
        }

        /// <summary>Back to the database of the login, as a connection taken again from the client's pool is.</summary>
        public void Reset()
        {
            if (login != null && !File.Exists(DatabaseFile(login))) throw new InvalidOperationException("Cannot open database \"" + login + "\" requested by the login. The login failed.");
            current = login;
        }

        /// <summary>The file of a database in the folder.</summary>
        string DatabaseFile(string database)
        {
            if (string.IsNullOrWhiteSpace(database) || database.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || database.StartsWith("."))
                throw new ArgumentException("Invalid database name '" + database + "'.");
            return Path.Combine(folder, database + ".db");
        }

        /// <summary>Runs a batch, its statements in one transaction, with the parameters of sp_executesql; gives each statement's result.</summary>
        public List<Result> Run(string batch, IDictionary<string, object> parameters)
        {
            var results = new List<Result>();
            try
            {
                // Procedures, functions and triggers: SQLite has none (the client does that work itself).
                if (Regex.IsMatch(batch, @"^\s*(CREATE|ALTER)\s+(OR\s+ALTER\s+)?(PROC|PROCEDURE|FUNCTION|TRIGGER|TYPE)\b", Ics)) return results;
                // SQL Server in autocommit mode commits each statement on its own. Here a batch
                // commits only at its end, or when a USE switches database or a DROP closes the
                // one in use, so a failure also undoes the earlier statements since that point.
                foreach (string statement in TSql.Statements(batch))
                    results.Add(Execute(statement, parameters));
                Close();
            }
            finally
            {
                // a failed batch: its uncommitted changes go with the connection
                transaction = null;
                connection?.Dispose();
                connection = null;
            }
            return results;
        }

        Result Execute(string statement, IDictionary<string, object> parameters)
        {
            Match m;
            if ((m = Regex.Match(statement, @"^USE\s+" + Name + @"$", Ics)).Success)
            {
                string name = TSql.Unquote(m.Groups[1].Value);
                if (string.Equals(name, "master", StringComparison.OrdinalIgnoreCase)) name = null;
                else if (!File.Exists(DatabaseFile(name))) throw new InvalidOperationException("Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
                if (!string.Equals(name, current, StringComparison.OrdinalIgnoreCase)) Close();
                current = name;
                return new Result();
            }
            if ((m = Regex.Match(statement, @"^IF\s+(NOT\s+)?EXISTS\s*\(\s*SELECT\s.*?\bFROM\s+(master\.)?sys\.databases\s+WHERE\s+\[?name\]?\s*=\s*N?'((?:[^']|'')*)'\s*\)\s*(.+)$", Ics)).Success)
            {
                bool exists = File.Exists(DatabaseFile(m.Groups[3].Value.Replace("''", "'")));
                return exists != m.Groups[1].Success ? Execute(m.Groups[4].Value, parameters) : new Result();
            }
            // This stub throws on any other IF, where SQL Server would run it.
            if (Regex.IsMatch(statement, @"^IF\b", Ics)) throw new NotSupportedException("IF statement: " + statement);
            if ((m = Regex.Match(statement, @"^CREATE\s+DATABASE\s+" + Name, Ics)).Success)
            {
                string name = TSql.Unquote(m.Groups[1].Value), file = DatabaseFile(name);
                if (File.Exists(file)) throw new InvalidOperationException("Database '" + name + "' already exists. Choose a different database name.");
                Directory.CreateDirectory(folder);
                // A new database here is an empty file with no objects, unlike SQL Server, which
                // copies its model database into it.
                File.WriteAllBytes(file, new byte[0]);
                return new Result();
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
                    // Here the database in use is closed and dropped, where SQL Server refuses to
                    // drop a database that is in use.
                    if (string.Equals(name, current, StringComparison.OrdinalIgnoreCase)) Close();
                    SQLiteConnection.ClearAllPools();
                    foreach (string f in new[] { file, file + "-journal", file + "-wal", file + "-shm" }) File.Delete(f);
                }
                return new Result();
            }
            if ((m = Regex.Match(statement, @"^ALTER\s+TABLE\s+" + Name + @"\s+ADD\s+(CONSTRAINT\s+" + Name + @"\s+)?DEFAULT\s+(.+?)\s+FOR\s+" + Name + "$", Ics)).Success)
            {
                Open(false);
                AddDefault(connection, TSql.Unquote(Regex.Replace(m.Groups[1].Value, @"^(\[dbo\]|dbo)\.", "", RegexOptions.IgnoreCase)), m.Groups[4].Value, TSql.Unquote(m.Groups[5].Value));
                return new Result();
            }
            string sql = TSql.ToSqlite(Regex.Replace(statement, @"\bmaster\s*\.\s*(?=sys\s*\.)", "", Ics));
            if (sql == null) return new Result();
            bool catalog = Regex.IsMatch(sql, @"\bsys\s*\.\s*databases\b", Ics);
            Open(catalog);
            if (catalog) FillCatalog();
            using (var command = new SQLiteCommand(sql, connection, transaction))
            {
                foreach (var parameter in parameters ?? new Dictionary<string, object>())
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                using (var reader = command.ExecuteReader())
                {
                    var result = new Result { Count = Math.Max(0, reader.RecordsAffected) };
                    if (reader.FieldCount == 0) return result;
                    result.Columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        result.Rows.Add(row);
                    }
                    result.Count = result.Rows.Count;
                    return result;
                }
            }
        }

        // The session's database (master: one in memory, for the catalog), with the catalog attached as "sys".
        void Open(bool catalog)
        {
            // With no USE, statements other than catalog reads fail here, unlike SQL Server, where
            // they run in master.
            if (current == null && !catalog) throw new InvalidOperationException("No database is in use: the script needs USE [database] before its statements.");
            if (connection == null)
            {
                string file = current == null ? ":memory:" : DatabaseFile(current);
                if (current != null && !File.Exists(file)) throw new InvalidOperationException("Database '" + current + "' does not exist.");
                connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file, FailIfMissing = true }.ConnectionString);
                connection.Open();
                using (var command = new SQLiteCommand("ATTACH DATABASE ':memory:' AS sys; CREATE TABLE sys.databases (name text COLLATE NOCASE, database_id int)", connection))
                    command.ExecuteNonQuery();
            }
            if (transaction == null) transaction = connection.BeginTransaction();
        }

        // sys.databases: the folder's files, with ids from 5 on as SQL Server gives its user databases.
        void FillCatalog()
        {
            // Only the folder's files are listed, numbered from 5, while SQL Server also lists its
            // system databases such as master and tempdb.
            string[] names = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray()
                : new string[0];
            using (var command = new SQLiteCommand("DELETE FROM sys.databases", connection, transaction))
            {
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO sys.databases VALUES (@name, @id)";
                for (int i = 0; i < names.Length; i++)
                {
                    command.Parameters.AddWithValue("@name", names[i]);
                    command.Parameters.AddWithValue("@id", 5 + i);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }
            }
        }

        void Close()
        {
            transaction?.Commit();
            transaction = null;
            connection?.Dispose();
            connection = null;
        }

        // SQLite cannot add a default to an existing column; the stored table definition gets it instead
        // (a change SQLite documents as safe through writable_schema).
        static void AddDefault(SQLiteConnection connection, string table, string value, string column)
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
        }
    }
}
