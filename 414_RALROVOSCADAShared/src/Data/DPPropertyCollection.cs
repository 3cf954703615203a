/*
 * Keeps the properties of one data point in a dictionary keyed by property name. It serializes
 * them as an abstract-object list "props" of "p" items. Set points each stored property at the
 * collection's parent data point, while ReadFrom passes that parent to the reader for the items it
 * creates. Writing can leave out server properties when the writer carries the
 * "SerWithoutServerProps" parameter.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuid("7F2F2067-7162-4ffd-9DDF-E23F16D448C8")]
    public class DPPropertyCollection<T> : IRalrovoSerializable, IEnumerable<KeyValuePair<string, T>> where T : DPProperty
    {
        private Dictionary<string, T> m_Properties;


        /// <summary>
        /// Owner assigned to every property stored by Set and passed on to the reader when reading.
        /// </summary>
        DataPoint m_ParentDataPoint;

        public int Count { get { return m_Properties.Count; } }


        public DPPropertyCollection(DataPoint parentDataPoint)
        {
            m_Properties = new Dictionary<string, T>();
            m_ParentDataPoint = parentDataPoint;
        }

        /// <summary>
        /// Replaces any property already stored under the same name and always returns true. A null
        /// or empty name throws ArgumentException before anything changes.
        /// </summary>
        public bool Set(T property)
        {
            if (property.Name == null || property.Name == string.Empty)  throw new ArgumentException("Property name must be defined.");
            property.ParentDataPoint = m_ParentDataPoint;
            m_Properties[property.Name] = property;
            return true;
        }

        /// <summary>
        /// Removing a property leaves its ParentDataPoint unchanged.
        /// </summary>
        public bool Remove(string propertyName)
        {
            if (m_Properties.ContainsKey(propertyName))
            {
                m_Properties.Remove(propertyName);
                return true;
            }
            return false;
        }

        public T this[string propertyName]
        {
            // A missing name yields null rather than throwing, because TryGetValue leaves the out
            // value at its default.
            get { T property; m_Properties.TryGetValue(propertyName, out property); return property; }
        }

        public void Clear()
        {
            m_Properties.Clear();
        }

        /// <summary>
        /// Keys and Values are live views of the dictionary, not snapshots.
        /// </summary>
        public IEnumerable<string> Keys { get { return m_Properties.Keys; } }
        public IEnumerable<T> Values { get { return m_Properties.Values; } }


        public bool ContainsKey(string key)
        {
            return m_Properties.ContainsKey(key);
        }

        #region IEnumerable members - reimplemented
        public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
        {
            return m_Properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Properties.GetEnumerator();
        }
        #endregion

        #region IRalrovoSerializable members
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public string DefaultName
        {
            get { return "dpPropertyCollection"; }
        }
        /// <summary>
        /// Reads collection from reader object.
        /// </summary>
        /// <param name="reader">Reader object.</param>
        /// <exception cref="RALROVO.Core.Persistence.Serialization.SerializationException">Cannot read collection.</exception>
        public void ReadFrom(IReader reader)
        {
            // The parent data point is passed to the reader along with the list names. Each item
            // is cast to T, so an item of another type throws InvalidCastException.
            IList<IRalrovoSerializable> readed = reader.ReadListOfAbstractObjects(Ns.SCADAStructureNs, "props", "p", m_ParentDataPoint);
            if (readed != null)
            {
                foreach (var item in readed)
                {
                    T newPropertyObject = (T)item;
                    // Items are added to whatever is already stored, without clearing first. A
                    // name that is already present throws ArgumentException from Dictionary.Add.
                    m_Properties.Add(newPropertyObject.Name, newPropertyObject);
                }
            }
        }

        /// <summary>
        /// Writes collection to writer object.
        /// </summary>
        /// <param name="writer">Writer object.</param>
        /// <exception cref="RALROVO.Core.Persistence.Serialization.SerializationException">Cannot write collection.</exception>
        public void WriteTo(IWriter writer)
        {
            IEnumerable<T> propertiesToUse;

            bool omitServerProps;
            // A missing parameter counts as false, so server properties are written by default.
            if (!writer.TryGetSerializationParameter<bool>(DPProperty.DoNotSerializeServerPropertiesSerializationParameters, out omitServerProps)) omitServerProps = false; //Options for server properties - when properties configuration related caching on server is used (p9.32)

            if (omitServerProps)
            {
                //This is implemented to cache serialization of datapoint through properties configuration caching (p9.32)
                List<T> propertiesExcludingServerProperties = new List<T>(m_Properties.Count);
                // Example: of three stored properties, if one reports IsServerProperty, only the
                // other two are written.
                foreach (T dpParameterOrProperty in m_Properties.Values)
                {
                    if (!dpParameterOrProperty.IsServerProperty)
                    {
                        propertiesExcludingServerProperties.Add(dpParameterOrProperty);
                    }
                }
                propertiesToUse = propertiesExcludingServerProperties;
            }
            else
            {
                propertiesToUse = m_Properties.Values;
            }

            writer.WriteListOfAbstractObjects<T>(Ns.SCADAStructureNs, "props", "p", propertiesToUse);
        }

        #endregion
    }
}
