namespace Dralevio.Configuration.ReaderWriter
{
    using System;
    using System.Globalization;
    using System.Xml;

    // ----------------------------------------------------------------
    // XmlElementReader
    // ----------------------------------------------------------------
    /// <summary>
    /// Reads an XML document as a stream of element starts and ends. The attributes of an element
    /// come first, each as a child element without children of its own, then its child elements, so
    /// a value is found under its name whether it was written as an attribute or, being longer than
    /// k_XmlElementWriter allows for attributes, as a child element. A symbolic path names the
    /// elements from the document element down, separated by '/'.
    /// </summary>
    public class k_XmlElementReader : IConfigurationElementReader
    {
        private const char      mc_PathSeparator    = '/';
        private const string    ms_XmlnsUri         = "http://www.w3.org/2000/xmlns/";

        private string          ms_Uri;
        private XmlDocument     mk_Document;
        /// <summary>
        /// The current element or attribute; mb_End tells whether the reader stands at its end.
        /// </summary>
        private XmlNode         mk_Node;
        private bool            mb_End;

        public k_XmlElementReader(string as_Uri)
        {
            ms_Uri = as_Uri;
        }

        public void Close()
        {
            mk_Document = null;
            mk_Node     = null;
        }

        public void Dispose()
        {
            Close();
        }

        public void Open()
        {
            XmlDocument lk_Document = new XmlDocument();
            lk_Document.Load(ms_Uri);
            mk_Document = lk_Document;
            Reset();
        }

        public bool Reset()
        {
            mk_Node = mk_Document.DocumentElement;
            mb_End  = false;
            return mk_Node != null;
        }

        public bool MoveTo(string as_SymbolicPath)
        {
            XmlNode lk_Node = mk_Document;
            foreach (string ls_Name in as_SymbolicPath.Split(mc_PathSeparator))
            {
                lk_Node = NextElement(lk_Node.FirstChild, ls_Name);
                if (lk_Node == null)
                    return false;
            }
            mk_Node = lk_Node;
            mb_End  = false;
            return true;
        }

        public bool MoveToNext()
        {
            if (mk_Node == null)
                return false;
            if (mb_End)
                return Skip();

            // An element without attributes and children, and every attribute, ends at once.
            XmlNode lk_Child = FirstChild(mk_Node);
            if (lk_Child == null)
                mb_End  = true;
            else
                mk_Node = lk_Child;
            return true;
        }

        public string Name
        {
            get {return mk_Node.LocalName;}
        }

        /// <summary>
        /// Moves past the end of the current element, to its next sibling or to its parent's end.
        /// </summary>
        public bool Skip()
        {
            if (mk_Node == null)
                return false;

            XmlNode lk_Next = NextSibling(mk_Node);
            mb_End  = lk_Next == null;
            mk_Node = lk_Next ?? (mk_Node is XmlAttribute ? ((XmlAttribute)mk_Node).OwnerElement : mk_Node.ParentNode as XmlElement);
            return mk_Node != null;
        }

        /// <summary>
        /// Converts an attribute's value or an element's text; enumerations by name or number.
        /// </summary>
        public bool TryReadValue(Type ak_Type, ref object ak_Object)
        {
            string ls_Value = mk_Node is XmlAttribute ? mk_Node.Value : mk_Node.InnerText;
            try
            {
                ak_Object = ak_Type.IsEnum ? Enum.Parse(ak_Type, ls_Value) : Convert.ChangeType(ls_Value, ak_Type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public e_ConfigurationNodeType Type
        {
            get {return mb_End ? e_ConfigurationNodeType.EndElement : e_ConfigurationNodeType.Element;}
        }

        private static XmlNode FirstChild(XmlNode ak_Node)
        {
            if (ak_Node is XmlAttribute)
                return null;
            foreach (XmlAttribute lk_Attribute in ak_Node.Attributes)
                if (lk_Attribute.NamespaceURI != ms_XmlnsUri)
                    return lk_Attribute;
            return NextElement(ak_Node.FirstChild, null);
        }

        private static XmlNode NextSibling(XmlNode ak_Node)
        {
            XmlAttribute lk_Attribute = ak_Node as XmlAttribute;
            if (lk_Attribute == null)
                return NextElement(ak_Node.NextSibling, null);

            XmlAttributeCollection lk_Attributes = lk_Attribute.OwnerElement.Attributes;
            for (int li_Index = IndexOf(lk_Attributes, lk_Attribute) + 1; li_Index < lk_Attributes.Count; li_Index++)
                if (lk_Attributes[li_Index].NamespaceURI != ms_XmlnsUri)
                    return lk_Attributes[li_Index];
            return NextElement(lk_Attribute.OwnerElement.FirstChild, null);
        }

        private static int IndexOf(XmlAttributeCollection ak_Attributes, XmlAttribute ak_Attribute)
        {
            int li_Index = 0;
            while (ak_Attributes[li_Index] != ak_Attribute)
                li_Index++;
            return li_Index;
        }

        /// <summary>
        /// The first element from this node on, with the given name unless the name is null.
        /// </summary>
        private static XmlNode NextElement(XmlNode ak_Node, string as_Name)
        {
            for (; ak_Node != null; ak_Node = ak_Node.NextSibling)
                if (ak_Node is XmlElement && (as_Name == null || ak_Node.LocalName == as_Name))
                    return ak_Node;
            return null;
        }
    }
}
