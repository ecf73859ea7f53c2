/*
 * Serializable settings that choose a client certificate from a certificate store and say how the
 * host's certificate is validated; k_WcfClient applies them to its channel factory.
 */
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;

namespace Dralevio.Longinus.Common.WcfClient
{
    [DataContract]
    public class ClientCertificateSettings
    {
        [DataMember]
        public StoreLocation StoreLocation { get; set; }

        [DataMember]
        public StoreName StoreName { get; set; }

        [DataMember]
        public X509FindType FindType { get; set; }

        /// <summary>
        /// When null, no client certificate is set.
        /// </summary>
        [DataMember]
        public string SearchValue { get; set; }

        [DataMember]
        public X509RevocationMode HostCertificateRevocationMode { get; set; }

        [DataMember]
        public X509CertificateValidationMode HostCertificateValidationMode { get; set; }
    }
}
