using System.IO;
using ComponentHost;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.Text;
using Dralevio.Configuration.Manager;
using Dralevio.Longinus.Common.ContentManagement;
using Dralevio.Longinus.Common.Networking;
using Dralevio.Longinus.Common.WcfHost;
using Xunit;

namespace Tests
{
    public class ExampleTests
    {
        [Fact]
        public void ExampleHostStartsEveryComponentOfTheShippedLoaderConfig()
        {
            k_ComponentLoader lk_Loader = k_ComponentHost.Start(k_ComponentHost.DefaultLoaderConfigPath);
            try
            {
                IServiceLocator lk_Locator = lk_Loader.ServiceLocator;

                Assert.Equal(7, lk_Loader.ActiveComponents.Length);
                Assert.NotNull(lk_Locator.Find<IConfigurationManager>());
                Assert.NotNull(lk_Locator.Find<IStringMacroMap>());
                Assert.NotNull(lk_Locator.Find<IScheduler>());
                Assert.NotNull(lk_Locator.Find<IContentManager>());
                //WCF
                Assert.NotNull(lk_Locator.Find<IPortHelper>());
                Assert.NotNull(System.Net.ServicePointManager.ServerCertificateValidationCallback);
                Assert.True(File.Exists(Path.Combine(lk_Locator.EnsureEnvironmentDescription().AppDirectory, "Example.Code.dll")));
            }
            finally
            {
                lk_Loader.ActivateSet(r_WellKnownSetId.Null);
            }
        }
    }
}
