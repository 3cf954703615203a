using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.Core.Persistence.Newtonsoft
{
    /// <summary>
    /// Třída pro převod bsonů
    /// </summary>
    public static class BsonHelper
    {

        /// <summary>
        /// Převede generickou hodnotu do BSonu.
        /// </summary>
        /// <typeparam name="T">Generická hodnota.</typeparam>
        /// <param name="value">Hodnota typu T k převedení.</param>
        /// <returns></returns>
        public static byte[] ToBson<T>(T value)
        {
            // Null values give a null array rather than an empty BSON document, and FromBson maps
            // null back to default.
            if (value == null)
            {
                return null;
            }

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                using (BsonDataWriter writer = new BsonDataWriter(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, value);

                    // ToArray is taken inside the writer's using; the writer flushes on each
                    // value, so the bytes are complete here.
                    return ms.ToArray();
                }
            }
        }


        /// <summary>
        /// Hodnota typu T sestavená z části objektu BSONu.
        /// </summary>
        /// <typeparam name="T">Generická hodnota.</typeparam>
        /// <param name="byteArray">Pole typu byte.</param>
        /// <returns>Generický typ T</returns>
        public static T FromBson<T>(byte[] byteArray)
        {
            if (byteArray == null)
            {
                return default(T); // na default hodnotu - to je pro value type, třeba structs
            }

            using (MemoryStream ms = new MemoryStream(byteArray))
            {
                using (BsonDataReader reader = new BsonDataReader(ms))
                {
                    JsonSerializer deserializer = new JsonSerializer();
                    
                    // Top-level BSON must be a document, so values that serialize as a bare
                    // primitive or array cannot round-trip without a wrapper.
                    return deserializer.Deserialize<T>(reader);
                }
            }
        }

        public class HelpIENumerableClass<T> 
        {
            public IEnumerable<T> Collection { get; set; }
        }
    }
}
