using System;
using System.IO;

namespace Dralevio.Common.Serialization
{
    /// <summary>
    /// Implements the byte[] members over a MemoryStream and the stream members of the derived
    /// class. Stream formats carry the type themselves, so the Type arguments are not needed.
    /// </summary>
    public abstract class k_BinarySerializerBase : IBinarySerializer
    {
        protected abstract void Serialize(Stream ak_Stream, object ak_Graph);

        protected abstract object Deserialize(Stream ak_Stream);

        public byte[] Serialize(object ak_Graph)
        {
            using (var lk_MemStrm = new MemoryStream())
            {
                Serialize(lk_MemStrm, ak_Graph);
                return lk_MemStrm.ToArray();
            }
        }

        public byte[] Serialize(Type ak_Type, object ak_Graph)
        {
            return Serialize(ak_Graph);
        }

        public object Deserialize(byte[] ak_Data)
        {
            using (var lk_MemStrm = new MemoryStream(ak_Data))
                return Deserialize(lk_MemStrm);
        }

        public object Deserialize(Type ak_Type, byte[] ak_Data)
        {
            return Deserialize(ak_Data);
        }
    }
}
