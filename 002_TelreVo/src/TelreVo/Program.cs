namespace TelreVo
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            var pt = new TelreVoClass();
            // Runs one synchronisation pass, then the process exits when it returns.
            pt.SynchroniseClientData();
        }
    }
}
