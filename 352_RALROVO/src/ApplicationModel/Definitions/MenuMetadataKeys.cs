namespace RALROVO.ApplicationModel.Definitions
{
    /// <summary>
    /// Strings used as keys in some editor attributes to compose
    /// some behavioral options of an attribute.
    /// </summary>
    public static class MenuMetadataKeys
    {
        public const string Icon = "icon";
        public const string Name = "name";
        public const string Hint = "hint";
        public const string IsCompound = "iscompound";
        /// <summary>
        /// The key string differs from the member name. Matching uses the string value.
        /// </summary>
        public const string HasExpandedStyle = "isexpanded";
        public const string IsVisible = "isvisible";
        public const string HideGesture ="hidegesture";
    }
}
