/*
 * Drives the program's three management forms (databases, licences and the licence list) by
 * pressing their buttons with PerformClick and answering their modal dialogs through Dialogs. It
 * then checks what the forms show, the database files the SQL server writes in the test's folder,
 * and the licence entries kept encrypted in the registry. The constructor starts a server on a new
 * folder, points the kept app settings at it and at the fixture's API, and clears the registry key
 * and the program's static licence state. Dispose closes every form, restores the settings and
 * registry values, and deletes the folder. Licence fields are joined with ~~~ and entries with
 * ###.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarveRex;
using Microsoft.SqlServer.Management.Common;
using Microsoft.Win32;
using SqlServer;
using TelreVo.Common;
using Xunit;
using Settings = GarveRex.ApplicationVariables;

namespace Enterprise.Tests
{
    /// <summary>
    /// GarveRex's screens under Xvfb, driven through their own buttons. Its databases are those of the SQL Server stand-in
    /// that the test starts on a free port (the DBHost setting), their files in a folder of the test's own; its licences
    /// the registry key HKCU\SOFTWARE\SelviNix.
    /// </summary>
    public class GarveRexTests : IClassFixture<SyncEnvironment>, IDisposable
    {
        /// <summary>
        /// A key under HKEY_CURRENT_USER; the constructor deletes it and Dispose restores it.
        /// </summary>
        private const string KeyPath = @"SOFTWARE\SelviNix";
        /// <summary>
        /// The database script; tests give its path to the browse dialog.
        /// </summary>
        private static readonly string Script = Path.Combine(SyncEnvironment.Folder, "PTDatabase.sql");

        /// <summary>
        /// A temp folder unique to each test instance (GUID in "N" form, with no hyphens). The
        /// server keeps one .db file per database here, and Dispose deletes the folder.
        /// </summary>
        private readonly string host = Path.Combine(Path.GetTempPath(), "garverex-" + Guid.NewGuid().ToString("N"));
        private readonly TdsServer sqlServer;
        /// <summary>
        /// Holds DBHost, ApiUrl and DBPassword in that order; Dispose restores them by index.
        /// </summary>
        private readonly string[] savedSettings;
        /// <summary>
        /// Null when the key did not exist before the test; Dispose then leaves it deleted.
        /// </summary>
        private readonly Dictionary<string, object> savedKey;

        public GarveRexTests(SyncEnvironment env)
        {
            // Started first, because DBHost needs its port.
            sqlServer = SyncEnvironment.StartSqlServer(host);
            // Mono's file dialog keeps its last state in ~/.mono/mwf_config: start from none, as on a new machine
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mono", "mwf_config"));
            // Read before any change, so Dispose can put back the values the configuration had.
            savedSettings = new[] { AppSettings["DBHost"].Value, AppSettings["ApiUrl"].Value, AppSettings["DBPassword"].Value };
            // "host,port" is the form SqlClient takes for a server on a given port.
            AppSettings["DBHost"].Value = "localhost," + sqlServer.Port;
            AppSettings["ApiUrl"].Value = env.Url;

            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
                savedKey = key?.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
            // With false, a missing key does not throw.
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            // as at the program's start
            Settings.MultiLicensePlainText = null;
            // These statics would otherwise keep licence state from an earlier test.
            Settings.IsMultiLicenseExist = false;
        }

        public void Dispose()
        {
            // The open forms are copied first, since disposing a form takes it out of OpenForms
            // during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            AppSettings["DBHost"].Value = savedSettings[0];
            AppSettings["ApiUrl"].Value = savedSettings[1];
            AppSettings["DBPassword"].Value = savedSettings[2];
            sqlServer.Stop();
            // Pooled SqlClient and SQLite connections are cleared before the folder is deleted, so
            // no pooled connection keeps a file in it open.
            SqlConnection.ClearAllPools();
            SQLiteConnection.ClearAllPools();
            Directory.Delete(host, true);
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            // With savedKey null, the key stays deleted, as it was before the test.
            if (savedKey != null)
                using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
                    foreach (var value in savedKey)
                        key.SetValue(value.Key, value.Value);
        }

        [Fact]
        public void DatabaseListShowsTheDatabasesAndTheirLicences()
        {
            // tempdb is created too, yet it must not appear in the list below.
            CreateDatabases("ClientA", "ClientB", "tempdb");
            StoreLicences(Licence(1, "ClientB"));

            var form = Show<frmManageDatabases>();

            // DatabaseNames reads each row's second label.
            Assert.Equal(new[] { "ClientA", "ClientB" }, DatabaseNames(form));
            // the licensed one has a key button beside its remove button
            Assert.Equal(new[] { 1, 2 }, Rows(form, "pnlViewDatabases").Select(r => r.Controls.OfType<Button>().Count()));
        }

        [Fact]
        public void CreateDatabasesMakesAClientDatabaseFromTheScript()
        {
            var form = Show<frmManageDatabases>();

            // The answers in order: the script path for the browse dialog, Yes to the
            // confirmation, OK to the success box.
            using (var dialogs = new Dialogs(Script, DialogResult.Yes, DialogResult.OK))
            {
                Click(form, "btnBrowse");
                AddDatabaseRows(form, "ClientA");
                Click(form, "btnCreateDatabases");
                Assert.Equal(new[] { "Do you want to create database(s)?", "Database(s) created successfully." }, dialogs.Messages);
            }

            // textBox1 shows the path chosen in the dialog.
            Assert.Equal(Script, Find<TextBox>(form, "textBox1").Text);
            Assert.Equal(new[] { "ClientA" }, DatabaseNames(form));
            List<string> expected;
            // The expected table names come from the program's own model; the new database's
            // SyncDetails table, read straight from its file, must hold the same names, both sides
            // sorted by name.
            using (var db = new BaseDA())
                expected = db.PTDB.SyncDetails.Select(s => s.TableName).OrderBy(n => n).ToList();
            using (var connection = new SQLiteConnection("Data Source=" + DatabaseFile("ClientA")))
            using (var command = new SQLiteCommand("SELECT TableName FROM SyncDetails ORDER BY TableName", connection))
            {
                connection.Open();
                var tables = new List<string>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        tables.Add(reader.GetString(0));
                Assert.Equal(expected, tables);
            }
        }

        [Fact]
        public void RemoveDatabaseDropsItAndItsLicence()
        {
            CreateDatabases("ClientA", "ClientB");
            StoreLicences(Licence(1, "ClientA"), Licence(2, "ClientB"));
            var form = Show<frmManageDatabases>();

            // Yes to remove the database, Yes to remove its licence too, OK to the success box.
            using (var dialogs = new Dialogs(DialogResult.Yes, DialogResult.Yes, DialogResult.OK))
            {
                RemoveButton(form, "ClientA").PerformClick();
                Assert.Equal(new[] { "Are you sure to remove ClientA database?", "Database ClientA is attached to license. Do you want to remove license details also from registry? ", "License removed successfully." }, dialogs.Messages);
            }

            Assert.False(File.Exists(DatabaseFile("ClientA")));
            Assert.Equal(new[] { "ClientB" }, DatabaseNames(form));
            // true makes the comparison ignore case; only ClientB's entry is left.
            Assert.Equal(Licence(2, "ClientB"), StoredLicences(), true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RemoveDatabaseKeepsWhatIsNotConfirmed(bool confirmed)
        {
            CreateDatabases("ClientA");
            StoreLicences(Licence(1, "ClientA"));
            var form = Show<frmManageDatabases>();

            // Unconfirmed: a single No keeps everything. Confirmed: Yes drops the database, then
            // No keeps its licence.
            using (var dialogs = new Dialogs(confirmed ? new object[] { DialogResult.Yes, DialogResult.No } : new object[] { DialogResult.No }))
            {
                RemoveButton(form, "ClientA").PerformClick();
                // Without confirmation, the licence question is never asked.
                Assert.Equal(confirmed ? 2 : 1, dialogs.Messages.Count);
            }

            // The file is gone only when the removal was confirmed; the licence stays in both
            // cases.
            Assert.Equal(!confirmed, File.Exists(DatabaseFile("ClientA")));
            Assert.Equal(Licence(1, "ClientA"), StoredLicences());
        }

        [Fact]
        public void RemovingTheOnlyLicenceWithItsDatabaseClearsIt()
        {
            CreateDatabases("ClientA");
            StoreLicences(Licence(1, "ClientA"));
            var form = Show<frmManageDatabases>();

            using (var dialogs = new Dialogs(DialogResult.Yes, DialogResult.Yes, DialogResult.OK))
            {
                RemoveButton(form, "ClientA").PerformClick();
                Assert.Equal("License removed successfully.", dialogs.Messages.Last());
            }

            // The value is left in place but empty, so the result is "" and not null.
            Assert.Equal("", StoredLicences());
        }

        [Fact]
        public void ALicenceRemovedInTheSameRunNoLongerBlocksItsName()
        {
            CreateDatabases("ClientA");
            StoreLicences(Licence(1, "ClientA"), Licence(2, "ClientB"));
            var form = Show<frmManageDatabases>();

            // Three answers for the removal, then the path, Yes and OK for creating ClientA again.
            using (var dialogs = new Dialogs(DialogResult.Yes, DialogResult.Yes, DialogResult.OK, Script, DialogResult.Yes, DialogResult.OK))
            {
                RemoveButton(form, "ClientA").PerformClick();
                Click(form, "btnBrowse");
                AddDatabaseRows(form, "ClientA");
                Click(form, "btnCreateDatabases");
                // Skip(3) passes over the removal messages; creation must not refuse ClientA as a
                // licensed name.
                Assert.Equal(new[] { "Do you want to create database(s)?", "Database(s) created successfully." }, dialogs.Messages.Skip(3));
            }

            Assert.True(File.Exists(DatabaseFile("ClientA")));
        }

        [Theory]
        [InlineData("ClientA|ClientA", "Enter unique names for database(s).")]
        [InlineData("ClientA|ClientL", "Following database(s) already exists in system registry settings, please choose different: \n\nClientL")]
        [InlineData("|", "Please enter at least one database details")]
        [InlineData("ClientA|ClientS", "Following database(s) already exist in SQL Server express. Please enter proper database name(s): \n\nClientS")]
        public void CreateDatabasesRefusesNames(string names, string message)
        {
            // ClientS on the server and ClientL in the registry let the cases reach each refusal;
            // "|" gives two empty names.
            CreateDatabases("ClientS");
            StoreLicences(Licence(1, "ClientL"));
            var form = Show<frmManageDatabases>();

            using (var dialogs = new Dialogs(Script, DialogResult.OK))
            {
                Click(form, "btnBrowse");
                AddDatabaseRows(form, names.Split('|'));
                Click(form, "btnCreateDatabases");
                Assert.Equal(new[] { message.Replace("\n", Environment.NewLine) }, dialogs.Messages);
            }

            // Only ClientS.db is in the folder, so a refused create writes no file.
            Assert.Equal(new[] { DatabaseFile("ClientS") }, Directory.GetFiles(host));
        }

        [Theory]
        [InlineData("CREATE TABEL", "sa")]
        // a password that breaks the connection string: the failure comes before the server's, and is no SqlException
        [InlineData("CREATE TABLE", "Selvi;Nix")]
        public void CreateDatabasesTellsAFailure(string createTable, string password)
        {
            // A copy of the script in the test's folder with CREATE TABLE replaced by the case's
            // text.
            string script = Path.Combine(host, "script.sql");
            File.WriteAllText(script, File.ReadAllText(Script).Replace("CREATE TABLE", createTable));
            // Changed through the kept configuration; Dispose puts it back.
            AppSettings["DBPassword"].Value = password;
            var form = Show<frmManageDatabases>();

            using (var dialogs = new Dialogs(script, DialogResult.Yes, DialogResult.OK))
            {
                Click(form, "btnBrowse");
                AddDatabaseRows(form, "ClientA");
                Click(form, "btnCreateDatabases");
                // Both cases must end in the same message, whichever step fails.
                Assert.Equal(new[] { "Do you want to create database(s)?", "Error occurred while creating database(s)." }, dialogs.Messages);
            }
        }

        [Fact]
        public void MultiClientModeIsSwitchedOnAndOff()
        {
            // Creates the empty key; the next test shows that the switch refuses to work without
            // it.
            Registry.CurrentUser.CreateSubKey(KeyPath).Dispose();
            var form = Show<frmManageDatabases>();
            var button = Find<Button>(form, "btnSetMultiClientMode");
            Assert.Equal("Multi Client Mode: OFF", button.Text);

            using (var dialogs = new Dialogs(DialogResult.Yes, DialogResult.Yes))
            {
                button.PerformClick();
                // StoredValue decrypts the value the form wrote: "1" for on, "0" for off.
                Assert.Equal("1", StoredValue("IsMultiClient"));
                Assert.Equal("Multi Client Mode: ON", button.Text);
                Assert.Equal(Color.Green, button.ForeColor);

                button.PerformClick();
                Assert.Equal("0", StoredValue("IsMultiClient"));
                Assert.Equal("Multi Client Mode: OFF", button.Text);
                Assert.Equal(Color.Red, button.ForeColor);
                Assert.Equal(new[] { "Are you sure you want to set Multi Client Mode to ON?", "Are you sure you want to set Multi Client Mode to OFF?" }, dialogs.Messages);
            }
        }

        [Fact]
        public void MultiClientModeNeedsTheInstallationKey()
        {
            var form = Show<frmManageDatabases>();

            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                Click(form, "btnSetMultiClientMode");
                Assert.Equal(new[] { "No Installation key found." }, dialogs.Messages);
            }

            // A refused switch writes nothing to the registry.
            Assert.Null(Registry.CurrentUser.OpenSubKey(KeyPath));
            Assert.Equal("Multi Client Mode: OFF", Find<Button>(form, "btnSetMultiClientMode").Text);
        }

        [Fact]
        public void ValidateLicensesEndsInTheLicenceServiceRefusal()
        {
            CreateDatabases("ClientA");
            var form = Show<frmManageLicenses>();

            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                // Fields: licence key, database, API user, API password.
                AddLicenceRows(form, "ABCD-1234|ClientA|apiuser|apipass");
                Click(form, "btnValidateLicenses");
                string message = dialogs.Messages.Single();
                // The message shows the key without its hyphen, after the row's number.
                Assert.Contains("1: ABCD1234" + Environment.NewLine + "License Status: NOT VERIFIED" + Environment.NewLine + "This server does not validate licences.", message);
                Assert.EndsWith("No license is verified." + Environment.NewLine + "Enter proper license details.", message);
            }

            // Null means no MultiLicenseKey value: a licence that is not verified is not stored.
            Assert.Null(StoredLicences());
            // The button is usable again after the refusal.
            Assert.True(Find<Button>(form, "btnValidateLicenses").Enabled);
        }

        [Fact]
        public void ValidateLicensesNeedsTheDatabaseOnTheServer()
        {
            var form = Show<frmManageLicenses>();

            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                AddLicenceRows(form, "ABCD-1234|ClientA|apiuser|apipass");
                Click(form, "btnValidateLicenses");
                Assert.Equal(new[] { "Following database(s) doesn't exist in SQL Server express. Please enter proper database name(s): " + Environment.NewLine + Environment.NewLine + "ClientA" }, dialogs.Messages);
            }
        }

        /// <summary>
        /// Row 2 lacks a user and password; a database appears twice; "KEY-9" and "KEY9" count as
        /// the same key; ClientL is already licensed; KEY-1 matches the stored KEY1; "|||" gives
        /// four empty fields.
        /// </summary>
        [Theory]
        [InlineData("KEY-9|ClientA|user|pass;KEY-8|ClientB||", "Enter all details for Clients Number:\n2")]
        [InlineData("KEY-9|ClientA|user|pass;KEY-8|ClientA|user|pass", "Enter unique names for databases.")]
        [InlineData("KEY-9|ClientA|user|pass;KEY9|ClientB|user|pass", "Enter unique licenses keys.")]
        [InlineData("KEY-9|ClientL|user|pass", "Following database(s) already exists in system registry settings, please choose different: \n\nClientL")]
        [InlineData("KEY-1|ClientA|user|pass", "Following license key(s) already exists in system registry settings, please choose different: \n\nKEY1")]
        [InlineData("|||", "Please enter at least one license details")]
        public void ValidateLicensesRefusesRows(string rows, string message)
        {
            StoreLicences(Licence(1, "ClientL"));
            var form = Show<frmManageLicenses>();

            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                AddLicenceRows(form, rows.Split(';'));
                Click(form, "btnValidateLicenses");
                Assert.Equal(new[] { message.Replace("\n", Environment.NewLine) }, dialogs.Messages);
            }

            // A refused validation leaves the stored licences as they were.
            Assert.Equal(Licence(1, "ClientL"), StoredLicences());
        }

        /// <summary>
        /// The second case shows that fields are trimmed and that an empty department is read as an
        /// empty string.
        /// </summary>
        [Theory]
        [InlineData("Client1~~~Dept1~~~KEY1~~~ClientA###Client2~~~Dept2~~~KEY2~~~ClientB", "Client1|Dept1|KEY1|ClientA;Client2|Dept2|KEY2|ClientB")]
        [InlineData(" Client1 ~~~ ~~~ KEY1 ~~~ClientA ", "Client1||KEY1|ClientA")]
        public void LicenceEntriesAreReadFromTheRegistry(string entries, string expected)
        {
            StoreLicences(entries);

            // Reads the registry entry into ListLicenseDetails.
            Settings.LicenseInit();

            Assert.Equal(expected.Split(';'), Settings.ListLicenseDetails.Select(l => string.Join("|", l.ClientName, l.DepartmentName, l.LicenseKey, l.DatabaseName)));
        }

        [Fact]
        public void ViewLicensesListsTheLicencesAndRemovesOneWithItsDatabase()
        {
            CreateDatabases("ClientA", "ClientB", "ClientC");
            StoreLicences(Licence(1, "ClientA"), Licence(2, "ClientB"), Licence(3, "ClientC"));
            var form = ShowViewLicenses();
            // The value labels are the ones with no Name; each row shows the key, database, client
            // and department.
            Assert.Equal(new[] { "KEY1 ClientA Client1 Dept1", "KEY2 ClientB Client2 Dept2", "KEY3 ClientC Client3 Dept3" },
                Rows(form, "pnlLicenses").Select(r => string.Join(" ", r.Controls.OfType<Label>().Where(l => l.Name == "").Select(l => l.Text))));

            using (var dialogs = new Dialogs(DialogResult.Yes, DialogResult.Yes, DialogResult.OK))
            {
                // The second row's only button removes KEY2.
                Rows(form, "pnlLicenses")[1].Controls.OfType<Button>().Single().PerformClick();
                Assert.Equal(new[] { "Are you sure to remove license KEY2 details from machine registry?", "Database ClientB is attached to license KEY2. Do you want to remove database also?", "License removed successfully." }, dialogs.Messages);
            }

            Assert.False(File.Exists(DatabaseFile("ClientB")));
            Assert.True(File.Exists(DatabaseFile("ClientA")));
            // Only ClientB's database and licence are removed; the other entries stay, in order.
            Assert.Equal(Licence(1, "ClientA") + "###" + Licence(3, "ClientC"), StoredLicences(), true);
            Assert.Equal(2, Rows(form, "pnlLicenses").Count);
        }

        [Fact]
        public void RemovingTheOnlyLicenceClearsIt()
        {
            CreateDatabases("ClientA");
            StoreLicences(Licence(1, "ClientA"));
            var form = ShowViewLicenses();

            // Yes removes the licence, No keeps its database, OK closes the success box.
            using (var dialogs = new Dialogs(DialogResult.Yes, DialogResult.No, DialogResult.OK))
            {
                Rows(form, "pnlLicenses").Single().Controls.OfType<Button>().Single().PerformClick();
                Assert.Equal("License removed successfully.", dialogs.Messages.Last());
            }

            Assert.Equal("", StoredLicences());
            Assert.Empty(Rows(form, "pnlLicenses"));
            Assert.True(File.Exists(DatabaseFile("ClientA")));
        }

        [Fact]
        public void NavigationMovesBetweenTheThreeScreens()
        {
            // Next asserts that the source form is hidden and that exactly one visible form of the
            // target type is open.
            var databases = Show<frmManageDatabases>();

            var licences = Next<frmManageLicenses>(databases, "btnGoToManageLicenses");
            var view = Next<frmViewLicenses>(licences, "btnViewLicenses");
            var databasesAgain = Next<frmManageDatabases>(view, "btnGoToManageDatabases");
            // A second round, from a database form reached through the list.
            Next<frmManageDatabases>(Next<frmManageLicenses>(databasesAgain, "btnGoToManageLicenses"), "btnGoToManageDatabases");
        }

        [Theory]
        [InlineData(typeof(frmManageDatabases))]
        [InlineData(typeof(frmManageLicenses))]
        [InlineData(typeof(frmViewLicenses))]
        public void CloseEndsTheScreen(Type screen)
        {
            // Close calls Application.Exit, which ends the program's message loop: the screen runs in a loop of its own
            // (as Program.Main runs the start screen) on a thread of its own, so the test's thread keeps its loops
            Form form = null;
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    form = (Form)Activator.CreateInstance(screen);
                    // Clicked once the loop is running, so Close acts on a form the loop owns.
                    form.Shown += (s, e) => Click(form, "btnClose");
                    Application.Run(form);
                }
                catch (Exception ex)
                {
                    // Kept so the test's thread can assert on it; an exception on this thread
                    // would not fail the test.
                    error = ex;
                }
            });
            // A background thread does not keep the process alive if the loop never ends.
            thread.IsBackground = true;
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits at most ten seconds for the loop to end.
            Assert.True(thread.Join(10000));

            Assert.Null(error);
            // The form must be disposed and out of OpenForms once its loop has ended.
            Assert.True(form.IsDisposed);
            Assert.DoesNotContain(form, Application.OpenForms.Cast<Form>());
        }

        /// <summary>
        /// The settings ConfigurationManager.AppSettings gives: Mono keeps the configuration it read first and its
        /// RefreshSection does nothing, so a saved change would not be seen; the kept configuration is changed instead.
        /// </summary>
        private static KeyValueConfigurationCollection AppSettings
        {
            get
            {
                // Reaches the non-public ConfigurationSystem of ConfigurationManager, then its
                // Configuration, the object whose values the program reads.
                object system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                var config = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
                return config.AppSettings.Settings;
            }
        }

        private static string Licence(int number, string database)
        {
            // For example, Licence(2, "ClientB") gives "Client2~~~Dept2~~~KEY2~~~ClientB".
            return "Client" + number + "~~~Dept" + number + "~~~KEY" + number + "~~~" + database;
        }

        private static void StoreLicences(params string[] entries)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
                key.SetValue("MultiLicenseKey", SecurityHandler.Encrypt(string.Join("###", entries)));
        }

        private static string StoredLicences()
        {
            return StoredValue("MultiLicenseKey");
        }

        private static string StoredValue(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                object value = key?.GetValue(name);
                // Null when the key or the value is missing; otherwise the decrypted text.
                return value == null ? null : SecurityHandler.Decrypt((string)value);
            }
        }

        private void CreateDatabases(params string[] names)
        {
            // Each ExecuteNonQuery opens the connection and closes it again, because it starts
            // closed; the brackets quote each name.
            var connection = new ServerConnection { ConnectionString = SyncEnvironment.ConnectionString(sqlServer) };
            foreach (string name in names)
                connection.ExecuteNonQuery("CREATE DATABASE [" + name + "]");
        }

        private string DatabaseFile(string name)
        {
            // The file the server writes for a database.
            return Path.Combine(host, name + ".db");
        }

        private static T Show<T>() where T : Form, new()
        {
            var form = new T();
            // Show is not modal: Load runs and control returns at once, and the test then drives
            // the form with PerformClick.
            form.Show();
            return form;
        }

        /// <summary>
        /// The licence list as the program reaches it: from the licences screen, whose Load reads the settings
        /// </summary>
        private static frmViewLicenses ShowViewLicenses()
        {
            // The list form is reached through the licences form, whose Load reads the settings
            // first.
            return Next<frmViewLicenses>(Show<frmManageLicenses>(), "btnViewLicenses");
        }

        private static T Next<T>(Form from, string button) where T : Form
        {
            Click(from, button);
            Assert.False(from.Visible);
            return Application.OpenForms.OfType<T>().Single(f => f.Visible);
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches all nested controls; Single requires exactly one match for the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void Click(Form form, string button)
        {
            Find<Button>(form, button).PerformClick();
        }

        private static List<Panel> Rows(Form form, string panel)
        {
            // Each row is a Panel directly inside the named panel.
            return Find<Panel>(form, panel).Controls.OfType<Panel>().ToList();
        }

        private static IEnumerable<string> DatabaseNames(Form form)
        {
            // The second label of each row holds the database name.
            return Rows(form, "pnlViewDatabases").Select(r => r.Controls.OfType<Label>().ElementAt(1).Text);
        }

        private static Button RemoveButton(Form form, string database)
        {
            // The remove button is the one whose Tag is the database name.
            return Rows(form, "pnlViewDatabases").SelectMany(r => r.Controls.OfType<Button>()).Single(b => (string)b.Tag == database);
        }

        private static void AddDatabaseRows(Form form, params string[] names)
        {
            foreach (string name in names)
            {
                Click(form, "btnAddNewDatabase");
                // The newest row is the last panel, and it holds one TextBox.
                Find<Panel>(form, "pnlCreateDatabases").Controls.OfType<Panel>().Last().Controls.OfType<TextBox>().Single().Text = name;
            }
        }

        /// <summary>
        /// Each row: licence key|database|API user|API password
        /// </summary>
        private static void AddLicenceRows(Form form, params string[] rows)
        {
            foreach (string row in rows)
            {
                Click(form, "btnAddNewLicense");
                string[] values = row.Split('|');
                var boxes = Find<Panel>(form, "pnlLicenses").Controls.OfType<Panel>().Last().Controls.OfType<TextBox>().ToList();
                // Boxes past the last value keep their text; "|||" fills all four with empty
                // strings.
                for (int i = 0; i < values.Length; i++)
                    boxes[i].Text = values[i];
            }
        }

        /// <summary>
        /// Answers the modal dialogs a screen opens, in order: a DialogResult answers a message box (whose text is kept
        /// in Messages), a file path the open-file dialog. A dialog beyond the answers is cancelled.
        /// </summary>
        private sealed class Dialogs : IDisposable
        {
            /// <summary>
            /// Answers are used up one per dialog, in the order the dialogs appear.
            /// </summary>
            private readonly Queue<object> answers;
            /// <summary>
            /// Stops a dialog still open on the next tick from taking a second answer.
            /// </summary>
            private readonly HashSet<Form> answered = new HashSet<Form>();
            /// <summary>
            /// A Windows Forms timer ticks on the UI thread, even inside the loop of a modal dialog
            /// opened by PerformClick, so it can answer the dialog that blocks the click.
            /// </summary>
            private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };

            public readonly List<string> Messages = new List<string>();

            public Dialogs(params object[] answers)
            {
                this.answers = new Queue<object>(answers);
                timer.Tick += Answer;
                timer.Start();
            }

            private void Answer(object sender, EventArgs e)
            {
                // Copied first, since setting DialogResult closes a dialog and changes OpenForms.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    if (!answered.Add(dialog))
                        continue;
                    // With no answers left, answer is null, which cancels the dialog below.
                    object answer = answers.Count > 0 ? answers.Dequeue() : null;
                    // Only a message box form has the private msgbox_text field; that tells it
                    // apart from the file dialog.
                    FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                        Messages.Add((string)text.GetValue(dialog));
                    // A string answer for the file dialog is typed into its editable combo box and
                    // then opened.
                    if (answer is string && text == null)
                    {
                        dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = (string)answer;
                        dialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                    }
                    else
                        dialog.DialogResult = answer as DialogResult? ?? DialogResult.Cancel;
                }
            }

            public void Dispose()
            {
                // Disposing the timer stops the ticks; later dialogs go unanswered.
                timer.Dispose();
            }
        }
    }
}
