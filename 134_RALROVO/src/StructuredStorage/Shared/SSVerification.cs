/*
 * Checks database, table and column names and enum values for the structured storage, either
 * returning a bool with an error text or throwing StructuredStorageException. All three name kinds
 * share CheckName with a 30-character limit, and only table and column names may contain
 * underscores. AddValidators_SSColumns registers column rules with a validation context so request
 * types can validate column lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSVerification
    {
        /// <summary>
        /// Rules run in order and stop at the first failure: empty, too long, leading underscore,
        /// then each character. Only ASCII letters and digits pass, plus '_' when
        /// canContainUnderscope is true, and a leading '_' always fails. For "ab-c d", '-' and ' '
        /// are collected and each is listed once in the error.
        /// </summary>
        private static bool CheckName(string type, string name, int maxLength, bool canContainUnderscope, out string error)
        {
            error = null;
            if (String.IsNullOrEmpty(name))
            {
                error = $"The name '{name}' for a {type} cannot be empty.";
            }
            else if (name.Length > maxLength)
            {
                error = $"The length of name '{name}' for a {type} cannot be greater than {maxLength} characters.";
            }
            else if (name.StartsWith("_"))
            {
                if (canContainUnderscope)
                {
                    error = $"The name '{name}' for a {type} cannot starts with character '_'.";
                }
                else
                {
                    error = $"The name '{name}' contains unallowed characters '_' for a {type}.";
                }
            }
            else
            {
                // The set is created only when a bad character turns up, so a valid name allocates
                // nothing.
                HashSet<char> badCharacters = null;
                foreach (var c in name)
                {
                    bool isOk = ('a' <= c && c <= 'z') || ('A' <= c && c <= 'Z') || ('0' <= c && c <= '9') ||
                                (canContainUnderscope && c == '_');
                    if (!isOk)
                    {
                        badCharacters = badCharacters ?? new HashSet<char>();
                        badCharacters.Add(c);
                    }
                }

                if (badCharacters != null)
                {
                    var sb = new StringBuilder();
                    foreach (var c in badCharacters)
                    {
                        sb.Append(c);
                    }

                    error = $"The name '{name}' contains unallowed characters '{sb}' for a {type}.";
                }
            }

            return error == null;
        }

        public static bool CheckDatabaseName(string name, out string error)
        {
            return CheckName("database", name, 30, false, out error);
        }

        public static bool CheckTableName(string name, out string error)
        {
            return CheckName("table", name, 30, true, out error);
        }

        public static bool CheckColumnName(string name, out string error)
        {
            return CheckName("column", name, 30, true, out error);
        }

        /// <summary>
        /// Wraps the Check method for use inside expressions: the name comes back unchanged, or the
        /// same error text is thrown as StructuredStorageException.
        /// </summary>
        public static string ValidateDatabaseName(string name)
        {
            string error;
            if (CheckDatabaseName(name, out error))
            {
                return name;
            }

            throw new StructuredStorageException(error);
        }

        public static string ValidateTableName(string name)
        {
            string error;
            if (CheckTableName(name, out error))
            {
                return name;
            }

            throw new StructuredStorageException(error);
        }

        public static string ValidateColumnName(string name)
        {
            string error;
            if (CheckColumnName(name, out error))
            {
                return name;
            }

            throw new StructuredStorageException(error);
        }

        /// <summary>
        /// Enum.IsDefined rejects numbers cast into SSOrder that match no member; a valid value is
        /// returned unchanged so the call can be used inline.
        /// </summary>
        public static SSOrder ValidateOrder(SSOrder value)
        {
            if (Enum.IsDefined(typeof(SSOrder), value))
            {
                return value;
            }

            throw new StructuredStorageException("Value '{0}' is not valid {1} value.", value, typeof(SSOrder).Name);
        }

        public static SSColumnType ValidateColumnType(SSColumnType value)
        {
            if (Enum.IsDefined(typeof(SSColumnType), value))
            {
                return value;
            }

            throw new StructuredStorageException("Value '{0}' is not valid {1} value.", value, typeof(SSColumnType).Name);
        }

        /// <summary>
        /// An SSColumn must pass the column-name rule and have a defined type; an SSColumns list
        /// must not be empty and is then passed to ValidateList.
        /// </summary>
        public static void AddValidators_SSColumns(RalrovoValidationContext destCtx)
        {
            destCtx.RegisterValidator<SSColumn>(
                (subctx, o) =>
                {
                    string error;
                    bool isColumnNameBad = !CheckColumnName(o.Name, out error);
                    subctx.ValidateValue("name", isColumnNameBad, error);
                    bool isColumnTypeBad = !Enum.IsDefined(typeof(SSColumnType), o.Type);
                    subctx.ValidateValue("type", isColumnTypeBad, $"ColumnType '{o.Type}' is not defined.");
                });
            destCtx.RegisterValidator<SSColumns>(
                (subctx, o) =>
                {
                    subctx.ValidateValue("columns", o.Count == 0, "Columns array cannot be empty.");
                    subctx.ValidateList("columns", o, false, false);
                });
        }
    }
}
