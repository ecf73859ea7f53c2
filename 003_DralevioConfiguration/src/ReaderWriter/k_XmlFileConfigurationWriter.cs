/*
 * File-based XML configuration writer that only passes the file name to k_XmlElementWriter. The
 * file is therefore created in Open, with that class's UTF-8, tab-indented settings.
 */
namespace Dralevio.Configuration.ReaderWriter
{
    // ----------------------------------------------------------------
    // XmlFileConfigurationWriter
    // ----------------------------------------------------------------
    public class k_XmlFileConfigurationWriter : k_XmlElementWriter
    {
        public k_XmlFileConfigurationWriter(string as_FileName) : base(as_FileName)
        {            
        }
    }
}
