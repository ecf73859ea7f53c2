/*
 * Defines the XML-serializable settings read by k_StringMacroMapComponent: resolver entries made
 * of a type name and a macro name, a block of static name-value substitutions, and a flag for
 * environment-variable expansion. The substitutions block either lists its entries inline or gives
 * ConfigurationName and ConfigurationPath, in which case the component replaces it with a
 * configuration element fetched through the service locator.
 */
using Dralevio.Common.Components;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// Type is passed to Type.GetType, so it must be resolvable from a type name string, and the
    /// created object must implement IStringMacroResolver; Name is the macro it is mapped to.
    /// </summary>
    public class k_StringMacroResolverArgument
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Type;

        [System.Xml.Serialization.XmlAttribute]
        public string Name;
    }

    [System.Xml.Serialization.XmlRoot("Substitution"
        , Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006"
        )]
    [Dralevio.Configuration.ConfigurationElement]
    [System.Serializable]
    public class k_StringMacroSubstitutionArgument
    {
        /// <summary>
        /// Parameterless constructor that XmlSerializer needs to create instances while reading.
        /// </summary>
        public k_StringMacroSubstitutionArgument()
        {
        }

        public k_StringMacroSubstitutionArgument(string as_Name, string as_Value)
        {
            ms_Name = as_Name;
            ms_Value = as_Value;
        }

        [System.Xml.Serialization.XmlAttribute]
        [Dralevio.Configuration.ConfigurationProperty]
        public string Name
        {
            get { return ms_Name; }
            set { ms_Name = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        [Dralevio.Configuration.ConfigurationProperty]
        public string Value
        {
            get { return ms_Value; }
            set { ms_Value = value; }
        }

        private string ms_Name;

        private string ms_Value;
    }

    [System.Xml.Serialization.XmlRoot("Substitutions"
        , Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006"
        )]
    [Dralevio.Configuration.ConfigurationElement]
    public class k_StringMacroSubstitutionArguments
    {
        [System.Xml.Serialization.XmlArray("Substitutions")]
        [System.Xml.Serialization.XmlArrayItem("Substitution")]
        [Dralevio.Configuration.ConfigurationProperty]
        [Dralevio.Configuration.ConfigurationList("Substitution")]
        public k_StringMacroSubstitutionArgument[] Substitutions
        {
            get
            {
                return mk_Substitutions;
            }
            set
            {
                mk_Substitutions = value;
            }
        }

        /// <summary>
        /// When both this and ConfigurationPath are non-empty, the component ignores the inline
        /// list and loads the whole block from the named configuration.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ConfigurationName;

        [System.Xml.Serialization.XmlAttribute]
        public string ConfigurationPath;

        private k_StringMacroSubstitutionArgument[] mk_Substitutions;
    }

    [System.Xml.Serialization.XmlRoot("Arguments"
        , Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006"
        )]
    public class k_StringMacroMapArguments
    {
        /// <summary>
        /// Each entry becomes a dynamic mapping in the macro map; a null list adds none.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Resolvers")]
        [System.Xml.Serialization.XmlArrayItem("Resolver")]
        public k_StringMacroResolverArgument[] Resolvers;

        [System.Xml.Serialization.XmlElement]
        [Dralevio.Configuration.ConfigurationProperty]
        public k_StringMacroSubstitutionArguments Substitutions
        {
            get { return mk_Substitutions; }
            set { mk_Substitutions = value; }
        }

        public k_StringMacroSubstitutionArguments mk_Substitutions;

        /// <summary>
        /// Copied by the component into k_StringMacroMap.EnableEnvironmentVars.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public bool ExpandEnvironment;
    }
}
