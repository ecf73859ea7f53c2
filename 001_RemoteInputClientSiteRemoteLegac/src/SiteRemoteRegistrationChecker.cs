/*
 * Asks a WCF client-registration service for its registration data and returns whether it reports
 * being registered, passing the server name and web service port back to the caller.
 */
using System;

namespace RemoteInput.Client.SiteRemote.Legacy
{
    public class SiteRemoteRegistrationChecker : ISiteRemoteRegistrationChecker
    {
        public bool IsRegistered(out string serverName, out int webServicePort)
        {
            // The using block disposes the service client after this one call, including when the
            // call throws.
            using (var facade = new Dralevio.Longinus.Common.WcfServiceClientBase<Dralevio.Longinus.Client.Service.IClientRegistration>())
            {
                bool isRegistered;
                int serverServicePort;
                Guid siteConfigurationGuid;
                byte[] certificateHash;
                facade.Face.GetRegistrationData(out isRegistered, out serverName, out serverServicePort, out webServicePort, out siteConfigurationGuid, out certificateHash);
                return isRegistered;
            }
        }   
    }
}
