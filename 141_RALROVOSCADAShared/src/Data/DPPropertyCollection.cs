using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Property collection for a concrete DataPoint class. The actual use with generics helps native serialization
	/// and others. Not really important :-)
	/// </summary>
	[SerializationGuidAttribute("7F2F2067-7162-4ffd-9DDF-E23F16D448C8")]
	public class DPPropertyCollection<T> : IRalrovoSerializable, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, T>>
		where T : DPProperty
	{
		/// <summary>
		/// Assigned to every property passed to Set, so each stored property points back at the
		/// same data point.
		/// </summary>
		private DataPoint m_ParentDataPoint;
		private Dictionary<string, T> m_Properties;

		/// <summary>
		/// Number of properties.
		/// </summary>
		public int Count => m_Properties.Count;



		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parentDataPoint">The parent data point.</param>
		public DPPropertyCollection(DataPoint parentDataPoint)
		{
			m_Properties = new Dictionary<string, T>();

			m_ParentDataPoint = parentDataPoint;
		}

		/// <summary>
		/// Adds new or replaces an existing property in this collection.
		/// </summary>
		/// <param name="property">property definition</param>
		/// <returns><c>true</c>.</returns>
		/// <exception cref="ArgumentException">Property's name is unspecified.</exception>
		public bool Set(T property)
		{
			// Empty and null names are rejected because the name is the dictionary key; a null key
			// would make the indexer throw.
			if (property.Name == null || property.Name == String.Empty)
			{
				throw new ArgumentException("Property name must be defined.");
			}

			// Reparenting happens before storing, so a property moved from another collection now
			// locks on this data point.
			property.ParentDataPoint = m_ParentDataPoint;

			// Indexer assignment replaces a property of the same name instead of throwing, which
			// is why Set always returns true.
			m_Properties[property.Name] = property;

			return true;
		}

		/// <summary>
		/// Removes existing DP property.
		/// </summary>
		/// <param name="propertyName">Name of DP property to remove.</param>
		/// <returns>True if DP property existed and could be removed.</returns>
		public bool Remove(string propertyName)
		{
			if (m_Properties.ContainsKey(propertyName))
			{
				m_Properties.Remove(propertyName);

				return true;
			}

			return false;
		}


		/// <summary>
		/// Returns a property based on its name. In case named property isn't found in this collection
		/// structure, <see langword= "NULL" /> is returned.
		/// </summary>
		/// <param name="propertyName">Name of property to get.</param>
		/// <returns>Property object.</returns>
		public T this[string propertyName]
		{
			get
			{
				// TryGetValue leaves the out value at default(T), so a missing name yields null
				// rather than an exception.
				m_Properties.TryGetValue(propertyName, out T property);

				return property;
			}
		}


		/// <summary>
		/// Clears the list of properties.
		/// </summary>
		public void Clear() => m_Properties.Clear();

		/// <summary>
		/// Collection of all property keys, i.e., names of the properties.
		/// </summary>
		public IEnumerable<string> Keys => m_Properties.Keys;

		/// <summary>
		/// Collection of all property values.
		/// </summary>
		public IEnumerable<T> Values => m_Properties.Values;

		/// <summary>
		/// Checks whether given property's name is part of this collection.
		/// </summary>
		/// <param name="key">Property name (key) to check.</param>
		/// <returns>True if the property/key is part of this collection.</returns>
		public bool ContainsKey(string key) => m_Properties.ContainsKey(key);

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An enumerator.</returns>
		public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, T>> GetEnumerator() => m_Properties.GetEnumerator();

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An enumerator.</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_Properties.GetEnumerator();


        /// <summary>
		/// Unique ID of this type.
		/// </summary>

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		/// <summary>
		/// Default name of this object.
		/// </summary>

		public string DefaultName => "dpPropertyCollection";
		

		/// <summary>
		/// Reads content of this object from given reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		public void ReadFrom(IReader reader)
		{
			// The parent data point is passed on to the reader for the properties it creates.
			IList<IRalrovoSerializable> readNodes = reader.ReadListOfAbstractObjects(
				DataPoint.DataXmlNamespaceString, DataPoint.XmlElementStr_DPPropertiesDef, DataPoint.XmlElementStr_DPPropertyDef, 
				m_ParentDataPoint);

			if (readNodes != null)
			{
                // The cast to T throws InvalidCastException if the stream holds a property of
                // another type.
                foreach (T property in readNodes)
				{
					// Add, not indexer assignment: a duplicate name in the stream throws, and
					// existing entries are kept, so a second read into a filled collection fails
					// on the first shared name.
					m_Properties.Add(property.Name, property);
				}
			}
		}

		/// <summary>
		/// Writes content of this object to given writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		public void WriteTo(IWriter writer)
		{
			// A writer without this parameter writes every property.
			if (!writer.TryGetSerializationParameter(StandardParameterNames.SerializeWithoutServerProperties, out bool serializeOnlyOtherProperties))
            {
				serializeOnlyOtherProperties = false;
            }

			IEnumerable<T> properties;
			if (serializeOnlyOtherProperties)
			{
				List<T> otherProperties = new List<T>(m_Properties.Count);
				properties = otherProperties;
				foreach (T property in m_Properties.Values)
				{
					// Server properties are left out only when the writer asks for it; the
					// dictionary itself is not changed.
					if (!property.IsServerProperty)
						otherProperties.Add(property);
				}
			}
			else
			{
				properties = m_Properties.Values;
			}

			writer.WriteListOfAbstractObjects(
				DataPoint.DataXmlNamespaceString, DataPoint.XmlElementStr_DPPropertiesDef, DataPoint.XmlElementStr_DPPropertyDef,
				properties);
		}
	}

}
