using RALROVO.Core.Collections;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// This class implements the referencing to generic Item elements.
    /// </summary>
    [SerializationGuid("0468C65B-1111-4CEF-93A5-F3CB30A269E8")]
    public sealed class ItemReference : ApplicationModel.Infrastructure.Document.DeferredReferenceWeak<ApplicationModel.Infrastructure.Document.Item>, IEquatable<ItemReference>
    {
        /// <summary>
        /// Item identifier not resolved yet.
        /// </summary>
        public Guid ItemId { get; private set; }

        /// <summary>
        /// Returns the one shared reference for the item's id and binds it to the item if that
        /// reference has no element yet. An element that is already set is left as it is, even when
        /// the given item is a different instance with the same id.
        /// </summary>
        public static ItemReference Create(ApplicationModel.Infrastructure.Document.Item item)
        {
            // A pooled dummy carries the id into the manager lookup, so finding an existing
            // reference does not allocate a new object.
            var reference = GetCreateDummy(ItemProperties.IdProperty.Get(item));

            // try to get an existing reference or to register the given reference as a new one
            var existing = ApplicationModel.Infrastructure.Document.ReferencesManager.GetExistingOrRegisterNew(reference, out bool created);

            // When the manager already held a reference for this id, the dummy was not registered
            // and goes back to the pool. When it was registered, it stays in use and must not be
            // pooled.
            if (!created)
                RecycleDummy(reference);

            if (existing.Element == null)
                existing.Element = item;

            return existing;
        }

        /// <summary>
        /// Creates a new reference to this item or returns an existing reference to this item.
        /// If no reference to this item exists, this instance is registered with the references manager.
        /// If a registered reference to this item already exists, the single global instance of reference instance is returned.
        /// </summary>
        public static ItemReference Create(Guid guid)
        {
            // Unlike the item overload, this one leaves Element unset. It is filled later by the
            // registered updater or by ReadFrom.
            var reference = GetCreateDummy(guid);

            // try to get an existing reference or to register the given reference as a new one
            var existing = ApplicationModel.Infrastructure.Document.ReferencesManager.GetExistingOrRegisterNew(reference, out bool created);

            if (!created)
                RecycleDummy(reference);

            return existing;
        }

        /// <summary>
        /// A string that does not parse leaves guid as Guid.Empty, so bad input yields the shared
        /// reference for the empty id instead of null or an exception.
        /// </summary>
        public static ItemReference TryCreate(string guidstring)
        {
            Guid.TryParse(guidstring, out Guid guid);
            return Create(guid);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static ItemReference GetCreateDummy(System.Guid guid)
        {
            // Interlocked.Exchange lets only one thread take the pooled instance. A concurrent
            // caller sees null and allocates its own, so the same dummy is never handed out twice.
            var item = Interlocked.Exchange(ref m_DummyReference, null) ?? new ItemReference();
            item.ItemId = guid;
            return item;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void RecycleDummy(ItemReference dummy)
        {
            // This is a plain store with one slot. A second recycle overwrites the first, and the
            // overwritten instance is left to the garbage collector.
            m_DummyReference = dummy;
        }

        private static ItemReference m_DummyReference;

        /// <summary>
        /// Returns the shared instance for this id rather than a copy. This keeps one reference
        /// object per id.
        /// </summary>
        public override object Clone()
        {
            return ApplicationModel.Infrastructure.Document.ReferencesManager.GetExistingOrRegisterNew(this, out bool created);
        }

        /// <summary>
        /// Must be unique identifier of reference. Required for deserialization.
        /// </summary>
        public override string Id => typeof(ItemReference).FullName;

        /// <summary>
        /// Registers, once per type, how the references manager rebinds every ItemReference. The
        /// first delegate builds an id-to-item map from the "solution_items" lookup. ToDictionary
        /// throws if two items share an id.
        /// </summary>
        static ItemReference()
        {
            ApplicationModel.Infrastructure.Document.ReferencesManager.RegisterUpdater(typeof(ItemReference).FullName, () =>
            {
                return ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["solution_items"]
                    .Cast<ApplicationModel.Infrastructure.Document.Item>().ToDictionary(x => ItemProperties.IdProperty.Get(x));
            }, ItemReferenceUpdater);
        }

        /// <summary>
        /// Gets the map built above as state. It is called with a group of references that all
        /// share firstReference's id, and points each of them at the matching item. When no item
        /// has that id, Element is cleared to null.
        /// </summary>
        private static void ItemReferenceUpdater(object state, object firstReference, object[] references, int referenceCount)
        {
            var lookup = (Dictionary<Guid, ApplicationModel.Infrastructure.Document.Item>)state;

            var itemGuid = ((ItemReference)firstReference).ItemId;

            if (!lookup.TryGetValue(itemGuid, out var item))
                item = null;

            for (int i = 0; i < referenceCount; i++)
                if (references[i] is ItemReference l)
                    l.Element = item;
        }

        protected override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.example/shark-ide-2", "id", ItemId);
        }

        protected override void ReadFrom(IReader reader)
        {
            ItemId = reader.ReadValueAsAttribute("http://dev.example/shark-ide-2", "id", Guid.Empty);

            // Registers the freshly read instance. If one is already registered for this id, its
            // element is copied, so a loaded reference points at the same item as the live one.
            ApplicationModel.Infrastructure.Document.ReferencesManager.RegisterNew(this, out ItemReference existingReference);

            Element = (existingReference ?? this).Element;
        }

        /// <summary>
        /// Shows the item name while the reference is bound and the raw id otherwise.
        /// </summary>
        public override string ToString()
        {
            if (Element != null)
                return ItemProperties.NameProperty.Get(Element);
            else
                return ItemId.ToString();
        }

        /// <summary>
        /// Equality and hashing use only ItemId, so two instances with the same id are equal even
        /// if their Elements differ.
        /// </summary>
        public override int GetHashCode()
        {
            return ItemId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ItemReference);
        }

        public bool Equals(ItemReference other)
        {
            return other != null && other.ItemId == this.ItemId;
        }
    }
}
