/*
 * Keeps string-encoded values for each registered group and persists them to an XML file. Each
 * group owns a string-to-string table, and typed struct values go in and out through their
 * TypeConverter using the invariant culture. On write the dictionary becomes a list of key/value
 * pairs, and on read that list rebuilds the dictionary. Loading falls back to an empty cache when
 * reading fails, and storing logs serialization and I/O errors instead of throwing them.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.Persistence.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    /// <summary>
    /// Key/value pair used to write one dictionary entry as a list element: the key as attribute
    /// "k" and the value as child object "v".
    /// </summary>
    public class NamedObject<K, T> : IRalrovoSerializable
        where T : IRalrovoSerializable
    {
        public K Key { get; set; }

        public T Value { get; set; }

        public string DefaultName
        {
            get
            {
                return "keyval";
            }
        }
        public void ReadFrom(IReader reader)
        {
            Key = reader.ReadValueAsAttribute<K>("default", "k", default(K));
            Value = reader.ReadObject<T>("default", "v");
        }

        public Guid TypeId
        {
            get { throw new NotImplementedException(); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("default", "k", Key);
            writer.WriteObject("default", "v", Value);
        }
    }

    [SerializationGuid("67545954-B081-4399-AF93-0DE44DEE4E79")]
    public class StateCache : IRalrovoSerializable
    {
        Dictionary<string, PersistentHashtable<string, string>> m_EngineObjectTable = new Dictionary<string, PersistentHashtable<string, string>>();

        /// <summary>
        /// Any exception while reading, such as a missing or malformed file, is logged and yields a
        /// new empty cache.
        /// </summary>
        public static StateCache LoadFromFile(string file)
        {
            StateCache state = null;

            RalrovoXmlSerializer ser = new RalrovoXmlSerializer(file);

            try
            {
                state = ser.ReadRoot<StateCache>("default", "stateCache");
            }
            catch (Exception e)
            {
                MessagingEngineTrace.LogError("persistence", "error during loading of a persistent file", e);
                state = new StateCache();
            }

            return state;
        }

        public static void StoreToFile(string file, StateCache cache)
        {
            try
            {
                // Creates the target folder first, so storing into a new path succeeds; exceptions
                // other than the two caught types propagate.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));

                RalrovoXmlSerializer ser = new RalrovoXmlSerializer(file);
                ser.WriteRoot("default", "stateCache", cache);
            }
            catch (RalrovoSerializationException e)
            {
                MessagingEngineTrace.LogError("persistence", "error during storing to a persistent file", e);
            }
            catch (IOException e)
            {
                MessagingEngineTrace.LogError("persistence", "error during storing to a persistent file", e);
            }
        }

        /// <summary>
        /// Only registered groups keep values; registering a group again leaves its existing
        /// entries in place.
        /// </summary>
        public void RegisterEngineObject(string g)
        {
            if (!m_EngineObjectTable.ContainsKey(g))
            {
                m_EngineObjectTable.Add(g, new PersistentHashtable<string, string>());
            }
        }

        /// <summary>
        /// Writes nothing for an unregistered group. Values are stored independent of culture; for
        /// example, a double 1.5 becomes "1.5".
        /// </summary>
        public void SaveState<T>(string g, string key, T val)
            where T: struct
        {
            PersistentHashtable<string, string> table;

            if (m_EngineObjectTable.TryGetValue(g, out table))
            {
                TypeConverter conv = TypeDescriptor.GetConverter(typeof(T));
                table[key] = conv.ConvertToInvariantString(val);
            }
        }

        /// <summary>
        /// val starts as def and keeps that value when the group or key is absent or the stored
        /// string cannot be converted.
        /// </summary>
        public void RestoreState<T>(string g, string key, out T val, T def)
            where T : struct
        {
            val = def;

            PersistentHashtable<string, string> table;

            if (m_EngineObjectTable.TryGetValue(g, out table))
            {
                string temp;

                if (table.TryGetValue(key, out temp))
                {
                    TypeConverter conv = TypeDescriptor.GetConverter(typeof(T));

                    try
                    {
                        val = (T)conv.ConvertFromInvariantString(temp);
                    }
                    catch
                    {
                        // invalid cast, just default the value
                    }
                }
            }
        }

        public void CleanCache()
        {
        }

        public string DefaultName
        {
            get
            {
                return "stateCache";
            }
        }

        /// <summary>
        /// Replaces all tables; if the file holds duplicate keys, the last entry wins.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_EngineObjectTable = new Dictionary<string, PersistentHashtable<string, string>>();

            foreach (var temp in reader.ReadListOfObjects<NamedObject<string, PersistentHashtable<string, string>>>("default", "table"))
            {
                m_EngineObjectTable[temp.Key] = temp.Value;
            }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(typeof(StateCache)); }
        }

        /// <summary>
        /// Projects each group into a pair, so the list format matches what ReadFrom expects.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects("default", "table", 
                m_EngineObjectTable.Select(x =>  new NamedObject<string, PersistentHashtable<string,string>>() {Key = x.Key, Value=x.Value }));
        }
    }

}
