/*
 * HTTP endpoint arguments read from the same XML root as the TCP arguments, holding only port and
 * address plus two attribute-only configuration values.
 */
using Dralevio.Configuration;
using System.Xml.Serialization;

namespace Dralevio.Longinus.Common.WcfHost
{
    [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
    [ConfigurationElement]
    public class k_HttpBindingArguments
    {
        [ConfigurationProperty]
        public int Port { get; set; }

        [ConfigurationProperty]
        public string Address { get; set; }

        [XmlAttribute]
        public string ConfigurationName { get; set; }

		[XmlAttribute]
		public string ConfigurationPath { get; set; }
	}
}
