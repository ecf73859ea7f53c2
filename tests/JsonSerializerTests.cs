/*
 * Checks a JSON serializer whose output starts with a separate {"__type": ...} header object
 * naming the type, which lets Deserialize rebuild the object without being given a type. An
 * overload that takes the type, string extension methods, and the rejection of malformed headers
 * are checked as well.
 */
using System.Runtime.Serialization;
using System.Text;
using Dralevio.Longinus.Common;
using Xunit;

namespace Tests
{
    public class JsonSerializerTests
    {
        [Fact]
        public void SerializeWithHeaderRoundTripsWithoutType()
        {
            var lk_Serializer = new k_JsonBinarySerializer();
            var lk_Data = lk_Serializer.Serialize(new k_Sum { A = 1, B = 2, Total = 3 });

            // The header names the type as "name:#namespace", as data-contract JSON does, and the
            // payload object follows right after the closing brace.
            Assert.StartsWith("{\"__type\":\"Tests.k_Sum:#Tests\"}{", Encoding.UTF8.GetString(lk_Data));
            var lk_Sum = Assert.IsType<k_Sum>(lk_Serializer.Deserialize(lk_Data));
            Assert.Equal(3, lk_Sum.Total);
        }

        [Fact]
        public void SerializeWithTypeRoundTrips()
        {
            var lk_Serializer = new k_JsonBinarySerializer();
            var lk_Data = lk_Serializer.Serialize(typeof(k_Sum), new k_Sum { A = 5 });

            Assert.Equal(5, ((k_Sum)lk_Serializer.Deserialize(typeof(k_Sum), lk_Data)).A);
        }

        /// <summary>
        /// Three malformed headers: not closed, junk between the header and the body, and a type
        /// name missing the colon before "#". Each must throw SerializationException.
        /// </summary>
        [Theory]
        [InlineData("{\"__type\":\"Tests.k_Sum:#Tests\"")]
        [InlineData("{\"__type\":\"Tests.k_Sum:#Tests\"x{}")]
        [InlineData("{\"__type\":\"Tests.k_Sum#Tests\"}{}")]
        public void DeserializeRejectsBadHeader(string as_Data)
        {
            Assert.Throws<SerializationException>(() => new k_JsonBinarySerializer().Deserialize(Encoding.UTF8.GetBytes(as_Data)));
        }

        [Fact]
        public void JsonExtensionRoundTrips()
        {
            var ls_Json = new k_Sum { A = 7, B = 8 }.ToJson();

            Assert.Contains("\"A\":7", ls_Json);
            // ToJson and FromJson are string extensions built on the same serialization, and the
            // value survives the round trip.
            Assert.Equal(8, ls_Json.FromJson<k_Sum>().B);
        }
    }
}
