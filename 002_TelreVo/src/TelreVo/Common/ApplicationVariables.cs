/*
 * Process-wide static settings for talking to a web API: the application folder, API address and
 * credentials, the authorization header, the POS id, a limit and retry settings. Init fills them
 * from appSettings. Numeric keys that are missing get defaults there. Until Init runs, the strings
 * are null and the numbers are zero, while ApplicationPath already holds the app domain's base
 * folder, which AppLog writes under.
 */
namespace TelreVo.Common
{
    using System;
    using System.Configuration;

    public static class ApplicationVariables
    {
        private static string _applicationPath = AppDomain.CurrentDomain.BaseDirectory;
        private static string _apiUrl;
        private static string _apiUsername;
        private static string _apiPassword;
        private static string _apiHeaderName;
        private static string _apiHeaderValuePrefix;
        private static int _posId;
        private static int _limit;
        private static int _maxAttempt;
        private static int _attemptDurationInHours;

        public enum EnumJournalEventCodes
        {
            Other
        }

        // Getters setter
        public static string ApplicationPath { get => _applicationPath; set => _applicationPath = value; }
        public static string ApiUrl { get => _apiUrl; set => _apiUrl = value; }
        public static string ApiUsername { get => _apiUsername; set => _apiUsername = value; }
        public static string ApiPassword { get => _apiPassword; set => _apiPassword = value; }
        public static string ApiHeaderName { get => _apiHeaderName; set => _apiHeaderName = value; }
        public static string ApiHeaderValuePrefix { get => _apiHeaderValuePrefix; set => _apiHeaderValuePrefix = value; }
        public static int PosId { get => _posId; set => _posId = value; }
        public static int Limit { get => _limit; set => _limit = value; }
        public static int MaxAttempt { get => _maxAttempt; set => _maxAttempt = value; }
        public static int AttemptDurationInHours { get => _attemptDurationInHours; set => _attemptDurationInHours = value; }

        /// <summary>
        /// Reads the sync settings of app.config (a caller without them, such as GarveRex, keeps the defaults)
        /// </summary>
        public static void Init()
        {
            try
            {
                // The header name and prefix are fixed here and are not read from configuration.
                ApiHeaderName = "Authorization";
                ApiHeaderValuePrefix = "Bearer";

                ApiUrl = ConfigurationManager.AppSettings["ApiUrl"];
                ApiUsername = ConfigurationManager.AppSettings["ApiUsername"];
                ApiPassword = ConfigurationManager.AppSettings["ApiPassword"];
                // The ?? default only covers a missing key. An empty or non-numeric value makes
                // Convert.ToInt32 throw a FormatException, which the catch below logs. For
                // example, PosId "abc" leaves the API strings set but PosId, Limit, MaxAttempt and
                // AttemptDurationInHours at 0.
                PosId = Convert.ToInt32(ConfigurationManager.AppSettings["PosId"] ?? "0");
                Limit = Convert.ToInt32(ConfigurationManager.AppSettings["Limit"] ?? "100");
                MaxAttempt = Convert.ToInt32(ConfigurationManager.AppSettings["MaxAttempt"] ?? "3");
                AttemptDurationInHours = Convert.ToInt32(ConfigurationManager.AppSettings["AttemptDurationInHours"] ?? "1");
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so Init returns normally even with
                // settings left unread.
                AppLog.Error("ApplicationVariables", "Init", ex.ToString(), "");
            }
        }
    }
}
