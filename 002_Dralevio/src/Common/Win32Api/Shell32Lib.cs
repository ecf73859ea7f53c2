using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dralevio.Common.Win32Api
{
    /// <summary>
    /// P/Invoke and COM declarations for shell32.dll (and StrRetToBuf of shlwapi.dll): shell folders,
    /// their detail columns and the known-folder paths. Needs Windows.
    /// </summary>
    internal static class Shell32Lib
    {
        internal const string LibraryName = "shell32.dll";

        /// <summary>
        /// SFGAOF: attributes of a shell item, passed to and from ParseDisplayName.
        /// </summary>
        [Flags]
        internal enum SFGAO : uint
        {
        }

        /// <summary>
        /// SHCOLSTATEF: the default state of a detail column.
        /// </summary>
        [Flags]
        internal enum SHCOLSTATEF : uint
        {
        }

        /// <summary>
        /// PROPERTYKEY (SHCOLUMNID): a property set id and a property id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct PropertyKey
        {
            internal Guid fmtid;
            internal uint pid;
        }

        /// <summary>
        /// The union of STRRET: pOleStr when uType is STRRET_WSTR (0), uOffset for STRRET_OFFSET (1),
        /// cStr for STRRET_CSTR (2).
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal unsafe struct STRRET_DATA
        {
            [FieldOffset(0)]
            internal IntPtr pOleStr;
            [FieldOffset(0)]
            internal uint uOffset;
            [FieldOffset(0)]
            internal fixed byte cStr[260];
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct STRRET
        {
            internal uint uType;
            internal STRRET_DATA data;
        }

        /// <summary>
        /// SHELLDETAILS: the text of one detail column of an item.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct ShellDetails
        {
            internal int fmt;
            internal int cxChar;
            internal STRRET str;
        }

        [ComImport]
        [Guid("000214E6-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellFolder
        {
            void ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                ref uint pchEaten, out IntPtr ppidl, ref SFGAO pdwAttributes);

            [return: MarshalAs(UnmanagedType.Interface)]
            object EnumObjects(IntPtr hwnd, uint grfFlags);

            [return: MarshalAs(UnmanagedType.Interface)]
            object BindToObject(IntPtr pidl, IntPtr pbc, [In] ref Guid riid);

            [return: MarshalAs(UnmanagedType.Interface)]
            object BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid);

            [PreserveSig]
            int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateViewObject(IntPtr hwndOwner, [In] ref Guid riid);

            void GetAttributesOf(uint cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref SFGAO rgfInOut);

            [return: MarshalAs(UnmanagedType.Interface)]
            object GetUIObjectOf(IntPtr hwndOwner, uint cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl,
                [In] ref Guid riid, IntPtr rgfReserved);

            void GetDisplayNameOf(IntPtr pidl, uint uFlags, out STRRET pName);

            IntPtr SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, uint uFlags);
        }

        /// <summary>
        /// A COM interface's vtable holds only the slots declared on it, so the IShellFolder slots are
        /// declared again, in their order, before the IShellFolder2 ones.
        /// </summary>
        [ComImport]
        [Guid("93F2F68C-1D1B-11d3-A30E-00C04F79ABD1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellFolder2
        {
            void ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                ref uint pchEaten, out IntPtr ppidl, ref SFGAO pdwAttributes);

            [return: MarshalAs(UnmanagedType.Interface)]
            object EnumObjects(IntPtr hwnd, uint grfFlags);

            [return: MarshalAs(UnmanagedType.Interface)]
            object BindToObject(IntPtr pidl, IntPtr pbc, [In] ref Guid riid);

            [return: MarshalAs(UnmanagedType.Interface)]
            object BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid);

            [PreserveSig]
            int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateViewObject(IntPtr hwndOwner, [In] ref Guid riid);

            void GetAttributesOf(uint cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref SFGAO rgfInOut);

            [return: MarshalAs(UnmanagedType.Interface)]
            object GetUIObjectOf(IntPtr hwndOwner, uint cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl,
                [In] ref Guid riid, IntPtr rgfReserved);

            void GetDisplayNameOf(IntPtr pidl, uint uFlags, out STRRET pName);

            IntPtr SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, uint uFlags);

            Guid GetDefaultSearchGUID();

            [return: MarshalAs(UnmanagedType.Interface)]
            object EnumSearches();

            void GetDefaultColumn(uint dwRes, out uint pSort, out uint pDisplay);

            [PreserveSig]
            int GetDefaultColumnState(uint iColumn, out SHCOLSTATEF pcsFlags);

            [PreserveSig]
            int GetDetailsEx(IntPtr pidl, [In] ref PropertyKey pscid, out object pv);

            [PreserveSig]
            int GetDetailsOf(IntPtr pidl, uint iColumn, out ShellDetails psd);

            [PreserveSig]
            int MapColumnToSCID(uint iColumn, out PropertyKey pscid);
        }

        [DllImport(LibraryName)]
        internal static extern int SHGetDesktopFolder([MarshalAs(UnmanagedType.Interface)] out IShellFolder ppshf);

        /// <summary>
        /// For STRRET_WSTR it frees pstr.data.pOleStr itself.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "StrRetToBufW")]
        internal static extern int StrRetToBuf(ref STRRET pstr, IntPtr pidl, StringBuilder pszBuf, uint cchBuf);

        /// <summary>
        /// The path is allocated with CoTaskMemAlloc; the caller frees it.
        /// </summary>
        [DllImport(LibraryName)]
        internal static extern int SHGetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// pszPath needs room for MAX_PATH characters.
        /// </summary>
        [DllImport(LibraryName, CharSet = CharSet.Unicode, EntryPoint = "SHGetFolderPathW")]
        internal static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, StringBuilder pszPath);
    }
}
