/*
 * Contract for writing configuration data as a document of nested named elements. It is opened,
 * filled between start and end document calls, flushed and closed.
 */
namespace Dralevio.Configuration.ReaderWriter
{
    using System;

    public interface IConfigurationElementWriter : IDisposable
    {
        void                    Close();
        void                    Flush();
        void                    Open();
        bool                    WriteElement(string as_Name, object ak_Object);
        bool                    WriteEndDocument();
        bool                    WriteEndElement();
        bool                    WriteStartElement(string as_Name);
        bool                    WriteStartDocument();
    }
}
