/*
 * Holds the values needed to find one certificate in a Windows certificate store: which store
 * location and name to open, and a find criterion with its search value.
 */
using System.Xml.Serialization;
using Dralevio.Configuration;
using System.Security.Cryptography.X509Certificates;

namespace Dralevio.Longinus.Common.WcfHost
{
	[XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
	[ConfigurationElement]
	public class HostCertificateSettings
	{
		[XmlElement("StoreLocation")]
		[ConfigurationProperty]
		public StoreLocation StoreLocation { get; set; }
		[XmlElement("StoreName")]
		[ConfigurationProperty]
		public StoreName StoreName { get; set; }
		[XmlElement("FindType")]
		[ConfigurationProperty]
		public X509FindType FindType { get; set; }
		/// <summary>
		/// How the text is matched depends on FindType, for example as a thumbprint or a subject
		/// name.
		/// </summary>
		[XmlElement("SearchValue")]
		[ConfigurationProperty]
		public string SearchValue { get; set; }
	}
}
