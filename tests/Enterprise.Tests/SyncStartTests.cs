using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using TelreVo;
using TelreVo.Common;
using Xunit;

namespace Enterprise.Tests
{
    public class SyncStartTests : IClassFixture<SyncEnvironment>
    {
        /// <summary>
        /// Stand-in collections and the client tables they end in, one or more from each group the start receives
        /// (not UserGroupPermissions: that table keeps only the last page it was sent)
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
            SyncEnvironment.NewDatabase();
        }

        /// <summary>
        /// Runs the start in an application domain of its own, whose configuration file is the test's with the
        /// start's settings written in (Mono reads a domain's configuration once and ignores RefreshSection);
        /// gives what it logged
        /// </summary>
        private string Start(string password)
        {
            var user = env.Server.Collection("apiUsers").Single();
            var settings = new Dictionary<string, string>
            {
                { "ApiUrl", env.Url },
                { "ApiUsername", (string)user["username"] },
                { "ApiPassword", password },
                { "PosId", SyncEnvironment.PosId.ToString(CultureInfo.InvariantCulture) },
                { "Limit", "3" },
                { "MaxAttempt", "3" },
                { "AttemptDurationInHours", "1" },
            };
            string configFile = Path.Combine(SyncEnvironment.Folder, "SyncStartTests.config");
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, configFile, true);
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configFile }, ConfigurationUserLevel.None);
            foreach (var setting in settings)
            {
                config.AppSettings.Settings.Remove(setting.Key);
                config.AppSettings.Settings.Add(setting.Key, setting.Value);
            }
            config.Save(ConfigurationSaveMode.Modified);

            string logFile = Path.Combine(ApplicationVariables.ApplicationPath, @"AppLog\", "AppLog_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            long logged = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;

            var domain = AppDomain.CreateDomain("SyncStart", null, new AppDomainSetup { ApplicationBase = SyncEnvironment.Folder, ConfigurationFile = configFile });
            try
            {
                domain.DoCallBack(SynchroniseClientData);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(configFile);
            }

            if (!File.Exists(logFile))
                return "";
            using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                stream.Seek(logged, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }

        private static void SynchroniseClientData()
        {
            new TelreVoClass().SynchroniseClientData();
        }

        private static long Count(string table)
        {
            using (var db = new BaseDA())
                return db.PTDB.Database.SqlQuery<long>("SELECT COUNT(*) FROM [" + table + "]").Single();
        }

        [Fact]
        public void StartReceivesEveryCollectionAndLogsNothing()
        {
            string log = Start((string)env.Server.Collection("apiUsers").Single()["password"]);

            Assert.Equal("", log);
            Assert.All(Received, r => Assert.True(env.Server.Collection(r.Key).Count == Count(r.Value), r.Value));
        }

        [Fact]
        public void StartWithAWrongPasswordLogsTheTokenFailureAndSavesNothing()
        {
            string log = Start("wrong password");

            Assert.Contains("SynchroniseClientData", log);
            Assert.Contains("Access token not received", log);
            Assert.Equal(0, ReceiveJobTests.SavedRows());
        }
    }
}
