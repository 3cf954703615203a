using System;

namespace RALROVO.StatServer.Shared
{
    /// <summary>
    /// Names of the reserved keys used by the statistics protocol; they are plain strings, so a
    /// context or data key with the same text collides with them.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Key name do total dat ve vrme.
        /// </summary>
        public const String ReservedKey_IsTotal = "IsTotal";

        /// <summary>
        /// Key name do root pro odesila na DB
        /// </summary>
        public const String ReservedKey_Root = "Root";

        /// <summary>
        /// Key name do od otoven pro ulonen GUIDu.
        /// </summary>
        public const String ReservedKey_Guid = "Guid";

        /// <summary>
        /// Key name do source of data
        /// </summary>
        public const String ReservedKey_DataSource = "DataSource";

        /// <summary>
        /// Key name do pro Name service co posl data do DB
        /// </summary>
        public const String ReservedKey_Name = "Name";

        /// <summary>
        /// Key name do pro Unit
        /// </summary>
        public const String ReservedKey_Unit = "Unit";
    }
}
