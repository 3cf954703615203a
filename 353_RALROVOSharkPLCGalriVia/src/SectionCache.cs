/*
 * Caches the metadata and history sections a PLC sent, per user and runtime ID, so later version 1
 * requests can leave them out. Entries live in an in-memory dictionary and are also written to a
 * file-system key-value store. TryGetItem checks memory first, then loads from the store and fills
 * memory. Each item keeps the raw section bytes beside the parsed sections, so writing it out only
 * needs Base64 of those bytes, and ReadFrom parses them again. A lookup succeeds only when the
 * stored hash equals the requested one.
 */
using RALROVO.Core.Persistence.KeyValue;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using System;
using History = RALROVO.SharkPLC.ExecutableImage.History;
using System.Collections.Generic;
using System.Xml;

namespace RALROVO.SharkPLC.GalriVia
{
    /// <summary>
    /// All headers are in this cache item.
    /// </summary>
    [SerializationGuidAttribute("D99B92E6-7A26-4C77-A151-62D04AE3552A")]
    struct SectionCacheItem : IRalrovoSerializable
    {
        #region IRalrovoSerializable Members

        /// <summary>
        /// A fixed element name for this item in serialization; TypeId is taken from the
        /// SerializationGuidAttribute on the struct.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return "sci";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Restores an item written by WriteTo. The user, hash and byte order come from attributes
        /// and the two sections from Base64 elements; both sections are then parsed. Endian has to
        /// be read first because section parsing depends on it.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            User = reader.ReadValueAsAttribute<string>(SectionCache.SerializationXmlNamespace,
                        "user", string.Empty);
            MetaAndHistHash = reader.ReadValueAsAttribute<string>(SectionCache.SerializationXmlNamespace,
                        "metaAndHistHash", string.Empty);

            Endian = reader.ReadValueAsAttribute<Endianness>(SectionCache.SerializationXmlNamespace,
                        "endian", Endianness.LittleEndian);

            // A missing element yields an empty string and so an empty byte array.
            MetadataSectionAsByteArray = Convert.FromBase64String(reader.ReadValueAsElement<string>(
                        SectionCache.SerializationXmlNamespace,
                        "metaSection", String.Empty));

            using (var inBinReader = new System.IO.BinaryReader(
                    new System.IO.MemoryStream(MetadataSectionAsByteArray)))
            {
                MetadataSection = RALROVO.SharkPLC.ExecutableImage.MetadataSection.ReadFromReader(
                                Endian, inBinReader,
                                false,
                                // The WBXML is decoded without token definitions, so the
                                // element token 63 of code page 0 is named 'runtimeId' here.
                                (xmlDoc, kind, codePage, tokenId, autoGenName) =>
                                            ((kind == System.Xml.WBXmlDocument.TokenKind.Tag &&
                                            codePage == 0 && tokenId == 63) ? "runtimeId" : autoGenName));
            }

            HistorySectionAsByteArray = Convert.FromBase64String(reader.ReadValueAsElement<string>(
                                SectionCache.SerializationXmlNamespace,
                                "histSection", String.Empty));

            using (var inBinReader = new System.IO.BinaryReader(
                            new System.IO.MemoryStream(HistorySectionAsByteArray)))
            {
                HistorySection = RALROVO.SharkPLC.ExecutableImage.History.HistorySection.ReadFromReader(
                                Endian, inBinReader,
                                false);
            }
        }

        /// <summary>
        /// Attributes are written before elements. A null byte array throws, so only items with
        /// both raw sections can be persisted.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(SectionCache.SerializationXmlNamespace,
                        "user", User);
            writer.WriteValueAsAttribute<string>(SectionCache.SerializationXmlNamespace,
                        "metaAndHistHash", MetaAndHistHash);
            writer.WriteValueAsAttribute<Endianness>(SectionCache.SerializationXmlNamespace,
                    "endian", Endian);

            if (MetadataSectionAsByteArray == null)
                throw new ArgumentNullException("MetadataSectionAsByteArray");

            writer.WriteValueAsElement<string>(SectionCache.SerializationXmlNamespace,
                        "metaSection", Convert.ToBase64String(MetadataSectionAsByteArray));

            if (HistorySectionAsByteArray == null)
                throw new ArgumentNullException("HistorySectionAsByteArray");
            writer.WriteValueAsElement<string>(SectionCache.SerializationXmlNamespace,
                        "histSection", Convert.ToBase64String(HistorySectionAsByteArray));
        }

        #endregion

        #region Variables

        public string User;
        public string MetaAndHistHash;
        public Endianness Endian;
        /// <summary>
        /// Internal used by SectionCache to prevent endlesly reserialize on item reads.
        /// </summary>
        internal byte[] MetadataSectionAsByteArray;

        /// <summary>
        /// The parsed sections used by the handler; the byte arrays next to them are what gets
        /// persisted.
        /// </summary>
        public RALROVO.SharkPLC.ExecutableImage.MetadataSection MetadataSection;

        /// <summary>
        /// Internal used by SectionCache to prevent endlesly reserialize on item reads.
        /// </summary>
        internal byte[] HistorySectionAsByteArray;

        public RALROVO.SharkPLC.ExecutableImage.History.HistorySection HistorySection;


        #endregion
    }

    /// <summary>
    /// The dictionary is only touched under its own lock. TryGetItem reads the store inside that
    /// lock, while Set writes to the store outside it.
    /// </summary>
    class SectionCache
    {
        #region constants

        internal const string SerializationXmlNamespace =
                        @"http://dev.jalmedor.eu/spdba-cache";

        #endregion

        #region Variables

        /// <summary>
        /// Keyed by the Base64 form of the user/runtime-ID key, so different hashes for the same
        /// PLC share one slot and the newest Set wins.
        /// </summary>
        private Dictionary<string, SectionCacheItem> m_MemoryCache_ReqOwnLock;

        private IKeyValueStorage<SectionCacheItem> m_PersistentStore;

        #endregion

        #region Construction

        public SectionCache(string fileSystemStorageRoot)
        {
            m_MemoryCache_ReqOwnLock = new Dictionary<string, SectionCacheItem>();
            m_PersistentStore = new SimpleFileSystemKeyValueStorage<SectionCacheItem>(fileSystemStorageRoot);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when an entry for user and runtime ID exists and its hash matches. A
        /// mismatching entry is still returned in item while the method returns false, and store
        /// errors count as not found.
        /// </summary>
        public bool TryGetItem(string user,
                                        string rtId,
                                        string metaAndHistHash,
                                        out SectionCacheItem item)
        {
            string stringKey;
            byte[] key = CheckParamsAndGetKey(user, rtId, metaAndHistHash, out stringKey);

            lock (m_MemoryCache_ReqOwnLock)
            {
                if (m_MemoryCache_ReqOwnLock.TryGetValue(stringKey, out item))
                {
                    return item.MetaAndHistHash == metaAndHistHash;
                }

                try
                {
                    // A store hit goes into memory even when its hash differs, so later lookups
                    // for this PLC no longer touch the store.
                    if (m_PersistentStore.GetItem(null, key, out item))
                    {
                        m_MemoryCache_ReqOwnLock[stringKey] = item;
                        return item.MetaAndHistHash == metaAndHistHash;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// A null or empty user, runtime ID or hash throws ArgumentNullException. The hash is only
        /// validated here; it is not part of the key.
        /// </summary>
        private byte[] CheckParamsAndGetKey(string user, string rtId,
                                                            string metaAndHistHash,
                                                            out string stringKey)
        {
            if (String.IsNullOrEmpty(user))
                throw new ArgumentNullException("user");
            if (String.IsNullOrEmpty(rtId))
                throw new ArgumentNullException("rtId");
            if (String.IsNullOrEmpty(metaAndHistHash))
                throw new ArgumentNullException("metaAndHistHash");

            byte[] key = CreateKey(user, rtId);
            stringKey = Convert.ToBase64String(key);

            return key;
        }

        /// <summary>
        /// Makes the String tuple to a byte array
        /// </summary>
        private byte[] CreateKey(string user, string rtId)
        {
            byte[] byteUser = System.Text.Encoding.UTF8.GetBytes(user);
            byte[] byteRtId = System.Text.Encoding.UTF8.GetBytes(rtId);

            // Joins the UTF-8 user, a zero byte and the UTF-8 runtime ID. For example, "ab" and
            // "X1" give a, b, 0, X, 1, which is 5 bytes. The separator keeps "a"+"bc" apart from
            // "ab"+"c" as long as the user contains no zero character.
            byte[] tup = new byte[byteUser.Length + byteRtId.Length +1];

            Array.Copy(byteUser, tup, byteUser.Length);
            tup[byteUser.Length] = 0;
            Array.Copy(byteRtId, 0, tup, byteUser.Length+1, byteRtId.Length);
            return tup;
        }

        /// <summary>
        /// All four inputs must be non-null, and the key parameters are checked as in TryGetItem.
        /// The item is stored in memory under the lock, then written to the store; a store failure
        /// is ignored, so the entry may exist only in memory.
        /// </summary>
        internal SectionCacheItem Set(string user,
                                                  string rtId,
                                                  string metaAndHistHash,
                                                  Endianness endian,
                                                  RALROVO.SharkPLC.ExecutableImage.MetadataSection metadataSection,
                                                  byte[] metadataSectionAsByteArray,
                                                  RALROVO.SharkPLC.ExecutableImage.History.HistorySection histSection,
                                                  byte[] histSectionAsByteArray)
        {
            if (metadataSection == null)
                throw new ArgumentNullException("metadataSection");
            if(histSection == null)
                throw new ArgumentNullException("histSection");
            if (metadataSectionAsByteArray == null)
                throw new ArgumentNullException("metadataSectionAsByteArray");
            if (histSectionAsByteArray == null)
                throw new ArgumentNullException("histSectionAsByteArray");


            string stringKey;
            byte[] key = CheckParamsAndGetKey(user, rtId, metaAndHistHash, out stringKey);

            var item = new SectionCacheItem()
            {
                User = user,
                MetaAndHistHash = metaAndHistHash,
                Endian = endian,
                MetadataSection = metadataSection,
                MetadataSectionAsByteArray = metadataSectionAsByteArray,
                HistorySection = histSection,
                HistorySectionAsByteArray = histSectionAsByteArray
            };

            lock (m_MemoryCache_ReqOwnLock)
            {
                m_MemoryCache_ReqOwnLock[stringKey] = item;
            }

            try
            {
                m_PersistentStore.SetItem(null, key, item);
            }
            catch { }

            return item;
        }

        #endregion
    }
}
