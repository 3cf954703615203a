using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System.Collections.Generic;

namespace RALROVO.Core.Persistence.Newtonsoft
{
    public static class BsonHelper
    {
        public static byte[] ToBson<T>(T value)
        {
            // The array is taken before disposal, and BsonDataWriter writes the document to the
            // stream during Serialize.
            using (var ms = new MemoryStream())
            using (var writer = new BsonDataWriter(ms))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, value);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// The root must be a BSON document, not an array; wrapping a collection in
        /// HelpIENumerableClass satisfies that.
        /// </summary>
        public static T FromBson<T>(byte[] byteArray)
        {
            using (var ms = new MemoryStream(byteArray))
            using (var reader = new BsonDataReader(ms))
            {
                var serializer = new JsonSerializer();

                return serializer.Deserialize<T>(reader);
            }
        }

        /// <summary>
        /// It is usee when serializing or deserializing of IEnumerable<T> collections.
        /// IEnumerable is auto-deserialized by NewtonSoft as IList<T>.
        /// Intorduction of this class is only a trick how to deserialize properly without array type info checking error.
        /// </summary>
        public class HelpIENumerableClass<T>
        {
            /// Please do not re-forge. It associated with BSON serialization/deserialization performed in Newtonsoft.
            public IEnumerable<T> Collection { get; set; }
        }
    }
}
