/*
 * Constants for the remote client grouped by region: application and config names, the config-set
 * method name, default and local config file locations, Windows service registration strings, and
 * the session monitor's name and executable. The config paths are built on an unexpanded
 * $(ProductConfigDirectory) placeholder.
 */
namespace Dralevio.Longinus.Common
{
  public static class SiteRemoteClientTools
  {
    #region Overall Application Infos

    public const string ApplicationName = "SiteRemote Client";
    public const string ConfigApplicationName = "SiteRemote Client Config";

    public const string ConfigSetMethodName = "RemoteClient.SetDefaultConfig";

    #endregion

    #region Standard Config Infos

    public const string DefConfigDirectory = @"$(ProductConfigDirectory)";

    public const string MainConfigName = "Default";

    public const string DefMainConfigFileName = "SiteRemoteClient.config";

    /// <summary>
    /// A literal copy of DefConfigDirectory plus DefMainConfigFileName; editing either one does not
    /// update this string.
    /// </summary>
    public const string DefMainConfigFullPath = @"$(ProductConfigDirectory)\SiteRemoteClient.config";

    public const string LocalConfigName = "Local";

    public const string DefLocalConfigFileName = "SiteRemoteClient.local.config";

    /// <summary>
    /// Same literal pattern as the main config path, with DefLocalConfigFileName, so all three
    /// constants must be edited together.
    /// </summary>
    public const string DefLocalConfigFullPath = @"$(ProductConfigDirectory)\SiteRemoteClient.local.config";

    /// <summary>
    /// Shares its value with ApplicationName and ServiceName, but the three are separate constants
    /// and can diverge.
    /// </summary>
    public const string AltMainConfigName = "SiteRemote Client";

    #endregion

    #region Service Infos

    public const string ServiceName = "SiteRemote Client";
    public const string ServiceDisplayName = "SiteRemote Client";
    public const string ServiceDescription = "Provides status information and control capabilities to a SiteRemote server.";
    /// <summary>
    /// A null dependency string; the constant carries no service name.
    /// </summary>
    public const string ServiceDependedOn = null;

    #endregion


    #region SessionMonitor Infos

    public const string SessionMonitorAppName = "SiteRemote SessionMonitor";
    public const string SessionMonitorFileName = "SessionMonitor.exe";
    #endregion

  }
}
