/*
 * Combines an in-memory store of objects, grouped into slots by Guid, with a front end to an
 * IPersistentStore. Every operation takes the lock on the slot dictionary, so volatile access and
 * all calls into the persistent store go through that one lock. Save paths either pass raw
 * Content, or first turn an IRalrovoSerializable into XML bytes with RalrovoXmlSerializer; the
 * generic read deserializes those bytes. Read methods with a throwException flag turn failures
 * into null or into a Content that carries the exception.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.Core.Persistence.Storage
{
    public class SlotStorage
    {
        private Dictionary<Guid, StorageSlot> m_StorageSlots;
        private IPersistentStore m_PersistentStore;

        public IPersistentStore PersistentStore { get { return m_PersistentStore; } }

        /// <summary>
        /// persistentStore may be null. Construction still succeeds, and each persistent operation
        /// then throws ArgumentException from CheckStorageSettings.
        /// </summary>
        public SlotStorage(IPersistentStore persistentStore)
        {
            m_PersistentStore = persistentStore;
            m_StorageSlots = new Dictionary<Guid, StorageSlot>();
        }

        /// <summary>
        /// Creates the slot on first use. Returns false and keeps the earlier object when itemId is
        /// already present in that slot.
        /// </summary>
        public bool AddToVolatileStorage(Guid slotId, string itemId, object item)
        {
            lock (m_StorageSlots)
            {
                StorageSlot storage;
                if (!m_StorageSlots.ContainsKey(slotId))
                {
                    storage = new StorageSlot(slotId);
                    m_StorageSlots.Add(slotId, storage);
                }
                else
                {
                    storage = m_StorageSlots[slotId];
                }
                return storage.Add(itemId, item);
            }
        }

        /// <summary>
        /// Returns null for an unknown slot, for an unknown item and for an item stored as null, so
        /// callers cannot tell these cases apart.
        /// </summary>
        public object GetFromVolatileStorage(Guid slotId, string itemId)
        {
            lock (m_StorageSlots)
            {
                StorageSlot storage;
                if (m_StorageSlots.TryGetValue(slotId, out storage))
                {
                    object result = storage[itemId];
                    return result;
                }

            }
            return null;
        }

        public void QueueSaveToPersistentStorage(DataId id, MetadataClientPart metadataClientPart, IRalrovoSerializable obj, string ns, string keyName)
        {
            this.QueueSaveToPersistentStorage(id, metadataClientPart, obj, ns, keyName, true);
        }

        public void QueueSaveToPersistentStorage(DataId id, MetadataClientPart metadataClientPart, IRalrovoSerializable obj, string ns, string keyName, bool saveMetadata)
        {
            if (obj == null) { throw new ArgumentNullException("obj"); }

            Content content;

            // Serialization runs before the lock is taken, so a slow or failing WriteRoot does not
            // hold it. The resulting bytes are then passed to SaveData within this same call.
            using (var memStream = new System.IO.MemoryStream())
            {
                var serializer = new RalrovoXmlSerializer(memStream);
                serializer.WriteRoot(ns, keyName, obj);

                content = new Content(memStream.ToArray());
            }

            lock (m_StorageSlots)
            {
                this.CheckStorageSettings();

                m_PersistentStore.SaveData(id, metadataClientPart, content, saveMetadata);
            }
        }

        public void SaveToPersistentStorage(DataId id, MetadataClientPart metadataClientPart, Content content)
        {
            this.SaveToPersistentStorage(id, metadataClientPart, content, true);
        }

        public void SaveToPersistentStorage(DataId id, MetadataClientPart metadataClientPart, Content content, bool saveMetadata)
        {
            lock (m_StorageSlots)
            {
                this.CheckStorageSettings();

                m_PersistentStore.SaveData(id, metadataClientPart, content, saveMetadata);
            }
        }

        private void CheckStorageSettings()
        {
            var valid = m_PersistentStore != null;

            if (!valid)
            {
                throw new ArgumentException("Storage system is not correctly set.");
            }
        }

        public void GetDataFromPersistentStorage(DataId id, Stream outputStream)
        {
            GetDataFromPersistentStorage(id, outputStream, true);
        }

        public void GetDataFromPersistentStorage(DataId id, Stream outputStream, bool throwException)
        {
            try
            {
                lock (m_StorageSlots)
                {
                    CheckStorageSettings();

                    m_PersistentStore.CopyData(id, outputStream);
                }
            }
            catch (Exception)
            {
                // With throwException false, any failure, including a missing store, returns
                // silently and gives the caller no signal.
                if (throwException) { throw; }
            }
        }

        public DateTime GetLastModifiedTimeFromPersistentStorage(DataId id)
        {
            // Passes true, so failures propagate instead of producing null.
            return this.GetLastModifiedTimeFromPersistentStorage(id, true).Value;
        }

        public DateTime? GetLastModifiedTimeFromPersistentStorage(DataId id, bool throwException)
        {
            try
            {
                lock (m_StorageSlots)
                {
                    CheckStorageSettings();

                    return m_PersistentStore.GetLastModifiedTime(id);
                }
            }
            catch (Exception) { if (throwException) { throw; } return null; }
        }

        public Content GetDataFromPersistentStorage(DataId id)
        {
            return GetDataFromPersistentStorage(id, true);
        }

        public Content GetDataFromPersistentStorage(DataId id, bool throwException)
        {
            try
            {
                lock (m_StorageSlots)
                {
                    CheckStorageSettings();

                    return m_PersistentStore.RetrieveData(id);
                }
            }
            catch (Exception exc) { if (throwException) { throw; } return new Content(exc); }
        }

        /// <summary>
        /// Retrieval happens under the lock but deserialization does not. There is no
        /// throwException option, so store failures propagate, and a Content with null Data makes
        /// the MemoryStream constructor throw ArgumentNullException. ns and keyName must match
        /// those given to WriteRoot when the item was saved.
        /// </summary>
        public T GetDataFromPersistentStorage<T>(DataId id, string ns, string keyName, params object[] ctorParams)
            where T : IRalrovoSerializable
        {
            Content storageContent;

            lock (m_StorageSlots)
            {
                this.CheckStorageSettings();

                storageContent = m_PersistentStore.RetrieveData(id);
            }

            using (var memStream = new System.IO.MemoryStream(storageContent.Data))
            {
                var serializer = new RalrovoXmlSerializer(memStream);
                return serializer.ReadRoot<T>(ns, keyName, ctorParams);
            }
        }

        public Metadata GetMetadataFromPersistentStorage(DataId id)
        {
            lock (m_StorageSlots)
            {
                CheckStorageSettings();

                return m_PersistentStore.RetrieveMetadata(id);
            }
        }

        public void DeleteFromPersistentStorage(DataId id)
        {
            lock (m_StorageSlots)
            {
                CheckStorageSettings();

                m_PersistentStore.DeleteData(id);
            }
        }
    }

    /// <summary>
    /// Holds one slot's objects keyed by item id. It takes no lock itself; SlotStorage calls it
    /// while holding its dictionary lock.
    /// </summary>
    public class StorageSlot
    {
        private Guid m_Id;
        private Dictionary<string, object> m_StorageItems;

        public StorageSlot(Guid slotId)
        {
            m_Id = slotId;
            m_StorageItems = new Dictionary<string, object>();
        }

        /// <summary>
        /// Adds only if absent: the first object for an id is kept, and later adds with the same id
        /// return false.
        /// </summary>
        internal bool Add(string itemId, object item)
        {
            if (!m_StorageItems.ContainsKey(itemId))
            {
                m_StorageItems.Add(itemId, item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for an absent id; a null id throws ArgumentNullException from the
        /// dictionary.
        /// </summary>
        public object this[string id]
        {
            get
            {
                object item;
                if (m_StorageItems.TryGetValue(id, out item)) { return item; }
                return null;
            }
        }
    }
}
