/*
 * Turns raw Windows version data (version numbers, platform IDs, service-pack text, product
 * display names and live Win32 version info) into e_WindowsVersion and e_WindowsProductType
 * values, and wraps them in k_OperatingSystem for display. It also provides k_PartialStream, which
 * exposes a fixed byte window of a seekable stream. For the operating system, static helpers parse
 * the inputs, and every constructor funnels into one main constructor that derives the Windows
 * version from platform, version and server flag. Properties then rebuild product names and
 * service-pack text from the stored version, whose revision packs the service-pack major in its
 * high 16 bits and the minor in its low 16 bits. The stream wrapper shifts every position by its
 * fixed offset and limits reads and writes to its length.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Dralevio.Common
{
    #region OperatingSystem

    /// <summary>
    /// Immutable record of a Windows installation: platform and full version, the derived
    /// e_WindowsVersion, the product type and the processor architecture. Several properties and
    /// the suite-mask branch compare e_WindowsVersion values with &lt; and &gt;=, so they depend on
    /// that enum being declared in release order.
    /// </summary>
    public class k_OperatingSystem
    {
        #region Static members

        /// <summary>
        /// True for only the four cases listed. GetProductTypeName uses this to turn a " Server"
        /// suffix into " Edition"; every other value, including the versions not listed, returns
        /// false.
        /// </summary>
        public static bool IsServer(e_WindowsVersion version)
        {
            switch (version)
            {
                case e_WindowsVersion.Win2003:
                case e_WindowsVersion.Win2008:
                case e_WindowsVersion.Win7Server:
                case e_WindowsVersion.Win2012:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a numeric version to e_WindowsVersion by major and minor, using isServer to pick
        /// between the client and server release that share a number. For example, 6.1 gives Win7,
        /// or Win7Server when isServer is true. A null version gives Unknown and major 0 gives All.
        /// </summary>
        public static e_WindowsVersion MakeWindowsVersion(PlatformID platform, Version version, bool isServer)
        {
            if (version == null)
                return e_WindowsVersion.Unknown;

            switch (version.Major)
            {
                case 0:
                    return (e_WindowsVersion.All);

                case 1:
                case 2:
                case 3:
                    return (e_WindowsVersion.Unknown);

                // Major 4 is shared by NT 4 and the Win9x line, so the platform decides first:
                // Win32NT always gives WinNT, and only the other platforms look at the minor (0,
                // 10, 90).
                case 4:
                    if (platform == PlatformID.Win32NT)
                        return (e_WindowsVersion.WinNT);

                    switch (version.Minor)
                    {
                        case 0:
                            return (e_WindowsVersion.Win95);
                        case 10:
                            return (e_WindowsVersion.Win98);
                        case 90:
                            return (e_WindowsVersion.WinME);
                    }
                    return e_WindowsVersion.Unknown;

                case 5:
                    switch (version.Minor)
                    {
                        case 0:
                            return (e_WindowsVersion.Win2000);
                        case 1:
                            return (e_WindowsVersion.WinXP);
                        // Minor 2 is the only client/server split under major 5; any other minor
                        // also lands here once the assert is compiled out.
                        default:
                            System.Diagnostics.Debug.Assert(version.Minor == 2);

                            return (isServer == false ? e_WindowsVersion.WinXP : e_WindowsVersion.Win2003);
                    }

                case 6:
                    switch (version.Minor)
                    {
                        case 0:
                            return isServer == false ? e_WindowsVersion.WinVista : e_WindowsVersion.Win2008;
                        case 1:
                            return isServer == false ? e_WindowsVersion.Win7 : e_WindowsVersion.Win7Server;
                        case 2:
                            return isServer == false ? e_WindowsVersion.Win8 : e_WindowsVersion.Win2012;
                        case 3:
                            return isServer == false ? e_WindowsVersion.Win8_1 : e_WindowsVersion.Win2012RC2;
                        // Minors 4 and above fall back to the Win7 pair.
                        default:
                            System.Diagnostics.Debug.Assert((version.Minor >= 4));

                            return (isServer == false ? e_WindowsVersion.Win7 : e_WindowsVersion.Win7Server);
                    }

                case 10:
                    switch (version.Minor)
                    {
                        case 0:
                            return isServer == false ? e_WindowsVersion.Win10 : e_WindowsVersion.Win2016;
                        default:
                            return isServer == false ? e_WindowsVersion.Win10 : e_WindowsVersion.Win2016;

                    }
                // Majors 7 to 9 and anything above 10 leave the switch and take the Win7 fallback
                // below.
                default:
                    break;
            }

            System.Diagnostics.Debug.Assert(version.Major > 5);

            return (isServer == false? e_WindowsVersion.Win7 : e_WindowsVersion.Win7Server);

        }

        /// <summary>
        /// Parses a dotted string such as "6.1.7601" and guesses the platform: majors up to 4 count
        /// as Win9x unless the build is 1381. So "4.0.1381" maps to WinNT and "4.10.1998" maps to
        /// Win98. A string that Version cannot parse, including null, gives Unknown.
        /// </summary>
        public static e_WindowsVersion MakeWindowsVersion(string osVersion, bool isServer)
        {
            try
            {
                var version = new Version(osVersion);

                PlatformID platform = (version.Major <= 4 && version.Build != 1381) ? PlatformID.Win32Windows : PlatformID.Win32NT;

                return (MakeWindowsVersion(platform, version, isServer));
            }
            catch (System.Exception)
            {
                return (e_WindowsVersion.Unknown);
            }
        }

        /// <summary>
        /// Roughly the inverse of MakeWindowsVersion: client and server twins get the same number.
        /// WinNT carries build 1381 so it still maps back to WinNT through the platform checks. All
        /// gives 0.0, and Unknown or an unmapped value gives a version of
        /// Int32.MaxValue.Int32.MaxValue.
        /// </summary>
        public static Version MakeVersion(e_WindowsVersion windowsVersion)
        {
            switch (windowsVersion)
            {

                case e_WindowsVersion.Win95:
                    return new Version(4, 0);
                case e_WindowsVersion.Win98:
                    return new Version(4, 10);
                case e_WindowsVersion.WinME:
                    return new Version(4, 90);
                case e_WindowsVersion.WinNT:
                    return new Version(4, 0, 1381);
                case e_WindowsVersion.Win2000:
                    return new Version(5, 0);
                case e_WindowsVersion.WinXP:
                    return new Version(5, 1);
                case e_WindowsVersion.Win2003:
                    return new Version(5, 2);
                case e_WindowsVersion.WinVista:
                    return new Version(6, 0);
                case e_WindowsVersion.Win2008:
                    return new Version(6, 0);
                case e_WindowsVersion.Win7:
                    return new Version(6, 1);
                case e_WindowsVersion.Win7Server:
                    return new Version(6, 1);
                case e_WindowsVersion.Win8:
                    return new Version(6, 2);
                case e_WindowsVersion.Win2012:
                    return new Version(6, 2);
                case e_WindowsVersion.Win8_1:
                    return new Version(6, 3);
                case e_WindowsVersion.Win2012RC2:
                    return new Version(6, 3);
                case e_WindowsVersion.Win2016:
                    return new Version(10, 0);
                case e_WindowsVersion.Win10:
                    return new Version(10, 0);
                case e_WindowsVersion.All:
                    return (new Version());
                case e_WindowsVersion.Unknown:
                default:
                    return (new Version(Int32.MaxValue, Int32.MaxValue));
            }
        }

        /// <summary>
        /// Uses the same build-1381 rule as the string overload, but with major below 5. Unlike
        /// that overload, a null version here throws.
        /// </summary>
        public static System.PlatformID GetPlatformForVersion(Version version)
        {
            return (version.Major < 5 && version.Build != 1381) ? PlatformID.Win32Windows : PlatformID.Win32NT;
        }

        /// <summary>
        /// Relies on Win95, Win98 and WinME being declared before WinNT in the enum; everything
        /// from WinNT upward is NT-based.
        /// </summary>
        public static System.PlatformID GetPlatformForVersion(e_WindowsVersion windowsVersion)
        {
            return (windowsVersion < e_WindowsVersion.WinNT) ? PlatformID.Win32Windows : PlatformID.Win32NT;
        }

        /// <summary>
        /// Returns the marketing name without edition. For All, Unknown and any unmapped value it
        /// returns null, which ProductName passes straight through.
        /// </summary>
        private static String GetBaseProductName(e_WindowsVersion windowsVersion)
        {
            switch (windowsVersion)
            {
                case e_WindowsVersion.Win95:
                    return ("Microsoft Windows 95");
                case e_WindowsVersion.Win98:
                    return ("Microsoft Windows 98");
                case e_WindowsVersion.WinME:
                    return ("Microsoft Windows ME");
                case e_WindowsVersion.WinNT:
                    return ("Microsoft Windows NT");
                case e_WindowsVersion.Win2000:
                    return ("Microsoft Windows 2000");
                case e_WindowsVersion.WinXP:
                    return ("Microsoft Windows XP");
                case e_WindowsVersion.Win2003:
                    return ("Microsoft Windows Server 2003");

                case e_WindowsVersion.WinVista:
                    return ("Microsoft Windows Vista");
                case e_WindowsVersion.Win2008:
                    return ("Microsoft Windows Server 2008");
                case e_WindowsVersion.Win7:
                    return ("Microsoft Windows 7");
                case e_WindowsVersion.Win7Server:
                    return ("Microsoft Windows Server 7");

                case e_WindowsVersion.Win8:
                    return ("Microsoft Windows 8");
                case e_WindowsVersion.Win2012:
                    return ("Microsoft Windows Server 2012");

                case e_WindowsVersion.Win8_1:
                    return ("Microsoft Windows 8.1");
                case e_WindowsVersion.Win2012RC2:
                    return ("Microsoft Windows Server 2012 RC2");

                case e_WindowsVersion.Win10:
                    return ("Microsoft Windows 10");
                case e_WindowsVersion.Win2016:
                    return ("Microsoft Windows Server 2016");

                case e_WindowsVersion.All:
                case e_WindowsVersion.Unknown:
                default:
                    return (null);
            }
        }

        /// <summary>
        /// Turns an enum name into text by replacing underscores with spaces. On server versions "
        /// Server" is rewritten as " Edition", so Standard_Server on Win2003 reads "Standard
        /// Edition". That is the form ParseProductTypeName accepts back. Unknown gives an empty
        /// string, so no edition is appended.
        /// </summary>
        private static String GetProductTypeName(e_WindowsVersion windowsVersion, e_WindowsProductType productType)
        {
            if (productType == e_WindowsProductType.Unknown)
                return (String.Empty);

            String name = productType.ToString().Replace('_', ' ');

            if (IsServer(windowsVersion) == true)
                name = name.Replace(" Server", " Edition");

            return ( name);

        }

        /// <summary>
        /// Pulls the first run of digits and dots out of service-pack text and returns it as a
        /// version. "Service Pack 3" yields "3", padded to "3.0", so the result is 3.0. Null, empty
        /// or digit-free text gives 0.0.
        /// </summary>
        public static Version ParseCSDVersion(String csdVersion)
        {

            if (String.IsNullOrEmpty(csdVersion) == true)
                return (new Version());

            int si = -1;
            int ei = -1;

            // si marks the first digit; ei is set at the first later character that is neither a
            // digit nor a dot, and is never moved after that.
            for (int i = 0; i != csdVersion.Length; i++)
            {
                if (si == -1 && Char.IsDigit(csdVersion[i]) == true)
                    si = i;
                else if (si != -1 && ei == -1 && Char.IsDigit(csdVersion[i]) == false && csdVersion[i] != '.')
                    ei = i;
            }


            if (si == -1)
                return (new Version());

            if (ei == -1)
                ei = csdVersion.Length;

            string versionString = csdVersion.Substring(si, ei - si);

            // Version needs at least two components, so a bare "3" is padded to "3.0".
            if (versionString.IndexOf('.') == -1)
                versionString += ".0";

            Version version = new Version(versionString);

            return (version);
        }

        /// <summary>
        /// Reduces a display name to an e_WindowsProductType member name by stripping the "Windows"
        /// prefix, trademark marks and version words. For example, "Microsoft Windows XP
        /// Professional" becomes "Professional". "Microsoft Windows Server 2003 Standard Edition"
        /// becomes "Standard Server", then Standard_Server. Null gives Unknown. A leftover name
        /// that is not an enum member makes Enum.Parse throw ArgumentException.
        /// </summary>
        public static e_WindowsProductType ParseProductTypeName(String productName)
        {
            if (productName == null)
                return (e_WindowsProductType.Unknown);

            int i;

            string name = productName;

            // Remove prefix
            if ((i = name.IndexOf("Windows")) != -1)
                name = name.Substring(i + 7);

            // Only one mark is removed: the first ® or ™ if present, otherwise the first "(R)",
            // otherwise the first "(TM)".
            char[] tradeMarks = {'®', '™'};
            //Remove symbols
            if ((i = name.IndexOfAny(tradeMarks)) != -1)
                name = name.Remove(i, 1);
            else if ((i = name.IndexOf("(R)")) != -1)
                name = name.Remove(i, 3);
            else if ((i = name.IndexOf("(TM)")) != -1)
                name = name.Remove(i, 4);

            bool appendServer = false;

            if ((i = name.IndexOf(" Server")) != -1)
            {
                appendServer = true;
                name = name.Remove(i, 7);
            }

            // An " Edition" suffix counts as server only when a year starting with 200 or 201
            // remains in the name. This overrides the flag set by " Server" above.
            if ((i = name.IndexOf(" Edition")) != -1)
            {
                appendServer = (name.Contains(" 200") || name.Contains(" 201"));

                name = name.Remove(i, 8);
            }

            // For servers the year and " R2" are dropped and " Server" is re-appended, so "2003
            // Standard" ends as "Standard Server". Clients instead lose their version word (XP,
            // Vista, " 7 ", 2000).
            if (appendServer == true)
            {
                if ((i = name.IndexOf(" R2")) != -1)
                    name = name.Remove(i, 3);

                if ((i = name.IndexOf(" 2003")) != -1 || (i = name.IndexOf(" 2008")) != -1 || (i = name.IndexOf(" 2012")) != -1 || (i = name.IndexOf(" 2000")) != -1)
                    name = name.Remove(i, 5);

                if (name.Length != 0 && name.Contains(" Server") == false)
                    name += " Server";

            }
            else
            {
                if ((i = name.IndexOf(" XP")) != -1)
                    name = name.Remove(i, 3);
                else if ((i = name.IndexOf(" Vista")) != -1)
                    name = name.Remove(i, 6);
                else if ((i = name.IndexOf(" 7 ")) != -1)
                    name = name.Remove(i, 3);
                else if ((i = name.IndexOf(" 2000")) != -1)
                    name = name.Remove(i, 5);

            }

            name = name.Trim();

            // i still holds the result of the last search, so double spaces are collapsed only
            // when that search removed something.
            if (i != -1)
                name = name.Replace("  ", " ");

            // Nothing is left when the name was only a version, for example "Microsoft Windows
            // 2000 Server" reduces to "". In that case the year picks a default edition.
            if (name.Length == 0)
            {

                if (productName.Contains("2000") == true)
                    return (!appendServer ? e_WindowsProductType.Professional : e_WindowsProductType.Standard_Server);

                if (productName.Contains("2003") == true || productName.Contains("2008") == true)
                    return (e_WindowsProductType.Standard_Server);

                return (e_WindowsProductType.Unknown);

            }

            name = name.Replace(' ', '_');

            return (e_WindowsProductType)Enum.Parse(typeof(e_WindowsProductType), name);
        }

        /// <summary>
        /// Folds the service pack into the revision as major &lt;&lt; 16 | minor. For example,
        /// 5.1.2600 with "Service Pack 3" becomes 5.1.2600.196608, which ServicePackVersion splits
        /// back into 3.0. Version's four-part constructor rejects negative parts, so the incoming
        /// version needs a build number whenever a service pack is found. With no service pack, the
        /// version is returned unchanged.
        /// </summary>
        public static  Version MakeFullVesion(Version version, String csdVersion)
        {

            Version csdVer = ParseCSDVersion(csdVersion);

            if (csdVer.Major > 0 || csdVer.Minor > 0)
                return (new Version(version.Major, version.Minor, version.Build, csdVer.Minor | (csdVer.Major << 16)));

            return (version);
        }

        /// <summary>
        /// Derives a product type from the pre-Vista suite mask. Flags are tested in a fixed order,
        /// so a mask with several flags set takes the first match. With no matching flag, the
        /// result is Professional for clients and Standard_Server for servers.
        /// </summary>
        private static e_WindowsProductType SuiteMaskToPoduct(Win32Api.Kernel32Lib.e_SuiteTypes suiteMask, bool isServer)
        {
            if (isServer == false)
            {
                if ((suiteMask & Win32Api.Kernel32Lib.e_SuiteTypes.VER_SUITE_PERSONAL) != 0)
                    return (e_WindowsProductType.Home_Basic);

                if ((suiteMask & Win32Api.Kernel32Lib.e_SuiteTypes.VER_SUITE_ENTERPRISE) != 0)
                    return (e_WindowsProductType.Enterprise);

                return (e_WindowsProductType.Professional);
            }

            if ((suiteMask & Win32Api.Kernel32Lib.e_SuiteTypes.VER_SUITE_ENTERPRISE) != 0)
                return (e_WindowsProductType.Enterprise_Server);

            if ((suiteMask & Win32Api.Kernel32Lib.e_SuiteTypes.VER_SUITE_DATACENTER) != 0)
                return (e_WindowsProductType.Datacenter_Server);

            if ((suiteMask & Win32Api.Kernel32Lib.e_SuiteTypes.VER_SUITE_COMPUTE_SERVER) != 0)
                return (e_WindowsProductType.Cluster_Server);

            if ((suiteMask & Win32Api.Kernel32Lib.e_SuiteTypes.VER_SUITE_STORAGE_SERVER) != 0)
                return (e_WindowsProductType.Storage_Standard_Server);

            if ((suiteMask & Win32Api.Kernel32Lib.e_SuiteTypes.VER_SUITE_SMALLBUSINESS_RESTRICTED) != 0)
                return (e_WindowsProductType.Small_Business_Server);

            return (e_WindowsProductType.Standard_Server );
        }

        /// <summary>
        /// Lists the client editions plus Unknown as non-server. Every other product type,
        /// including any not named here, counts as server. The main constructor uses this to choose
        /// the server branch of MakeWindowsVersion.
        /// </summary>
        private static bool IsServer(e_WindowsProductType productType)
        {
            switch (productType)
            {
                    
                case e_WindowsProductType.Professional:
                case e_WindowsProductType.Professional_N:
                case e_WindowsProductType.Professional_WMC:
                case e_WindowsProductType.Ultimate:
                case e_WindowsProductType.Ultimate_N:
                case e_WindowsProductType.Business:
                case e_WindowsProductType.Business_N:
                case e_WindowsProductType.Enterprise:
                case e_WindowsProductType.Enterprise_N:
                case e_WindowsProductType.Starter:
                case e_WindowsProductType.Home_Premium:
                case e_WindowsProductType.Home_Premium_N:
                case e_WindowsProductType.Home_Basic:
                case e_WindowsProductType.Home_Basic_N:
                case e_WindowsProductType.Core:
                case e_WindowsProductType.Core_Countryspecific:
                case e_WindowsProductType.Core_N:
                case e_WindowsProductType.Core_Singlelanguage:
                case e_WindowsProductType.Unknown:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// AMD64 is shown as "x64" and Unknown as empty text; every other value uses its enum name.
        /// </summary>
        public static string GetArchitectureName(e_ProcessorArchitecture architecture)
        {
            if (architecture == e_ProcessorArchitecture.Unknown)
                return (String.Empty);
            if (architecture == e_ProcessorArchitecture.AMD64)
                return ("x64");

            return (architecture.ToString());
        }

        /// <summary>
        /// Builds an instance from the running system through GetVersionEx. Service-pack numbers
        /// are packed into the revision in the same layout MakeFullVesion uses. Either Win32 call
        /// failing throws the converted Win32Exception.
        /// </summary>
        public static k_OperatingSystem GetForCurrentSystem()
        {
            var info = new Win32Api.Kernel32Lib.OSVERSIONINFOEX();

            if (Win32Api.Kernel32Lib.GetVersionEx(info) == false)
                throw (Win32Api.Kernel32Lib.ConvertException(new Win32Exception()));

            Version version = new Version((int)info.MajorVersion, (int)info.MinorVersion, (int)info.BuildNumber, (info.ServicePackMajor << 16) | info.ServicePackMinor);

            // In OSVERSIONINFOEX the product type 1 means workstation; larger values are domain
            // controller or server.
            bool isServer = (info.ProductType > 1);

            uint productType;
            // Before Vista the edition comes from the suite mask. From Vista on, the number
            // returned by GetProductInfo is cast straight to e_WindowsProductType, so that enum's
            // values must match those product codes.
            if (MakeWindowsVersion(info.PlatformId, version, isServer) < e_WindowsVersion.WinVista)
                productType = (uint)SuiteMaskToPoduct(info.SuiteMask, isServer);
            else
            {

                if (Win32Api.Kernel32Lib.GetProductInfo(info.MajorVersion, info.MinorVersion, info.ServicePackMajor, info.ServicePackMinor, out productType) == false)
                    throw ( Win32Api.Kernel32Lib.ConvertException(new Win32Exception()));

            }

            e_ProcessorArchitecture architecture = k_ProcessorInfo.GetForCurrentSystem(false ).Architecture;

            return  new k_OperatingSystem(info.PlatformId, version, (e_WindowsProductType)productType, architecture);

        }

        #endregion



        #region Constructor

        /// <summary>
        /// Main constructor, which all other constructors chain to. It derives the Windows version
        /// from the platform, the version and whether the product type counts as server. A null
        /// operatingSystem throws ArgumentNullException.
        /// </summary>
        public k_OperatingSystem(System.OperatingSystem operatingSystem, e_WindowsProductType productType, e_ProcessorArchitecture achitecture)
        {

            if (operatingSystem == null)
                throw (new ArgumentNullException("operatingSystem"));

            _operatingSystem = operatingSystem;
            _windowsVersion = MakeWindowsVersion(operatingSystem.Platform, operatingSystem.Version, IsServer(productType));
             _architecture = achitecture;
            _productType = productType;
        }

        public k_OperatingSystem(System.OperatingSystem operatingSystem, string displayName, e_ProcessorArchitecture achitecture)
            : this (operatingSystem, ParseProductTypeName(displayName), achitecture)
        {
        }

        /// <summary>
        /// The product type is Unknown; the Windows version is derived with the isServer flag.
        /// </summary>
        public k_OperatingSystem(System.OperatingSystem operatingSystem, bool isServer, e_ProcessorArchitecture achitecture)
            : this(operatingSystem, e_WindowsProductType.Unknown, achitecture)
        {
            // Replaces the value set by the chained constructor. That value was computed as
            // non-server because Unknown is treated as a client type.
            _windowsVersion = MakeWindowsVersion(operatingSystem.Platform, operatingSystem.Version, isServer);
        }

        public k_OperatingSystem(System.PlatformID platform, System.Version version, e_WindowsProductType productType, e_ProcessorArchitecture achitecture)
            : this (new System.OperatingSystem(platform,version), productType, achitecture)
        {
        }

        /// <summary>
        /// The CSD text is folded into the revision before storage, so ServicePack and
        /// ServicePackVersion can later read it back.
        /// </summary>
        public k_OperatingSystem(System.PlatformID platform, System.Version version,  e_ProcessorArchitecture achitecture, String displayName, String csdVersion)
            : this(new System.OperatingSystem(platform, MakeFullVesion(version, csdVersion)), ParseProductTypeName(displayName), achitecture)
        {
        }

        /// <summary>
        /// Passing null display and CSD names gives Unknown as the product type and leaves the
        /// version unchanged; the Windows version is derived with the isServer flag.
        /// </summary>
        public k_OperatingSystem(PlatformID platform, Version version, bool isServer, e_ProcessorArchitecture achitecture)
            : this (platform,version, achitecture, null, null)
        {
            // Replaces the client-side value from the chained call, whose product type is Unknown.
            _windowsVersion = MakeWindowsVersion(platform, version, isServer);
        }

        #endregion

        #region Properties


        /// <summary>
        /// Joins the base name and the edition text. For example, Win2003 with Standard_Server
        /// gives "Microsoft Windows Server 2003 Standard Edition". When no base name exists, that
        /// null or empty value is returned as is, without an edition.
        /// </summary>
        public String ProductName
        {
            get
            {
                string name = GetBaseProductName(_windowsVersion);

                if (String.IsNullOrEmpty(name) == true)
                    return (name);

                string editionName = GetProductTypeName(_windowsVersion, _productType);

                if (String.IsNullOrEmpty(editionName) == true)
                    return (name);
                else
                    return (name + ' ' + editionName);

            }
        }

        public PlatformID Platform
        {
            get { return _operatingSystem.Platform; }
        }

        public Version Version
        {
            get { return _operatingSystem.Version; }
        }

        public int MajorVersion
        {
            get { return _operatingSystem.Version.Major; }
        }

        public int MinorVersion
        {
            get { return _operatingSystem.Version.Minor; }
        }

        public int BuildNumber
        {
            get { return _operatingSystem.Version.Build; }
        }

        public int RevisionNumber
        {
            get { return _operatingSystem.Version.Revision; }
        }

        public e_WindowsProductType ProductType
        {
            get
            {
                return (_productType);
            }
        }
        public e_WindowsVersion  Type
        {
            get
            {
                return (_windowsVersion);
            }
        }

        /// <summary>
        /// Each IsAtLeast property compares positions in e_WindowsVersion, so a server release
        /// counts as at least its client twin only if it is declared after it.
        /// </summary>
        public bool IsAtLeast95
        {
            get { return (_windowsVersion >= e_WindowsVersion.Win95); }
        }

        public bool IsAtLeast98
        {
            get { return (_windowsVersion >= e_WindowsVersion.Win98); }
        }

        public bool IsAtLeastME
        {
            get { return (_windowsVersion >= e_WindowsVersion.WinME); }
        }

        public bool IsAtLeastNT
        {
            get { return (_windowsVersion >= e_WindowsVersion.WinNT); }
        }

        public bool IsAtLeast2000
        {
            get { return (_windowsVersion >= e_WindowsVersion.Win2000); }
        }

        public bool IsAtLeastXP
        {
            get { return (_windowsVersion >= e_WindowsVersion.WinXP); }
        }

        public bool IsAtLeastWin2003
        {
            get { return (_windowsVersion >= e_WindowsVersion.Win2003); }
        }

        public bool IsAtLeastVista
        {
            get { return (_windowsVersion >= e_WindowsVersion.WinVista); }
        }

        public e_ProcessorArchitecture Architecture
        {
            get  {  return (_architecture); }
        }

        public bool Is64BitArchitecture { get { return (k_ProcessorInfo.Is64BitProcessor(_architecture)); } }

        /// <summary>
        /// Formats ServicePackVersion as text: 3.0 gives "Service Pack 3" and 2.1 gives "Service
        /// Pack 2.1". An absent or zero service pack gives an empty string.
        /// </summary>
        public String ServicePack
        {
            get
            {
                Version version = ServicePackVersion;

                if (version.Major <= 0 && version.Minor <= 0)
                    return ( String.Empty);

                if (version.Minor <= 0)
                    return ( "Service Pack " + version.Major);

                return ( "Service Pack " + version);

            }
        }

        /// <summary>
        /// Splits the packed revision: the high 16 bits are the major and the low 16 bits the
        /// minor. A version with no revision reports -1 here, which yields 0.0.
        /// </summary>
        public Version ServicePackVersion
        {
            get
            {
                Version version = _operatingSystem.Version;
                int majorRevision = version.MajorRevision;

                if (majorRevision == -1)
                    return (new Version());

                int minorRevision = version.MinorRevision;
                if (minorRevision == -1)
                    minorRevision = 0;

                return (new Version(majorRevision, minorRevision));
            }
        }

        /// <summary>
        /// ToString(3) throws when the version has fewer than three components, so, for example, a
        /// bare 6.1 falls back to its full two-part form.
        /// </summary>
        public String VersionString
        {
            get
            {
                try
                {
                    return _operatingSystem.Version.ToString(3);

                }
                catch ( System.Exception )
                {
                    return (_operatingSystem.Version.ToString());
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Composes text such as "Microsoft Windows 7 Professional Service Pack 1 x64 (6.1.7601)".
        /// Empty service-pack text adds nothing.
        /// </summary>
        public override string ToString()
        {
            string result = ProductName;

            string servicePack = ServicePack;

            if ( String.IsNullOrEmpty(servicePack) == false)
                result += ' ' + servicePack;

            if (( _architecture != e_ProcessorArchitecture.Unknown
                || (ushort)_architecture < 10 ) == true)
            {
                result += ' ' + GetArchitectureName(_architecture);

            }

            result += " (" + VersionString + ")";

            return (result);
        }

        #endregion

        #region Fields
        /// <summary>
        /// Holds the platform and the full version, with the service pack packed into its revision;
        /// all version properties read from here.
        /// </summary>
        private readonly System.OperatingSystem _operatingSystem;
        /// <summary>
        /// Derived once during construction; constructors that take an explicit isServer flag
        /// overwrite it in their own body.
        /// </summary>
        private readonly e_WindowsVersion _windowsVersion;

        private readonly e_ProcessorArchitecture _architecture;
        private readonly e_WindowsProductType _productType;

        #endregion
    }

    #endregion

    #region k_PartialStream

    /// <summary>
    /// Presents ml_Count bytes of a seekable base stream, starting at ml_Offset, as a stream of its
    /// own with positions counted from zero. Reads and writes move the shared base stream's
    /// position, so other users of the base stream see that movement.
    /// </summary>
    public class k_PartialStream : Stream
    {
        #region Private data members

        private readonly Stream mk_BaseStream;
        /// <summary>
        /// When true, closing this stream also closes the base stream. The three-argument
        /// constructor leaves it false.
        /// </summary>
        private readonly bool mb_OwnStream;

        #region Properties

        private readonly long ml_Offset;
        /// <summary>
        /// Mutable only so that SetLength can resize the window.
        /// </summary>
        private long ml_Count;

        #endregion

        #endregion

        #region Public functions

        /// <summary>
        /// Rejects a negative offset, a window that runs past the base stream's end, and a
        /// non-seekable base. It then moves the base position to the window start, so a new stream
        /// reads from its position 0.
        /// </summary>
        public k_PartialStream(Stream ak_BaseStream, long al_Offset, long al_Count)
        {
            if (al_Offset < 0)
                throw new ArgumentOutOfRangeException("al_Offset",
                    "Negative offset is not allowed");

            if (al_Offset + al_Count > ak_BaseStream.Length)
                throw new ArgumentOutOfRangeException("al_Offset + al_Count exceeds base stream length.");

            if (!ak_BaseStream.CanSeek)
                throw new ArgumentException("Base stream must support seeking.",
                    "ak_BaseStream");

            mk_BaseStream = ak_BaseStream;
            ml_Count = al_Count;
            ml_Offset = al_Offset;
            if (mk_BaseStream.Position != ml_Offset)
                mk_BaseStream.Position = ml_Offset;
        }

        public k_PartialStream(Stream ak_BaseStream, long al_Offset, long al_Count, bool ab_OwnStream)
            : this(ak_BaseStream, al_Offset, al_Count)
        {
            mb_OwnStream = ab_OwnStream;
        }

        public override bool CanRead
        {
            get { return mk_BaseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return mk_BaseStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return mk_BaseStream.CanWrite; }
        }

        public override void Flush()
        {
            mk_BaseStream.Flush();
        }

        public override void Close()
        {
            if (mb_OwnStream)
                mk_BaseStream.Close();
            base.Close();
        }

        public override long Length
        {
            get { return ml_Count; }
        }

        /// <summary>
        /// Resizes the base stream itself to offset plus the new length, so any base data after the
        /// window end is dropped or extended along with it.
        /// </summary>
        public override void SetLength(long al_Value)
        {
            if (al_Value < 0)
                throw new ArgumentOutOfRangeException("Length must be non-negative");
            mk_BaseStream.SetLength(ml_Offset + al_Value);
            ml_Count = al_Value;
        }

        /// <summary>
        /// Window positions are base positions shifted by the offset. With offset 100 and the base
        /// at 130, Position is 30; setting Position to 5 moves the base to 105.
        /// </summary>
        public override long Position
        {
            get { return mk_BaseStream.Position - ml_Offset; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("Non-negative number required.");
                mk_BaseStream.Position = ml_Offset + value;
            }
        }

        /// <summary>
        /// Current and End are converted to a Begin offset and sent back through this method. With
        /// count 50, Seek(-10, End) becomes Seek(40, Begin), which puts the base at offset + 40.
        /// The result is the new window position.
        /// </summary>
        public override long Seek(long al_Offset, SeekOrigin ae_Origin)
        {
            switch (ae_Origin)
            {
                case SeekOrigin.Begin:
                    if (al_Offset < 0)
                        throw new IOException("An attempt was made to move the position before the beginning of the stream.");
                    return mk_BaseStream.Seek(ml_Offset + al_Offset, SeekOrigin.Begin) - ml_Offset;
                case SeekOrigin.Current:
                    return Seek(al_Offset + Position, SeekOrigin.Begin);
                case SeekOrigin.End:
                    return Seek(al_Offset + ml_Count, SeekOrigin.Begin);
                default:
                    throw new ArgumentException("Unknown SeekOrigin");
            }

        }

        /// <summary>
        /// Trims the request so it stops at the window end. At position 40 of a 50-byte window, a
        /// request for 20 bytes reads 10. At or past the end it asks the base for 0 bytes, which
        /// returns 0.
        /// </summary>
        public override int Read(byte[] ak_Buffer, int ai_Offset, int ai_Count)
        {
            if (Position + ai_Count > ml_Count)
            {
                ai_Count = (int)(ml_Count - Position);
                if (ai_Count < 0)
                    ai_Count = 0;
            }
            return mk_BaseStream.Read(ak_Buffer, ai_Offset, ai_Count);
        }

        /// <summary>
        /// Trims the byte count at the window end the same way Read does, so writes stop at the
        /// window end.
        /// </summary>
        public override void Write(byte[] ak_Buffer, int ai_Offset, int ai_Count)
        {
            if (ai_Offset < 0)
                throw new ArgumentOutOfRangeException("ai_Offset", "Offset out of range.");

            if (Position + ai_Count > ml_Count)
            {
                ai_Count = (int)(ml_Count - Position);
            }
            mk_BaseStream.Write(ak_Buffer, ai_Offset, ai_Count);
        }

        #endregion
    }

    #endregion
}
