namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Contants of messages for V3BaseResultCode
    /// </summary>
    /// <seealso cref="V3BaseResultCode"/>
    public static class V3ResultGenericMessages
    {
        /// <summary>
        /// Text description for corresponding result code 
        /// </summary>
        public const string Ok = "OK";
        /// <summary>
        /// Text description for corresponding result code 
        /// </summary>
        public const string InvalidInputData = "Invalid input data";
        /// <summary>
        /// Text description for corresponding result code 
        /// </summary>
        public const string Unauthorized = "Unauthorized access.";
    }
}
