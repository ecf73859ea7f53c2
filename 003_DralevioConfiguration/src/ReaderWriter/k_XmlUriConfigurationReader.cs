/*
 * XML configuration reader that passes its single string argument straight to the
 * k_XmlElementReader base constructor and adds nothing else.
 */
namespace Dralevio.Configuration.ReaderWriter
{
    // ----------------------------------------------------------------
    // XmlUriConfigurationReader
    // ----------------------------------------------------------------
    public class k_XmlUriConfigurationReader : k_XmlElementReader
    {
        public k_XmlUriConfigurationReader(string ms_Uri)
            : base(ms_Uri)
        {
        }
    }
}
