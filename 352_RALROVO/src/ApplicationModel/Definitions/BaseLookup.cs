namespace RALROVO.ApplicationModel.Definitions
{
    /// <summary>
    /// Base keys for default view model behaviours. They are generally
    /// used when they are referenced in the attribute ViewBaseAttribute
    /// </summary>
    public static class BaseLookup
    {
        /// <summary>
        /// Values are interface names held as strings. Lookups match on the string, so editing a
        /// value breaks existing references to it.
        /// </summary>
        public const string Commandable = "ICommandable";
        public const string Selectable = "ISelectable";
        public const string Selector = "ISelector";

        public const string Document = "IDocument";
        public const string MenuContext = "IContext";
        public const string Dialog = "IDialog";
        public const string Task = "ITask";
        public const string ActiveRootCommand = "ActiveRootCommand";
    }
}
