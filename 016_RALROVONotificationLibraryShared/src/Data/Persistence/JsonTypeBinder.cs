/*
 * Maps JSON type names to classes that implement IJsonType, found by loading every DLL in the
 * executing assembly's folder. Types are written and resolved by short class name only, with no
 * assembly name, so each short name must be unique across the scanned files.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
namespace RALROVO.NotificationLibrary.Shared.Data.Persistence
{
    public class JsonTypeBinder : SerializationBinder, ISerializationBinder
    {
        private Object m_JsonTypesLock;
        public List<Type> JsonTypes { get; }
        public JsonTypeBinder()
        {
            this.JsonTypes = new List<Type>();
            this.m_JsonTypesLock = new Object();

            // A file that fails to load or list its types, or that holds a short name already used
            // by a different full name, is skipped by the empty catch; its types added before the
            // failure stay listed.
            string[] Assemblies = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dll");
            foreach (string fileName in Assemblies)
            {
                try
                {
                    Assembly a = Assembly.Load(AssemblyName.GetAssemblyName(fileName).FullName);

                    foreach (var assType in a.GetTypes().Where(x => typeof(IJsonType).IsAssignableFrom(x) && x.IsClass) )
                    {
                        var assTypeWithoutAssName = this.JsonTypes                            
                            .FirstOrDefault(x => x.Name == assType.Name && x.FullName != assType.FullName);

                        var assTypeFull = this.JsonTypes
                            .FirstOrDefault(x => x.Name == assType.Name && x.FullName == assType.FullName);

                        if (assTypeWithoutAssName != null)
                        {
                            throw new Exception(String.Format("This type is already known: first={0}, second={1}",assType.FullName,assTypeWithoutAssName.FullName));
                        }

                        // A type whose full name is already listed is not added twice.
                        if (assTypeFull == null)
                        {
                            this.JsonTypes.Add(assType);
                        }
                    }
                }
                catch { }
            }
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            lock (this.m_JsonTypesLock)
            {
                assemblyName = null;
                // Types not in the list get the marker name "___NotRecognizedType___", which
                // BindToType does not resolve.
                typeName = "___NotRecognizedType___";

                var x = JsonTypes.FirstOrDefault(t => t.Name == serializedType.Name);
                if (x != null)
                {
                    typeName = x.Name;
                }
            }
        }

        /// <summary>
        /// assemblyName is ignored; an unknown typeName returns null.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            lock (this.m_JsonTypesLock)
            {
                var t = JsonTypes.FirstOrDefault(ty => ty.Name == typeName);
                return t;
            }
        }
    }    
}
