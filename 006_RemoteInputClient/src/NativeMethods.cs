/*
 * Imports user32 GetWindowLong and SetWindowLong. With SetLastError set, callers can read a
 * failure code through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace RemoteInput.Client
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
