/*
 * Declares P/Invoke bindings to wininet.dll for checking internet connection state and for
 * starting and hanging up automatic dial-up connections.
 */
using System;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
    internal static class WinInetLib
    {
        /// <summary>
        /// The shared DLL name used by all three imports.
        /// </summary>
        internal const string LibraryName = "wininet.dll";

        /// <summary>
        /// A flag set, so the value returned through Description can combine several bits, e.g. 0x2
        /// | 0x40 = 0x42.
        /// </summary>
        [Flags]
        internal enum InternetGetConnectedStateFlags
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_CONNECTION_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }

        /// <summary>
        /// SetLastError lets a caller read Marshal.GetLastWin32Error after a false result.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true)]
        internal static extern bool InternetGetConnectedState(
            out InternetGetConnectedStateFlags Description,
            int ReservedValue);


        [DllImport(LibraryName, SetLastError = true)]
        internal static extern bool InternetAutodial(
            InternetAutoDialFlags dwFlags,
            IntPtr hwndParent);

        /// <summary>
        /// These values can be OR-ed together in dwFlags.
        /// </summary>
        [Flags]
        internal enum InternetAutoDialFlags
        {
            INTERNET_AUTODIAL_FORCE_ONLINE = 1,
            INTERNET_AUTODIAL_FORCE_UNATTENDED = 2,
            INTERNET_AUTODIAL_FAILIFSECURITYCHECK = 4,
            INTERNET_DIAL_UNATTENDED = 0x8000,
            INTERNET_DIAL_SHOW_OFFLINE = 0x4000,
            INTERNET_DIAL_FORCE_PROMPT = 0x2000
        }

        /// <summary>
        /// Takes only a reserved integer and no connection handle.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true)]
        internal static extern bool InternetAutodialHangup(int dwReserved);
    }
}
