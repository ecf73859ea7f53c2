/*
 * Holds the compiler component's settings as deserialized from an XML Arguments element, one child
 * element per public field. XmlSerializer constructs the object first and then sets only the
 * elements present, so the constructor's defaults remain for any element the XML omits.
 */
using System.Xml.Serialization;

namespace Dralevio.Common.Components
{
  partial class k_MortarCodeCompiler
  {
    [XmlRoot ("Arguments", Namespace="http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
    public class k_Arguments
    {
      [XmlElement ("Language")]
      public string ms_Language;
      
      [XmlElement ("SourceFileFilter")]
      public string ms_SourceFileFilter;
      
      [XmlElement ("OutputName")]
      public string ms_OutputName;

      [XmlElement ("CodeDirectory")]
      public string ms_CodeDirectory;

      [XmlElement ("CompileSwitches")]
      public string ms_CompileSwitches;
      
      [XmlElement ("EntryPointType")]
      public string ms_EntryPointType;
      
      [XmlElement ("EntryPointName")]
      public string ms_EntryPointName;
      
      [XmlElement ("Log")]
      public string ms_Log;

      /// <summary>
      /// Empty unless a References element lists assemblies.
      /// </summary>
      [XmlArray ("References")]
      [XmlArrayItem ("Reference")]
      public string [] mk_References;

      //------------------------------------------------------------------------------------------------

      public k_Arguments ()
      {
        // CodeDirectory keeps its $(AppPath) macro until Initialize expands it through the string
        // macro map, if one is registered. EntryPointType has no default, so no entry point is
        // called unless the XML names one.
        ms_Language = "CSharp";
        ms_SourceFileFilter = "*";
        ms_EntryPointName = "Activate";
        ms_CodeDirectory = @"$(AppPath)\Code\";
        mk_References = new string [0];
      }
    }
  }
}
