/*
 * Wraps a deep copy of an item for bundling and serializes that copy as a single Item entry.
 * Identity is the copied item's Id: two instances are equal exactly when they share a non-empty
 * Id, which lets the HashSet in DependencyBundle drop duplicates.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling
{
    [SerializationGuid("6B0FA520-6848-4AB5-8E77-049F7E7930BC")]
    public class DependencyItem : IRalrovoSerializable
    {
        private const string SerializationNamespace = "http://dev.example/shark-ide-2";

        public DependencyItem(Item item)
        {
            var id = ItemProperties.IdProperty.Get(item);

            // Deep copy of the item which keeps the id of the original item.
            Item = item.CloneTyped();
            // Setting the Id explicitly makes equality and hashing match the source item.
            ItemProperties.IdProperty.Set(Item, id);
        }

        [Obsolete("Only for Activator.CreateInstance during deserialization.", true)]
        public DependencyItem()
        {
        }
        public string DefaultName => "DependencyItem";
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(typeof(DependencyItem));

        public Item Item { get; private set; }
        public Guid Id => Item?.Get(ItemProperties.IdProperty) ?? Guid.Empty;
        public string ItemTypeId => Item?.TypeId;


        public void ReadFrom(IReader reader)
        {
            Item = reader.ReadObject<Item>(
                SerializationNamespace, nameof(Item)
                );
        }

        public void WriteTo(IWriter writer)
        {
            if (Item != null)
                writer.WriteObject(SerializationNamespace, nameof(Item), Item);
        }

        public override int GetHashCode() => Id.GetHashCode();
        public override bool Equals(object obj) => Equals(obj as DependencyItem);
        public bool Equals(DependencyItem other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other is null)
                return false;
            // An empty Id never matches, so items without an Id are equal only to themselves by
            // reference, even though they all share one hash code.
            return (Id != Guid.Empty && other.Id == Id);
        }

        /// <summary>
        /// Makes a fresh copy that keeps the same Id, so it compares equal to this instance.
        /// </summary>
        public DependencyItem CloneFromPrototype()
            => new DependencyItem(Item);
    }
}
