/*
 * Builds trees of filter conditions for structured-storage queries. Leaf nodes compare one named
 * column with a typed value, and AND, OR and NOT nodes hold child filters. Each leaf keeps two
 * forms of its value: a string form, which JSON writes under "val", and an object form that is
 * converted lazily for use in code. Callers build a tree with the static factories, may prune
 * branches that ApplyIf turned into null with RemoveUnappliedFilters, and then call CheckColumns
 * against a column set, which throws on unknown columns and rewrites each leaf's value. Validate
 * does not throw; it reports structural problems into a validation context.
 */
using System;
using System.Linq;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSFilter : RALROVO.Core2.Rest.Validation.IRalrovoValidatable
    {
        [Newtonsoft.Json.JsonProperty("op")]
        public readonly SSFilterOperator Operator;

        /// <summary>
        /// Null for leaf filters, one element for a filter built by Not, and any number for And or
        /// Or. The field is private but serialized, so a deserialized filter can hold any count;
        /// CheckColumns and Validate enforce the counts.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("children")]
        SSFilter[] m_ChildFilters;

        [Newtonsoft.Json.JsonProperty("col")]
        public readonly string ColumnName;

        [Newtonsoft.Json.JsonProperty("type")]
        public readonly SSColumnType ColumnType;

        /// <summary>
        /// Serialized form of the leaf value. It is set by the leaf constructor through
        /// ConvertValueToString or filled from JSON, and group nodes normally leave it null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("val")]
        string m_ValueString;

        /// <summary>
        /// Cache of the typed value. It is not serialized, so after deserialization it starts null
        /// and Value fills it on first read; CheckColumns later overwrites it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        object m_Value;

        [Newtonsoft.Json.JsonIgnore]
        public SSFilter[] ChildFilters
        {
            get { return m_ChildFilters; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public object Value
        {
            get
            {
                // Conversion runs only while the cache is empty. A filter whose string form is
                // null keeps returning null and never converts.
                if (m_Value == null && m_ValueString != null)
                {
                    m_Value = SSColumn.ConvertStringToValue(ColumnType, m_ValueString);
                }

                return m_Value;
            }
        }

        /// <summary>
        /// Lets Newtonsoft.Json create an empty instance and then fill the attributed fields from
        /// the JSON properties.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        SSFilter() { }

        /// <summary>
        /// Leaf constructor. It stores both the typed value and its string form, so serialization
        /// needs no later conversion.
        /// </summary>
        SSFilter(SSFilterOperator _operator, string columnName, SSColumnType columnType, object value)
        {
            this.Operator = _operator;
            this.ColumnName = columnName;
            this.ColumnType = columnType;
            this.m_Value = value;
            this.m_ValueString = SSColumn.ConvertValueToString(columnType, value);
            this.m_ChildFilters = null;
        }

        /// <summary>
        /// Group constructor. ColumnType stays at its default and m_ValueString stays null. The
        /// array is kept as passed, so RemoveUnappliedFilters, which writes into its slots, also
        /// changes a caller's array that was passed explicitly.
        /// </summary>
        SSFilter(SSFilterOperator _operator, SSFilter[] childFilters)
        {
            this.ColumnName = null;
            this.Operator = _operator;
            this.m_Value = null;
            this.m_ChildFilters = childFilters;
        }

        SSFilter(SSFilterOperator _operator, SSFilter childFilter)
        {
            this.ColumnName = null;
            this.Operator = _operator;
            this.m_Value = null;
            this.m_ChildFilters = new SSFilter[] { childFilter };
        }

        /// <summary>
        /// Returns null when the condition is false. And, Or and Not accept such nulls as children,
        /// and RemoveUnappliedFilters drops them later. For example, And(EQ("a",1), ApplyIf(false,
        /// EQ("b",2))) is left with one child after pruning.
        /// </summary>
        public static SSFilter ApplyIf(bool condition, SSFilter filter)
        {
            return condition ? filter : null;
        }

        /// <summary>
        /// Calling And with no arguments gives an empty children array. CheckColumns rejects that
        /// array, and RemoveUnappliedFilters turns the node into null.
        /// </summary>
        public static SSFilter And(params SSFilter[] filters)
        {
            return new SSFilter(SSFilterOperator.AND, filters);
        }

        public static SSFilter Or(params SSFilter[] filters)
        {
            return new SSFilter(SSFilterOperator.OR, filters);
        }

        /// <summary>
        /// The single child may be null, for example one that came from ApplyIf. Pruning then
        /// removes this NOT node entirely.
        /// </summary>
        public static SSFilter Not(SSFilter filter)
        {
            return new SSFilter(SSFilterOperator.NOT, filter);
        }

        public static SSFilter EQ(string column, int value)
        {
            return new SSFilter(SSFilterOperator.EQ, column, SSColumnType.Int32, value);
        }

        public static SSFilter EQ(string column, long value)
        {
            return new SSFilter(SSFilterOperator.EQ, column, SSColumnType.Int64, value);
        }

        /// <summary>
        /// A string value is always typed as ShortString, whatever the target column's type is.
        /// </summary>
        public static SSFilter EQ(string column, string value)
        {
            return new SSFilter(SSFilterOperator.EQ, column, SSColumnType.ShortString, value);
        }

        public static SSFilter EQ(string column, bool value)
        {
            return new SSFilter(SSFilterOperator.EQ, column, SSColumnType.Boolean, value);
        }

        public static SSFilter EQ(string column, double value)
        {
            return new SSFilter(SSFilterOperator.EQ, column, SSColumnType.Double, value);
        }

        public static SSFilter EQ(string column, Guid value)
        {
            return new SSFilter(SSFilterOperator.EQ, column, SSColumnType.Guid, value);
        }

        public static SSFilter EQ(string column, DateTime value)
        {
            return new SSFilter(SSFilterOperator.EQ, column, SSColumnType.DateTime, value);
        }

        public static SSFilter EQ(string column, TimeSpan value)
        {
            return new SSFilter(SSFilterOperator.EQ, column, SSColumnType.TimeSpan, value);
        }

        public static SSFilter NQ(string column, int value)
        {
            return new SSFilter(SSFilterOperator.NQ, column, SSColumnType.Int32, value);
        }

        public static SSFilter NQ(string column, long value)
        {
            return new SSFilter(SSFilterOperator.NQ, column, SSColumnType.Int64, value);
        }

        public static SSFilter NQ(string column, string value)
        {
            return new SSFilter(SSFilterOperator.NQ, column, SSColumnType.ShortString, value);
        }

        public static SSFilter NQ(string column, bool value)
        {
            return new SSFilter(SSFilterOperator.NQ, column, SSColumnType.Boolean, value);
        }

        public static SSFilter NQ(string column, double value)
        {
            return new SSFilter(SSFilterOperator.NQ, column, SSColumnType.Double, value);
        }

        public static SSFilter NQ(string column, Guid value)
        {
            return new SSFilter(SSFilterOperator.NQ, column, SSColumnType.Guid, value);
        }

        public static SSFilter NQ(string column, DateTime value)
        {
            return new SSFilter(SSFilterOperator.NQ, column, SSColumnType.DateTime, value);
        }

        public static SSFilter NQ(string column, TimeSpan value)
        {
            return new SSFilter(SSFilterOperator.NQ, column, SSColumnType.TimeSpan, value);
        }

        /// <summary>
        /// Unlike EQ and NQ, the ordering factories (GT, GTE, LT, LTE) have no Guid overload.
        /// </summary>
        public static SSFilter GT(string column, int value)
        {
            return new SSFilter(SSFilterOperator.GT, column, SSColumnType.Int32, value);
        }

        public static SSFilter GT(string column, long value)
        {
            return new SSFilter(SSFilterOperator.GT, column, SSColumnType.Int64, value);
        }

        public static SSFilter GT(string column, string value)
        {
            return new SSFilter(SSFilterOperator.GT, column, SSColumnType.ShortString, value);
        }

        public static SSFilter GT(string column, bool value)
        {
            return new SSFilter(SSFilterOperator.GT, column, SSColumnType.Boolean, value);
        }

        public static SSFilter GT(string column, double value)
        {
            return new SSFilter(SSFilterOperator.GT, column, SSColumnType.Double, value);
        }

        public static SSFilter GT(string column, DateTime value)
        {
            return new SSFilter(SSFilterOperator.GT, column, SSColumnType.DateTime, value);
        }

        public static SSFilter GT(string column, TimeSpan value)
        {
            return new SSFilter(SSFilterOperator.GT, column, SSColumnType.TimeSpan, value);
        }

        public static SSFilter GTE(string column, int value)
        {
            return new SSFilter(SSFilterOperator.GTE, column, SSColumnType.Int32, value);
        }

        public static SSFilter GTE(string column, long value)
        {
            return new SSFilter(SSFilterOperator.GTE, column, SSColumnType.Int64, value);
        }

        public static SSFilter GTE(string column, string value)
        {
            return new SSFilter(SSFilterOperator.GTE, column, SSColumnType.ShortString, value);
        }

        public static SSFilter GTE(string column, bool value)
        {
            return new SSFilter(SSFilterOperator.GTE, column, SSColumnType.Boolean, value);
        }

        public static SSFilter GTE(string column, double value)
        {
            return new SSFilter(SSFilterOperator.GTE, column, SSColumnType.Double, value);
        }

        public static SSFilter GTE(string column, DateTime value)
        {
            return new SSFilter(SSFilterOperator.GTE, column, SSColumnType.DateTime, value);
        }

        public static SSFilter GTE(string column, TimeSpan value)
        {
            return new SSFilter(SSFilterOperator.GTE, column, SSColumnType.TimeSpan, value);
        }

        public static SSFilter LT(string column, int value)
        {
            return new SSFilter(SSFilterOperator.LT, column, SSColumnType.Int32, value);
        }

        public static SSFilter LT(string column, long value)
        {
            return new SSFilter(SSFilterOperator.LT, column, SSColumnType.Int64, value);
        }

        public static SSFilter LT(string column, string value)
        {
            return new SSFilter(SSFilterOperator.LT, column, SSColumnType.ShortString, value);
        }

        public static SSFilter LT(string column, bool value)
        {
            return new SSFilter(SSFilterOperator.LT, column, SSColumnType.Boolean, value);
        }

        public static SSFilter LT(string column, double value)
        {
            return new SSFilter(SSFilterOperator.LT, column, SSColumnType.Double, value);
        }

        public static SSFilter LT(string column, DateTime value)
        {
            return new SSFilter(SSFilterOperator.LT, column, SSColumnType.DateTime, value);
        }

        public static SSFilter LT(string column, TimeSpan value)
        {
            return new SSFilter(SSFilterOperator.LT, column, SSColumnType.TimeSpan, value);
        }

        public static SSFilter LTE(string column, int value)
        {
            return new SSFilter(SSFilterOperator.LTE, column, SSColumnType.Int32, value);
        }

        public static SSFilter LTE(string column, long value)
        {
            return new SSFilter(SSFilterOperator.LTE, column, SSColumnType.Int64, value);
        }

        public static SSFilter LTE(string column, string value)
        {
            return new SSFilter(SSFilterOperator.LTE, column, SSColumnType.ShortString, value);
        }

        public static SSFilter LTE(string column, bool value)
        {
            return new SSFilter(SSFilterOperator.LTE, column, SSColumnType.Boolean, value);
        }

        public static SSFilter LTE(string column, double value)
        {
            return new SSFilter(SSFilterOperator.LTE, column, SSColumnType.Double, value);
        }

        public static SSFilter LTE(string column, DateTime value)
        {
            return new SSFilter(SSFilterOperator.LTE, column, SSColumnType.DateTime, value);
        }

        public static SSFilter LTE(string column, TimeSpan value)
        {
            return new SSFilter(SSFilterOperator.LTE, column, SSColumnType.TimeSpan, value);
        }

        /// <summary>
        /// Walks the whole tree from this node and changes leaf values in place. It throws a
        /// StructuredStorageException at the first problem, so leaves visited before that point
        /// have already been rewritten.
        /// </summary>
        public void CheckColumns(SSColumns columns)
        {
            CheckColumns(this, columns);
        }

        /// <summary>
        /// Any operator other than AND, OR or NOT is treated as a leaf comparison that needs a
        /// column.
        /// </summary>
        void CheckColumns(SSFilter filter, SSColumns columns)
        {
            if (filter.Operator == SSFilterOperator.AND || filter.Operator == SSFilterOperator.OR)
            {
                if (filter.ChildFilters == null || filter.ChildFilters.Length == 0)
                {
                    throw new StructuredStorageException("Filter for AND/OR operators must have at least one child filter.");
                }
                foreach (var childFilter in filter.ChildFilters)
                {
                    CheckColumns(childFilter, columns);
                }
            }
            else if (filter.Operator == SSFilterOperator.NOT)
            {
                // A NOT node needs exactly one child, which also rules out a null array.
                if (filter.ChildFilters == null || filter.ChildFilters.Length != 1)
                {
                    throw new StructuredStorageException("Filter for NOT operator must have just one child filter.");
                }
                CheckColumns(filter.ChildFilters[0], columns);
            }
            else
            {
                SSColumn column;
                // The lookup uses ColumnName as stored. The rules for matching names are those of
                // SSColumns.TryGetValue.
                if (!columns.TryGetValue(filter.ColumnName, out column))
                {
                    throw new StructuredStorageException("Unknown column name '{0}' for filtering.", filter.ColumnName);
                }
                // Reading Value may first convert m_ValueString for a deserialized filter. The
                // result of FixValue replaces the cache, so later Value reads return it, while
                // m_ValueString keeps its original text. column.GetFullName is passed as a method
                // group, not called here.
                filter.m_Value = SSColumn.FixValue("Filter", column.GetFullName, column.Type, filter.Value);
            }
        }

        /// <summary>
        /// Registers nothing; every check for this type is in Validate.
        /// </summary>
        public void RegisterValidators(RALROVO.Core2.Rest.Validation.RalrovoValidationContext ctx)
        {
        }

        /// <summary>
        /// Each ValidateValue call passes a condition that is true when the field is invalid,
        /// together with the message for that field. Problems are collected rather than thrown, so
        /// several can be reported for one filter.
        /// </summary>
        public void Validate(RALROVO.Core2.Rest.Validation.RalrovoValidationContext ctx)
        {
            var isWholeFilter = (
                    Operator == SSFilterOperator.AND ||
                    Operator == SSFilterOperator.OR ||
                    Operator == SSFilterOperator.NOT
                    );

            ctx.ValidateValue("op",
                !System.Enum.IsDefined(typeof(SSFilterOperator), Operator),
                $"Operator type '{Operator}' is not defined.");

            ctx.ValidateValue("col",
                isWholeFilter && !string.IsNullOrEmpty(ColumnName),
                "Must be empty for given operator.");

            ctx.ValidateValue("col",
                !isWholeFilter && string.IsNullOrEmpty(ColumnName),
                "Cannot be empty for given operator.");

            // Reading Value can trigger conversion of the string form. A group node only fails
            // this check if its JSON supplied a "val".
            ctx.ValidateValue("val",
                isWholeFilter && Value != null,
                "Expected empty value for given operator.");

            // Only leaves have their column name checked against SSVerification's naming rules,
            // and reason1 carries the message it returns.
            if (!isWholeFilter)
            {
                string reason1;
                bool valid1 = SSVerification.CheckColumnName(ColumnName, out reason1);

                ctx.ValidateValue("col",
                    !valid1,
                    reason1);
            }

            if (Operator == SSFilterOperator.NOT)
            {
                var childFiltersOK = (ChildFilters != null && ChildFilters.Length == 1);

                ctx.ValidateValue("children",
                    !childFiltersOK,
                    "For given operator there must be just one child filter.");

                if (childFiltersOK)
                {
                    // Children are validated only when the count is right, which avoids walking a
                    // null array.
                    ctx.ValidateList("children", ChildFilters, true);
                }
            }
            else if (Operator == SSFilterOperator.AND || Operator == SSFilterOperator.OR)
            {
                var childFiltersOK = (ChildFilters != null && ChildFilters.Length > 0);

                ctx.ValidateValue("children",
                    !childFiltersOK,
                    "For given operator there must be one or more child filters.");

                if (childFiltersOK)
                {
                    ctx.ValidateList("children", ChildFilters, true);
                }
            }
            else
            {
                // For a leaf, a null array and an empty array both pass; only a non-empty one is
                // reported.
                var childFiltersNotOK = (ChildFilters != null && ChildFilters.Length != 0);

                ctx.ValidateValue("children",
                    childFiltersNotOK,
                    "For given operator there must be no child filter.");
            }
        }

        /// <summary>
        /// Prunes the tree post-order: children are cleaned first, so groups that become empty
        /// disappear from the bottom up. The ref parameter lets it null out the caller's variable
        /// or an array slot. For example, Or(Not(null), null): the NOT loses its null child and
        /// becomes null, then the Or has no children left and also becomes null.
        /// </summary>
        internal static void RemoveUnappliedFilters(ref SSFilter filter)
        {
            if (filter == null) { return; }

            if (filter.m_ChildFilters != null)
            {
                for (int i = 0; i < filter.m_ChildFilters.Length; i++)
                {
                    // Passing the array element by ref writes the pruned result straight back into
                    // that slot.
                    RemoveUnappliedFilters(ref filter.m_ChildFilters[i]);
                }

                // A new array is built only if some slot is null; otherwise the same array
                // instance is kept.
                if (filter.ChildFilters.Any(f => f == null))
                {
                    filter.m_ChildFilters = filter.ChildFilters.Where(f => f != null).ToArray();
                }
            }

            var isWholeFilter = (
                    filter.Operator == SSFilterOperator.AND ||
                    filter.Operator == SSFilterOperator.OR ||
                    filter.Operator == SSFilterOperator.NOT
                    );
            var isFilterEmpty = (
                    filter.ChildFilters == null || filter.ChildFilters.Length == 0
                    );

            // Leaves are never removed here. A group is removed only when it has no children left,
            // so a NOT with several children survives.
            if (isWholeFilter && isFilterEmpty)
            {
                filter = null;
                return;
            }
        }
    }
}
