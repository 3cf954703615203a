/*
 * Maps types to and from short type names for Json.NET serialization, so serialized type
 * information carries only a class name and no assembly. The single instance is built lazily under
 * a lock; its constructor scans the DLLs beside the executing assembly and registers every class
 * implementing IJsonType, and the bind methods look names up in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;
using System.IO;
using Newtonsoft.Json.Serialization;

namespace RALROVO.NotificationLibrary.Shared.Data.Persistence {
    public class JsonTypeBinder : SerializationBinder, ISerializationBinder {
        #region private properties
        private List<Type> JsonTypes { get; }
        private object m_JsonTypesLock;
        #endregion

        #region Singleton

        private static object m_InstanceLock = new object();
        private static JsonTypeBinder m_Instance;

        private JsonTypeBinder() {
            JsonTypes = new List<Type>();
            m_JsonTypesLock = new Object();

            //load assembly
            var assemblyLocation = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (var ass in Directory.GetFiles(assemblyLocation, "*.dll")) {
                try {
                    var assembly = Assembly.LoadFrom(ass);
                    var assemblyJsonTypes = assembly.GetTypes().Where(x => typeof(IJsonType).IsAssignableFrom(x) && x.IsClass);
                    foreach (var assType in assemblyJsonTypes) {
                        // Short names must be unique across the scanned assemblies, since only
                        // names are written and read. A clash throws, and the catch below ends
                        // processing of that assembly while keeping types it already added; a full
                        // name seen twice is added once.
                        var notUnique = JsonTypes.FirstOrDefault(x => x.Name == assType.Name && x.FullName != assType.FullName);
                        var exists = JsonTypes.FirstOrDefault(x => x.Name == assType.Name && x.FullName == assType.FullName);
                        if (notUnique != null)
                            throw new Exception(String.Format("This type is already known: first={0}, second={1}", assType.FullName, notUnique.FullName));
                        if (exists == null)
                            JsonTypes.Add(assType);
                    }
                }
                catch {
                    //just skip non-valid or problematic assembly
                }
            }
        }

        public static JsonTypeBinder Instance {
            get {
                lock (m_InstanceLock) {
                    if (m_Instance == null)
                        m_Instance = new JsonTypeBinder();

                    return m_Instance;
                }
            }
        }
        #endregion


        /// <summary>
        /// Writes no assembly name and only the short name of a registered type with the same Name;
        /// any other type gets the placeholder name, which BindToType cannot resolve.
        /// </summary>
        public override void BindToName(Type serializedType, out string assemblyName, out string typeName) {
            lock (m_JsonTypesLock) {
                assemblyName = null;
                typeName = "___NotRecognizedType___";

                var jsonType = JsonTypes.FirstOrDefault(t => t.Name == serializedType.Name);
                if (jsonType != null) {
                    typeName = jsonType.Name;
                }
            }
        }

        /// <summary>
        /// Ignores assemblyName and returns the registered type with that short name, or null when
        /// none matches.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName) {
            lock (m_JsonTypesLock) {
                var jsonType = JsonTypes.FirstOrDefault(t => t.Name == typeName);
                return jsonType;
            }
        }
    }
}
