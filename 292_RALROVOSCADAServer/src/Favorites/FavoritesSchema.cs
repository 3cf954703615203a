/*
 * Builds the structured-storage schema for favorites, with one table per favorite module named
 * after its entity type. Each table gets an auto-increment id plus user domain and user name
 * columns, followed by the module's own columns mapped to sized short-string types. Every index on
 * the table begins with the user columns, so lookups and uniqueness are always scoped to one user.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.SCADA.Shared.Data;
using RALROVO.StructuredStorage.Client;
using RALROVO.StructuredStorage.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Server.Favorites
{
    // Schema
    internal class FavoritesSchema
    {
        /// <summary>
        /// Name, identifier and version passed together into the schema definition that BuildSchema
        /// returns.
        /// </summary>
        internal const string Schema_Name = "ScadaFavorites";
        internal const string Schema_Guid = "43DEDD05-445A-47EC-8EA2-9E8D40CECFA0";
        internal const UInt32 Schema_Version = 1;

        internal const string Column_Id = "id";
        internal const string Column_Domain = "user_domain";
        internal const string Column_Username = "user_name";

        /// <summary>
        /// Callers must pass non-null modules whose Columns and UniqueIndex are non-null; only
        /// OtherIndices may be null.
        /// </summary>
        internal static SSSchemaDef BuildSchema(IFavoriteModule[] modules)
        {
            var tables = new List<SSTableDef>();

            foreach (var module in modules)
            {
                var table = new SSTableDef(module.EntityType);
                // technical columns
                table.AddColumn(Column_Id, SSColumnType.AutoIncrementedPrimaryKeyInt64, null, null);
                // Domain and user name default to empty and are limited to 99 characters.
                table.AddColumn(Column_Domain, SSColumnType.ShortString, string.Empty, 99);
                table.AddColumn(Column_Username, SSColumnType.ShortString, string.Empty, 99);

                // pick columns
                foreach (var favColumn in module.Columns)
                {
                    SSColumnType columnType;
                    object defValue;
                    int? len;
                    GetStorageColumnDef(favColumn.ColumnType, out columnType, out defValue, out len);

                    table.AddColumn(favColumn.ColumnName, columnType, defValue, len);
                }

                // indices

                // standard user index
                table.AddIndex(false, Column_Domain, Column_Username);

                // unique constraint for module
                var unique = module.UniqueIndex.Prepend(Column_Username).Prepend(Column_Domain).ToArray();
                // Calling Prepend twice puts the domain first, so a UniqueIndex of ["tag"] becomes
                // ["user_domain","user_name","tag"]. Each user can then hold a given favorite only
                // once, while different users may hold the same one.
                table.AddIndex(true, unique);

                // other indices
                if (module.OtherIndices!= null)
                    foreach (var otherIndex in module.OtherIndices)
                    {
                        // Uses the same domain-then-user prefix as the unique index, so every
                        // extra index also starts with the user columns.
                        var i = otherIndex.Prepend(Column_Username).Prepend(Column_Domain).ToArray();
                        table.AddIndex(false, i);
                    }
                tables.Add(table);
            }

            return new SSSchemaDef(Schema_Name, Guid.Parse(Schema_Guid), Schema_Version, tables.ToArray());
        }

        /// <summary>
        /// Maps every supported favorite column type to a short string with an empty default. Only
        /// the maximum length differs between the types.
        /// </summary>
        private static void GetStorageColumnDef(FavoriteColumnType favoriteValueType, out SSColumnType databaseValueType, out object defaultValue, out int? databaseMaxValueLength)
        {
            switch (favoriteValueType)
            {
                // 36 characters fits a GUID in its hyphenated text form.
                case FavoriteColumnType.StringGuid:
                    databaseValueType = SSColumnType.ShortString;
                    defaultValue = string.Empty;
                    databaseMaxValueLength = 36;
                    return;
                case FavoriteColumnType.String50:
                    databaseValueType = SSColumnType.ShortString;
                    defaultValue = string.Empty;
                    databaseMaxValueLength = 50;
                    return;
                case FavoriteColumnType.String100:
                    databaseValueType = SSColumnType.ShortString;
                    defaultValue = string.Empty;
                    databaseMaxValueLength = 100;
                    return;
                case FavoriteColumnType.String200:
                    databaseValueType = SSColumnType.ShortString;
                    defaultValue = string.Empty;
                    databaseMaxValueLength = 200;
                    return;
                // An unmapped type aborts building the whole schema rather than skipping the
                // column.
                default:
                    throw new FavoriteException($"Unknown FavoriteItemValueType '{favoriteValueType}'.");
            }
        }
    }

    
}
