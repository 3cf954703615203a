/*
 * Defines the naming rules for databases, tables and columns, each name at most 30 characters.
 * Check* methods return a bool and a message, while Validate* methods return the input unchanged
 * or throw StructuredStorageException. Two further methods reject enum values that are not named
 * members. AddValidators_SSColumns registers the column rules that SelectInput and UpdateInput
 * use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.StructuredStorage.Shared
{

    public class SSVerification
    {

        /// <summary>
        /// Applies the rules in a fixed order and reports only the first that fails: empty, longer
        /// than maxLength, leading underscore, then bad characters. A leading "_" always fails, but
        /// the message differs. For "_temp", a table gets "cannot starts with", while a database
        /// gets "unallowed characters". Names may start with a digit, such as "1abc".
        /// </summary>
        private static bool CheckName(string type, string name, int maxLength, bool canContainUnderscope, out string error) {
            error = null;
            if (string.IsNullOrEmpty(name)) {
                error = $"The name '{name}' for a {type} cannot be empty.";
            } else if (name.Length > maxLength) {
                error = $"The length of name '{name}' for a {type} cannot be greater than {maxLength} characters.";
            } else if (name.StartsWith("_")) {
                if (canContainUnderscope) {
                    error = $"The name '{name}' for a {type} cannot starts with character '_'.";
                } else {
                    error = $"The name '{name}' contains unallowed characters '_' for a {type}.";
                }
            } else {
                HashSet<char> invalidCharacters = null;
                foreach (char c in name) {
                    // IsLetter combined with c < 128 admits only A–Z and a–z, so a letter such as
                    // 'é' is rejected.
                    if (!((Char.IsLetter(c) && c < 128) || (c >= '0' && c <= '9') || (canContainUnderscope && c == '_'))) {
                        if (invalidCharacters == null) {
                            invalidCharacters = new HashSet<char>();
                        }
                        // The set records each bad character once, so "a--b" reports '-' a single
                        // time.
                        invalidCharacters.Add(c);
                    }
                }
                if (invalidCharacters != null) {
                    StringBuilder sb = new StringBuilder();
                    foreach (char c in invalidCharacters) {
                        sb.Append(c);
                    }
                    error = $"The name '{name}' contains unallowed characters '{sb}' for a {type}.";
                }
            }
            return error == null;
        }

        /// <summary>
        /// Database names may not contain '_' anywhere, while table and column names may, just not
        /// at the start.
        /// </summary>
        public static bool CheckDatabaseName(string name, out string error) {
            return CheckName("database", name, 30, false, out error);
        }

        public static bool CheckTableName(string name, out string error) {
            return CheckName("table", name, 30, true, out error);
        }

        public static bool CheckColumnName(string name, out string error) {
            return CheckName("column", name, 30, true, out error);
        }

        /// <summary>
        /// Returning the name lets callers validate inline, for example in an assignment.
        /// </summary>
        public static string ValidateDatabaseName(string name) {
            if (CheckDatabaseName(name, out string error))
                return name;
            throw new StructuredStorageException(error);
        }

        public static string ValidateTableName(string name) {
            if (CheckTableName(name, out string error))
                return name;
            throw new StructuredStorageException(error);
        }

        public static string ValidateColumnName(string name) {
            if (CheckColumnName(name, out string error))
                return name;
            throw new StructuredStorageException(error);
        }

        /// <summary>
        /// Enum.IsDefined accepts only named members, so a numeric cast of an unnamed value throws.
        /// </summary>
        public static SSOrder ValidateOrder(SSOrder value) {
            if (Enum.IsDefined(typeof(SSOrder), value))
                return value;
            throw new StructuredStorageException("Value '{0}' is not valid {1} value.", value, typeof(SSOrder).Name);
        }

        public static SSColumnType ValidateColumnType(SSColumnType value) {
            if (Enum.IsDefined(typeof(SSColumnType), value))
                return value;
            throw new StructuredStorageException("Value '{0}' is not valid {1} value.", value, typeof(SSColumnType).Name);
        }

        /// <summary>
        /// Registers a name and defined-type check for each SSColumn, and requires a non-empty
        /// SSColumns collection whose entries are then validated one by one.
        /// </summary>
        public static void AddValidators_SSColumns(RalrovoValidationContext destCtx) {
            destCtx.RegisterValidator<SSColumn>((subctx, o) => {
                {
                    bool invalid = !CheckColumnName(o.Name, out string error);
                    subctx.ValidateValue("name", invalid, error);
                }
                {
                    bool invalid = !Enum.IsDefined(typeof(SSColumnType), o.Type);
                    subctx.ValidateValue("type", invalid, $"ColumnType '{o.Type}' is not defined.");
                }
            });
            destCtx.RegisterValidator<SSColumns>((subctx, o) => {
                subctx.ValidateValue("columns", o.Count == 0, $"Columns array cannot be empty.");
                subctx.ValidateList("columns", o, false);
            });
        }

    }

}
