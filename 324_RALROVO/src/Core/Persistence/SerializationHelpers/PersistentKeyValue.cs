/*
 * Provides generic forms of the key/value pair and the hashtable, with arbitrary key and value
 * types. They use the same vals list and k/v layout as the string-keyed versions. Unlike those,
 * both key and value go through ReadValueAsAttribute/WriteValueAsAttribute rather than
 * abstract-object handling. Neither generic class carries a SerializationGuid attribute, so TypeId
 * gives Guid.Empty.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Persistence.SerializationHelpers
{
	public class PersistentKeyValue<I, K> : IRalrovoSerializable
	{
		private I m_Key;

		public I Key
		{
			get { return m_Key; }
			set { m_Key = value; }
		}

		private K m_Value;

		public K Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		#region IRalrovoSerializable Members

		string IRalrovoSerializable.DefaultName
		{
			get { return "keyval"; }
		}

		void IRalrovoSerializable.ReadFrom(IReader reader)
		{
			// Missing k or v attributes read back as default(I) and default(K).
			Key = reader.ReadValueAsAttribute<I>("default", "k", default(I));
			Value = reader.ReadValueAsAttribute<K>("default", "v", default(K));
		}

		System.Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		void IRalrovoSerializable.WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<I>("default", "k", Key);
			writer.WriteValueAsAttribute<K>("default", "v", Value);
		}

		#endregion
	}

	public class PersistentHashtable<I, K> : Dictionary<I, K>, IRalrovoSerializable
	{
		#region IRalrovoSerializable Members

		string IRalrovoSerializable.DefaultName
		{
			get { return "table"; }
		}

		void IRalrovoSerializable.ReadFrom(IReader reader)
		{
			// Existing entries are dropped first; a duplicate key in the stream makes Add throw.
			Clear();
			foreach (PersistentKeyValue<I, K> kv in reader.ReadListOfObjects<PersistentKeyValue<I, K>>("default", "vals"))
			{
				this.Add(kv.Key, kv.Value);
			}
		}

		System.Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		void IRalrovoSerializable.WriteTo(IWriter writer)
		{
			writer.WriteListOfObjects<PersistentKeyValue<I, K>>("default", "vals",
				this.Select(x => new PersistentKeyValue<I, K>() { Key = x.Key, Value = x.Value }));
		}
		#endregion
	}
}
