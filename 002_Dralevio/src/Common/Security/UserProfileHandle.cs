/*
 * Loads the profile of the user behind an access token and keeps the profile handle as a critical
 * handle, so ReleaseHandle unloads it. The token is stored because unloading needs it, so it must
 * stay usable while this handle lives.
 */
using System.Security;
using System.Security.Principal;
using Dralevio.Common.Win32Api;
using PROFILEINFO = Dralevio.Common.Win32Api.UserEnvLib.PROFILEINFO;

namespace Dralevio.Common.Security
{
  public class UserProfileHandle : CriticalHandleNullIsInvalid
  {

    k_AccessToken token;

    public UserProfileHandle(k_AccessToken token)
    {
      if (token == null)
      {
        throw new System.ArgumentNullException("token");
      }
      // The token's user SID is translated to an NTAccount, whose string form becomes the profile
      // user name.
      NTAccount loAccount = (NTAccount) token.User.Translate(typeof (NTAccount));
      PROFILEINFO loProfile = new PROFILEINFO();
      loProfile.lpUserName = loAccount.ToString();
      loProfile.dwFlags = UserEnvLib.PT_TEMPORARY;

      if (!UserEnvLib.LoadUserProfile((System.IntPtr)token, loProfile))
      {
        throw new System.ComponentModel.Win32Exception();
      }
      base.handle = loProfile.hProfile;
      this.token = token;
    }

    protected override bool ReleaseHandle()
    {
      if (IsInvalid)
      {
        return true;
      }
      else
      {
        // The result of UnloadUserProfile becomes the result of the release.
        return UserEnvLib.UnloadUserProfile((System.IntPtr)token, base.handle);
      }
    }
  }
}
