/*
 * Writes configuration elements to XML, either to a file it creates in Open or to an XmlWriter
 * supplied by the caller. Short values become attributes of the current element. Values longer
 * than 40 characters are held back and written as child elements when that element ends. A stack
 * with one list per open element holds these deferred values, so WriteStartElement and
 * WriteEndElement must be called in matching pairs.
 */
namespace Dralevio.Configuration.ReaderWriter
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;

    // ----------------------------------------------------------------
    // XmlElementWriter
    // ----------------------------------------------------------------
    public class k_XmlElementWriter : IConfigurationElementWriter
    {
        /// <summary>
        /// Values whose string form is longer than this are written as child elements instead of
        /// attributes.
        /// </summary>
        private const int mi_MaximumAttributeLength = 40;

        private string                      ms_FileName;
        private XmlWriter                   mk_XmlWriter;
        /// <summary>
        /// One list per open element, pushed by WriteStartElement and popped by WriteEndElement.
        /// Each list holds name-value pairs still waiting to be written as children of that
        /// element.
        /// </summary>
        private List<List<KeyValuePair<string, object>>> mk_DeferredStack;

        /// <summary>
        /// Only the file name is stored here. The XmlWriter is created later, in Open.
        /// </summary>
        public k_XmlElementWriter(string as_FileName)
        {
            mk_DeferredStack = new List<List<KeyValuePair<string, object>>>();
            ms_FileName     = as_FileName;
        }

        /// <summary>
        /// With a supplied writer, ms_FileName stays null, so Open returns at once and the writer
        /// is used as given.
        /// </summary>
        public k_XmlElementWriter(XmlWriter ak_XmlWriter)
        {
            mk_DeferredStack = new List<List<KeyValuePair<string, object>>>();
            mk_XmlWriter    = ak_XmlWriter;
        }

        public void Close()
        {
            if (mk_XmlWriter == null)
                return;

            mk_XmlWriter.Close();
            // Clearing the field makes a second Close, for example through Dispose, a no-op.
            mk_XmlWriter    = null;
        }

        public void Dispose()
        {
            Close();
        }

        public void Flush()
        {
            mk_XmlWriter.Flush();
        }

        public void Open()
        {
            if (ms_FileName == null)
                return;

            XmlWriterSettings   k_XmlWriterSettings;

            k_XmlWriterSettings                   = new XmlWriterSettings();
            // CloseOutput makes closing the XmlWriter also close the file stream it created.
            // ConformanceLevel.Auto lets the writer decide the conformance level from what is
            // written.
            k_XmlWriterSettings.CloseOutput       = true;
            k_XmlWriterSettings.ConformanceLevel  = ConformanceLevel.Auto;
            // UTF-8 without a byte order mark that throws on invalid characters instead of
            // replacing them.
            k_XmlWriterSettings.Encoding          = new UTF8Encoding(false, true);
            k_XmlWriterSettings.Indent            = true;
            k_XmlWriterSettings.IndentChars       = "\t";

            mk_XmlWriter        = XmlWriter.Create(ms_FileName, k_XmlWriterSettings);
        }

        public bool WriteElement(string as_Name, object ak_Object)
        {
            // XmlWriter.WriteValue takes no enumerations, so they are written by name.
            if (ak_Object is Enum)
                ak_Object = ak_Object.ToString();

            // An empty name means the value becomes the text content of the current element.
            // WriteEndElement relies on this to write deferred values.
            if (as_Name == "")
                mk_XmlWriter.WriteValue(Convert.ChangeType(ak_Object, ak_Object.GetType()));
            else if (ak_Object.ToString().Length > mi_MaximumAttributeLength)
                mk_DeferredStack[mk_DeferredStack.Count-1].Add(new KeyValuePair<string,object>(as_Name, ak_Object));
            else
            {
                mk_XmlWriter.WriteStartAttribute(as_Name);
                mk_XmlWriter.WriteValue(Convert.ChangeType(ak_Object, ak_Object.GetType()));
                mk_XmlWriter.WriteEndAttribute();
            }
            return true;
        }

        public bool WriteEndDocument()
        {
            mk_XmlWriter.WriteEndDocument();
            // The XmlWriter is closed here but the field is kept, so a later Close or Dispose
            // still calls Close on it again.
            mk_XmlWriter.Close();
            return true;
        }

        public bool WriteEndElement()
        {
            // Deferred values must be written before the element is closed, because they become
            // its children. Each one goes through WriteStartElement and WriteEndElement, which
            // push and pop their own empty list, so the list being enumerated is not changed. For
            // example, for element Db with a deferred Conn, this writes <Conn>value</Conn> inside
            // Db and then closes Db.
            foreach (var k_Value in mk_DeferredStack[mk_DeferredStack.Count-1])
            {
                WriteStartElement(k_Value.Key);
                WriteElement("", k_Value.Value);
                WriteEndElement();
            }
            mk_DeferredStack.RemoveAt(mk_DeferredStack.Count-1);
            mk_XmlWriter.WriteEndElement();
            return true;
        }

        public bool WriteStartDocument()
        {
            mk_XmlWriter.WriteStartDocument();
            return true;
        }

        public bool WriteStartElement(string as_Name)
        {
            mk_XmlWriter.WriteStartElement(as_Name);
            // An empty list is pushed for the new element, ready to collect its long values.
            mk_DeferredStack.Add(new List<KeyValuePair<string, object>>());
            return true;
        }
    }
}
