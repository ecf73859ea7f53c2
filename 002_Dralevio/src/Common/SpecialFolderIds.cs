/*
 * Translates a SpecialFolder value into the known-folder Guid the shell uses for it, through one
 * switch. Values without an entry yield Guid.Empty, and a few pairs of values share one id.
 */
using System;

namespace Dralevio.Common
{
	/// <summary>
	/// The Windows known-folder ids (FOLDERID_*) of the special folders.
	/// </summary>
	public static class SpecialFolderIds
	{
		/// <summary>
		/// Gets the known-folder id of the special folder; Guid.Empty for a folder without one.
		/// </summary>
		public static Guid FromSpecialFolder(SpecialFolder ae_Folder)
		{
			// Each case parses its Guid from text on every call, so the result is a fresh value
			// that compares equal by value, not a cached instance; each listed member maps to
			// exactly one id, so adding a folder means adding one case here.
			switch (ae_Folder)
			{
				// Desktop falls through to DesktopDirectory, so both return the same id; code that
				// maps the id back to a SpecialFolder cannot tell them apart.
				case SpecialFolder.Desktop:
				case SpecialFolder.DesktopDirectory: return new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641");
				case SpecialFolder.Internet: return new Guid("4D9F7874-4E0C-4904-967B-40B0D20C3E4B");
				case SpecialFolder.Programs: return new Guid("A77F5D77-2E2B-44C3-A6A2-ABA601054A51");
				case SpecialFolder.Controls: return new Guid("82A74AEB-AEB4-465C-A014-D097EE346D63");
				case SpecialFolder.Printers: return new Guid("76FC4E2D-D6AD-4519-A663-37BD56068185");
				case SpecialFolder.Personal: return new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7");
				// Favorites and CommonFavorites likewise share one id, unlike the other Common*
				// members such as CommonStartMenu or CommonDocuments, which have ids of their own.
				case SpecialFolder.Favorites:
				case SpecialFolder.CommonFavorites: return new Guid("1777F761-68AD-4D8A-87BD-30B759FA33DD");
				case SpecialFolder.Startup: return new Guid("B97D20BB-F46A-4C97-BA10-5E3608430854");
				case SpecialFolder.Recent: return new Guid("AE50C081-EBD2-438A-8655-8A092E34987A");
				case SpecialFolder.SendTo: return new Guid("8983036C-27C0-404B-8F08-102D10DCFD74");
				case SpecialFolder.RecycleBin: return new Guid("B7534046-3ECB-4C18-BE4E-64CD4CB7D6AC");
				case SpecialFolder.StartMenu: return new Guid("625B53C3-AB48-4EC1-BA1F-A1EF4146FC19");
				case SpecialFolder.MyMusic: return new Guid("4BD8D571-6D19-48D3-BE97-422220080E43");
				case SpecialFolder.MyVideos: return new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC");
				case SpecialFolder.MyComputer: return new Guid("0AC0837C-BBF8-452A-850D-79D08E667CA7");
				case SpecialFolder.Network: return new Guid("D20BEEC4-5CA8-4905-AE3B-BF251EA09B53");
				case SpecialFolder.NetworkShortcuts: return new Guid("C5ABBF53-E17F-4121-8900-86626FC2C973");
				case SpecialFolder.Fonts: return new Guid("FD228CB7-AE11-4AE3-864C-16F3910AB8FE");
				case SpecialFolder.Templates: return new Guid("A63293E8-664E-48DB-A079-DF759E0509F7");
				// From here on, each Common* folder gets an id distinct from its per-user
				// counterpart; for example, CommonPrograms and Programs return different Guids.
				case SpecialFolder.CommonStartMenu: return new Guid("A4115719-D62E-491D-AA7C-E74B8BE3B067");
				case SpecialFolder.CommonPrograms: return new Guid("0139D44E-6AFE-49F2-8690-3DAFCAE6FFB8");
				case SpecialFolder.CommonStartup: return new Guid("82A5EA35-D9CD-47C5-9629-E15D2F714E6E");
				case SpecialFolder.CommonDesktopDirectory: return new Guid("C4AA340D-F20F-4863-AFEF-F87EF2E6BA25");
				case SpecialFolder.ApplicationData: return new Guid("3EB685DB-65F9-4CF6-A03A-E3EF65729F3D");
				case SpecialFolder.PrinterShortcuts: return new Guid("9274BD8D-CFD1-41C3-B35E-B13F55A758F4");
				case SpecialFolder.LocalApplicationData: return new Guid("F1B32785-6FBA-4FCF-9D55-7B8E7F157091");
				case SpecialFolder.InternetCache: return new Guid("352481E8-33BE-4251-BA85-6007CAEDCF9D");
				case SpecialFolder.Cookies: return new Guid("2B0F765D-C0E9-4171-908E-08A611B84FF6");
				case SpecialFolder.History: return new Guid("D9DC8A3B-B784-432E-A781-5A1130A75963");
				case SpecialFolder.CommonApplicationData: return new Guid("62AB5D82-FDC1-4DC3-A9DD-070D1D495D97");
				case SpecialFolder.Windows: return new Guid("F38BF404-1D43-42F2-9305-67DE0B28FC23");
				case SpecialFolder.System: return new Guid("1AC14E77-02E7-4E5D-B744-2EB1AE5198B7");
				case SpecialFolder.ProgramFiles: return new Guid("905E63B6-C1BF-494E-B29C-65B732D3D21A");
				case SpecialFolder.MyPictures: return new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB");
				case SpecialFolder.UserProfile: return new Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173");
				case SpecialFolder.CommonProgramFiles: return new Guid("F7F1ED05-9F6D-47A2-AAAE-29D317C6F066");
				case SpecialFolder.CommonTemplates: return new Guid("B94237E7-57AC-4347-9151-B08C6C32D1F7");
				case SpecialFolder.CommonDocuments: return new Guid("ED4824AF-DCE4-45A8-81E2-FC7965083634");
				case SpecialFolder.CommonAdminTools: return new Guid("D0384E7D-BAC3-4797-8F14-CBA229B392B5");
				case SpecialFolder.AdminTools: return new Guid("724EF170-A42D-4FEF-9F26-B60E846FBA4F");
				case SpecialFolder.Connections: return new Guid("6F0CD92B-2E97-45D1-88FF-B0D186B8DEDD");
				case SpecialFolder.CommonMusic: return new Guid("3214FAB5-9757-4298-BB61-92A9DEAA44FF");
				case SpecialFolder.CommonPictures: return new Guid("B6EBFB86-6907-413C-9AF7-4FC2ABF07CC5");
				case SpecialFolder.CommonVideos: return new Guid("2400183A-6185-49FB-A2D8-4A392A602BA3");
				case SpecialFolder.Resources: return new Guid("8AD10C31-2ADB-4296-A8F7-E4701232C972");
				case SpecialFolder.LocalizedResources: return new Guid("2A00375E-224C-49DE-B8D1-440DF7EF3DDC");
				case SpecialFolder.CommonOemLinks: return new Guid("C1BAE2D0-10DF-4334-BEDD-7AA20B227A9D");
				// CDBurning, Downloads and PublicDownloads are matched like the rest; any member
				// not named in a case, and any numeric value outside the enum, falls to default.
				case SpecialFolder.CDBurning: return new Guid("9E52AB10-F80D-49DF-ACB8-4330F5687855");
				case SpecialFolder.Downloads: return new Guid("374DE290-123F-4565-9164-39C4925E467B");
				case SpecialFolder.PublicDownloads: return new Guid("3D644C9B-1FB8-4F30-9B45-F670235F79C0");
				// Guid.Empty is the no-id result, so callers recognise a folder without a
				// known-folder id by comparing the result with Guid.Empty.
				default: return Guid.Empty;
			}
		}
	}
}
