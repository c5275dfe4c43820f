/*
 * Holds process-wide settings in static properties and fills them at start-up. Init sets fixed API
 * header values, reads the SQL host, credentials and API address from app.config, builds a
 * connection string to the master catalog, and then calls LicenseInit, which rebuilds
 * ListLicenseDetails from an encrypted registry value. GetAccessToken later uses ApiUrl and either
 * passed or stored API credentials to fill AccessToken. Missing or invalid settings end the
 * process after a message box, so once Init returns, the database and API address values are set.
 */
namespace GarveRex
{
    using Microsoft.Win32;
    using TelreVo;
    using TelreVo.Common;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Windows.Forms;

    public static class ApplicationVariables
    {
        private static string _dbHost;
        private static string _dbName;
        private static string _dbUser;
        private static string _dbPassword;
        private static bool _integratedSecurity;
        private static string _connectionString;
        private static string _accessToken;
        private static string _apiUsername;
        private static string _apiPassword;
        private static string _apiUrl;
        private static string _apiHeaderName;
        private static string _apiHeaderValuePrefix;
        private static string _autoUpdateUrl;
        private static string _applicationName;

        private static string _multiLicensePlainText;
        private static bool _isMultiLicenseExist;


        // Static Variables
        internal static TelreVoClass _syncClass = new TelreVoClass();

        // Getters setter
        public static string DBHost { get => _dbHost; set => _dbHost = value; }
        public static string DBName { get => _dbName; set => _dbName = value; }
        public static string DBUser { get => _dbUser; set => _dbUser = value; }
        public static string DBPassword { get => _dbPassword; set => _dbPassword = value; }
        public static bool IntegratedSecurity { get => _integratedSecurity; set => _integratedSecurity = value; }
        public static string ConnectionString { get => _connectionString; set => _connectionString = value; }
        public static string AccessToken { get => _accessToken; set => _accessToken = value; }
        public static string ApiUsername { get => _apiUsername; set => _apiUsername = value; }
        public static string ApiPassword { get => _apiPassword; set => _apiPassword = value; }
        public static string ApiUrl { get => _apiUrl; set => _apiUrl = value; }
        public static string ApiHeaderName { get => _apiHeaderName; set => _apiHeaderName = value; }
        public static string ApiHeaderValuePrefix { get => _apiHeaderValuePrefix; set => _apiHeaderValuePrefix = value; }
        public static string AutoUpdateUrl { get => _autoUpdateUrl; set => _autoUpdateUrl = value; }
        public static string ApplicationName { get => _applicationName; set => _applicationName = value; }
        public static string MultiLicensePlainText { get => _multiLicensePlainText; set => _multiLicensePlainText = value; }
        public static bool IsMultiLicenseExist { get => _isMultiLicenseExist; set => _isMultiLicenseExist = value; }

        public static void Init()
        {
            try
            {
                // Update Values
                ApiHeaderName = "Authorization";
                // These header values are fixed here, not read from app.config.
                ApiHeaderValuePrefix = "Bearer";
                ApplicationName = "SelviNix";


                // SQLEXPRESS Connection details
                if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["DBHost"]) || string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["IntegratedSecurity"]))
                {
                    MessageBox.Show("Please enter SQL express connection details in app.config.");
                    Environment.Exit(1);
                }
                DBHost = ConfigurationManager.AppSettings["DBHost"];
                // Convert.ToBoolean accepts only "true" or "false" in any letter case; other text
                // throws FormatException, which the catch below turns into a log entry, a message
                // box and exit code 1.
                IntegratedSecurity = Convert.ToBoolean(ConfigurationManager.AppSettings["IntegratedSecurity"]);
                // User and password are read, and required, only for SQL authentication; with
                // integrated security they stay unset.
                if (!IntegratedSecurity)
                {
                    if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["DBUser"]) || string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["DBPassword"]))
                    {
                        MessageBox.Show("Please enter following SQL express connection details in app.config:" + Environment.NewLine + "Username and Password (as Integrated Security is False.)");
                        Environment.Exit(1);
                    }
                    DBUser = ConfigurationManager.AppSettings["DBUser"];
                    DBPassword = ConfigurationManager.AppSettings["DBPassword"];
                }
                // Example: DBHost .\SQLEXPRESS with integrated security gives "Data
                // Source=.\SQLEXPRESS;Initial Catalog=master;Integrated Security=true;"; otherwise
                // the tail becomes User id and Password copied verbatim from app.config.
                if (IntegratedSecurity)
                    ConnectionString = "Data Source=" + DBHost + ";Initial Catalog=master;Integrated Security=true;";
                else
                    ConnectionString = "Data Source=" + DBHost + ";Initial Catalog=master;User id=" + DBUser + ";Password=" + DBPassword + ";";

                // Get API Url
                if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["ApiUrl"]))
                {
                    MessageBox.Show("Please enter API Url in app.config." + Environment.NewLine + "For Live Server: https://ws.service.example/" + Environment.NewLine + "For Test Server: https://ws.testserver.example/");
                    Environment.Exit(1);
                }
                ApiUrl = ConfigurationManager.AppSettings["ApiUrl"];

                // Initialize License detals list
                LicenseInit();
            }
            catch (Exception ex)
            {
                // Any exception above is logged in full through ex.ToString(), while the user sees
                // only ex.Message before the process exits with code 1.
                AppLog.Error("ApplicationVariables", "Init", ex.ToString(), "");
                MessageBox.Show("Please check the SQL express connection details and API Url in app.config." + Environment.NewLine + ex.Message);
                Environment.Exit(1);
            }
        }

        public static void LicenseInit()
        {
            try
            {
                // Clearing first makes a repeated call rebuild the list instead of adding
                // duplicates. If the registry value is missing, IsMultiLicenseExist and
                // MultiLicensePlainText keep their earlier contents, and the list is rebuilt from
                // that old text.
                ListLicenseDetails.Clear();
                // A missing key returns null, which skips the registry step entirely.
                RegistryKey gettingKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SelviNix", true);
                if (gettingKey != null)
                {
                    // Registry.GetValue takes the full key path from gettingKey.Name and returns
                    // null when the value does not exist; otherwise the value is read through the
                    // open key, trimmed and decrypted.
                    if (Registry.GetValue(gettingKey.Name, "MultiLicenseKey", null) != null)
                    {
                        IsMultiLicenseExist = true;
                        MultiLicensePlainText = SecurityHandler.Decrypt(gettingKey.GetValue("MultiLicenseKey").ToString().Trim());
                    }
                    gettingKey.Close();
                }
                if (!string.IsNullOrWhiteSpace(MultiLicensePlainText))
                {
                    // Records are split on "###" and fields on "~~~", in the order client,
                    // department, license key, database; "A~~~B~~~K~~~D###E~~~F~~~L~~~G" gives two
                    // entries. A record with fewer than four fields throws
                    // IndexOutOfRangeException, which the catch only logs, so records after it are
                    // not added.
                    var multiLicenseSplit = MultiLicensePlainText.Split(new[] { "###" }, StringSplitOptions.None);
                    foreach (var item in multiLicenseSplit)
                    {
                        var multiLicenseSubSplit = item.Split(new[] { "~~~" }, StringSplitOptions.None);
                        LicenseDetails license = new LicenseDetails();
                        // A blank field leaves its property null rather than empty.
                        if (!string.IsNullOrWhiteSpace(multiLicenseSubSplit[0])) license.ClientName = multiLicenseSubSplit[0].Trim();
                        if (!string.IsNullOrWhiteSpace(multiLicenseSubSplit[1])) license.DepartmentName = multiLicenseSubSplit[1].Trim();
                        if (!string.IsNullOrWhiteSpace(multiLicenseSubSplit[2])) license.LicenseKey = multiLicenseSubSplit[2].Trim();
                        if (!string.IsNullOrWhiteSpace(multiLicenseSubSplit[3])) license.DatabaseName = multiLicenseSubSplit[3].Trim();
                        ApplicationVariables.ListLicenseDetails.Add(license);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("ApplicationVariables", "LicenseInit", ex.ToString(), "");
            }
        }

        /// <summary>
        /// The parameters shadow the static properties of the same names, so the else branch
        /// qualifies them with ApplicationVariables to reach the stored credentials; the passed
        /// pair is used only when both are non-empty.
        /// </summary>
        public static void GetAccessToken(string ApiUsername = "", string ApiPassword = "")
        {
            try
            {
                if (!String.IsNullOrEmpty(ApiUsername) && !String.IsNullOrEmpty(ApiPassword))
                    AccessToken = _syncClass.ReceiveAccessToken(ApiUsername, ApiPassword, ApiUrl);
                else
                    AccessToken = _syncClass.ReceiveAccessToken(ApplicationVariables.ApiUsername, ApplicationVariables.ApiPassword, ApiUrl);
                // A null or empty token shows a message and kills the process at once; any
                // non-empty returned text is kept as the token.
                if (String.IsNullOrEmpty(AccessToken) && AccessToken != "Unauthorized")
                {
                    MessageBox.Show("Error in getting access token, Please try again.");
                    Process.GetCurrentProcess().Kill();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so AccessToken keeps its previous value and
                // the caller gets no signal.
                AppLog.Error("GetAccessToken", "BindDatabases", ex.ToString(), "");
            }
        }

        /// <summary>
        /// Filled by LicenseInit and shared by the whole process.
        /// </summary>
        public static List<LicenseDetails> ListLicenseDetails = new List<LicenseDetails>();

        /// <summary>
        /// LicenseInit sets only ClientName, DepartmentName, LicenseKey and DatabaseName; the other
        /// properties are left for other code to fill.
        /// </summary>
        public class LicenseDetails
        {
            private string srNo;
            private string clientName;
            private string departmentName;
            private string licenseKey;
            private string apiUsername;
            private string apiPassword;
            private bool isVerified;
            private string licenseResponseMessages;
            private string databaseName;

            public string SrNo { get => srNo; set => srNo = value; }
            public string ClientName { get => clientName; set => clientName = value; }
            public string DepartmentName { get => departmentName; set => departmentName = value; }
            public string LicenseKey { get => licenseKey; set => licenseKey = value; }
            public string ApiUsername { get => apiUsername; set => apiUsername = value; }
            public string ApiPassword { get => apiPassword; set => apiPassword = value; }
            public bool IsVerified { get => isVerified; set => isVerified = value; }
            public string LicenseResponseMessages { get => licenseResponseMessages; set => licenseResponseMessages = value; }
            public string DatabaseName { get => databaseName; set => databaseName = value; }
        }
    }
}
