/*
 * Configuration record for one dial-up entry: the name, user name and pass code are configuration
 * properties that default to empty, and Password is kept out of XML serialization.
 */
using System.Xml.Serialization;
using Dralevio.Configuration;

namespace Dralevio.Common.Net
{
    [ConfigurationElement]
    public class k_DialupConnectionInfo
    {
        [ConfigurationProperty("Name", DefaultValue = "")]
        public string Name { get; set; }

        [ConfigurationProperty("UserName", DefaultValue = "")]
        public string UserName { get; set; }

        [XmlIgnore]
        public string Password { get; set; }

        [ConfigurationProperty("PassCode", DefaultValue = "")]
        public string PassCode { get; set; }
    }
}
