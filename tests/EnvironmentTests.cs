/*
 * Checks variable expansion on an environment description, where $(Name) names user variables or
 * built-ins and %NAME% names process environment variables. Also checks how Windows versions are
 * worked out from platform, version numbers, a server flag and product or service-pack strings.
 */
using System;
using System.IO;
using Dralevio.Common;
using Xunit;

namespace Tests
{
    public class EnvironmentTests
    {
        [Fact]
        public void ExpandVariables_UserEnvironmentAndNullValues()
        {
            var lk_Env = new k_EnvironmentDescription();
            lk_Env.SetUserVariable("Store", "data");
            lk_Env.SetUserVariable("Nothing", null);
            // This sets a real process environment variable, so the finally block removes it again
            // to keep it from reaching other tests.
            lk_Env.SetEnvironmentVariable("DRALEVIO_TEST_ROOT", Path.GetTempPath());
            try
            {
                // A null value expands to nothing; an unknown name stays as written.
                Assert.Equal("a/data/b/$(Unknown)", lk_Env.ExpandVariables("a/$(Store)/$(Nothing)b/$(Unknown)"));
                // $(Temp) is a built-in that expands to TempDirectory.
                Assert.Equal(lk_Env.TempDirectory, lk_Env.ExpandVariables("$(Temp)"));
                // GetTempPath ends with a directory separator, so "%DRALEVIO_TEST_ROOT%$(Store)"
                // expands to the temp path directly followed by "data".
                Assert.Equal(Path.Combine(Path.GetTempPath(), "data"), lk_Env.ExpandPath("%DRALEVIO_TEST_ROOT%$(Store)"));
                Assert.Throws<ArgumentException>(() => lk_Env.ExpandVariables("$(Store"));
                Assert.Throws<ArgumentException>(() => lk_Env.GetVariable("Unknown"));
                // Add refuses a name that is already set, whereas SetEnvironmentVariable above
                // succeeded.
                Assert.Throws<ArgumentException>(() => lk_Env.AddEnvironmentVariable("DRALEVIO_TEST_ROOT", "x"));
            }
            finally
            {
                lk_Env.RemoveEnvironmentVariable("DRALEVIO_TEST_ROOT");
            }
        }

        [Fact]
        public void OperatingSystem_ServerFlagGivesTheServerRelease()
        {
            // Version 5.2 with the server flag maps to Win2003 and 6.1 maps to Win7Server. The
            // second constructor takes a System.OperatingSystem instead of separate values.
            Assert.Equal(e_WindowsVersion.Win2003, new k_OperatingSystem(PlatformID.Win32NT, new Version(5, 2), true, e_ProcessorArchitecture.AMD64).Type);
            Assert.Equal(e_WindowsVersion.Win7Server, new k_OperatingSystem(new OperatingSystem(PlatformID.Win32NT, new Version(6, 1)), true, e_ProcessorArchitecture.AMD64).Type);
        }

        [Fact]
        public void OperatingSystem_ParsesDisplayNameAndServicePack()
        {
            var lk_Os = new k_OperatingSystem(PlatformID.Win32NT, new Version(6, 1, 7601), e_ProcessorArchitecture.AMD64, "Microsoft Windows Server 2008 R2 Enterprise", "Service Pack 1");
            // ToString rebuilds the name: "Server 2008 R2" becomes "Server 7", "Edition" is added,
            // followed by the service pack, x64 and the full version in parentheses.
            Assert.Equal("Microsoft Windows Server 7 Enterprise Edition Service Pack 1 x64 (6.1.7601)", lk_Os.ToString());
            Assert.True(lk_Os.Is64BitArchitecture);

            Assert.Equal(e_WindowsProductType.Professional, k_OperatingSystem.ParseProductTypeName("Microsoft Windows XP Professional"));
            // Only the number after "Service Pack" is kept. The trailing word is ignored.
            Assert.Equal(new Version(2, 1), k_OperatingSystem.ParseCSDVersion("Service Pack 2.1 build"));
            Assert.Equal(e_WindowsVersion.WinNT, k_OperatingSystem.MakeWindowsVersion("4.0.1381", false));
            // 4.0 maps to WinNT and 4.10 to Win98 when the server flag is off. A string that does
            // not parse gives Unknown.
            Assert.Equal(e_WindowsVersion.Win98, k_OperatingSystem.MakeWindowsVersion("4.10.1998", false));
            Assert.Equal(e_WindowsVersion.Unknown, k_OperatingSystem.MakeWindowsVersion("x", false));
            Assert.Equal(PlatformID.Win32Windows, k_OperatingSystem.GetPlatformForVersion(k_OperatingSystem.MakeVersion(e_WindowsVersion.WinME)));
        }
    }
}
