/*
 * Wraps NetApi32 calls and token logon to find a domain controller, list the normal user accounts
 * on a server and check a user's credentials. Buffers allocated by the native calls are freed in
 * finally blocks once the call has succeeded.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Dralevio.Common.Win32Api;
using USER_INFO_0 = Dralevio.Common.Win32Api.NetApi32Lib.USER_INFO_0;

namespace Dralevio.Common.Security
{
  public static class ADHelper
  {
    public static string GetDomainControllerName(string domainName)
    {
      IntPtr lk_Buf;
      // A null first argument makes the local computer do the lookup.
      int li_Ret = NetApi32Lib.NetGetDCName(null, domainName, out lk_Buf);
      if (li_Ret != (int)Win32Error.ERROR_SUCCESS)
      {
        throw new Win32Exception(li_Ret);
      }
      try
      {
        String ls_Result = Marshal.PtrToStringUni(lk_Buf);
        if (!string.IsNullOrEmpty(ls_Result))
        {
          // Strips the leading backslashes of the returned name, so "\\dc01" becomes "dc01".
          ls_Result = ls_Result.TrimStart(new char[] {'\\'});
        }
        return ls_Result;
      }
      finally
      {
        NetApi32Lib.NetApiBufferFree(lk_Buf);
      }
    }

    public static IEnumerable<String> GetUserNames(String serverName)
    {
      int li_Entries;
      int li_TotalEntries;
      int li_ResumeHandle;
      IntPtr buf;
      // Level 0 returns names only, and MAX_PREFERRED_LENGTH lets the API size the buffer; any
      // return other than success throws before the buffer is read.
      int li_Ret = NetApi32Lib.NetUserEnum(serverName, 0, NetApi32Lib.FILTER_NORMAL_ACCOUNT, out buf, NetApi32Lib.MAX_PREFERRED_LENGTH, out li_Entries, out li_TotalEntries, out li_ResumeHandle);
      if (li_Ret != (int)Win32Error.ERROR_SUCCESS)
      {
        throw new Win32Exception(li_Ret);
      }
      try
      {
        List<String> lk_UserNames = new List<string>(li_Entries);
        IntPtr lk_Current = buf;
        for (int i = 0; i < li_Entries; i++)
        {
          USER_INFO_0 lk_UserInfo0 = (USER_INFO_0) Marshal.PtrToStructure(lk_Current, typeof(USER_INFO_0));
          lk_UserNames.Add(lk_UserInfo0.UserName);
          // Steps to the next entry by the marshaled size of one USER_INFO_0, since the entries
          // lie back to back in the buffer.
          lk_Current += Marshal.SizeOf(typeof(USER_INFO_0));
        }
        return lk_UserNames;
      }
      finally
      {
        NetApi32Lib.NetApiBufferFree(buf);
      }
    }

    /// <summary>
    /// Any exception, whether a failed logon or another error, yields false; a token that was
    /// opened is disposed either way.
    /// </summary>
    public static bool CheckUser(string userName, string domainName, string password)
    {
      k_AccessToken lk_AccessToken = null;
      try
      {
        lk_AccessToken = k_AccessToken.OpenForUser(userName, domainName, password);
        return true;
      }
      catch (System.Exception)
      {
        return false;
      }
      finally
      {
        if (lk_AccessToken != null)
        {
          lk_AccessToken.Dispose();
        }
      }
    }
  }
}
