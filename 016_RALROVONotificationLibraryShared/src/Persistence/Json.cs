/*
 * Central JSON serializer for groups, graphs, actions and other objects, all using one static
 * settings object built in the static constructor. The typed public methods only constrain T and
 * forward to the private Serialize and Deserialize. The settings write type names and reference
 * ids, so output round-trips derived types and shared or cyclic object graphs; Graph.Copy depends
 * on this for deep copies.
 */
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using RALROVO.NotificationLibrary.Shared.Prototype;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RALROVO.NotificationLibrary.Shared.Persistence
{
    public static class Json
    {
        private static JsonSerializerSettings m_JsonSerializerSettings;

        static Json()
        {
            m_JsonSerializerSettings =
                new JsonSerializerSettings();

            // Writes $id and $ref markers for every object. An item reached from several
            // transitions, or through a loop, therefore deserializes as one shared instance.
            m_JsonSerializerSettings.PreserveReferencesHandling =
                PreserveReferencesHandling.All;

            // Writes $type for every object, so interface-typed members such as conditions come
            // back as their concrete type; the binder maps those names to types.
            m_JsonSerializerSettings.TypeNameHandling =
                TypeNameHandling.All;

            m_JsonSerializerSettings.SerializationBinder =
                new JsonTypeBinder();

            // Property names are written in camel case.
            m_JsonSerializerSettings.ContractResolver =
                new CamelCasePropertyNamesContractResolver();
        }

        public static string SerializeGroup<T>(T deserialized)
            where T : Group =>
            Serialize(deserialized);

        public static string SerializeGraph<T>(T deserialized)
            where T : Graph =>
            Serialize(deserialized);

        public static string SerializeActions<T>(T deserialized)
            where T: Actions =>
            Serialize(deserialized);

        public static string SerializeCustomObject<T>(T deserialized)
            where T : class=>
            Serialize(deserialized);

        public static T DeserializeGroup<T>(string serialized)
            where T : Group =>
            Deserialize<T>(serialized);

        public static T DeserializeGraph<T>(string serialized)
            where T : Graph =>
            Deserialize<T>(serialized);

        public static T DeserializeActions<T>(string serialized)
            where T : Actions =>
            Deserialize<T>(serialized);

        public static T DeserializeCustomObject<T>(string serialized)
            where T : class =>
            Deserialize<T>(serialized);

        /// <summary>
        /// Passing typeof(T) makes T the declared type of the root object.
        /// </summary>
        private static string Serialize<T>(T deserialized)
            where T : class
        {
            return
                JsonConvert.SerializeObject(
                    deserialized,
                    typeof(T),
                    Formatting.None,
                    m_JsonSerializerSettings);
        }

        /// <summary>
        /// The result is cast with as, giving null when the JSON does not yield a T.
        /// </summary>
        private static T Deserialize<T>(string serialized)
            where T : class
        {
            return
                JsonConvert.DeserializeObject(
                    serialized,
                    typeof(T),
                    m_JsonSerializerSettings) as T;
        }
    }
}
