namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Every new item in the project should add an entry for itself here.
    /// The entry should be a unique constant string.
    /// </summary>
    public static class SolutionItemKeysHmi
    {
        /// <summary>
        /// Key strings must stay unique and unchanged, since saved solutions identify items by
        /// them.
        /// </summary>
        public const string HmiProject = "hmi_project";
        public const string HmiDirectory = "hmi_directory";
        /// <summary>
        /// Renaming any key would orphan existing items stored under the old value.
        /// </summary>
        public const string HmiUserDataset = "hmi_resources_user_dataset";
    }
}
