using System;

namespace Dralevio.Longinus.Common
{
  /// <summary>
  /// This Enumeration holds all commands that align with the SiteDog.e_AppControlCmd-enum
  /// </summary>
  [Serializable]
  public enum e_ProgramCmd
  {
    /// <summary>
    /// Calls OpenApplication context method for SiteKiosk
    /// </summary>
    Start = 0,
    /// <summary>
    /// Calls Restart context method for SiteKiosk
    /// </summary>
    Restart,
    /// <summary>
    /// Calls Close context method for SiteKiosk
    /// </summary>
    Shutdown,
    /// <summary>
    /// Calls CurrentSession.Logoff context method for Session 
    /// </summary>
    Logoff,
    /// <summary>
    /// Calls ShutdownOptions.ForceShutdown method for Windows
    /// </summary>
    Reset,
  };
}
