/*
 * Tests that the client's start routine, SynchroniseClientData, fills a newly made client database
 * from the API server and logs a token failure when the password is wrong. Both tests share one
 * SyncEnvironment, but each test gets its own class instance, so the constructor rebuilds the
 * database first. Start writes the settings into a copy of the configuration file and runs the
 * routine in a new application domain that reads that copy. It then returns only the log text
 * written during the run. Count and Column read the client database back so it can be compared
 * with the server's collections.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TelreVo;
using TelreVo.Common;
using TelreVo.DTO;
using Xunit;

namespace Enterprise.Tests
{
    public class SyncStartTests : IClassFixture<SyncEnvironment>
    {
        /// <summary>
        /// Stand-in collections and the client tables they end in, one or more from each group the start receives
        /// (UserGroupPermissions too: the start's page holds them all, as that table keeps only the last page it was sent)
        /// </summary>
        private static readonly Dictionary<string, string> Received = new Dictionary<string, string>
        {
            { "client_info", "ClientDetails" },
            { "department_list", "DepartmentDetails" },
            { "pos_details", "PosDetails" },
            { "pos_modules", "PosModules" },
            { "superadmin_settings", "SASettings" },
            { "payment_types", "PaymentTypes" },
            { "support_contact_details", "SupportContactDetails" },
            { "zipcodes", "ZipCode" },
            { "customers", "Customers" },
            { "pos_permissions", "Permissions" },
            { "pos_user_groups", "UserGroups" },
            { "pos_user_group_permission", "UserGroupPermissions" },
            { "pos_users", "Users" },
            { "categories", "Categories" },
            { "variant_group_values", "VariantGroupValues" },
            { "vat_rates", "VatRate" },
            { "suppliers", "Suppliers" },
            { "supplier_contact_persons", "SupplierContactPersons" },
            { "brands", "Brands" },
            { "product_units", "ProductUnit" },
            { "products", "Products" },
            { "product_stock_info", "ProductStock" },
            { "campaigns", "CampaignDiscount" },
            { "tile_group", "Groups" },
            { "tile_folder", "Folders" },
            { "tiles", "Tiles" },
            { "tile_products", "TileProducts" },
            { "room_list", "Rooms" },
            { "table_list", "Tables" },
            { "parked_order_info", "ServerParkedOrders" },
        };

        private readonly SyncEnvironment env;

        public SyncStartTests(SyncEnvironment env)
        {
            this.env = env;
            // xUnit makes a new instance for every test, so this gives each test a database made
            // from the script with nothing received into it.
            SyncEnvironment.NewDatabase();
        }

        /// <summary>
        /// Runs the start in an application domain of its own, whose configuration file is the test's with the
        /// start's settings written in (Mono reads a domain's configuration once and ignores RefreshSection);
        /// gives what it logged
        /// </summary>
        private string Start(string password)
        {
            // Single throws unless there is exactly one API user; only the password differs
            // between the two tests.
            var user = env.Server.Collection("apiUsers").Single();
            var settings = new Dictionary<string, string>
            {
                { "ApiUrl", env.Url },
                { "ApiUsername", (string)user["username"] },
                { "ApiPassword", password },
                { "PosId", SyncEnvironment.PosId.ToString(CultureInfo.InvariantCulture) },
                { "Limit", "10" },
                { "MaxAttempt", "3" },
                { "AttemptDurationInHours", "1" },
            };
            string configFile = Path.Combine(SyncEnvironment.Folder, "SyncStartTests.config");
            // Overwriting lets a copy left over from an earlier run be replaced instead of making
            // Copy throw.
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, configFile, true);
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configFile }, ConfigurationUserLevel.None);
            foreach (var setting in settings)
            {
                // Remove comes before Add because Add on a key that already exists joins the new
                // value to the old one with a comma.
                config.AppSettings.Settings.Remove(setting.Key);
                config.AppSettings.Settings.Add(setting.Key, setting.Value);
            }
            config.Save(ConfigurationSaveMode.Modified);

            string logFile = Path.Combine(ApplicationVariables.ApplicationPath, @"AppLog\", "AppLog_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            // The log's length before the run is the point from which new text is read; it is 0
            // when the file does not exist yet.
            long logged = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;

            // The new domain shares the test folder as its base, so it loads the same assemblies
            // but reads only the copied configuration.
            var domain = AppDomain.CreateDomain("SyncStart", null, new AppDomainSetup { ApplicationBase = SyncEnvironment.Folder, ConfigurationFile = configFile });
            try
            {
                // The callback is static, so the delegate carries no test instance into the other
                // domain.
                domain.DoCallBack(SynchroniseClientData);
            }
            finally
            {
                // Unloading and deleting in finally clean up even when the start throws.
                AppDomain.Unload(domain);
                File.Delete(configFile);
            }

            if (!File.Exists(logFile))
                return "";
            // Sharing read and write access lets the file be opened even if the logger still holds
            // it open.
            using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                // If the file was 500 bytes before the run, reading starts at byte 500, so earlier
                // entries from the same day are skipped.
                stream.Seek(logged, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }

        private static void SynchroniseClientData()
        {
            new TelreVoClass().SynchroniseClientData();
        }

        /// <summary>
        /// The table name is put into the SQL unescaped, so it must only ever come from the
        /// Received values.
        /// </summary>
        private static long Count(string table)
        {
            using (var db = new BaseDA())
                return db.PTDB.Database.SqlQuery<long>("SELECT COUNT(*) FROM [" + table + "]").Single();
        }

        private static List<T> Column<T>(string sql)
        {
            // The values are sorted so they compare equal to the server values sorted the same
            // way, whatever the row order.
            using (var db = new BaseDA())
                return db.PTDB.Database.SqlQuery<T>(sql).OrderBy(v => v).ToList();
        }

        [Fact]
        public void StartReceivesEveryCollectionAndWhatChangedSinceTheLastSyncAndLogsNothing()
        {
            // a sync yesterday morning left the tile screens, the floor plan, the permissions and the log's sync date;
            // since then a tile was renamed, a table renumbered, a table added and a permission changed, and the day was logged
            // (one start a test run: Mono cannot run Entity Framework in a second application domain once one is unloaded)
            const string H = SyncEnvironment.Header, P = SyncEnvironment.Prefix;
            // These receives fill the client tables the way an earlier sync would, before any
            // server rows change.
            Assert.True(env.Sync.ReceiveTileGroupList(10, env.Token, env.Url, H, P, false, true).Status);
            Assert.True(env.Sync.ReceiveRoomList(10, env.Token, env.Url, H, P, false, true).Status);
            Assert.True(env.Sync.ReceiveUserGroupPermissionsList(10, env.Token, env.Url, H, P).Status);
            var yesterday = DateTime.Today.AddDays(-1);
            Assert.True(env.Sync.SendClientAppLog(SyncEnvironment.PosId, yesterday.AddHours(8), new PosClientDetailVM(), env.Token, env.Url, H, P).Status);
            // The rows are the server's live arrays, so these edits change what the API returns
            // during the start.
            var tile = env.Rows("tiles")[0];
            tile["tileName"] = "Tea";
            var tables = env.Rows("table_list");
            tables[0]["tableNumber"] = 7;
            // The new table copies the third table, with id 4 so that it counts as a separate row.
            var table = tables[2].DeepClone();
            table["tableId"] = 4;
            tables.Add(table);
            var permission = env.Rows("pos_user_group_permission")[3];
            permission["permission_id"] = 2;
            foreach (var row in new[] { tile, tables[0], table, permission })
                row["_updatedAt"] = SyncEnvironment.Now;
            string logFile = Path.Combine(ApplicationVariables.ApplicationPath, @"AppLog\", "AppLog_" + yesterday.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            // A new Guid makes the text unique, so the check on error_logs matches only this
            // file's contents.
            string logText = " :: Information : " + Guid.NewGuid();
            Directory.CreateDirectory(Path.GetDirectoryName(logFile));
            File.WriteAllText(logFile, logText);

            string log;
            try
            {
                log = Start((string)env.Server.Collection("apiUsers").Single()["password"]);
            }
            finally
            {
                // The back-dated log file is removed even if the start fails, so later runs never
                // see it.
                File.Delete(logFile);
            }

            Assert.Equal("", log);
            // For each collection the server's row count must equal the client table's count; the
            // table name is the failure message.
            Assert.All(Received, r => Assert.True(env.Server.Collection(r.Key).Count == Count(r.Value), r.Value));
            // The renamed tile and the renumbered table show that rows changed since the earlier
            // sync were received.
            Assert.Equal(env.Server.Collection("tiles").Select(t => (string)t["tileName"]).OrderBy(n => n), Column<string>("SELECT [TileName] FROM [Tiles]"));
            Assert.Equal(env.Server.Collection("table_list").Select(t => (int)t["tableNumber"]).OrderBy(n => n), Column<int>("SELECT [TableNumber] FROM [Tables]"));
            // The server keeps each uploaded log as base64; decoding one back to logText proves
            // yesterday's file was sent.
            Assert.Contains(env.Server.Collection("error_logs"), l => Encoding.UTF8.GetString(Convert.FromBase64String((string)l["posErrorLogData"])) == logText);
        }

        [Fact]
        public void StartWithAWrongPasswordLogsTheTokenFailureAndSavesNothing()
        {
            string log = Start("wrong password");

            // The log must name the routine and say that no access token was received.
            Assert.Contains("SynchroniseClientData", log);
            Assert.Contains("Access token not received", log);
            Assert.Equal(0, ReceiveJobTests.SavedRows());
        }
    }
}
