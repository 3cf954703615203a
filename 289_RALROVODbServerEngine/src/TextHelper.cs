/*
 * Builds short diagnostic strings from key lists and from multi-value records; both helpers are
 * static and stateless, and they differ in how they treat a null input.
 */
using RALROVO.Db.Server.Shared;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.Db.Server.Engine
{
    /// <summary>
    /// Helps to converts sets of information to text.
    /// </summary>
    internal static class TextHelper
    {
        internal static string JoinKeys(IEnumerable<KeyValuePair[]> keyList)
        {
            if (keyList != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair[] keys in keyList)
                {
                    // Each key array becomes one parenthesised group with a leading space, so two
                    // arrays of one key each give text like " (a) (b)", with each element written
                    // through its own ToString.
                    sb.Append(" (");
                    for (int i = 0; i < keys.Length; i++)
                    {
                        sb.Append(keys[i]);
                    }
                    sb.Append(")");
                }
                return sb.ToString();
            }

            // A null list yields null rather than an empty string, so callers must handle both
            // results.
            return null;
        }

        internal static string FormatValuesCount(IEnumerable<MultipleValueRecord> records)
        {
            StringBuilder sb = new StringBuilder("Returned values: ");
            if (records != null)
            {
                foreach (MultipleValueRecord rec in records)
                {
                    // Every count is followed by ", ", so the text keeps a trailing separator:
                    // records holding 2 and 5 values give "Returned values: 2, 5, ".
                    sb.AppendFormat("{0}, ", rec.Values.Count);
                }
            }
            else
            {
                // A null sequence is reported in the text instead of throwing, while an empty one
                // leaves only the prefix.
                sb.Append("null");
            }

            return sb.ToString();
        }
    }
}
