using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Names a part of an item that is saved in a file of its own beside the item's definition
    /// file (issue 17: written from its callers, 419's item metadata and Save/Load tasks): the
    /// part's file extension, the item property holding the part's document and whether an
    /// existing file may be overwritten.
    /// </summary>
    public class StandalonePartMetadata
    {
        public string Extension { get; private set; }

        public PropertyDefinitionBase PersistentDocumentProperty { get; private set; }

        public bool CanOverwriteDocument { get; private set; }

        private StandalonePartMetadata(string extension, PropertyDefinitionBase property, bool canOverwrite)
        {
            Extension = extension;
            PersistentDocumentProperty = property;
            CanOverwriteDocument = canOverwrite;
        }

        public static StandalonePartMetadata Create<T>(string extension, PropertyDefinitionBase<T> property, bool canOverwrite)
        {
            return new StandalonePartMetadata(extension, property, canOverwrite);
        }

        /// <summary>The item's part document (null where the property holds none).</summary>
        public IPersistentDocument GetPartDocument(object item)
        {
            return PersistentDocumentProperty.Get(item) as IPersistentDocument;
        }

        /// <summary>The part's folder, relative to the item's definition folder: the same folder.</summary>
        public string GetRelativePath(object item)
        {
            return string.Empty;
        }
    }
}
