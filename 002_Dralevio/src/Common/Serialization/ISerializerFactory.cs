namespace Dralevio.Common.Serialization
{
    /// <summary>
    /// Creates a new serializer for each caller.
    /// </summary>
    public interface ISerializerFactory
    {
        IBinarySerializer Create();
    }
}
