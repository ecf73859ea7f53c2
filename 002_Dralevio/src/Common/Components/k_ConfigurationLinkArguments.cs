/*
 * Holds the name and path of a configuration link, read from the attributes of a loader Arguments
 * element through custom XML serialization. The loader can deserialize such an element into this
 * type when a component declares it as its configuration type. The name defaults to "Default", and
 * the path stays null unless an attribute sets it.
 */
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Dralevio.Common.Components
{
    [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
    public class k_ConfigurationLinkArguments : IXmlSerializable
    {
        public const string DefaultConfigurationName = "Default";        

        public k_ConfigurationLinkArguments()
        {               
            Name = DefaultConfigurationName;
        }

        public k_ConfigurationLinkArguments(string as_Name, string as_Path)
        {
            Name = as_Name;
            Path = as_Path;
        }

        public string Name
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader ak_Reader)
        {
            // Only attributes are read. Unknown attributes are ignored, and the reader is then
            // advanced past the element.
            while (ak_Reader.MoveToNextAttribute())
            {
                switch (ak_Reader.Name)
                {
                    case "ConfigurationName":
                        Name = ak_Reader.Value;
                        break;

                    case "ConfigurationPath":
                        Path = ak_Reader.Value;
                        break;
                }
            }            
            // MoveToElement returns from the attributes to the element, and Skip then moves past
            // it and its content, since XmlSerializer expects ReadXml to consume the whole
            // element.
            ak_Reader.MoveToElement();
            ak_Reader.Skip();
        }

        public void WriteXml(XmlWriter ak_Writer)
        {
            // Null values are left out rather than written as empty attributes.
            if (Name != null)
                ak_Writer.WriteAttributeString("ConfigurationName", Name);

            if (Path != null)
                ak_Writer.WriteAttributeString("ConfigurationPath", Path);
        }
    }
}
