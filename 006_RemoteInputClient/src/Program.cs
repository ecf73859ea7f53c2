using System;
using System.Diagnostics;
using System.Windows.Threading;
using RemoteInput.Client.SiteRemote;

namespace RemoteInput.Client
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Config config = Config.Default;

            SiteRemoteRegistrationStatus status;
            string siteRemoteServerUrl = null;

            try
            {
                status = SiteRemoteRegistration.GetRegistrationStatus(config.UseLegacySiteRemote, out siteRemoteServerUrl);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Registration status failed: " + ex);
                status = SiteRemoteRegistrationStatus.NotRegistered;
            }

            Trace.WriteLine("Registration status: " + status + ", server: " + siteRemoteServerUrl);

            StartUi();
        }

        /// <summary>
        /// Kept apart from Main, so that the WPF assemblies are loaded only here. The dispatcher
        /// thread is a foreground thread and keeps the process running.
        /// </summary>
        private static void StartUi()
        {
            Dispatcher dispatcher = DispatcherBuilder.CreateDispatcher("RemoteInput.UI", staThread: true);

            dispatcher.BeginInvoke(new Action(() => new MouseCursorHighlight().Flash()));
        }
    }
}
