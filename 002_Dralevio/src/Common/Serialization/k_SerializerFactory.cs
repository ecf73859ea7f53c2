/*
 * Generic factory that returns a new serializer of the given type on each Create call, with one
 * shared Instance per type argument.
 */
namespace Dralevio.Common.Serialization
{
    public class k_SerializerFactory<TSerializer> : ISerializerFactory where TSerializer : IBinarySerializer, new()
    {
        public static readonly k_SerializerFactory<TSerializer> Instance = new k_SerializerFactory<TSerializer>();

        public IBinarySerializer Create()
        {
            return new TSerializer();
        }
    }
}
