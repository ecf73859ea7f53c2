/*
 * XML-serializable arguments for the host: base name, optional HTTP, named pipe and TCP binding
 * settings, and authentication method type names. The host treats a binding as enabled by the mere
 * presence of its value. AuthenticationMethodTypes resolves the type names lazily.
 */
namespace Dralevio.Longinus.Common.WcfHost
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Configuration;

    [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
    public class k_WcfHostArguments
    {
        [XmlElement("HostBaseName")]
        public String HostBaseName { get; set; }

        [XmlElement("HttpBinding")]
        [ConfigurationProperty]
        public k_HttpBindingArguments HttpBinding { get; set; }

        /// <summary>
        /// Only null or not null matters to the host; any value, even an empty string, enables pipe
        /// endpoints.
        /// </summary>
        [XmlElement("NetNamedPipeBinding")]
        public String NetNamedPipeBinding { get; set; }

        [XmlElement("NetTcpBinding")]
        [ConfigurationProperty]
        public TcpBindingArguments NetTcpBinding { get; set; }

        [XmlArray]
        [XmlArrayItem("AuthenticationMethod")]
        [ConfigurationProperty]
        [ConfigurationList("AuthenticationMethod")]
        public String[] AuthenticationMethods { get; set; }

        [XmlIgnore]
        public IEnumerable<Type> AuthenticationMethodTypes
        {
            get
            {
                // A missing list yields an empty sequence.
                if (AuthenticationMethods != null)
                {
                    foreach (var lk_Value in AuthenticationMethods)
                    {
                        // Uses throwOnError true, so an unresolvable name throws while the
                        // sequence is enumerated, not when the arguments are read.
                        yield return Type.GetType(lk_Value, true);
                    }
                }
            }
        }
    }
}
