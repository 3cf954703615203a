/*
 * Makes a string-keyed dictionary of IRalrovoSerializable values persistable through the
 * IReader/IWriter interfaces. On write, the table wraps each entry in a PersistentKeyValue and
 * emits them as a list named vals. On read, it clears itself and adds the entries back from that
 * list. The pair stores its key as an attribute and its value as an abstract object, so any
 * IRalrovoSerializable can be a value. Both types report the GUID from their SerializationGuid
 * attribute as TypeId.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Persistence.SerializationHelpers
{
	[SerializationGuid("303A39F5-6343-4B85-83A4-3F69FB2B4828")]
	public sealed class PersistentKeyValue : IRalrovoSerializable
	{
		private string m_Key;

		public string Key
		{
			get { return m_Key; }
			set { m_Key = value; }
		}

		private IRalrovoSerializable m_Value;

		public IRalrovoSerializable Value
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
			// A pair written without a k attribute reads back with an empty-string key.
			Key = reader.ReadValueAsAttribute<string>("default", "k", string.Empty);
			Value = reader.ReadAbstractObject("default", "v");
		}

	    System.Guid IRalrovoSerializable.TypeId
	    {
	        get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
	    }

	    void IRalrovoSerializable.WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>("default", "k", Key);
			writer.WriteAbstractObject("default", "v", Value);
		}

		
		#endregion
	}

	[SerializationGuid("BE438F7C-9B23-4D8D-A69F-8D80C1A8978B")]
	public sealed class PersistentHashtable : Dictionary<string, IRalrovoSerializable>, IRalrovoSerializable
	{
        
	    #region IRalrovoSerializable Members

		string IRalrovoSerializable.DefaultName
		{
			get { return "table"; }
		}

		void IRalrovoSerializable.ReadFrom(IReader reader)
		{
			// Clear comes first so the table ends up holding only what was read. Two entries with
			// the same key in the stream make Dictionary.Add throw an ArgumentException.
			Clear();
			foreach (PersistentKeyValue kv in reader.ReadListOfObjects<PersistentKeyValue>("default", "vals"))
			{
				Add(kv.Key, kv.Value);
			}
		}

        System.Guid IRalrovoSerializable.TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

	    void IRalrovoSerializable.WriteTo(IWriter writer)
		{
            // The pairs are built lazily as the writer enumerates them, so the dictionary must not
            // change while WriteTo runs.
            writer.WriteListOfObjects<PersistentKeyValue>("default", "vals",
                this.Select(x => new PersistentKeyValue()
                {Key = x.Key, Value = x.Value}));
		}

		#endregion
	}
}
