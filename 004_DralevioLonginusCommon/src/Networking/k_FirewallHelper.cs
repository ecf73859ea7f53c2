using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using FireWallTlb;

namespace Dralevio.Longinus.Common.Networking
{
    /// <summary>
    /// Helper class for dealing with the Windows Firewall.
    /// </summary>
    public partial class k_FirewallHelper : IFirewallHelper
    {
        #region Fields

        private INetFwProfile mk_Profile;

        #endregion

        /// <summary>
        /// The name of this executable.
        /// </summary>
        public static readonly string ApplicationExceptionName;

        /// <summary>
        /// Fully qualified path and file name of the process image file.
        /// </summary>
        public static readonly string ApplicationImageFileName;

        /// <summary>
        /// Falls back to the main module of the current process because the entry assembly is null
        /// when hosted from unmanaged code.
        /// </summary>
        static k_FirewallHelper()
        {
            Assembly lk_Assembly = Assembly.GetEntryAssembly();
            if (lk_Assembly == null)
            {
                ApplicationImageFileName = Process.GetCurrentProcess().MainModule.FileName;
            }
            else
            {
                ApplicationImageFileName = lk_Assembly.Location;
            }
            // For example a Location ending in "\Client.exe" gives the exception name "Client".
            ApplicationExceptionName = Path.GetFileNameWithoutExtension(ApplicationImageFileName);
        }

        /// <summary>
        /// Creates the firewall helper suitable for the running operating system.
        /// </summary>
        public static IFirewallHelper Create()
        {
            if (Environment.OSVersion.Version.Major >= 6)
            {
                return new k_FirewallHelperEx();
            }

            return new k_FirewallHelper();
        }

        /// <seealso cref="IFirewallHelper.FirewallEnabled"/>
        public bool FirewallEnabled
        {
            get { return Profile.FirewallEnabled; }
        }

        /// <seealso cref="IFirewallHelper.ExceptionsNotAllowed"/>
        public bool ExceptionsNotAllowed
        {
            get { return Profile.ExceptionsNotAllowed; }
        }

        /// <summary>
        /// Provides the firewall profile.
        /// </summary>
        private INetFwProfile Profile
        {
            // The profile is fetched once and cached, so later policy changes on the machine are
            // not seen by this instance.
            get
            {
                if (mk_Profile == null)
                {
                    INetFwMgr k_mgr = (INetFwMgr)new NetFwMgr();
                    mk_Profile = k_mgr.LocalPolicy.CurrentProfile;
                }

                return mk_Profile;
            }
        }

        /// <seealso cref="IFirewallHelper.AddException(string,string)"/>
        public void AddException(string as_ApplicationName, string as_ProcessImageFileName)
        {
            // The exception name is the application name plus ": inbound traffic"; HasException
            // and RemoveException rebuild the same string, so all three must change together.
            INetFwAuthorizedApplication lk_App = (INetFwAuthorizedApplication)new NetFwAuthorizedApplication();

            // enabled app entry
            lk_App.Enabled = true;

            // ipv4 & ipv6
            lk_App.IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;

            // how this application should appear on the exception list
            lk_App.Name = as_ApplicationName + ": inbound traffic";

            // full path & file name
            lk_App.ProcessImageFileName = as_ProcessImageFileName;

            // all segments
            lk_App.Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL;

            Profile.AuthorizedApplications.Add(lk_App);
        }

        /// <seealso cref="IFirewallHelper.HasException"/>
        public bool HasException(string as_ApplicationName)
        {
            // Any COM failure while reading the list is reported as "no exception" instead of
            // being thrown.
            try
            {
                string ls_Name = as_ApplicationName + ": inbound traffic";
                foreach (object lk_App in Profile.AuthorizedApplications)
                {
                    if ((lk_App as INetFwAuthorizedApplication).Name == ls_Name)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <seealso cref="IFirewallHelper.RemoveException"/>
        public void RemoveException(string as_ApplicationName)
        {
            // Matching image paths are collected first because the collection is keyed by path and
            // is not changed while it is being enumerated; if several entries share the name, all
            // of them go.
            List<string> lk_RemoveList = new List<string>();
            string ls_Name = as_ApplicationName + ": inbound traffic";
            INetFwAuthorizedApplications k_authApps = Profile.AuthorizedApplications;
            foreach (INetFwAuthorizedApplication k_authApp in k_authApps)
            {
                if (k_authApp.Name == ls_Name)
                {
                    lk_RemoveList.Add(k_authApp.ProcessImageFileName);
                }
            }

            foreach (string ls_PrcImgFileName in lk_RemoveList)
            {
                k_authApps.Remove(ls_PrcImgFileName);
            }
        }
    }
}
