/*
 * Records, for one HMI owner, which properties take a non-direct inheritance state. A property
 * with no entry counts as DirectValue, so that state is never stored through SetInheritance.
 * Reading handles the legacy version 1 layout of HmiPropertyInheritanceEntry items and the compact
 * version 2 layout, turning both into pooled V2 entries. Writing always produces the version 2
 * layout and marks the object as migrated. SetInheritance and GetInheritanceInfoForProperty share
 * one static lock, and every set raises ItemChangedGeneric.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    [UndoAttribute]
    [SerializationGuid("A7E08C26-00D4-497E-AAF9-305D7CFCCEF1")]
    public class HmiPropertyInheritanceInfo : INotifyDictionaryChanged, IRalrovoSerializable, ICloneable
    {
        /// <summary>
        /// Short element names used by the version 2 layout; WriteTo and ReadFrom must keep them
        /// matched.
        /// </summary>
        private const string Element_InherititanceInformations = "iis";
        private const string Element_InherititanceInformationsItem = "ii";

        private const string Attribute_Version = "v";

        public const int ObsoleteVersion = 1;
        public const int CurrentVersion = 2;

        /// <summary>
        /// Static, so one lock serialises SetInheritance and GetInheritanceInfoForProperty across
        /// all instances.
        /// </summary>
        private static readonly object m_DictionaryLocker = new object();

        private UndoableCollection<IHmiInheritanceEntry> m_InheritanceEntries;
        /// <summary>
        /// Starts as the constructor argument and becomes CurrentVersion once the object is read
        /// from an old file or written.
        /// </summary>
        private int m_Version;

        public event EventHandler<NotifyDictionaryChangedEventArgs> ItemChangedGeneric;

        string IRalrovoSerializable.DefaultName => GetType().Name;

        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public HmiPropertyInheritanceInfo()
        {
            m_InheritanceEntries = new UndoableCollection<IHmiInheritanceEntry>();
        }

        public HmiPropertyInheritanceInfo(int version = CurrentVersion) : this()
        {
            m_Version = version;
        }

        /// <summary>
        /// Copies every source entry into the pool as V2, including any legacy entries. A null
        /// source gives an empty, current-version object.
        /// </summary>
        public HmiPropertyInheritanceInfo(HmiPropertyInheritanceInfo source) : this(CurrentVersion)
        {
            if (source == null) return;
            foreach (var item in source.InheritanceEntries)
            {
                m_InheritanceEntries.Add(HmiPropertyInheritanceEntryV2.GetCreate(item.PropertyKey, item.State));
            }
        }

        public IObservableList<IHmiInheritanceEntry> InheritanceEntries => m_InheritanceEntries;

        /// <summary>
        /// Entries that ConvertEntry rejects are dropped, and the list element is written only when
        /// something remains. For example, legacy ("Width", DefaultValue) and ("Height",
        /// DirectValue) write just Width. The version attribute is written in every case.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (m_InheritanceEntries != null)
            {
                var inheritanceInformations = new List<HmiPropertyInheritanceEntryV2>(m_InheritanceEntries.Count);

                foreach (var item in m_InheritanceEntries)
                {
                    if (ConvertEntry(item, out var result))
                        inheritanceInformations.Add(result);
                }

                if (inheritanceInformations.Count > 0)
                    writer.WriteListOfObjects(HmiLanguageDefinitionBase.Namespace, Element_InherititanceInformations, Element_InherititanceInformationsItem, inheritanceInformations);

                m_Version = CurrentVersion; // Migrate
            }

            writer.WriteValueAsAttribute(HmiLanguageDefinitionBase.Namespace, Attribute_Version, m_Version);
        }

        /// <summary>
        /// V2 entries pass through unchanged, whatever their state. A legacy entry with an empty
        /// key or a DirectValue state is dropped, since having no entry already means DirectValue.
        /// </summary>
        private static bool ConvertEntry(IHmiInheritanceEntry entry, out HmiPropertyInheritanceEntryV2 result)
        {
            if (entry is HmiPropertyInheritanceEntryV2 resultV2)
            {
                result = resultV2;
                return true;
            }
            result = null;

            if (null == entry)
                return false;

            var key = entry.PropertyKey;
            var value = entry.State;

            if (string.IsNullOrEmpty(key) || value == HmiInheritance.DirectValue)
                return false;

            result = HmiPropertyInheritanceEntryV2.GetCreate(entry.PropertyKey, entry.State);
            return true;
        }

        /// <summary>
        /// A missing version attribute is treated as version 1. Read entries are appended to any
        /// entries already present, and versions above 2 throw.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            int version = reader.ReadValueAsAttribute(HmiLanguageDefinitionBase.Namespace, Attribute_Version, ObsoleteVersion);

            if (version < CurrentVersion)
            {
                // The version 1 layout uses its own long element names, and only items that
                // deserialise as HmiPropertyInheritanceEntry are kept.
                var inheritanceInformations = reader.ReadListOfAbstractObjects(HmiLanguageDefinitionBase.Namespace, "InheritanceInformations", "InheritanceInformation");

                if (inheritanceInformations != null)
                {
                    foreach (var item in inheritanceInformations.OfType<HmiPropertyInheritanceEntry>())
                    {
                        if (ConvertEntry(item, out var result))
                            m_InheritanceEntries.Add(result);
                    }
                }

                m_Version = CurrentVersion; // Migrate
            }
            else if (CurrentVersion == version)
            {
                foreach (var item in reader.ReadListOfObjects<HmiPropertyInheritanceEntryV2>(HmiLanguageDefinitionBase.Namespace, Element_InherititanceInformations, Element_InherititanceInformationsItem))
                {
                    // Each read entry is re-created through GetCreate so that its key is interned
                    // and the entry is registered in the shared pool.
                    m_InheritanceEntries.Add(HmiPropertyInheritanceEntryV2.GetCreate(item.PropertyKey, item.State));
                }
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the first entry whose key equals the given one ordinally, or null when there is
        /// none.
        /// </summary>
        private IHmiInheritanceEntry GetEntry(string key) => m_InheritanceEntries.FirstOrDefault(entry => entry.PropertyKey == key);

        /// <summary>
        /// Removes any existing entry first, so a key does not gain a second entry here. The event
        /// reports the added entry; with DirectValue it reports the removed entry instead, or false
        /// and Unknown when none existed. The event is raised while the lock is still held.
        /// </summary>
        public void SetInheritance(PropertyDefinitionBase prop, HmiInheritance state)
        {
            lock (m_DictionaryLocker)
            {
                var entry = GetEntry(prop.Name);

                if (entry != null)
                    m_InheritanceEntries.Remove(entry);

                if (state != HmiInheritance.DirectValue)
                {
                    entry = HmiPropertyInheritanceEntryV2.GetCreate(prop.Name, state);
                    m_InheritanceEntries.Add(entry);
                }

                ItemChangedGeneric?.Invoke(this, new NotifyDictionaryChangedEventArgs<PropertyDefinitionBase, HmiInheritance>(prop, entry != null, entry?.State ?? HmiInheritance.Unknown, true, state));
            }
        }

        /// <summary>
        /// No entry for the property means DirectValue.
        /// </summary>
        public HmiInheritance GetInheritanceInfoForProperty(PropertyDefinitionBase prop)
        {
            lock (m_DictionaryLocker)
            {
                var entry = GetEntry(prop.Name);

                if (entry != null)
                    return entry.State;
                else
                    return HmiInheritance.DirectValue;
            }
        }

        public static HmiPropertyInheritanceInfo Create() => new HmiPropertyInheritanceInfo(CurrentVersion);

        /// <summary>
        /// Produces an independent list of pooled V2 entries at the current version.
        /// </summary>
        public object Clone() => new HmiPropertyInheritanceInfo(this);
    }
}
