// Stand-in for SQL Server's SMO Server and Database: the databases are the SQLite files of the connection's folder.
// A plain working replacement, not Microsoft's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        public Server(ServerConnection serverConnection) { ConnectionContext = serverConnection ?? throw new ArgumentNullException(nameof(serverConnection)); }

        public ServerConnection ConnectionContext { get; }

        /// <summary>The databases now in the folder.</summary>
        public DatabaseCollection Databases => new DatabaseCollection(ConnectionContext.DatabaseNames().Select(n => new Database(this, n)).ToList());
    }

    public class Database
    {
        public Database(Server parent, string name) { Parent = parent; Name = name; }

        public Server Parent { get; }

        public string Name { get; }

        public override string ToString() => "[" + Name.Replace("]", "]]") + "]";
    }

    public class DatabaseCollection : IEnumerable<Database>
    {
        readonly List<Database> items;

        internal DatabaseCollection(List<Database> items) { this.items = items; }

        public int Count => items.Count;

        public Database this[int index] => items[index];

        public Database this[string name] => items.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Contains(string name) => this[name] != null;

        public IEnumerator<Database> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
