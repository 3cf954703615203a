/*
 * Makes a string-keyed dictionary of IRalrovoSerializable values serializable by turning each
 * entry into a PersistentKeyValue and writing them as a list under "vals". PersistentKeyValue
 * stores the key as attribute "k" and the value as abstract object "v", since the value's declared
 * type is only the interface. Both classes carry fixed SerializationGuid values, which their
 * TypeId returns.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Persistence.SerializationHelpers
{
    [SerializationGuid("303A39F5-6343-4B85-83A4-3F69FB2B4828")]
    public sealed class PersistentKeyValue : IRalrovoSerializable
    {
        public string Key
        {
            get;
            set;
        }

        public IRalrovoSerializable Value
        {
            get;
            set;
        }

        string IRalrovoSerializable.DefaultName
        {
            get
            {
                return "keyval";
            }
        }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            // A missing key attribute reads as an empty string.
            Key = reader.ReadValueAsAttribute<string>("default", "k", string.Empty);
            Value = reader.ReadAbstractObject("default", "v");
        }

        System.Guid IRalrovoSerializable.TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("default", "k", Key);
            writer.WriteAbstractObject("default", "v", Value);
        }
    }

    [SerializationGuid("BE438F7C-9B23-4D8D-A69F-8D80C1A8978B")]
    public sealed class PersistentHashtable : Dictionary<string, IRalrovoSerializable>, IRalrovoSerializable
    {
        string IRalrovoSerializable.DefaultName
        {
            get
            {
                return "table";
            }
        }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            // Clear runs first, so reading replaces the existing contents, and a key repeated in
            // the input makes Add throw ArgumentException.
            Clear();
            var vals = reader.ReadListOfObjects<PersistentKeyValue>("default", "vals");
            foreach (var val in vals)
            {
                Add(val.Key, val.Value);
            }
        }

        System.Guid IRalrovoSerializable.TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            // Entries are written in the dictionary's enumeration order, which Dictionary does not
            // promise to match insertion order.
            writer.WriteListOfObjects<PersistentKeyValue>("default", "vals", this.Select(x => new PersistentKeyValue() { Key = x.Key, Value = x.Value }));
        }
    }
}
