/*
 * Enumerations for processor architecture, Windows version flags and Windows product type, each
 * sized to its own underlying integer type.
 */
using Dralevio.Common;
using System;



namespace Dralevio.Common
{
public enum e_ProcessorArchitecture : ushort
{
/// <summary>
/// Unknown is 0xFFFF, the ushort maximum, and sits outside the 0 to MaxValue range of the named
/// architectures.
/// </summary>
Unknown = 0xFFFF,
Intel = 0,
MIPS = 1,
Alpha = 2,
PPC = 3,
SHX = 4,
ARM = 5,
IA64 = 6,
Alpha64 = 7,
MSIL = 8,
AMD64 = 9,
IA32OnWin64 = 10,
/// <summary>
/// x64 is an alias with the same value as AMD64, 9, so converting 9 to text may give either name.
/// </summary>
x64 = AMD64,
/// <summary>
/// MaxValue equals IA32OnWin64, which is 10, the highest architecture value; it is an alias, not a
/// separate value.
/// </summary>
MaxValue = IA32OnWin64
} // enum e_ProcessorArchitecture


/// <summary>
/// Each Windows version is one bit, so a set of versions is a bitwise OR; for example, WinXP | Win7
/// = 0x20 | 0x200 = 0x220.
/// </summary>
[Flags]
public enum e_WindowsVersion : ulong
{
Unknown = 0,
Win95 = 0x0000000000000001,
Win98 = 0x0000000000000002,
WinME = 0x0000000000000004,
WinNT = 0x0000000000000008,
Win2000 = 0x0000000000000010,
WinXP = 0x0000000000000020,
Win2003 = 0x0000000000000040,
WinVista = 0x0000000000000080,
Win2008 = 0x0000000000000100,
Win7 = 0x0000000000000200,
Win7Server = 0x0000000000000400,
Win8 = 0x0000000000000800,
Win2012 = 0x0000000000001000,
Win8_1 = 0x0000000000002000,
Win2012RC2 = 0x0000000000004000,
Win10 = 0x0000000000008000,
Win2016 = 0x0000000000010000,
/// <summary>
/// All is 0xFFFF, the union of the sixteen flags from Win95 through Win10; Win2016, at 0x10000,
/// lies outside it.
/// </summary>
All = Win95 | Win98 | WinME | WinNT | Win2000 | WinXP | Win2003 | WinVista | Win2008 | Win7 | Win7Server | Win8 | Win2012 | Win8_1 | Win2012RC2 | Win10
} // enum e_WindowsVersion


/// <summary>
/// Product type codes stored in a byte. Every named value fits, the highest being 0x67 = 103, and
/// gaps such as 0x2B to 0x2F have no name.
/// </summary>
public enum e_WindowsProductType : byte
{
Unknown = 0x00000000,
Ultimate = 0x00000001,
Home_Basic = 0x00000002,
Home_Premium = 0x00000003,
Enterprise = 0x00000004,
Home_Basic_N = 0x00000005,
Business = 0x00000006,
Standard_Server = 0x00000007,
Datacenter_Server = 0x00000008,
Small_Business_Server = 0x00000009,
Enterprise_Server = 0x0000000A,
Starter = 0x0000000B,
Datacenter_Server_Core = 0x0000000C,
Standard_Server_Core = 0x0000000D,
Enterprise_Server_Core = 0x0000000E,
Enterprise_Server_IA64 = 0x0000000F,
Business_N = 0x00000010,
Web_Server = 0x00000011,
Cluster_Server = 0x00000012,
Home_Server = 0x00000013,
Storage_Express_Server = 0x00000014,
Storage_Standard_Server = 0x00000015,
Storage_Workgroup_Server = 0x00000016,
Storage_Enterprise_Server = 0x00000017,
Server_For_Small_Business = 0x00000018,
Small_Business_Server_Premium = 0x00000019,
Home_Premium_N = 0x0000001A,
Enterprise_N = 0x0000001B,
Ultimate_N = 0x0000001C,
Web_Server_Core = 0x0000001D,
Medium_Business_Server_Management = 0x0000001E,
Medium_Business_Server_Security = 0x0000001F,
Medium_Business_Server_Messaging = 0x00000020,
Small_Business_Server_Prime = 0x00000021,
Home_Premium_Server = 0x00000022,
Server_For_Small_Business_V = 0x00000023,
Standard_Server_V = 0x00000024,
Datacenter_Server_V = 0x00000025,
Enterprise_Server_V = 0x00000026,
Datacenter_Server_Core_V = 0x00000027,
Standard_Server_Core_V = 0x00000028,
Enterprise_Server_Core_V = 0x00000029,
Hyper_V = 0x0000002A,



/// <summary>
/// Home reuses 0x05, the value of Home_Basic_N, so both names denote the same value and converting
/// 5 to text may give either.
/// </summary>
Home = 0x00000005,
Professional = 0x00000030,
Professional_N = 0x00000031,
SB_Solution_Server = 0x00000032,
Server_For_SB_Solutions = 0x00000033,
Standard_Server_Solutions = 0x00000034,
Standard_server_Solutions_Core = 0x00000035,
SB_solution_Server_EM = 0x00000036,
Server_For_SB_Solutions_EM = 0x00000037,
Solution_Embeddedserver = 0x00000038,
Essentialbusiness_Server_MGMT = 0x0000003B,
Essentialbusiness_Server_Addl = 0x0000003C,
Essentialbusiness_Server_MGMTSVC = 0x0000003D,
Essentialbusiness_Server_ADDLSVC = 0x0000003E,
Cluster_Server_V = 0x00000040,
Starter_E = 0x00000042,
Home_Basic_E = 0x00000043,
Home_Premium_E = 0x00000044,
Professional_E = 0x00000045,
Enterprise_E = 0x00000046,
Ultimate_E = 0x00000047,
Enterprise_Evaluation = 0x00000048,
Multipoint_Standard_S = 0x0000004C,
Multipoint_Premium_S = 0x0000004D,
Standard_Evaluation_S = 0x0000004F,
Datacenter_Evaluation_Server = 0x00000050,
Enterprise_N_Evaluation = 0x00000054,
Storage_Workgroup_Evaluation_Server = 0x0000005F,
Storage_Standard_Evaluation_Server = 0x00000060,
Core_N = 0x00000062,
Core_Countryspecific = 0x00000063,
Core_Singlelanguage = 0x00000064,
Core = 0x00000065,
Professional_WMC = 0x00000067
} // enum e_WindowsProductType


} // namespace Dralevio.Common
