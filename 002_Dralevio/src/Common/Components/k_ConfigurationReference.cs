/*
 * Reads an XML Arguments element in one of two forms. The first is a reference that names a
 * configuration and an element path, resolved later through the service locator. The second holds
 * the arguments inline, deserialized at once as TArguments. GetArguments returns the inline
 * object, or loads the referenced element on first use and caches it. Writing emits no content.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

//--------------------------------------------------------------------------------------------------

namespace Dralevio.Common.Components

{
  [XmlRoot ("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
  public class k_ConfigurationReference<TArguments> : IXmlSerializable
    where TArguments : class
  {
    //------------------------------------------------------------------------------------------------

    private string ms_ConfigurationName;
    private string ms_ConfigurationPath;

    private TArguments mk_Arguments;

    //------------------------------------------------------------------------------------------------

    public XmlSchema GetSchema ()
    {
      return null;
    }

    //------------------------------------------------------------------------------------------------

    public void ReadXml (XmlReader ak_Reader)
    {
      ms_ConfigurationName = ak_Reader.GetAttribute ("ConfigurationName");
      // A non-empty ConfigurationName attribute selects the reference form. Skip moves the reader
      // past the whole element, so the caller's reading continues after it.
      if (!string.IsNullOrEmpty (ms_ConfigurationName))
      {
        ms_ConfigurationPath = ak_Reader.GetAttribute ("ConfigurationPath");
        ak_Reader.Skip ();
      }
      else
      {
        var lk_Serializer = new XmlSerializer (typeof (TArguments));
        // For the inline form, the reader is handed to a nested XmlSerializer for TArguments.
        mk_Arguments = (TArguments)lk_Serializer.Deserialize (ak_Reader);
      }
    }

    //------------------------------------------------------------------------------------------------

    public void WriteXml (XmlWriter ak_Writer)
    {
    }

    //------------------------------------------------------------------------------------------------

    public TArguments GetArguments (IServiceLocator ak_SvLocator)
    {
      if (mk_Arguments == null)
      {
        // A null result from the lookup is not cached, so the next call looks it up again.
        mk_Arguments = ak_SvLocator.GetConfigurationElement<TArguments> (ms_ConfigurationName, ms_ConfigurationPath);
      }

      return mk_Arguments;
    }
  }
}
