using System;
using Dralevio.Common.Serialization;
using Xunit;

namespace Tests
{
    public class ComponentTests
    {
        [Serializable]
        public class Payload
        {
            public string Name;
            public int[] Values;
        }

        [Fact]
        public void FormatterSerializerFromFactoryRoundTripsAGraph()
        {
            var lk_Serializer = k_FormatterSerializerFactory<System.Runtime.Serialization.Formatters.Binary.BinaryFormatter>.Instance.Create();
            var lk_Bytes = lk_Serializer.Serialize(new Payload { Name = "a", Values = new[] { 1, 2 } });
            var lk_Back = (Payload) lk_Serializer.Deserialize(typeof(Payload), lk_Bytes);
            Assert.Equal("a", lk_Back.Name);
            Assert.Equal(new[] { 1, 2 }, lk_Back.Values);
        }
    }
}
