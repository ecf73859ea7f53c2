using System;

namespace Dralevio.Common.Serialization
{
    /// <summary>
    /// Turns an object graph into bytes and back. The forms with a Type name the graph's type;
    /// the others carry or find it themselves.
    /// </summary>
    public interface IBinarySerializer
    {
        byte[] Serialize(object ak_Graph);

        byte[] Serialize(Type ak_Type, object ak_Graph);

        object Deserialize(byte[] ak_Data);

        object Deserialize(Type ak_Type, byte[] ak_Data);
    }
}
