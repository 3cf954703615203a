using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Names a part of an item that is saved in a file of its own beside the item's definition
    /// file (written from its callers, 419's item metadata and Save/Load tasks): the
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

        /// <summary>
        /// (357's image resources, each kept in a file of its own): a part whose extension, file name
        /// (without extension) and folder are read from the item; an existing file is kept.
        /// </summary>
        public static StandalonePartMetadata Create<T>(PropertyDefinitionBase<T> property, PropertyDefinitionBase<string> extensionProperty,
            PropertyDefinitionBase<string> fileNameProperty, PropertyDefinitionBase<string> relativePathProperty)
        {
            return new StandalonePartMetadata(null, property, false)
            {
                m_ExtensionProperty = extensionProperty,
                m_FileNameProperty = fileNameProperty,
                m_RelativePathProperty = relativePathProperty
            };
        }

        private PropertyDefinitionBase<string> m_ExtensionProperty;
        private PropertyDefinitionBase<string> m_FileNameProperty;
        private PropertyDefinitionBase<string> m_RelativePathProperty;

        /// <summary>The part's file extension for the item: the fixed one, or the one read from it.</summary>
        public string GetExtension(object item) => m_ExtensionProperty != null ? m_ExtensionProperty.Get(item) : Extension;

        /// <summary>The part's file name (without extension) read from the item; null where the item's name is used.</summary>
        public string GetFileName(object item) => m_FileNameProperty?.Get(item);

        /// <summary>The item's part document (null where the property holds none).</summary>
        public IPersistentDocument GetPartDocument(object item)
        {
            return PersistentDocumentProperty.Get(item) as IPersistentDocument;
        }

        /// <summary>The part's folder, relative to the item's definition folder: the same folder.</summary>
        public string GetRelativePath(object item)
        {
            return m_RelativePathProperty?.Get(item) ?? string.Empty;
        }
    }
}
