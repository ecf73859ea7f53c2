/*
 * Checks the service point manager component. It installs a process-wide certificate validation
 * callback that accepts a certificate only when there are no policy errors. It refuses to start
 * while a callback is already set, and it clears the callback on Dispose.
 */
using System;
using System.Net;
using System.Net.Security;
using Dralevio.Common.Components;
using Dralevio.Longinus.Common.WcfHost;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The callback is global to the process, so tests in this named collection do not run in
    /// parallel with each other.
    /// </summary>
    [Collection("ServicePointManager callback")]
    public class ServicePointManagerTests
    {
        private static IComponent Create()
        {
            // The component is internal: the loader creates it by type name.
            var lk_Type = typeof(k_WcfHost).Assembly.GetType("Dralevio.Longinus.Common.ServicePointManager.k_ServicePointManagerComponent", true);
            // The second argument lets Activator call a non-public constructor.
            return (IComponent)Activator.CreateInstance(lk_Type, true);
        }

        [Fact]
        public void ComponentInstallsStrictCheckAndRefusesAnExistingCallback()
        {
            var lk_First = Create();
            lk_First.Initialize(null, null);
            try
            {
                var lk_Callback = ServicePointManager.ServerCertificateValidationCallback;
                Assert.True(lk_Callback(null, null, null, SslPolicyErrors.None));
                Assert.False(lk_Callback(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));

                // A second instance throws because the first instance's callback is still
                // installed.
                Assert.Throws<Exception>(() => Create().Initialize(null, null));
            }
            finally
            {
                lk_First.Dispose();
            }
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
        }
    }
}
