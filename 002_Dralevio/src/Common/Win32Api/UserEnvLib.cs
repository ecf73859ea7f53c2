/*
 * Declares P/Invoke entry points in userenv.dll for loading and unloading a user profile, creating
 * and destroying an environment block for a token, and expanding environment strings for a user.
 * It also defines the PROFILEINFO structure that LoadUserProfile reads and fills. Each function
 * returns a Win32 BOOL, marshalled to bool.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dralevio.Common.Win32Api
{
  internal static class UserEnvLib
  {
    internal const string LibraryName = "userenv.dll";
    internal const uint PI_NOUI = 0x00000001;
    /// <summary>
    /// The flag UserProfileHandle passes to LoadUserProfile; the same value as PI_NOUI.
    /// </summary>
    internal const uint PT_TEMPORARY = PI_NOUI;
  
    /// <summary>
    /// CharSet.Auto selects the wide-character form on current Windows, which matches the LPTStr
    /// strings in PROFILEINFO.
    /// </summary>
    [DllImport(LibraryName, PreserveSig = true, CharSet = CharSet.Auto)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool LoadUserProfile(
      IntPtr hToken,
      [In, Out, MarshalAs(UnmanagedType.LPStruct)] PROFILEINFO lpProfileInfo);
    
    [DllImport(LibraryName, PreserveSig=true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool UnloadUserProfile(
      IntPtr hToken,
      IntPtr hProfile);

    /// <summary>
    /// A block created here must later be released with DestroyEnvironmentBlock.
    /// </summary>
    [DllImport(LibraryName)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool CreateEnvironmentBlock(
      out IntPtr lpEnvironment,
      IntPtr hToken,
      bool bInherit);
  
    [DllImport(LibraryName)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool DestroyEnvironmentBlock(
      IntPtr lpEnvironment);

    /// <summary>
    /// dwSize is the capacity of lpDest in characters.
    /// </summary>
    [DllImport(LibraryName)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool ExpandEnvironmentStringsForUser(
      IntPtr hToken,
      string lpSrc,
      StringBuilder lpDest, 
      uint dwSize);

    [StructLayout(LayoutKind.Sequential, Pack=1)]
    internal class PROFILEINFO
    {
      /// <summary>
      /// The marshalled size: 32 with 4-byte pointers, 56 with 8-byte pointers.
      /// </summary>
      internal readonly uint dwSize = (uint)Marshal.SizeOf(typeof(PROFILEINFO));
      /// <summary>
      /// Flags such as PI_NOUI are set here before the call.
      /// </summary>
      internal uint dwFlags = 0;
      [MarshalAs(UnmanagedType.LPTStr)]
      internal string lpUserName;
      [MarshalAs(UnmanagedType.LPTStr)]
      internal string lpProfilePath;
      [MarshalAs(UnmanagedType.LPTStr)]
      internal string lpDefaultPath;
      [MarshalAs(UnmanagedType.LPTStr)]
      internal string lpServerName;
      [MarshalAs(UnmanagedType.LPTStr)]
      internal string lpPolicyPath;
      /// <summary>
      /// LoadUserProfile writes the loaded profile handle here; UnloadUserProfile takes that
      /// handle.
      /// </summary>
      internal IntPtr hProfile = IntPtr.Zero;
    }
  }
}
