/*
 * Holds compile-time constants for the Android variant of the application: its name, its
 * configuration name, the method name used to set that configuration, and the default config
 * directory, file name and extension.
 */
namespace Dralevio.Longinus.Common
{
	//-----------------------------------------------------------------------
	public class SiteKioskAndroidTools
	{
		public const string ApplicationName = "SiteKiosk Android";

		public const string ConfigName = "SiteKiosk Android";
		public const string ConfigSetMethodName = ConfigName + ".SetConfig";

		public const string DefConfigDirectory = "Config";
		public const string DefConfigFileName = "SiteKiosk.skacfg";
		public const string DefConfigFileExtension = "skacfg";
	}
}
