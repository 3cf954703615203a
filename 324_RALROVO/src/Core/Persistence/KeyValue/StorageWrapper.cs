/*
 * Wraps one serializable value so the file-based key-value storage can write it as the root
 * element and read it back. The value goes into a child element named "wo" in the storage's XML
 * namespace. The type id comes from the SerializationGuid attribute on the struct.
 */
#region

using System;
using RALROVO.Core.Persistence.Serialization;

#endregion

namespace RALROVO.Core.Persistence.KeyValue
{
    [SerializationGuid ("5DC9787B-168E-4516-8632-3DAA8E0DD6EF")]
    internal struct StorageWrapper<T> : IRalrovoSerializable where T : IRalrovoSerializable
    {
        public T WrappedObject;

        public StorageWrapper (T wrappedObject)
        {
            WrappedObject = wrappedObject;
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "sw"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid (GetType()); }
        }

        public void WriteTo (IWriter writer)
        {
            writer.WriteObject (SimpleFileSystemKeyValueStorage<T>.ValueStorageXmlNamespace, "wo", WrappedObject);
        }

        public void ReadFrom (IReader reader)
        {
            WrappedObject = reader.ReadObject<T> (SimpleFileSystemKeyValueStorage<T>.ValueStorageXmlNamespace, "wo");
        }

        #endregion
    }
}
