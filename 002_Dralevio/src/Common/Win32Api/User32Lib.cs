using System;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
    /// <summary>
    /// P/Invoke declarations for user32.dll system parameters. Needs Windows.
    /// </summary>
    internal static class User32Lib
    {
        internal const string LibraryName = "user32.dll";

        /// <summary>
        /// The SPI_* actions of SystemParametersInfo that the code uses.
        /// </summary>
        internal enum SystemParametersAction : uint
        {
            GetScreenSaverActive = 0x0010,
            GetScreenSaverRunning = 0x0072
        }

        /// <summary>
        /// The get actions above write a BOOL into pvParam.
        /// </summary>
        [DllImport(LibraryName, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SystemParametersInfoW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SystemParametersInfo(
            SystemParametersAction uiAction,
            uint uiParam,
            [MarshalAs(UnmanagedType.Bool)] ref bool pvParam,
            uint fWinIni);
    }
}
