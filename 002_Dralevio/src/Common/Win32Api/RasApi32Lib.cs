/*
 * Declares the rasapi32 calls for listing phonebook entries, reading an entry's stored dial
 * parameters and dialling, plus the buffers they fill. RasEnumEntries fills an array of
 * RasEntryName, RasGetEntryDialParams fills a RASDIALPARAMS for one entry, and RasDial takes that
 * same RASDIALPARAMS instance to connect; RasCheck wraps any of these results.
 */
using System;
using System.Runtime.InteropServices;
using Dralevio.Common.Net;

namespace Dralevio.Common.Win32Api
{
    /// <summary>
    /// P/Invoke declarations for rasapi32.dll (dial-up). The functions return a RAS error code,
    /// 0 on success; RasCheck turns a failure into k_RasException. Needs Windows.
    /// </summary>
    internal static class RasApi32Lib
    {
        internal const string LibraryName = "rasapi32.dll";

        /// <summary>
        /// These limits size the inline string buffers below; each field adds one character for the
        /// terminating null.
        /// </summary>
        internal const int RAS_MaxEntryName = 256;
        internal const int RAS_MaxPhoneNumber = 128;
        internal const int RAS_MaxCallbackNumber = RAS_MaxPhoneNumber;
        internal const int UNLEN = 256;
        internal const int PWLEN = 256;
        internal const int DNLEN = 15;
        internal const int MAX_PATH = 260;

        /// <summary>
        /// RASDIALPARAMSW; a class, so it is passed without ref. dwSize is preset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class RASDIALPARAMS
        {
            /// <summary>
            /// The API reads dwSize to recognise the structure layout, so it must equal the
            /// marshalled size; computing it from the type keeps it correct for 32- and 64-bit
            /// processes.
            /// </summary>
            internal int dwSize = Marshal.SizeOf(typeof(RASDIALPARAMS));
            /// <summary>
            /// ByValTStr makes an inline UTF-16 array, here 257 characters for the entry name,
            /// rather than a pointer to a string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
            internal string szEntryName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxPhoneNumber + 1)]
            internal string szPhoneNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxCallbackNumber + 1)]
            internal string szCallbackNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UNLEN + 1)]
            internal string szUserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PWLEN + 1)]
            internal string szPassword;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DNLEN + 1)]
            internal string szDomain;
            internal int dwSubEntry;
            /// <summary>
            /// IntPtr makes this field pointer-sized, so the structure's size and dwSize differ
            /// between 32- and 64-bit processes.
            /// </summary>
            internal IntPtr dwCallbackId;
        }

        /// <summary>
        /// RASENTRYNAMEW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct RasEntryName
        {
            /// <summary>
            /// Unlike RASDIALPARAMS, this struct has no preset, so the caller must set dwSize to
            /// Marshal.SizeOf(typeof(RasEntryName)) before passing the array.
            /// </summary>
            internal int dwSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
            internal string szEntryName;
            internal int dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH + 1)]
            internal string szPhonebookPath;
        }

        /// <summary>
        /// RasDialFunc1, the notifier of type 1.
        /// </summary>
        internal delegate void RasDialFunc1(IntPtr hrasconn, uint unMsg, int rascs, int dwError, int dwExtendedError);

        /// <summary>
        /// The class parameter needs [In, Out], because by default a class is marshalled in only
        /// and the filled fields would not reach the caller; lpfPassword reports whether a stored
        /// password came back.
        /// </summary>
        [DllImport(LibraryName, CharSet = CharSet.Unicode, EntryPoint = "RasGetEntryDialParamsW")]
        internal static extern int RasGetEntryDialParams(
            string lpszPhonebook,
            [In, Out] RASDIALPARAMS lprasdialparams,
            [MarshalAs(UnmanagedType.Bool)] out bool lpfPassword);

        /// <summary>
        /// With a null notifier the call is synchronous. lpRasDialExtensions is a RASDIALEXTENSIONS
        /// or null.
        /// </summary>
        [DllImport(LibraryName, CharSet = CharSet.Unicode, EntryPoint = "RasDialW")]
        internal static extern int RasDial(
            [MarshalAs(UnmanagedType.AsAny)] object lpRasDialExtensions,
            string lpszPhonebook,
            [In] RASDIALPARAMS lpRasDialParams,
            uint dwNotifierType,
            RasDialFunc1 lpvNotifier,
            ref IntPtr lphRasConn);

        /// <summary>
        /// lpcb carries the array's size in bytes in and the size the call needs out; lpcEntries
        /// receives the number of entries written, and [In, Out] copies them back into the array.
        /// </summary>
        [DllImport(LibraryName, CharSet = CharSet.Unicode, EntryPoint = "RasEnumEntriesW")]
        internal static extern int RasEnumEntries(
            string reserved,
            string lpszPhonebook,
            [In, Out] RasEntryName[] lprasentryname,
            ref int lpcb,
            out int lpcEntries);

        /// <summary>
        /// Any nonzero code throws, so RasCheck(RasDial(...)) either returns normally or raises
        /// k_RasException carrying that code.
        /// </summary>
        internal static void RasCheck(int ai_Result)
        {
            if (ai_Result != 0)
                throw new k_RasException(ai_Result);
        }
    }
}
