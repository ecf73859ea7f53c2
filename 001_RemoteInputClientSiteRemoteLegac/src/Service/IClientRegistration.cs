using System;
using System.ServiceModel;

namespace Dralevio.Longinus.Client.Service
{
    /// <summary>
    /// The registration service of the local client service, reached on a local pipe.
    /// </summary>
    [ServiceContract]
    public interface IClientRegistration
    {
        [OperationContract]
        void GetRegistrationData(out bool isRegistered, out string serverName, out int serverServicePort, out int webServicePort, out Guid siteConfigurationGuid, out byte[] certificateHash);
    }
}
