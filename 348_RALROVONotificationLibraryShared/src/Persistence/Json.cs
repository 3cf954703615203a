/*
 * Converts groups, graphs, action sets and arbitrary classes to and from JSON through one shared
 * Newtonsoft settings object, built once in the static constructor. The typed public methods only
 * narrow the allowed type. All of them pass through the private Serialize and Deserialize, so
 * every payload is written and read with the same reference, type-name and camel-case rules, which
 * a round trip depends on.
 */
using System;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RALROVO.NotificationLibrary.Shared.Persistence {
    public static class Json {
        private static JsonSerializerSettings m_JsonSerializerSettings;
        
        static Json()
        {
            m_JsonSerializerSettings = new JsonSerializerSettings();
            
            // All preserves object identity with $id/$ref, so shared or cyclic references survive
            // a round trip; Auto writes $type only where the runtime type differs from the
            // declared one, and the binder maps types to the names written and read.
            m_JsonSerializerSettings.PreserveReferencesHandling = PreserveReferencesHandling.All;
            m_JsonSerializerSettings.TypeNameHandling = TypeNameHandling.Auto;
            m_JsonSerializerSettings.SerializationBinder = JsonTypeBinder.Instance;
            m_JsonSerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }

        public static string SerializeGroup<T>(T deserialized) where T : Group {
            return Serialize<T>(deserialized);
        }

        public static string SerializeGraph<T>(T deserialized) where T : Graph {
            return Serialize<T>(deserialized);
        }

        public static string SerializeActions<T>(T deserialized) where T : RALROVO.NotificationLibrary.Shared.Action.Actions {
            return Serialize<T>(deserialized);
        }

        public static string SerializeCustomObject<T>(T deserialized) where T : class {
            return Serialize<T>(deserialized);
        }

        public static T DeserializeGroup<T>(string serialized) where T : Group {
            return Deserialize<T>(serialized);
        }
        
        public static T DeserializeGraph<T>(string serialized) where T : Graph {
            return Deserialize<T>(serialized);
        }

        public static T DeserializeActions<T>(string serialized) where T : RALROVO.NotificationLibrary.Shared.Action.Actions {
            return Deserialize<T>(serialized);
        }

        public static T DeserializeCustomObject<T>(string serialized) where T : class {
            return Deserialize<T>(serialized);
        }


        private static string Serialize<T>(T deserialized) where T : class {
            // Passing typeof(T) makes T the declared root type, so the root gets a $type only when
            // the object is a subtype of T.
            return JsonConvert.SerializeObject(deserialized, typeof(T), Formatting.None, m_JsonSerializerSettings);
        }

        private static T Deserialize<T>(string serialized) where T : class  {
            // JSON null comes back as null, which the as cast passes through.
            return JsonConvert.DeserializeObject(serialized, typeof(T), m_JsonSerializerSettings) as T;
        }
    }
}
