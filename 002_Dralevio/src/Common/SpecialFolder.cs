namespace Dralevio.Common
{



/// <summary>
/// The names and values follow the framework's SpecialFolder, plus Downloads and PublicDownloads,
/// which are above 255.
/// </summary>
public enum SpecialFolder : int
{
//
// Summary:
//     The logical Desktop rather than the physical file system location.
Desktop = 0,
//
// Summary:
//     The virtual folder that represents the Windows Explorer namespace root.
Internet = 1,
//
// Summary:
//     The directory that contains the user's program groups.
Programs = 2,
//
// Summary:
//     The virtual folder that contains Control Panel.
Controls = 3,
//
// Summary:
//     The virtual folder that contains installed printers.
Printers = 4,
//
// Summary:
//     The directory that serves as a common repository for c:\users\{username}\documents .
Personal = 5,
//
// Summary:
//     The directory that serves as a common repository for c:\users\{username}\documents .
MyDocuments = 5,
//
// Summary:
//     The directory that serves as a common repository for the user's favorite items.
Favorites = 6,
//
// Summary:
//     The directory that corresponds to the user's Startup program group.
Startup = 7,
//
// Summary:
//     The directory that contains the user's most recently used documents.
Recent = 8,
//
// Summary:
//     The directory that contains the Send To menu items.
SendTo = 9,
//
// Summary:
//     The directory that contains file objects that have been marked for deletion but
//     have not yet been purged.
BitBucket = 10,
//
// Summary:
//     The directory that contains file objects that have been marked for deletion but
//     have not yet been purged.
RecycleBin = 10,
//
// Summary:
//     The directory that contains Start menu items.
StartMenu = 11,
//
// Summary:
//     The directory that serves as a common repository for the user's music files.
MyMusic = 13,
//
// Summary:
//     The directory that serves as a file system folder that can contain video files.
MyVideos = 14,
//
// Summary:
//     The directory used to physically store file objects on the desktop (as opposed
//     to the user profile root).
DesktopDirectory = 16,
//
// Summary:
//     The virtual folder that represents My Computer.
MyComputer = 17,
//
// Summary:
//     The directory that serves as a common repository for the user's network shortcuts.
Network = 18,
//
// Summary:
//     The directory that serves as a common repository for the user's network shortcuts.
NetworkShortcuts = 19,
//
// Summary:
//     The directory that serves as a common repository for fonts.
Fonts = 20,
//
// Summary:
//     The directory that serves as a common repository for document templates.
Templates = 21,
//
// Summary:
//     The directory that contains the start menu items common to all users.
CommonStartMenu = 22,
//
// Summary:
//     The directory that contains the program groups common to all users.
CommonPrograms = 23,
//
// Summary:
//     The physical directory for the Startup program group common to all users.
CommonStartup = 24,
//
// Summary:
//     The physical directory for files in the Desktop directory common to all users.
CommonDesktopDirectory = 25,
//
// Summary:
//     The directory that serves as a common repository for application-specific data
//     for the current, roaming user.
ApplicationData = 26,
//
// Summary:
//     The virtual folder that contains installed printers.
PrinterShortcuts = 27,
//
// Summary:
//     The directory that serves as a data repository for local (non-roaming) applications.
LocalApplicationData = 28,
//
// Summary:
//     The directory that corresponds to the user's nonlocalized Startup program group.
AltStartup = 29,
//
// Summary:
//     The directory that corresponds to the user's nonlocalized Startup program group
//     for all users. When this folder identifier is used, only users with administrative
//     privileges on the computer can write to the folder.
CommonAltStartup = 30,
//
// Summary:
//     The directory that serves as a common repository for the user's favorites common
//     to all users. This member is not used in Windows Vista and later versions.
CommonFavorites = 31,
//
// Summary:
//     The directory that serves as a common repository for temporary Internet files.
InternetCache = 32,
//
// Summary:
//     The directory that serves as a common repository for Internet cookies.
Cookies = 33,
//
// Summary:
//     The directory that serves as a common repository for Internet history items.
History = 34,
//
// Summary:
//     The directory that serves as the c:\ProgramData folder for all users. Previously the directory that serves as a common
//     repository for application-specific data that is used by all users.
CommonApplicationData = 35,
//
// Summary:
//     The Windows directory or SYSROOT.
Windows = 36,
//
// Summary:
//     The Windows System folder.
System = 37,
//
// Summary:
//     x86: c:\Program Files. x64: c:\Program Files (x86) for 32-bit application programs.
ProgramFiles = 38,
//
// Summary:
//     The c:\users\{username}\pictures folder.
MyPictures = 39,
//
// Summary:
//     The directory for the current user, the same as the %USERPROFILE% environment variable.
UserProfile = 40,
//
// Summary:
//     The x86 System directory on RISC.
SystemX86 = 41,
//
// Summary:
//     x64: C:\Program Files (x86).
ProgramFilesX86 = 42,
//
// Summary:
//     The directory for components that are shared across applications.
CommonProgramFiles = 43,
//
// Summary:
//     The directory for components that are shared across 32-bit applications.
CommonProgramFilesX86 = 44,
//
// Summary:
//     The directory that contains document templates common to all users.
CommonTemplates = 45,
//
// Summary:
//     The directory that contains documents common to all users.
CommonDocuments = 46,
//
// Summary:
//     The directory that contains administrative tools common to all users.
CommonAdminTools = 47,
//
// Summary:
//     The directory that is used to store administrative tools for an individual user.
//     The Microsoft Management Console (MMC) will save customized consoles to this
//     directory, and it will roam with the user.
AdminTools = 48,
//
// Summary:
//     The virtual folder that represents "Network Connections" that contains network
//     connections.
Connections = 49,
//
// Summary:
//     The directory that serves as a common repository for music files common to all
//     users.
CommonMusic = 53,
//
// Summary:
//     The directory that serves as a common repository for image files common to all
//     users.
CommonPictures = 54,
//
// Summary:
//     The directory that serves as a common repository for video files common to all
//     users.
CommonVideos = 55,
//
// Summary:
//     The fixed data for all locales (C:\Windows\Resources). This directory is hidden
//     by default.
Resources = 56,
//
// Summary:
//     The version of information related to the user's currently selected locale. Uses
//     a language- and a region-specific resource. Path: .\Windows\Resources\0409\
LocalizedResources = 57,
//
// Summary:
//     Link to files that install an original equipment manufacturer (OEM) Windows
//     system.
CommonOemLinks = 58,
//
// Summary:
//     Burn Staging area (C:\Users\{UserName}\AppData\Local\Microsoft\Windows\Burn\Burn).
CDBurning = 59,
//
// Summary:
//     The virtual folder that represents the computers in the user's workgroup.
ComputersNearMe = 61,
//
// Summary:
//     A mask to verify folder is in the standard range of the SpecialFolder enumeration.
StandardMax = 255,
//
// Summary:
//     The c:\users\{username}\downloads folder.
Downloads = 256,
//
// Summary:
//     The c:\users\public\downloads folder.
PublicDownloads = 257
} // enum SpecialFolder



} // namespace Dralevio.Common
