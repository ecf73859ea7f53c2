/*
 * Builds the names of statistics streams: each per-application name is "Application." plus the app
 * name plus a fixed suffix, and two system-wide names are plain constants. The private suffixes
 * start with a dot, so the app name sits between two dots.
 */
namespace Dralevio.Longinus.Common.StatisticsSystem
{
    public static class StatisticsStreamNames
    {
        /// <summary>
        /// Because the prefix ends with a dot and each suffix starts with one, an app name that
        /// contains dots adds extra segments to the stream name, and a null appName concatenates as
        /// empty.
        /// </summary>
        private const string AppPrefix = "Application.";
        private const string PerHour = ".PerHour";
        private const string Running = ".Running";
        private const string RunningPerHour = ".Running.PerHour";
        private const string Usage = ".Usage";
        private const string UsagePerHour = ".Usage.PerHour";
        private const string Sessions = ".Sessions";
        private const string Sales = ".Sales";
        private const string SalesPerHour = ".Sales.PerHour";
        private const string Crashes = ".Crashes";
        private const string Navigations = ".Navigations";

        /// <summary>
        /// Example: GetAppRunning("Kiosk") returns "Application.Kiosk.Running" and
        /// GetAppRunningPerHour("Kiosk") returns "Application.Kiosk.Running.PerHour"; each PerHour
        /// name begins with its base name.
        /// </summary>
        public static string GetAppRunning(string appName)
        {
            return AppPrefix + appName + StatisticsStreamNames.Running;
        }

        public static string GetAppRunningPerHour(string appName)
        {
            return AppPrefix + appName + StatisticsStreamNames.RunningPerHour;
        }

        public static string GetAppUsage(string appName)
        {
            return AppPrefix + appName + StatisticsStreamNames.Usage;
        }

        public static string GetAppUsagePerHour(string appName)
        {
            return AppPrefix + appName + StatisticsStreamNames.UsagePerHour;
        }

        public static string GetAppSessions(string appName)
        {
            return AppPrefix + appName + StatisticsStreamNames.Sessions;
        }

        public static string GetAppSales(string appName)
        {
            return AppPrefix + appName + StatisticsStreamNames.Sales;
        }

        public static string GetAppSalesPerHour(string appName)
        {
            return AppPrefix + appName + StatisticsStreamNames.SalesPerHour;
        }

        public static string GetAppCrashes(string appName)
        {
            return AppPrefix + appName + StatisticsStreamNames.Crashes;
        }

        public static string GetAppNavigations(string appName)
        {
            return AppPrefix + appName + StatisticsStreamNames.Navigations;
        }

        /// <summary>
        /// System streams use the same Running and Running.PerHour shape, without the Application
        /// prefix or an app name.
        /// </summary>
        public const string SystemRunning = "System.Running";
        public const string SystemRunningPerHour = "System.Running.PerHour";
    }
}
