/*
 * Serializable collection wrappers built on List and Dictionary. PersistentList holds
 * IRalrovoSerializable items and chooses typed or abstract list calls by whether the item type is
 * sealed. PersistentValueList holds any T, writing serializable items as abstract objects and
 * wrapping all others in ValueTypeSerializableBox. The generic PersistentKeyValue and
 * PersistentHashtable store keys and values as attributes. Every ReadFrom clears first, so reading
 * replaces contents rather than appending, and none of these generic classes carries a
 * SerializationGuid, so their TypeId is Guid.Empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Persistence.SerializationHelpers
{
    public class PersistentList<T> : List<T>, IRalrovoSerializable where T : IRalrovoSerializable
    {
        /// <summary>
        /// Namespace passed to the writer and reader, where null means "default"; the list itself
        /// is always named "values".
        /// </summary>
        private string m_Namespace;
        /// <summary>
        /// When null, the overloads without an item name are used, and when set it is passed as an
        /// extra argument. The reading instance must be built with the same values as the writing
        /// one, because ReadFrom picks its calls from these fields.
        /// </summary>
        private string m_ItemName;

        public PersistentList() : this(null, null) 
        { }

        public PersistentList(string nmspc, string itemName)
        {
            m_Namespace = nmspc;
            m_ItemName = itemName;
        }

        string IRalrovoSerializable.DefaultName
        {
            get
            {
                return "list";
            }
        }

        Guid IRalrovoSerializable.TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            if (m_ItemName == null)
            {
                // A sealed T means every item's runtime type is exactly T, so the typed overload
                // suffices; otherwise items may be subclasses and go through the abstract
                // overload.
                if (typeof(T).IsSealed)
                    writer.WriteListOfObjects<T>(m_Namespace ?? "default", "values", this);
                else
                    writer.WriteListOfAbstractObjects<T>(m_Namespace ?? "default", "values", this);
            }
            else
            {
                if (typeof(T).IsSealed)
                    writer.WriteListOfObjects<T>(m_Namespace ?? "default", "values", m_ItemName, this);
                else
                    writer.WriteListOfAbstractObjects<T>(m_Namespace ?? "default", "values", m_ItemName, this);
            }
        }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            Clear();
            if (m_ItemName == null)
            {
                // The abstract read yields IRalrovoSerializable items, and AddRange enumerates
                // Cast<T>, so an item that is not a T throws InvalidCastException part way
                // through.
                if (typeof(T).IsSealed)
                    AddRange(reader.ReadListOfObjects<T>(m_Namespace ?? "default", "values"));
                else
                    AddRange(reader.ReadListOfAbstractObjects(m_Namespace ?? "default", "values").Cast<T>());
            }
            else
            {
                if (typeof(T).IsSealed)
                    AddRange(reader.ReadListOfObjects<T>(m_Namespace ?? "default", "values", m_ItemName));
                else
                    AddRange(reader.ReadListOfAbstractObjects(m_Namespace ?? "default", "values", m_ItemName).Cast<T>());
            }
        }
    }

    public class PersistentValueList<T> : List<T>, IRalrovoSerializable
    {

        public PersistentValueList()
        { }


        string IRalrovoSerializable.DefaultName
        {
            get
            {
                return "list";
            }
        }

        Guid IRalrovoSerializable.TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            // The interface is looked up by its full name, so T counts as serializable when it is
            // IRalrovoSerializable or implements it. OfType then skips null items. A
            // PersistentValueList<int> instead takes the boxed path, writing each int as one
            // ValueTypeSerializableBox.
            if (typeof(T) == typeof(IRalrovoSerializable) || typeof(T).GetInterface("RALROVO.Core.Persistence.Serialization.IRalrovoSerializable") != null)
                writer.WriteListOfAbstractObjects<IRalrovoSerializable>("default", "values", this.OfType<IRalrovoSerializable>());
            else
                writer.WriteListOfObjects<ValueTypeSerializableBox<T>>("default", "values", ValueTypeSerializableBox<T>.FromList(this));

        }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            Clear();
            // On the boxed path each box's "val" attribute is unwrapped through
            // ValueTypeSerializableBox.ToList, and a missing attribute gives default(T).
            if (typeof(T) == typeof(IRalrovoSerializable) || typeof(T).GetInterface("RALROVO.Core.Persistence.Serialization.IRalrovoSerializable") != null)
                AddRange(reader.ReadListOfAbstractObjects("default", "values").Cast<T>());
            else
                AddRange(ValueTypeSerializableBox<T>.ToList(reader.ReadListOfObjects<ValueTypeSerializableBox<T>>("default", "values")));

        }
    }

    public class PersistentKeyValue<I, K> : IRalrovoSerializable
    {
        public I Key
        {
            get;
            set;
        }

        public K Value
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
            // Missing attributes read as default(I) and default(K), such as 0 for an int key.
            Key = reader.ReadValueAsAttribute<I>("default", "k", default(I));
            Value = reader.ReadValueAsAttribute<K>("default", "v", default(K));
        }

        Guid IRalrovoSerializable.TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<I>("default", "k", Key);
            writer.WriteValueAsAttribute<K>("default", "v", Value);
        }
    }

    public class PersistentHashtable<I, K> : Dictionary<I, K>, IRalrovoSerializable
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
            Clear();
            var vals = reader.ReadListOfObjects<PersistentKeyValue<I, K>>("default", "vals");
            foreach (var val in vals)
            {
                // A repeated key makes Add throw ArgumentException. A null key, which comes from a
                // missing attribute with a reference key type, throws ArgumentNullException.
                Add(val.Key, val.Value);
            }
        }

        Guid IRalrovoSerializable.TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects<PersistentKeyValue<I, K>>("default", "vals", this.Select(x => new PersistentKeyValue<I, K>() { Key = x.Key, Value = x.Value }));
        }
    }
}
