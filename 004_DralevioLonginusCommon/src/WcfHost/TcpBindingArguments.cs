/*
 * Arguments for a TCP endpoint, read by XML serialization under the same root element name and
 * namespace as the certificate settings. They carry the address, port, credentials, a
 * pipe-mirroring flag, and optional client and server certificate settings.
 */
using Dralevio.Configuration;
using System.Xml.Serialization;

namespace Dralevio.Longinus.Common.WcfHost
{
    [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
    [ConfigurationElement]
    public class TcpBindingArguments
    {
        [ConfigurationProperty]
        public int Port { get; set; }

        [ConfigurationProperty]
        public string Address { get; set; }

        [ConfigurationProperty]
        public string UserName { get; set; }

        [ConfigurationProperty]
        public string Password { get; set; }

        [XmlElement("MirroringNetPipeInNetTcp")]
        [ConfigurationProperty]
        public bool MirroringNetPipeInNetTcp { get; set; }

        /// <summary>
        /// ConfigurationName and ConfigurationPath are plain XML attributes without
        /// ConfigurationProperty, unlike the other members.
        /// </summary>
        [XmlAttribute]
        public string ConfigurationName { get; set; }

		[XmlAttribute]
		public string ConfigurationPath { get; set; }

		[XmlElement("ClientCertificate")]
		[ConfigurationProperty]
		public HostCertificateSettings ClientCertificate { get; set; }

		[XmlElement("ServerCertificate")]
		[ConfigurationProperty]
		public HostCertificateSettings ServerCertificate { get; set; }
	}
}
