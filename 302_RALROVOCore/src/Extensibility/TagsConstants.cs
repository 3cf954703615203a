namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// This class provides namespace constant for tags.
    /// </summary>
    public static class TagsConstants
    {
        /// <summary>
        /// Namespace constant for tags.
        /// </summary>
        public const string GroupsXmlNamespace = "http://dev.jalmedor.eu/groups";
    }
}
