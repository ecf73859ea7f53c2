/*
 * Reports whether the Windows screen saver is enabled or currently running by querying
 * SystemParametersInfo, throwing Win32Exception when the query fails.
 */
using System.ComponentModel;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.Diagnostics {
  using static User32Lib;

  public static class k_SystemInfoHelper {
    public static bool IsScreenSaverActive ( ) {
      bool l_Sts = false;

      // The flag comes back through the ref bool, while the call's own return value only signals
      // success.
      if ( SystemParametersInfo (
        SystemParametersAction.GetScreenSaverActive, 0, ref l_Sts, 0)) {
        return l_Sts;
      } else {
        // The parameterless Win32Exception takes its error code from the last Win32 error.
        throw new Win32Exception ( );
      }
    }

    public static bool IsScreenSaverRunning ( ) {
      bool l_Sts = false;

      if ( SystemParametersInfo (
        SystemParametersAction.GetScreenSaverRunning, 0, ref l_Sts, 0)) {
        return l_Sts;
      } else {
        throw new Win32Exception ( );
      }
    }
  }
}
