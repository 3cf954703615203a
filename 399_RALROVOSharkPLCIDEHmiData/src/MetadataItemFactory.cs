namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Factory for metadata items.
    /// </summary>
    public static class MetadataItemFactory
    {
        /// <summary>
        /// Create a typed metadata item for the given generic value.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="key">Key of value.</param>
        /// <param name="value">Value to stored in metadata.</param>
        /// <returns>Type metadata item.</returns>
        public static MetadataItemBase Create<T>(string key, GenericValue<T> value)
        {
            // Create string metadata item
            if (typeof(T) == typeof(string))
            {
                // A string key is written as a string item; a null string value stays unset
                // because the item's Value setter ignores null.
                return new StringMetadataItem
                {
                    Key = key,
                    Value = value.GetValue<string>()
                };
            }
            // Create int metadata item
            if (typeof(T) == typeof(int))
            {
                // Only int is matched here, so values of other numeric types get no item and are
                // dropped on save.
                return new IntMetadataItem
                {
                    Key = key,
                    Value = value.GetValue<int>()
                };
            }
            // Create uri metadata item
            if (typeof(T) == typeof(System.Uri))
            {
                // Uri values are still written with the deprecated element name, so readers that
                // only know varRefMetadata keep loading them.
                return new VarRefMetadataItem
                {
                    Key = key,
                    Value = value.GetValue<System.Uri>()
                };
            }
            // Any other value type yields null, and WriteTo filters these out, so such metadata is
            // kept in memory but never saved.
            return null;
        }
    }
}
