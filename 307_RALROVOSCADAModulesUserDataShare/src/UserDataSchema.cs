/*
 * Defines the storage layout used by UserDataEngine: one table where each row is one key/value
 * item of one user. The table is identified by domain and user name columns with an
 * auto-incremented id. BuildSchema builds the table definition, a unique index over domain, user
 * and key, and wraps it in a schema definition with the name, GUID and version constants. The
 * engine uses the table and column constants for its filters, projections and inserts, and the
 * length constants to reject oversized set requests.
 */
using RALROVO.StructuredStorage.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Modules.UserData.Shared
{
    public class UserDataSchema
    {
        internal const string Schema_Name = "ScadaUserData";

        /// <summary>
        /// Schema GUID in HEX mode.
        /// </summary>
        internal const string Schema_Guid = "F4AF8032-6FA2-47BD-8A66-C3D068190CC4";

        internal const uint Schema_Version = 1;

        internal const string Table_Data = "UserData";

        internal const string Column_DataId = "id";
        internal const string Column_DataDomain = "user_domain";
        internal const string Column_DataUser = "user_name";
        internal const string Column_DataKey = "key";
        internal const string Column_DataValue = "value";

        /// <summary>
        /// Maximum length for storage in DB.
        /// </summary>
        internal const int MaxDataKeyLength = 100;

        /// <summary>
        /// Maximum length for storage in DB.
        /// </summary>
        internal const int MaxDataValueLength = 50000;

        /// <summary>
        /// Returns a new schema definition on each call. It has one table, and the engine relies on
        /// its unique index, which allows at most one row per key for each user.
        /// </summary>
        public static SSSchemaDef BuildSchema()
        {
            var tables = new List<SSTableDef>();

            var tableDefProps = new SSTableDef(Table_Data);
            // The id is what the engine's flush uses to delete single rows.
            tableDefProps.AddColumn(Column_DataId, SSColumnType.AutoIncrementedPrimaryKeyInt64);
            tableDefProps.AddColumn(Column_DataDomain, SSColumnType.ShortString, defaultValue: string.Empty, maxLengthForShortString: 99);
            tableDefProps.AddColumn(Column_DataUser, SSColumnType.ShortString, defaultValue: string.Empty, maxLengthForShortString: 99);
            // The key column length equals MaxDataKeyLength, the same constant SetUserDataAsync
            // checks against, so accepted keys fit the column.
            tableDefProps.AddColumn(Column_DataKey, SSColumnType.ShortString, defaultValue: string.Empty, maxLengthForShortString: MaxDataKeyLength);
            tableDefProps.AddColumn(Column_DataValue, SSColumnType.LongString);
            // Besides blocking duplicate keys, this index backs the engine's filters on domain and
            // user.
            tableDefProps.AddIndex(unique: true, Column_DataDomain, Column_DataUser, Column_DataKey);
            tables.Add(tableDefProps);

            // Guid.Parse turns the hexadecimal text constant into a Guid and throws
            // FormatException if the text is malformed.
            return new SSSchemaDef(Schema_Name, Guid.Parse(Schema_Guid), Schema_Version, tables.ToArray());
        }
    }
}
