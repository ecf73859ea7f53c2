/*
 * Contract for reading configuration data as a sequence of named nodes. Each node is either an
 * element start or an element end. The reader can move to a symbolic path, step to the next node,
 * skip, reset, and try to read the current value as a given type.
 */
namespace Dralevio.Configuration.ReaderWriter
{
    using System;

    public enum e_ConfigurationNodeType
    {
        Element,
        EndElement,
    }

    public interface IConfigurationElementReader : IDisposable
    {
        void                            Close();
        bool                            MoveTo(string as_SymbolicPath);
        bool                            MoveToNext();
        string                          Name           {get;}
        void                            Open();
        bool                            Reset();
        bool                            Skip();
        /// <summary>
        /// The target type and a ref object are passed in, so a value can be filled in place, and
        /// the bool result reports whether reading succeeded.
        /// </summary>
        bool                            TryReadValue(Type ak_Type, ref object ak_Object);
        e_ConfigurationNodeType         Type           {get;}
    }
}
