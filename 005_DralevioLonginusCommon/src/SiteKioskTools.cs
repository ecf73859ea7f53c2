/*
 * Derives which product features a kiosk configuration XML document turns on.
 * MakeConfiguredFeatures starts from three features that every result contains and optionally adds
 * the digital signage player. It then runs one XPath query per feature against the document root
 * and ORs in the matching flag whenever a node is found. The XPath constants below use the prefix
 * s, which is bound to the configuration namespace only inside MakeConfiguredFeatures. The
 * registry and directory constants are built by concatenating the shared names above.
 */
using System.Xml;

namespace Dralevio.Longinus.Common
{
	//-----------------------------------------------------------------------
	public static class SiteKioskTools
	{
		public const string ApplicationName = "SiteKiosk";

		public const string ContentFilterPluginName = "SiteCoach";
		public const string PaymentPluginName = "SiteCash";
		public const string TelephonyPluginName = "SitePhone";
		public const string WatchdogPluginName = "SiteDog";
		public const string WebcamPluginName = "SiteCam";

		public const string ProductDirVariableName = "SiteKioskPath";
		/// <summary>
		/// Keeps an unexpanded environment variable reference, so a consumer has to expand it
		/// before use.
		/// </summary>
		public const string DefProductDirectory = @"%ProgramFiles%\SiteKiosk";
		public const string AppFileName = ApplicationName + ".exe";

		public const string ConfigName = "SiteKiosk";
		public const string ConfigSetMethodName = ConfigName + ".SetConfig";
		/// <summary>
		/// Refers to the product directory through the environment variable named by
		/// ProductDirVariableName, so it resolves only where that variable is defined.
		/// </summary>
		public const string DefConfigDirectory = @"%" + ProductDirVariableName + @"%\Config";
		public const string DefConfigFileName = "SiteKiosk.skcfg";

		public const string SubKeyName = @"SOFTWARE\DRALEVIO\SiteKiosk";
		/// <summary>
		/// This is the full key path including the hive prefix; SubKeyName is the same key relative
		/// to the local machine hive.
		/// </summary>
		public const string RegKeyName = @"HKEY_LOCAL_MACHINE" + @"\" + SubKeyName;

		public const string ConfigMRURegKeyName = RegKeyName + @"\" + "ConfigMRUList";

		public const string LogSubKeyName = SubKeyName + @"\Log";
		public const string LogRegKeyName = RegKeyName + @"\Log";
		
		//-----------------------------------------------------------------------
		#region XML PATHS

		private const string RootPath =
			"/s:sitekiosk-configuration";

		/// <summary>
		/// Each path with an attribute test matches only when the value is literally 'true'. XPath
		/// compares strings exactly, so 'True' or '1' does not match.
		/// </summary>
		private const string EMailPath =
			"/s:sitekiosk-configuration" +
			"/s:email[@enabled='true']";

		private const string ShutdownPath =
			"/s:sitekiosk-configuration" +
			"/s:global" +
			"/s:shutdown[@enabled='true']";

		private const string RebootPath =
			"/s:sitekiosk-configuration" +
			"/s:global" +
			"/s:reboot[@enabled='true']";

		/// <summary>
		/// Uses predicate form: it matches the printing element when that element has a child
		/// element enable-monitoring whose text is 'true'.
		/// </summary>
		private const string PrintingPath =
			"/s:sitekiosk-configuration" +
			"/s:printing" +
			"[s:enable-monitoring='true']";

		private const string PrintingPath2 =
			"/s:sitekiosk-configuration" +
			"/s:printing" +
			"[s:show-print-button='true']";

		private const string WatchdogPath =
			"/s:sitekiosk-configuration" +
			"/s:security" +
			"[s:watchdog='true']";

		private const string KeyBlockingPath =
			"/s:sitekiosk-configuration" +
			"/s:security" +
			"[s:keyblocking='true']";
		
		/// <summary>
		/// There is no enabled test here, so any window element under the window manager turns on
		/// desktop monitoring.
		/// </summary>
		private const string WindowBlockingPath =
			"/s:sitekiosk-configuration" +
			"/s:windowmanager" +
			"/s:window";

		private const string TouchScreenPath =
			"/s:sitekiosk-configuration" +
			"/s:touchscreen[@enable='true']";

		/// <summary>
		/// Selects a plugin element whose name attribute equals the plugin constant and whose
		/// enabled attribute is 'true'; both predicates must hold.
		/// </summary>
		private const string SiteCamPath =
			"/s:sitekiosk-configuration" +
			"/s:plugin" +
			"[@name='" + SiteKioskTools.WebcamPluginName + "']" +
			"[@enabled='true']";
		
		private const string SiteCashPath =
			"/s:sitekiosk-configuration" +
			"/s:plugin" +
			"[@name='" + SiteKioskTools.PaymentPluginName + "']" +
			"[@enabled='true']";
		
		private const string SiteCoachPath =
			"/s:sitekiosk-configuration" +
			"/s:plugin" +
			"[@name='" + SiteKioskTools.ContentFilterPluginName + "']" +
			"[@enabled='true']";
		
		private const string SitePhonePath =
			"/s:sitekiosk-configuration" +
			"/s:plugin" +
			"[@name='" + SiteKioskTools.TelephonyPluginName + "']" +
			"[@enabled='true']";

		#endregion XML PATHS
		
		//-----------------------------------------------------------------------
		public static ClientProductFeatures MakeConfiguredFeatures(XmlDocument configDoc)
		{
			// Leaves the digital signage flag out.
			return MakeConfiguredFeatures(configDoc, false);
		}
		
		//-----------------------------------------------------------------------
		public static ClientProductFeatures MakeConfiguredFeatures(XmlDocument configDoc,
																   bool        addDigitalSignage)
		{
			// The prefix s must be registered before any query runs, because XPath with an
			// undeclared prefix throws. The manager shares the document's name table.
			var lk_NsMan = new XmlNamespaceManager(configDoc.NameTable);
			lk_NsMan.AddNamespace("s", "urn:schemas-sitekiosk-com:configuration");
			// The document must have a root element, since every query below runs on it.
			XmlElement root = configDoc.DocumentElement;

			// These three flags are present in every result, whatever the document contains.
			ClientProductFeatures  lo_CfgFeat = ClientProductFeatures.UserRestriction | ClientProductFeatures.WindowsShell | ClientProductFeatures.Browser;

			if (addDigitalSignage)
			{
				lo_CfgFeat |= ClientProductFeatures.DigitalSignagePlayer;
			}

			if (root.SelectSingleNode(EMailPath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.EMailClient;
			}

			if (root.SelectSingleNode(WatchdogPath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.AppMonitoring;
			}

			if (root.SelectSingleNode(KeyBlockingPath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.InputMonitoring;
			}

			if (root.SelectSingleNode(WindowBlockingPath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.DesktopMonitoring;
			}

			// An enabled shutdown element or an enabled reboot element is enough. Example: a
			// document with only an enabled email element and an enabled reboot element yields the
			// three base flags plus EMailClient and SystemMaintenance.
			if (root.SelectSingleNode(ShutdownPath, lk_NsMan) != null || root.SelectSingleNode(RebootPath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.SystemMaintenance;
			}

			if (root.SelectSingleNode(PrintingPath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.PrinterManagement;
			}

			if (root.SelectSingleNode(TouchScreenPath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.TouchScreenKeyboard;
			}

			if (root.SelectSingleNode(SiteCashPath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.PaymentOperations;
			}

			if (root.SelectSingleNode(SiteCoachPath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.InternetContentFilter;
			}

			if (root.SelectSingleNode(SiteCamPath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.VideoMail;
			}

			if (root.SelectSingleNode(SitePhonePath, lk_NsMan) != null)
			{
				lo_CfgFeat |= ClientProductFeatures.Telephony;
			}

			return lo_CfgFeat;
		}
	}
}
