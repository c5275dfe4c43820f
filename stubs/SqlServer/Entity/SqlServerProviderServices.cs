// Stand-in for SQL Server under Entity Framework 6: the model keeps SQL Server's provider manifest, EF's own
// SQL Server provider writes the T-SQL, and the command runs translated on a SQLite file.
// A plain working replacement, not Microsoft's code.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SqlServer.Entity
{
    public sealed class SqlServerProviderServices : DbProviderServices
    {
        public static readonly SqlServerProviderServices Instance = new SqlServerProviderServices();

        /// <summary>
        /// The token is fixed at "2008" in this stub, while EF's SqlProviderServices works it out
        /// from the version of the server it connects to.
        /// </summary>
        const string ManifestToken = "2008";
        static readonly SQLiteTypeCallbacks TimeCallbacks = SQLiteTypeCallbacks.Create(null, ReadTime, null, null);

        SqlServerProviderServices()
        {
            SQLiteConnection.Changed += OnConnectionChanged;
        }

        protected override string GetDbProviderManifestToken(DbConnection connection) => ManifestToken;

        /// <summary>
        /// This stub ignores the manifestToken argument, while EF's provider builds the manifest
        /// for the token it is given.
        /// </summary>
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => SqlProviderServices.Instance.GetProviderManifest(ManifestToken);

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommand source = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var command = new SQLiteCommand(string.Join(";\n", TSql.Statements(source.CommandText).Select(TSql.ToSqlite).Where(s => s != null))) { CommandType = source.CommandType };
            foreach (DbParameter p in source.Parameters)
            {
                var parameter = new SQLiteParameter(p.ParameterName, Store(p.DbType)) { Direction = p.Direction, IsNullable = p.IsNullable };
                SetValue(parameter, p.Value);
                command.Parameters.Add(parameter);
            }
            return CreateCommandDefinition(command);
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value) => SetValue(parameter, value);

        /// <summary>
        /// Here a database exists when its SQLite file does; EF's SQL Server provider asks the
        /// server instead.
        /// </summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            string file = new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource;
            return !string.IsNullOrEmpty(file) && File.Exists(file);
        }

        // Values are stored the way the database script writes them: dates, times and guids as text.
        static void SetValue(DbParameter parameter, object value)
        {
            // Unlike SQL Server's native types, dates, times and guids are stored as text here,
            // and a DateTimeOffset is turned into local time, so its offset is lost.
            if (value is DateTime) value = TSql.Date((DateTime)value);
            else if (value is DateTimeOffset) value = TSql.Date(((DateTimeOffset)value).LocalDateTime);
            else if (value is TimeSpan) value = ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
            else if (value is Guid) value = value.ToString();
            if (value is string) parameter.DbType = DbType.String;
            parameter.Value = value ?? DBNull.Value;
        }

        static DbType Store(DbType type)
        {
            switch (type)
            {
                case DbType.DateTime: case DbType.DateTime2: case DbType.DateTimeOffset: case DbType.Date: case DbType.Time: case DbType.Guid: return DbType.String;
                case DbType.AnsiString: case DbType.AnsiStringFixedLength: case DbType.StringFixedLength: return DbType.String;
                default: return type;
            }
        }

        // SQLite has no time type: a "time" column holds text and is read back as a TimeSpan.
        static void OnConnectionChanged(object sender, ConnectionEventArgs e)
        {
            var connection = sender as SQLiteConnection;
            if (connection == null || (e.EventType != SQLiteConnectionEventType.Opened && e.EventType != SQLiteConnectionEventType.OpenedFromPool)) return;
            connection.Flags |= SQLiteConnectionFlags.UseConnectionReadValueCallbacks;
            connection.SetTypeCallbacks("time", TimeCallbacks);
        }

        static void ReadTime(SQLiteConvert convert, SQLiteDataReader reader, SQLiteConnectionFlags flags, SQLiteReadEventArgs eventArgs,
            string typeName, int index, object userData, out bool complete)
        {
            complete = false;
            var args = eventArgs as SQLiteReadValueEventArgs;
            if (args == null || args.MethodName != "GetValue" || reader.IsDBNull(index)) return;
            string text = reader.GetString(index);
            TimeSpan time;
            DateTime date;
            if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out time)) args.Value.Value = time;
            else if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) args.Value.Value = date.TimeOfDay;
            else return;
            complete = true;
        }
    }
}
