using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Dralevio.Common.Win32Api
{
    /// <summary>
    /// P/Invoke declarations for kernel32.dll: files, volumes, devices, reparse points, version,
    /// memory status, processes and waitable timers. Needs Windows.
    /// </summary>
    internal static class Kernel32Lib
    {
        internal const string LibraryName = "kernel32.dll";

        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Opens the reparse point itself instead of following it to its target.
        /// </summary>
        internal const uint FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;
        /// <summary>
        /// Needed to get a handle to a directory, which is where a junction lives.
        /// </summary>
        internal const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        internal const int MAX_PATH = 260;
        internal const int ERROR_FILE_EXISTS = 80;
        internal const int ERROR_ALREADY_EXISTS = 183;
        internal const int FSCTL_SET_REPARSE_POINT = 0x000900A4;

        /// <summary>
        /// FileShare and FileMode carry the same numbers as the native share mode and creation
        /// disposition (FileMode.Append excepted). Returns INVALID_HANDLE_VALUE (-1) on failure.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateFileW")]
        internal static extern IntPtr CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            FileShare dwShareMode,
            IntPtr lpSecurityAttributes,
            FileMode dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        [DllImport(LibraryName, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeviceIoControl(
            IntPtr hDevice,
            int dwIoControlCode,
            IntPtr lpInBuffer,
            int nInBufferSize,
            IntPtr lpOutBuffer,
            int nOutBufferSize,
            out int lpBytesReturned,
            IntPtr lpOverlapped);

        [DllImport(LibraryName, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateHardLinkW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CreateHardLink(
            string lpFileName,
            string lpExistingFileName,
            IntPtr lpSecurityAttributes);

        [DllImport(LibraryName, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "DeleteFileW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteFile(string lpFileName);

        /// <summary>
        /// The runtime may overwrite the thread's last error between calls, so a P/Invoke of
        /// GetLastError is unreliable; this returns the code saved after the last SetLastError import.
        /// </summary>
        internal static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

        [DllImport(LibraryName, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetDiskFreeSpaceExW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetDiskFreeSpaceEx(
            string lpDirectoryName,
            out long lpFreeBytesAvailableToCaller,
            out long lpTotalNumberOfBytes,
            out long lpTotalNumberOfFreeBytes);

        [DllImport(LibraryName, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetVolumeInformationW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetVolumeInformation(
            string lpRootPathName,
            StringBuilder lpVolumeNameBuffer,
            uint nVolumeNameSize,
            out uint lpVolumeSerialNumber,
            out uint lpMaximumComponentLength,
            out uint lpFileSystemFlags,
            StringBuilder lpFileSystemNameBuffer,
            uint nFileSystemNameSize);

        /// <summary>
        /// ushort matches the native wSuiteMask field, so the struct layout stays aligned.
        /// </summary>
        [Flags]
        internal enum e_SuiteTypes : ushort
        {
            VER_SUITE_SMALLBUSINESS = 0x0001,
            VER_SUITE_ENTERPRISE = 0x0002,
            VER_SUITE_BACKOFFICE = 0x0004,
            VER_SUITE_TERMINAL = 0x0010,
            VER_SUITE_SMALLBUSINESS_RESTRICTED = 0x0020,
            VER_SUITE_EMBEDDEDNT = 0x0040,
            VER_SUITE_DATACENTER = 0x0080,
            VER_SUITE_SINGLEUSERTS = 0x0100,
            VER_SUITE_PERSONAL = 0x0200,
            VER_SUITE_BLADE = 0x0400,
            VER_SUITE_STORAGE_SERVER = 0x2000,
            VER_SUITE_COMPUTE_SERVER = 0x4000,
            VER_SUITE_WH_SERVER = 0x8000
        }

        /// <summary>
        /// OSVERSIONINFOEXW; a class, so GetVersionEx takes it without ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class OSVERSIONINFOEX
        {
            /// <summary>
            /// The API reads this size to tell which structure version it was given, so it has to
            /// hold the marshaled size of this class.
            /// </summary>
            internal uint dwOSVersionInfoSize = (uint)Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            internal uint MajorVersion;
            internal uint MinorVersion;
            internal uint BuildNumber;
            internal PlatformID PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string CSDVersion;
            internal ushort ServicePackMajor;
            internal ushort ServicePackMinor;
            internal e_SuiteTypes SuiteMask;
            internal byte ProductType;
            internal byte Reserved;
        }

        [DllImport(LibraryName, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetVersionExW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetVersionEx([In, Out] OSVERSIONINFOEX lpVersionInformation);

        [DllImport(LibraryName, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetProductInfo(
            uint dwOSMajorVersion,
            uint dwOSMinorVersion,
            uint dwSpMajorVersion,
            uint dwSpMinorVersion,
            out uint pdwReturnedProductType);

        /// <summary>
        /// A class, so GlobalMemoryStatusEx takes it without ref; dwLength is preset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class MEMORYSTATUSEX
        {
            internal uint dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            internal uint dwMemoryLoad;
            internal ulong ullTotalPhys;
            internal ulong ullAvailPhys;
            internal ulong ullTotalPageFile;
            internal ulong ullAvailPageFile;
            internal ulong ullTotalVirtual;
            internal ulong ullAvailVirtual;
            internal ulong ullAvailExtendedVirtual;
        }

        [DllImport(LibraryName, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX lpBuffer);

        /// <summary>
        /// Returns a pseudo-handle that needs no CloseHandle.
        /// </summary>
        [DllImport(LibraryName)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport(LibraryName, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetExitCodeProcess(IntPtr hProcess, out uint lpExitCode);

        [DllImport(LibraryName, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport(LibraryName, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWow64Process(IntPtr hProcess, [MarshalAs(UnmanagedType.Bool)] out bool Wow64Process);

        /// <summary>
        /// PTIMERAPCROUTINE.
        /// </summary>
        internal delegate void TimerAPCProc(IntPtr lpArgToCompletionRoutine, uint dwTimerLowValue, uint dwTimerHighValue);

        [DllImport(LibraryName, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateWaitableTimerW")]
        private static extern SafeWaitHandle CreateWaitableTimerNative(
            IntPtr lpTimerAttributes,
            [MarshalAs(UnmanagedType.Bool)] bool bManualReset,
            string lpTimerName);

        /// <summary>
        /// Creates a waitable timer. Throws Win32Exception on failure, and with ERROR_ALREADY_EXISTS
        /// (183) when a timer of that name exists, instead of returning a handle to it.
        /// </summary>
        internal static SafeWaitHandle CreateWaitableTimer(IntPtr lpTimerAttributes, bool bManualReset, string lpTimerName)
        {
            SafeWaitHandle lk_Handle = CreateWaitableTimerNative(lpTimerAttributes, bManualReset, lpTimerName);
            // The error is read at once, before Dispose runs, so that no later call can replace
            // it.
            int li_Error = Marshal.GetLastWin32Error();
            // A valid handle with ERROR_ALREADY_EXISTS is an existing named timer that was opened,
            // not created; it is treated as a failure.
            if (lk_Handle.IsInvalid || li_Error == ERROR_ALREADY_EXISTS)
            {
                // Disposing before the throw keeps the handle from leaking on either failure path.
                lk_Handle.Dispose();
                throw new Win32Exception(li_Error);
            }
            return lk_Handle;
        }

        /// <summary>
        /// pDueTime is in 100 ns units; a negative value is relative to now and a positive one is
        /// an absolute FILETIME. lPeriod is in milliseconds, and 0 fires once.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetWaitableTimer(
            SafeWaitHandle hTimer,
            [In] ref long pDueTime,
            int lPeriod,
            TimerAPCProc pfnCompletionRoutine,
            IntPtr lpArgToCompletionRoutine,
            [MarshalAs(UnmanagedType.Bool)] bool fResume);

        [DllImport(LibraryName, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CancelWaitableTimer(SafeWaitHandle hTimer);

        /// <summary>
        /// Maps a Win32 error to the managed IO exception that .NET throws for it; other codes come
        /// back as the same Win32Exception.
        /// </summary>
        internal static Exception ConvertException(Win32Exception ak_Ex)
        {
            // Codes that are not listed come back as the same Win32Exception instance.
            switch (ak_Ex.NativeErrorCode)
            {
                case 2:     // ERROR_FILE_NOT_FOUND
                    return new FileNotFoundException(ak_Ex.Message, ak_Ex);
                case 3:     // ERROR_PATH_NOT_FOUND
                    return new DirectoryNotFoundException(ak_Ex.Message, ak_Ex);
                case 5:     // ERROR_ACCESS_DENIED
                    return new UnauthorizedAccessException(ak_Ex.Message, ak_Ex);
                case 15:    // ERROR_INVALID_DRIVE
                    return new DriveNotFoundException(ak_Ex.Message, ak_Ex);
                case 38:    // ERROR_HANDLE_EOF
                    return new EndOfStreamException(ak_Ex.Message, ak_Ex);
                case 206:   // ERROR_FILENAME_EXCED_RANGE
                    return new PathTooLongException(ak_Ex.Message, ak_Ex);
                case 87:    // ERROR_INVALID_PARAMETER
                case 123:   // ERROR_INVALID_NAME
                    return new ArgumentException(ak_Ex.Message, ak_Ex);
                case 21:    // ERROR_NOT_READY
                case 32:    // ERROR_SHARING_VIOLATION
                case 33:    // ERROR_LOCK_VIOLATION
                case 112:   // ERROR_DISK_FULL
                case ERROR_FILE_EXISTS:
                case ERROR_ALREADY_EXISTS:
                    return new IOException(ak_Ex.Message, ak_Ex);
            }
            return ak_Ex;
        }

        internal const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        internal const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;
        internal const uint SYMLINK_FLAG_RELATIVE = 1;
        /// <summary>
        /// MAXIMUM_REPARSE_DATA_BUFFER_SIZE, in bytes.
        /// </summary>
        internal const int MAXIMUM_REPARSE_DATA_BUFFER_SIZE = 16 * 1024;

        /// <summary>
        /// Copies "substitute\0print\0" into ak_Buffer and returns the number of bytes used, or
        /// throws ArgumentException when the names do not fit.
        /// </summary>
        private static unsafe int FillPathBuffer(char* ak_Buffer, int ai_Capacity, string as_Substitute, string as_Print)
        {
            // Capacity and lengths are in chars, and the 2 covers both terminators. A 10-char
            // substitute and a 6-char print name need 18 chars, and 36 bytes are returned.
            if (as_Substitute.Length + as_Print.Length + 2 > ai_Capacity)
                throw new ArgumentException("Reparse target path is too long.", "target");
            int li_Pos = 0;
            foreach (char lc_Char in as_Substitute)
                ak_Buffer[li_Pos++] = lc_Char;
            ak_Buffer[li_Pos++] = '\0';
            foreach (char lc_Char in as_Print)
                ak_Buffer[li_Pos++] = lc_Char;
            ak_Buffer[li_Pos++] = '\0';
            return li_Pos * sizeof(char);
        }

        /// <summary>
        /// REPARSE_DATA_BUFFER of a junction (mount point). Blittable, so it can be pinned; Size is
        /// the number of bytes to pass to FSCTL_SET_REPARSE_POINT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct MOUNT_POINT_REPARSE_BUFFER
        {
            internal uint ReparseTag;
            internal ushort ReparseDataLength;
            internal ushort Reserved;
            internal ushort SubstituteNameOffset;
            internal ushort SubstituteNameLength;
            internal ushort PrintNameOffset;
            internal ushort PrintNameLength;
            /// <summary>
            /// The header before the path is 16 bytes (4 tag, 2 length, 2 reserved, 4 ushort
            /// offsets and lengths), so 8184 chars bring the struct to exactly 16384 bytes.
            /// </summary>
            internal fixed char PathBuffer[(MAXIMUM_REPARSE_DATA_BUFFER_SIZE - 16) / 2];

            /// <summary>
            /// A junction always points at an absolute path in NT form ("\??\C:\dir").
            /// </summary>
            internal MOUNT_POINT_REPARSE_BUFFER(string target)
            {
                // A struct constructor must assign every field before this can be used, as fixed
                // on PathBuffer does; it also zeroes the unused part of the buffer.
                this = default(MOUNT_POINT_REPARSE_BUFFER);
                // A relative target is resolved against the current directory, because a junction
                // only holds absolute paths.
                string ls_Print = Path.GetFullPath(target);
                string ls_Substitute = @"\??\" + ls_Print;
                fixed (char* lp_Buffer = PathBuffer)
                {
                    int li_Bytes = FillPathBuffer(lp_Buffer, (MAXIMUM_REPARSE_DATA_BUFFER_SIZE - 16) / 2, ls_Substitute, ls_Print);
                    ReparseTag = IO_REPARSE_TAG_MOUNT_POINT;
                    // ReparseDataLength counts the bytes after the 8-byte tag/length/reserved
                    // header: 8 bytes of offsets and lengths plus the path bytes. For "C:\d" that
                    // is 8 + (8 + 4 + 2) * 2 = 36, and Size is 44.
                    ReparseDataLength = (ushort)(8 + li_Bytes);
                }
                SubstituteNameOffset = 0;
                // Name lengths are in bytes and leave out the terminator; offsets are relative to
                // PathBuffer.
                SubstituteNameLength = (ushort)(ls_Substitute.Length * 2);
                // The print name starts after the substitute name and its 2-byte terminator.
                PrintNameOffset = (ushort)(SubstituteNameLength + 2);
                PrintNameLength = (ushort)(ls_Print.Length * 2);
            }

            internal int Size
            {
                get { return 8 + ReparseDataLength; }
            }
        }

        /// <summary>
        /// REPARSE_DATA_BUFFER of a symbolic link. Blittable, so it can be pinned; Size is the
        /// number of bytes to pass to FSCTL_SET_REPARSE_POINT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct SYMBOLIC_LINK_REPARSE_BUFFER
        {
            internal uint ReparseTag;
            internal ushort ReparseDataLength;
            internal ushort Reserved;
            internal ushort SubstituteNameOffset;
            internal ushort SubstituteNameLength;
            internal ushort PrintNameOffset;
            internal ushort PrintNameLength;
            internal uint Flags;
            /// <summary>
            /// The header is 20 bytes here, counting Flags, so the path buffer holds 8182 chars.
            /// </summary>
            internal fixed char PathBuffer[(MAXIMUM_REPARSE_DATA_BUFFER_SIZE - 20) / 2];

            /// <summary>
            /// A rooted target is stored in NT form ("\??\C:\file"); a relative one is stored as it is
            /// with SYMLINK_FLAG_RELATIVE.
            /// </summary>
            internal SYMBOLIC_LINK_REPARSE_BUFFER(string target)
            {
                this = default(SYMBOLIC_LINK_REPARSE_BUFFER);
                bool lb_Rooted = Path.IsPathRooted(target);
                // A target rooted without a drive, such as "\dir", gets the current drive from
                // GetFullPath. A relative target is stored exactly as given.
                string ls_Print = lb_Rooted ? Path.GetFullPath(target) : target;
                string ls_Substitute = lb_Rooted ? @"\??\" + ls_Print : target;
                fixed (char* lp_Buffer = PathBuffer)
                {
                    int li_Bytes = FillPathBuffer(lp_Buffer, (MAXIMUM_REPARSE_DATA_BUFFER_SIZE - 20) / 2, ls_Substitute, ls_Print);
                    ReparseTag = IO_REPARSE_TAG_SYMLINK;
                    // 12 covers the four offset and length fields plus Flags.
                    ReparseDataLength = (ushort)(12 + li_Bytes);
                }
                // A relative link has no NT prefix and must carry SYMLINK_FLAG_RELATIVE.
                Flags = lb_Rooted ? 0 : SYMLINK_FLAG_RELATIVE;
                SubstituteNameOffset = 0;
                SubstituteNameLength = (ushort)(ls_Substitute.Length * 2);
                PrintNameOffset = (ushort)(SubstituteNameLength + 2);
                PrintNameLength = (ushort)(ls_Print.Length * 2);
            }

            internal int Size
            {
                get { return 8 + ReparseDataLength; }
            }
        }
    }
}
