/*
 * Defines the request that sets a storage schema and the response that says whether a schema or a
 * new schema version was created. SetSchemaInput registers validators for the schema definition,
 * its version key, table definitions, columns and indexes, and Validate starts from the schema.
 * The table rule limits a table to 500 columns and 50 indexes, and an index to 15 columns and an
 * estimated 3064 bytes.
 */
using System;
using RALROVO.Core.Logging;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.StructuredStorage.Shared
{
    public class SetSchemaInput : IRalrovoValidatable, ILogScopeItems
    {
        public SSSchemaDef Schema;

        /// <summary>
        /// Adds nothing to the log scope.
        /// </summary>
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            ctx.RegisterValidator<SSSchemaDef>(
                (subctx, o) =>
                {
                    subctx.ValidateValue("name", String.IsNullOrWhiteSpace(o.Name), "Cannot be empty.");
                    // A Guid.Empty token is rejected just like an empty name.
                    subctx.ValidateValue("token", o.Token == Guid.Empty, "Cannot be empty.");
                    subctx.ValidateObject("versionKey", o.VersionKey, false);
                    subctx.ValidateList("tablesDef", o.TableDefs, false, false);
                });
            ctx.RegisterValidator<SchemaVersionKey>(
                (subctx, o) =>
                {
                    subctx.ValidateValue("autoVersion", String.IsNullOrWhiteSpace(o.AutoVersion), "Cannot be empty.");
                });
            // Columns and indexes come from GetColumns and GetIndexes; each count limit is checked
            // only when its collection is not null, and the index size estimate needs both.
            ctx.RegisterValidator<SSTableDef>(
                (subctx, o) =>
                {
                    SSColumns columns = o.GetColumns();
                    var indexes = o.GetIndexes();

                    // BEWARE: Constants for checks should be synchronized with SQL storage and with client check.

                    subctx.ValidateList("columns", columns, false, false);
                    if (columns != null)
                    {
                        subctx.ValidateValue("columns", columns.Count > 500,
                            $"Count of table columns ({columns.Count}) exceeded limitation (500).");
                    }

                    subctx.ValidateList("indexes", indexes, true, false);
                    if (indexes != null)
                    {
                        subctx.ValidateValue("indexes", indexes.Count > 50,
                            $"Count of table indexes ({indexes.Count}) exceeded limitation (50).");
                    }

                    if (indexes != null && columns != null)
                    {
                        // Null indexes and indexes with null Columns are skipped here; the SSIndex
                        // rule below reports null Columns.
                        foreach (SSIndex ssIndex in indexes)
                        {
                            if (ssIndex == null || ssIndex.Columns == null)
                            {
                                continue;
                            }

                            subctx.ValidateValue("indexes", ssIndex.Columns.Length > 15,
                                String.Format("Count of columns in index ({0}) exceeded limitation (15).", ssIndex.Columns));

                            // Sum sizes of columns.
                            // Maximum InnoDB index length is 3072 B, 8 B are reserved.
                            // Short strings count 4 B per character (UTF-8).
                            const int safeInnoDbIndexLength = 3064;
                            // Sums an estimated key size per column type: Boolean 1 B, Guid 36 B
                            // as text, the Int32 kinds 4 B, Int64, Double, DateTime and TimeSpan 8
                            // B, ShortString 4 B per allowed character; other types add nothing. A
                            // Guid plus a ShortString of 255 gives 36 + 1020 = 1056 B and passes,
                            // while one ShortString of 800 gives 3200 B and fails.
                            int allSizeOfColumnsInIndexInByte = 0;
                            foreach (string indexColumn in ssIndex.Columns)
                            {
                                if (indexColumn == null)
                                {
                                    continue;
                                }

                                SSColumn column;
                                // An index column that is not in the table adds a message and no
                                // size, so the estimate leaves it out.
                                if (!columns.TryGetValue(indexColumn, out column))
                                {
                                    subctx.AddInvalidMessage("indexes", $"Unknown column name '{indexColumn}' in index.");
                                    continue;
                                }

                                switch (column.Type)
                                {
                                    case SSColumnType.Boolean:
                                        allSizeOfColumnsInIndexInByte += 1;
                                        break;
                                    case SSColumnType.Guid:
                                        // GUID as 36 characters.
                                        allSizeOfColumnsInIndexInByte += 36;
                                        break;
                                    case SSColumnType.AutoIncrementedPrimaryKeyInt64:
                                    case SSColumnType.Int64:
                                    case SSColumnType.Double:
                                    case SSColumnType.DateTime:
                                    case SSColumnType.TimeSpan:
                                        allSizeOfColumnsInIndexInByte += 8;
                                        break;
                                    case SSColumnType.ShortString:
                                        allSizeOfColumnsInIndexInByte += column.MaxLengthForShortString * 4;
                                        break;
                                    case SSColumnType.AutoIncrementedPrimaryKeyInt32: // INT UNSIGNED
                                    case SSColumnType.Int32:
                                        allSizeOfColumnsInIndexInByte += 4;
                                        break;
                                }
                            }
                            if (allSizeOfColumnsInIndexInByte > safeInnoDbIndexLength)
                            {
                                subctx.AddInvalidMessage("indexes",
                                    $"Index size ({allSizeOfColumnsInIndexInByte} B) is greater than max index size ({safeInnoDbIndexLength} B).");
                            }
                        }
                    }
                });
            // Every column needs a positive MaxLengthForShortString, including non-string columns,
            // and a defined type.
            ctx.RegisterValidator<SSColumn>(
                (subctx, o) =>
                {
                    subctx.ValidateValue("name", String.IsNullOrWhiteSpace(o.Name), "Cannot be empty.");
                    subctx.ValidateValue("type", !Enum.IsDefined(typeof(SSColumnType), o.Type), $"Unknown column type '{o.Type}'.");
                    subctx.ValidateValue("maxLengthForShortString", o.MaxLengthForShortString <= 0,"Cannot be zero or negative.");
                });
            ctx.RegisterValidator<SSIndex>(
                (subctx, o) =>
                {
                    subctx.ValidateValue("columns", o.Columns == null, "Cannot be null.");
                });
        }

        /// <summary>
        /// Validation starts from Schema and relies on the rules registered above for each nested
        /// type.
        /// </summary>
        public void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateObject("schema", Schema, false);
        }
    }


    public class SetSchemaOutput : ILogScopeItems
    {
        /// <summary>
        /// Indicates if schema has been just created (kind of first time use)
        /// No data present
        /// </summary>
        public bool NewSchemaJustCreated;

        /// <summary>
        /// Indicates that schema with new version number has been created.
        /// Old data still present.
        /// </summary>
        public bool NewSchemaVersionJustCreated;

        public int NumberOfVersions;

        public SSSchemaDefDiff AddedDifference;

        /// <summary>
        /// Only the two flags and NumberOfVersions are logged; AddedDifference is not.
        /// </summary>
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("SchemaJustCreated", NewSchemaJustCreated);
            logItems.Add("SchemaVersionJustCreated", NewSchemaVersionJustCreated);
            logItems.Add("NumberOfVersions", NumberOfVersions);
        }
    }
}
