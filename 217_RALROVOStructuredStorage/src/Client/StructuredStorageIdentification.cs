namespace RALROVO.StructuredStorage.Client
{
    /// <summary>
    /// User provided information about operations with remote structured storage.
    /// </summary>
    public struct StructuredStorageIdentification
    {
        /// <summary>
        /// Id of the remote server.
        /// </summary>
        public string Id;

        /// <summary>
        /// Base URL address of the remote server.
        /// </summary>
        public string Address;

        /// <summary>
        /// Both values are stored as given, without any check for null or format.
        /// </summary>
        public StructuredStorageIdentification(string id, string address) { Id = id; Address = address; }
    }
}
