/*
 * Dials and lists Windows Remote Access phone-book entries. Autodial dials the default entry with
 * its saved credentials unless WinInet already reports a connection. DialConnection dials a given
 * entry with explicit credentials. Entry names come from RasEnumEntries with a retry loop, and
 * when several entries exist the default is chosen from the registry. Errors from RAS calls are
 * raised through RasCheck.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Dralevio.Common.Win32Api;
using Marshal = System.Runtime.InteropServices.Marshal;
using Registry = Microsoft.Win32.Registry;
using RegistryKey = Microsoft.Win32.RegistryKey;

namespace Dralevio.Common.Net
{
    public class k_DialupHelper
    {
        /// <summary>
        /// Cached for all later calls. It stays null after a lookup that finds no entry, so the
        /// next call looks again.
        /// </summary>
        static string ms_DefaultEntryName;

        /// <summary>
        /// Returns false without dialing when already connected, and true after RasDial returns. It
        /// throws when there is no entry or the entry has no saved password.
        /// </summary>
        public static bool Autodial()
        {
            if (IsConnected())
                return false;

            if (ms_DefaultEntryName == null && !GetDefaultEntryName(out ms_DefaultEntryName))
            {
                throw new Exception("No default connection found.");
            }

            RasApi32Lib.RASDIALPARAMS lk_DialParams = new RasApi32Lib.RASDIALPARAMS();
            lk_DialParams.szEntryName = ms_DefaultEntryName;
            bool lb_Password;

            // Fills the dial parameters with the entry's stored credentials; the out flag reports
            // whether a password was saved.
            RasApi32Lib.RasCheck(RasApi32Lib.RasGetEntryDialParams(null, lk_DialParams, out lb_Password));
            if (!lb_Password)
            {
                // This simplied implementation does not support the password prompt...
                throw new Exception("Could not find any default connection password.");
            }

            IntPtr lp_Handle = IntPtr.Zero;

            RasApi32Lib.RasCheck(RasApi32Lib.RasDial(null, null, lk_DialParams,
                                                     1u,
                                                     null, ref lp_Handle));
            return true;
        }

        /// <summary>
        /// True whenever WinInet reports any Internet connection, not only a dial-up one.
        /// </summary>
        public static bool IsConnected()
        {
            WinInetLib.InternetGetConnectedStateFlags lk_Flags;

            return WinInetLib.InternetGetConnectedState(out lk_Flags, 0);
        }

        /// <summary>
        /// The password comes from the non-serialized Password property, so the caller must set it
        /// at run time. dwSize tells RAS which structure size is being passed.
        /// </summary>
        public static void DialConnection(k_DialupConnectionInfo ak_Connection)
        {
            if (ak_Connection == null)
            {
                throw new ArgumentNullException("ak_Connection");
            }

            RasApi32Lib.RASDIALPARAMS dialParams = new RasApi32Lib.RASDIALPARAMS();
            dialParams.dwSize = Marshal.SizeOf(typeof(RasApi32Lib.RASDIALPARAMS));
            dialParams.szEntryName = ak_Connection.Name;
            dialParams.szUserName = ak_Connection.UserName;
            dialParams.szPassword = ak_Connection.Password;
            IntPtr lp_Handle = IntPtr.Zero;
            RasApi32Lib.RasCheck(RasApi32Lib.RasDial(null, null, dialParams,
                                                     1u,
                                                     null, ref lp_Handle));
        }

        public static IEnumerable<string> GetAllConnections()
        {
            return GetEntryNames(null);
        }

        /// <summary>
        /// No entries returns false, and exactly one entry is used directly. With several, the
        /// registry value is read: RemoteAccess\InternetProfile for major version 4 or 5.0,
        /// otherwise the Autodial default from the current user and then the local machine. If none
        /// is found, the first entry is used, so the result is false only when no entry exists or
        /// the chosen name is empty.
        /// </summary>
        static bool GetDefaultEntryName(out string as_EntryName)
        {
            as_EntryName = null;
            string[] strs = GetEntryNames(null);
            if (strs.Length == 0)
                return false;
            if (strs.Length == 1)
            {
                as_EntryName = strs[0];
                return true;
            }

            if (Environment.OSVersion.Version.Major == 4 ||
                (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 0)) // ME or 2000
            {
                using (RegistryKey rkey = Registry.CurrentUser.OpenSubKey("RemoteAccess"))
                {
                    if (rkey != null)
                    {
                        as_EntryName = rkey.GetValue("InternetProfile") as string;
                    }
                }
            }
            else // XP+
            {
                using (RegistryKey rkey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\RAS Autodial\Default"))
                {
                    if (rkey != null)
                    {
                        as_EntryName = rkey.GetValue("DefaultInternet") as string;
                    }
                }

                if (as_EntryName == null)
                {
                    using (
                        RegistryKey rkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\RAS Autodial\Default")
                        )
                    {
                        if (rkey != null)
                        {
                            as_EntryName = rkey.GetValue("DefaultInternet") as string;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(as_EntryName))
            {
                as_EntryName = strs[0];
            }

            return !string.IsNullOrEmpty(as_EntryName);
        }

        /// <summary>
        /// Starts with room for one entry, each entry's dwSize set. When the call fails with error
        /// 603, the loop treats it as a buffer that is too small and retries, relying on count
        /// having been updated by the failed call. Example: with 3 entries, the first pass fails
        /// with count 1 and the second allocates 3. With no entries, the result is an empty array.
        /// </summary>
        static string[] GetEntryNames(string as_PhoneBook)
        {
            string[] s = new string[0];
            int namesize = Marshal.SizeOf(typeof(RasApi32Lib.RasEntryName));
            int count = 1; // start with 1 RasEntryName object
            bool bDone = false;
            while (!bDone)
            {
                try
                {
                    int totalsize = count*namesize;
                    RasApi32Lib.RasEntryName[] names = new RasApi32Lib.RasEntryName[count];
                    for (int i = 0; i < names.Length; i++)
                    {
                        names[i].dwSize = namesize;
                    }

                    RasApi32Lib.RasCheck(RasApi32Lib.RasEnumEntries(null, as_PhoneBook, names, ref totalsize, out count));
                    if (count > 0)
                    {
                        s = new string[count];
                        for (int i = 0; i < count; i++)
                        {
                            s[i] = names[i].szEntryName;
                        }
                    }
                }
                catch (k_RasException ex)
                {
                    if (ex.ErrorCode == 603)
                    {
                        // Need to try again with correct size
                        continue;
                    }
                    throw;
                }
                bDone = true;
            }

            return s;
        }
    }
}
