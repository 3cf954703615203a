namespace RALROVO.Service.Shared.General
{
    /// <summary>
    /// Contants of Headers
    /// </summary>
    public static class HeaderContants
    {
        /// <summary>
        /// Header for authorization token
        /// </summary>
        public const string AuthToken = "Ralrovo-AuthToken";
        /// <summary>
        /// Header for project Id
        /// </summary>
        public const string ProjectId = "Ralrovo-ProjectId";
    }
}
