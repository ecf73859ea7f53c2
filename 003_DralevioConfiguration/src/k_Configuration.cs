namespace Dralevio.Configuration
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Dralevio.Configuration.ReaderWriter;

    /// <summary>
    /// Elements are objects of classes marked with ConfigurationElementAttribute, held under symbolic
    /// paths that name the nested elements from the document element down, separated by '/'.
    /// Declared elements are read from the source's readers, the highest priority first; the first
    /// reader that holds the path gives the element.
    /// </summary>
    public class k_Configuration : IConfiguration
    {
        private const char                  mc_PathSeparator    = '/';

        private IConfigurationSource        mk_Source;
        private Dictionary<string, Type>    mk_Declarations     = new Dictionary<string, Type>();
        private Dictionary<string, object>  mk_Elements         = new Dictionary<string, object>();

        public IConfigurationSource Source
        {
            get {return mk_Source;}
            set {mk_Source = value;}
        }

        public void AddElement(string as_SymbPath, object ak_Element)
        {
            mk_Elements.Add(as_SymbPath, ak_Element);
        }

        public void AddElementDeclaration(string as_SymbPath, Type ak_ElementType)
        {
            mk_Declarations.Add(as_SymbPath, ak_ElementType);
        }

        /// <summary>
        /// A declared element that is not held yet is read first. Throws when the element is not
        /// found or not of type T.
        /// </summary>
        public T GetElement<T>(string as_SymbPath) where T : class
        {
            object lk_Element;
            if (!mk_Elements.TryGetValue(as_SymbPath, out lk_Element) && mk_Declarations.ContainsKey(as_SymbPath))
            {
                mk_Source.PreRead();
                ReadDeclared(as_SymbPath);
                mk_Source.PostRead();
                mk_Elements.TryGetValue(as_SymbPath, out lk_Element);
            }
            if (lk_Element == null)
                throw new k_ConfigurationNotFoundException("Element \"" + as_SymbPath + "\" not found.", null);
            return (T) lk_Element;
        }

        /// <summary>
        /// Reads every declared element. Elements that no reader holds are dropped; elements that
        /// were added without a declaration stay.
        /// </summary>
        public void Read()
        {
            mk_Source.PreRead();
            foreach (string ls_Path in mk_Declarations.Keys)
                ReadDeclared(ls_Path);
            mk_Source.PostRead();
        }

        public void Reload()
        {
            Read();
        }

        public void RemoveElement(string as_SymbPath)
        {
            mk_Elements.Remove(as_SymbPath);
        }

        public void RemoveElementDeclaration(string as_SymbPath)
        {
            mk_Declarations.Remove(as_SymbPath);
        }

        public void SetElement(string as_SymbPath, object ak_Element)
        {
            mk_Elements[as_SymbPath] = ak_Element;
        }

        /// <summary>
        /// Writes the held elements as one document. Paths are sorted by their parts, so elements
        /// that share a parent are written inside one parent element.
        /// </summary>
        public void Write()
        {
            IConfigurationElementWriter lk_Writer = mk_Source.Writer;
            List<string>                lk_Open   = new List<string>();

            mk_Source.PreWrite();
            lk_Writer.Open();
            lk_Writer.WriteStartDocument();
            foreach (string ls_Path in mk_Elements.Keys.OrderBy(s => s.Replace(mc_PathSeparator, '\0'), StringComparer.Ordinal))
            {
                string[] lk_Names = ls_Path.Split(mc_PathSeparator);
                int li_Common = 0;
                while (li_Common < lk_Open.Count && li_Common < lk_Names.Length - 1 && lk_Open[li_Common] == lk_Names[li_Common])
                    li_Common++;
                for (; lk_Open.Count > li_Common; lk_Open.RemoveAt(lk_Open.Count - 1))
                    lk_Writer.WriteEndElement();
                for (; lk_Open.Count < lk_Names.Length; lk_Open.Add(lk_Names[lk_Open.Count]))
                    lk_Writer.WriteStartElement(lk_Names[lk_Open.Count]);
                WriteMembers(lk_Writer, mk_Elements[ls_Path]);
            }
            for (; lk_Open.Count > 0; lk_Open.RemoveAt(lk_Open.Count - 1))
                lk_Writer.WriteEndElement();
            lk_Writer.WriteEndDocument();
            mk_Source.PostWrite();
        }

        private void ReadDeclared(string as_SymbPath)
        {
            object lk_Element = ReadElement(as_SymbPath, mk_Declarations[as_SymbPath]);
            if (lk_Element == null)
                mk_Elements.Remove(as_SymbPath);
            else
                mk_Elements[as_SymbPath] = lk_Element;
        }

        /// <summary>
        /// A required reader that fails to open or to read gives an error; an optional one is
        /// skipped. Returns null when no reader holds the path.
        /// </summary>
        private object ReadElement(string as_SymbPath, Type ak_Type)
        {
            foreach (k_ReaderInfo lk_Info in mk_Source.ReaderInfos.OrderByDescending(i => i.Priority))
            {
                IConfigurationElementReader lk_Reader = lk_Info.Reader;
                try
                {
                    lk_Reader.Open();
                    if (lk_Reader.MoveTo(as_SymbPath))
                        return ReadValue(lk_Reader, ak_Type);
                }
                catch (Exception ak_Exception)
                {
                    if (lk_Info.Required)
                        throw new k_ConfigurationErrorsException("Reading \"" + as_SymbPath + "\" from a required configuration reader failed.", ak_Exception);
                }
                finally
                {
                    lk_Reader.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the element the reader stands at and leaves the reader past its end.
        /// </summary>
        private static object ReadValue(IConfigurationElementReader ak_Reader, Type ak_Type)
        {
            object lk_Value = null;
            if (!IsElement(ak_Type))
            {
                if (!ak_Reader.TryReadValue(ak_Type, ref lk_Value))
                    throw new k_ConfigurationErrorsException("Value of \"" + ak_Reader.Name + "\" is not a " + ak_Type.Name + ".");
                ak_Reader.Skip();
                return lk_Value;
            }

            lk_Value = Activator.CreateInstance(ak_Type);
            PropertyInfo[] lk_Properties = ak_Type.GetProperties();
            foreach (PropertyInfo lk_Property in lk_Properties)
            {
                ConfigurationPropertyAttribute lk_Attribute = lk_Property.GetCustomAttribute<ConfigurationPropertyAttribute>();
                if (lk_Attribute != null && lk_Attribute.DefaultValue != null)
                    lk_Property.SetValue(lk_Value, lk_Attribute.DefaultValue);
            }

            ak_Reader.MoveToNext();
            while (ak_Reader.Type == e_ConfigurationNodeType.Element)
            {
                PropertyInfo lk_Property = lk_Properties.FirstOrDefault(p => NameOf(p) == ak_Reader.Name);
                ConfigurationListAttribute lk_List = lk_Property == null ? null : lk_Property.GetCustomAttribute<ConfigurationListAttribute>();
                if (lk_Property == null)
                    ak_Reader.Skip();
                else if (lk_List != null)
                    lk_Property.SetValue(lk_Value, ReadList(ak_Reader, lk_Property.PropertyType.GetElementType(), lk_List.ItemName));
                else
                    lk_Property.SetValue(lk_Value, ReadValue(ak_Reader, lk_Property.PropertyType));
            }
            ak_Reader.MoveToNext();
            return lk_Value;
        }

        private static Array ReadList(IConfigurationElementReader ak_Reader, Type ak_ItemType, string as_ItemName)
        {
            ArrayList lk_Items = new ArrayList();
            ak_Reader.MoveToNext();
            while (ak_Reader.Type == e_ConfigurationNodeType.Element)
            {
                if (ak_Reader.Name == as_ItemName)
                    lk_Items.Add(ReadValue(ak_Reader, ak_ItemType));
                else
                    ak_Reader.Skip();
            }
            ak_Reader.MoveToNext();
            return lk_Items.ToArray(ak_ItemType);
        }

        /// <summary>
        /// Plain values come first, because they may become attributes; then nested elements and
        /// lists. A list of plain values writes each value as the text of an item element.
        /// </summary>
        private static void WriteMembers(IConfigurationElementWriter ak_Writer, object ak_Element)
        {
            PropertyInfo[] lk_Properties = ak_Element.GetType().GetProperties().Where(p => NameOf(p) != null && p.GetValue(ak_Element) != null).ToArray();
            foreach (PropertyInfo lk_Property in lk_Properties.Where(p => !IsNested(p)))
                ak_Writer.WriteElement(NameOf(lk_Property), lk_Property.GetValue(ak_Element));

            foreach (PropertyInfo lk_Property in lk_Properties.Where(IsNested))
            {
                ConfigurationListAttribute lk_List = lk_Property.GetCustomAttribute<ConfigurationListAttribute>();
                ak_Writer.WriteStartElement(NameOf(lk_Property));
                if (lk_List == null)
                    WriteMembers(ak_Writer, lk_Property.GetValue(ak_Element));
                else
                {
                    foreach (object lk_Item in (IEnumerable) lk_Property.GetValue(ak_Element))
                    {
                        ak_Writer.WriteStartElement(lk_List.ItemName);
                        if (IsElement(lk_Item.GetType()))
                            WriteMembers(ak_Writer, lk_Item);
                        else
                            ak_Writer.WriteElement("", lk_Item);
                        ak_Writer.WriteEndElement();
                    }
                }
                ak_Writer.WriteEndElement();
            }
        }

        /// <summary>
        /// A nested element or a list, written as child elements after the plain values.
        /// </summary>
        private static bool IsNested(PropertyInfo ak_Property)
        {
            return IsElement(ak_Property.PropertyType) || ak_Property.GetCustomAttribute<ConfigurationListAttribute>() != null;
        }

        private static bool IsElement(Type ak_Type)
        {
            return ak_Type.IsDefined(typeof(ConfigurationElementAttribute), true);
        }

        /// <summary>
        /// Null for a property that is not marked with ConfigurationPropertyAttribute.
        /// </summary>
        private static string NameOf(PropertyInfo ak_Property)
        {
            ConfigurationPropertyAttribute lk_Attribute = ak_Property.GetCustomAttribute<ConfigurationPropertyAttribute>();
            return lk_Attribute == null ? null : lk_Attribute.Name ?? ak_Property.Name;
        }
    }
}
