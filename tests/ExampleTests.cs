/*
 * Starts the component host from its default loader configuration and checks the result: eight
 * active components, each listed service found through the service locator, the process-wide
 * certificate validation callback set, and the example assembly present in the application
 * directory.
 */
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
    // Both hold the process-wide certificate callback, so they do not run at the same time.
    [Collection("ServicePointManager callback")]
    public class ExampleTests
    {
        [Fact]
        public void ExampleHostStartsEveryComponentOfTheShippedLoaderConfig()
        {
            k_ComponentLoader lk_Loader = k_ComponentHost.Start(k_ComponentHost.DefaultLoaderConfigPath);
            try
            {
                IServiceLocator lk_Locator = lk_Loader.ServiceLocator;

                // The expected count of 8 comes from the shipped loader configuration and must
                // change with it.
                Assert.Equal(8, lk_Loader.ActiveComponents.Length);
                Assert.NotNull(lk_Locator.Find<IConfigurationManager>());
                Assert.NotNull(lk_Locator.Find<IStringMacroMap>());
                Assert.NotNull(lk_Locator.Find<IScheduler>());
                Assert.NotNull(lk_Locator.Find<IContentManager>());
                Assert.NotNull(lk_Locator.Find<IWcfHost>());
                Assert.NotNull(lk_Locator.Find<IPortHelper>());
                Assert.NotNull(System.Net.ServicePointManager.ServerCertificateValidationCallback);
                Assert.True(File.Exists(Path.Combine(lk_Locator.EnsureEnvironmentDescription().AppDirectory, "Example.Code.dll")));
            }
            finally
            {
                // Activating the Null set in finally tears the components down even when an
                // assertion fails, so later tests do not start with them still running.
                lk_Loader.ActivateSet(r_WellKnownSetId.Null);
            }
        }
    }
}
