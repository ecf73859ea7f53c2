using System;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
    /// <summary>
    /// P/Invoke declarations for netapi32.dll: domain controllers and user accounts. The functions
    /// return a Win32 error code (NERR_Success = 0) and allocate their buffers, which
    /// NetApiBufferFree releases. Needs Windows.
    /// </summary>
    internal static class NetApi32Lib
    {
        internal const string LibraryName = "netapi32.dll";

        internal const int FILTER_NORMAL_ACCOUNT = 0x0002;
        internal const int MAX_PREFERRED_LENGTH = -1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct USER_INFO_0
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string UserName;
        }

        [DllImport(LibraryName, CharSet = CharSet.Unicode)]
        internal static extern int NetGetDCName(string servername, string domainname, out IntPtr bufptr);

        [DllImport(LibraryName, CharSet = CharSet.Unicode)]
        internal static extern int NetUserEnum(
            string servername,
            int level,
            int filter,
            out IntPtr bufptr,
            int prefmaxlen,
            out int entriesread,
            out int totalentries,
            out int resume_handle);

        [DllImport(LibraryName)]
        internal static extern int NetApiBufferFree(IntPtr Buffer);
    }
}
