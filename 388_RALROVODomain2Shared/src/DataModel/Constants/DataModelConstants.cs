namespace RALROVO.Domain2.Shared.DataModel.Constants
{
    /// <summary>
    /// Provides general data model serialization logic constants
    /// </summary>
    public static class DataModelConstants
    {
        /// <summary>
        /// The escape character for use in KV serialization for string values
        /// </summary>
        public const char ESCAPE_CHAR = '/';

        /// <summary>
        /// The GUID structure property name used in serialization
        /// </summary>
        public const string GUID_PROPERTY_NAME = "Guid";

        /// <summary>
        /// The delimiter between domain name and username in user domain login
        /// </summary>
        public const char DELIMITER_DOMAIN = '\\';

        /// <summary>
        /// The flag that is used to warn that not all the data
        /// were serialized properly according to user rights
        /// </summary>
        public const string FILLED_PARTLY_NO_RIGHT = "__NORIGHTS__";

        /// <summary>
        /// DS2 app view ID value
        /// </summary>
        public const uint APP_ID_DS2 = 1000;
    }
}
