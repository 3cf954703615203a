namespace RALROVO.Domain2.Shared.DataModel.Constants
{
    /// <summary>
    /// Contains constant values used to define the system behaviour at runtime
    /// </summary>
    public static class DataModelConstants
    {
        /// <summary>
        /// Solidus escape charater (path component delimiter substitute in key string).
        /// </summary>
        public const char ESCAPE_CHAR = '/';
        /// <summary>
        /// Name of parameter on whose base the Guid value is setting (works like a convention).
        /// </summary>
        public const string GUID_PROPERTY_NAME = "Guid";
        /// <summary>
        /// Delimiter in domain path.
        /// </summary>
        public const char DELIMITER_DOMAIN = '\\';
        /// <summary>
        /// String which indicates partially readed collection of data (some data can not be displayed cause of permissions).
        /// </summary>
        public const string FILLED_PARTLY_NO_RIGHT = "__NORIGHTS__"; 
        /// <summary>
        /// Default Guid of app which is used in SqlDB, Webclients, short description of app - DS2 (DomainServices2)
        /// </summary>
        public const uint APP_ID_DS2 = 1000;
        /// <summary>
        /// '_' wildcard char for match one character with any value.
        /// </summary>
        public const char FILTER_ONE_CHAR = '_';
        /// <summary>
        /// '%' wildcard char for match more tham one character with any value.
        /// </summary>
        public const char FILTER_MULTI_CHAR = '%'; 
    }
}
