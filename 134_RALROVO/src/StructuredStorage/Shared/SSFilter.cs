/*
 * Builds a tree of filter conditions for structured storage queries. Leaf nodes compare one column
 * with a typed value, and AND, OR and NOT nodes hold child filters. The static factories pick the
 * column type from the C# overload and keep the value both as an object and as a string from
 * SSColumn.ConvertValueToString. Json.NET serializes only the operator, children, column name,
 * type and string form, and Value rebuilds the object lazily after deserialization. CheckColumns
 * walks the tree against a column set and Validate checks each node's shape, while
 * RemoveUnappliedFilters prunes null children left by ApplyIf and drops junctions that end up
 * empty.
 */
using RALROVO.Core.Rest.Validation;
using RALROVO.StructuredStorage.Shared;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSFilter : IRalrovoValidatable
    {
        /// <summary>
        /// Marked for Json.NET to use when deserializing; it sets nothing, so the serialized
        /// members alone decide what the node is.
        /// </summary>
        [JsonConstructor]
        private SSFilter()
        {
        }
        /// <summary>
        /// Leaf constructor: columnType must describe the runtime type of value, because the string
        /// form is made from that pair, and children stay null as Validate requires for comparison
        /// operators.
        /// </summary>
        private SSFilter(SSFilterOperator _operator, string columnName, SSColumnType columnType, object value)
        {
            Operator = _operator;
            ColumnName = columnName;
            ColumnType = columnType;
            m_Value = value;
            m_ValueString = SSColumn.ConvertValueToString(columnType, value);
            m_ChildFilters = null;
        }
        /// <summary>
        /// Junction constructor: column name and value stay null, so Value returns null and
        /// Validate accepts the node. The array is kept without copying, so RemoveUnappliedFilters
        /// writes into the caller's array when it prunes.
        /// </summary>
        private SSFilter(SSFilterOperator _operator, SSFilter[] childFilters)
        {
            ColumnName = null;
            Operator = _operator;
            m_Value = null;
            m_ChildFilters = childFilters;
        }
        /// <summary>
        /// NOT wraps its single child in a one-element array, giving the Length of 1 that
        /// CheckColumns and Validate insist on; a null child becomes a null element, which
        /// RemoveUnappliedFilters later strips, dropping the NOT too.
        /// </summary>
        private SSFilter(SSFilterOperator _operator, SSFilter childFilter)
        {
            ColumnName = null;
            Operator = _operator;
            m_Value = null;
            m_ChildFilters = new SSFilter[] { childFilter };
        }

        [JsonProperty("op")]
        public readonly SSFilterOperator Operator;
        [JsonProperty("children")]
        private SSFilter[] m_ChildFilters;
        [JsonProperty("col")]
        public readonly string ColumnName;
        [JsonProperty("type")]
        public readonly SSColumnType ColumnType;
        /// <summary>
        /// The serialized form of the value, and the only one that survives a JSON round trip.
        /// </summary>
        [JsonProperty("val")]
        private string m_ValueString;
        /// <summary>
        /// Cached object form, filled by the leaf constructor, by the Value getter or by
        /// CheckColumns.
        /// </summary>
        [JsonIgnore]
        private object m_Value;


        [JsonIgnore]
        public SSFilter[] ChildFilters
        {
            get
            {
                return m_ChildFilters;
            }
        }

        [JsonIgnore]
        public object Value
        {
            get
            {
                // After deserialization only the string is set, so the first read converts it with
                // ColumnType and caches the result; a string that converts to null is converted
                // again on every read.
                if (m_Value == null && m_ValueString != null)
                {
                    m_Value = SSColumn.ConvertStringToValue(ColumnType, m_ValueString);
                }
                return m_Value;
            }
        }

       
        /// <summary>
        /// Returns null when condition is false so the filter can sit inside And or Or
        /// unconditionally; for example And(EQ("a", 1), ApplyIf(false, EQ("b", 2))) keeps only the
        /// first child once RemoveUnappliedFilters has run.
        /// </summary>
        public static SSFilter ApplyIf(bool condition, SSFilter filter) => condition ? filter : null;

        /// <summary>
        /// Called with no arguments, params gives an empty array, which CheckColumns and Validate
        /// reject unless RemoveUnappliedFilters removes the node first.
        /// </summary>
        public static SSFilter And(params SSFilter[] filters) => new SSFilter(SSFilterOperator.AND, filters);

        public static SSFilter Or(params SSFilter[] filters) => new SSFilter(SSFilterOperator.OR, filters);

        public static SSFilter Not(SSFilter filter) => new SSFilter(SSFilterOperator.NOT, filter);

        /// <summary>
        /// The overload fixes ColumnType: EQ("id", 5) is tagged Int32 while EQ("id", 5L) is tagged
        /// Int64, and CheckColumns later adapts the value to the real column type.
        /// </summary>
        public static SSFilter EQ(string column, int value) => new SSFilter(SSFilterOperator.EQ, column, SSColumnType.Int32, value);
        public static SSFilter EQ(string column, long value) => new SSFilter(SSFilterOperator.EQ, column, SSColumnType.Int64, value);
        public static SSFilter EQ(string column, string value) => new SSFilter(SSFilterOperator.EQ, column, SSColumnType.ShortString, value);
        public static SSFilter EQ(string column, bool value) => new SSFilter(SSFilterOperator.EQ, column, SSColumnType.Boolean, value);
        public static SSFilter EQ(string column, double value) => new SSFilter(SSFilterOperator.EQ, column, SSColumnType.Double, value);
        public static SSFilter EQ(string column, Guid value) => new SSFilter(SSFilterOperator.EQ, column, SSColumnType.Guid, value);
        public static SSFilter EQ(string column, DateTime value) => new SSFilter(SSFilterOperator.EQ, column, SSColumnType.DateTime, value);
        public static SSFilter EQ(string column, TimeSpan value) => new SSFilter(SSFilterOperator.EQ, column, SSColumnType.TimeSpan, value);

        public static SSFilter NQ(string column, int value) => new SSFilter(SSFilterOperator.NQ, column, SSColumnType.Int32, value);
        public static SSFilter NQ(string column, long value) => new SSFilter(SSFilterOperator.NQ, column, SSColumnType.Int64, value);
        public static SSFilter NQ(string column, string value) => new SSFilter(SSFilterOperator.NQ, column, SSColumnType.ShortString, value);
        public static SSFilter NQ(string column, bool value) => new SSFilter(SSFilterOperator.NQ, column, SSColumnType.Boolean, value);
        public static SSFilter NQ(string column, double value) => new SSFilter(SSFilterOperator.NQ, column, SSColumnType.Double, value);
        public static SSFilter NQ(string column, Guid value) => new SSFilter(SSFilterOperator.NQ, column, SSColumnType.Guid, value);
        public static SSFilter NQ(string column, DateTime value) => new SSFilter(SSFilterOperator.NQ, column, SSColumnType.DateTime, value);
        public static SSFilter NQ(string column, TimeSpan value) => new SSFilter(SSFilterOperator.NQ, column, SSColumnType.TimeSpan, value);

        /// <summary>
        /// The ordering operators GT, GTE, LT and LTE have no Guid overload, unlike EQ and NQ.
        /// </summary>
        public static SSFilter GT(string column, int value) => new SSFilter(SSFilterOperator.GT, column, SSColumnType.Int32, value);
        public static SSFilter GT(string column, long value) => new SSFilter(SSFilterOperator.GT, column, SSColumnType.Int64, value);
        public static SSFilter GT(string column, string value) => new SSFilter(SSFilterOperator.GT, column, SSColumnType.ShortString, value);
        public static SSFilter GT(string column, bool value) => new SSFilter(SSFilterOperator.GT, column, SSColumnType.Boolean, value);
        public static SSFilter GT(string column, double value) => new SSFilter(SSFilterOperator.GT, column, SSColumnType.Double, value);
        public static SSFilter GT(string column, DateTime value) => new SSFilter(SSFilterOperator.GT, column, SSColumnType.DateTime, value);
        public static SSFilter GT(string column, TimeSpan value) => new SSFilter(SSFilterOperator.GT, column, SSColumnType.TimeSpan, value);

        public static SSFilter GTE(string column, int value) => new SSFilter(SSFilterOperator.GTE, column, SSColumnType.Int32, value);
        public static SSFilter GTE(string column, long value) => new SSFilter(SSFilterOperator.GTE, column, SSColumnType.Int64, value);
        public static SSFilter GTE(string column, string value) => new SSFilter(SSFilterOperator.GTE, column, SSColumnType.ShortString, value);
        public static SSFilter GTE(string column, bool value) => new SSFilter(SSFilterOperator.GTE, column, SSColumnType.Boolean, value);
        public static SSFilter GTE(string column, double value) => new SSFilter(SSFilterOperator.GTE, column, SSColumnType.Double, value);
        public static SSFilter GTE(string column, DateTime value) => new SSFilter(SSFilterOperator.GTE, column, SSColumnType.DateTime, value);
        public static SSFilter GTE(string column, TimeSpan value) => new SSFilter(SSFilterOperator.GTE, column, SSColumnType.TimeSpan, value);

        public static SSFilter LT(string column, int value) => new SSFilter(SSFilterOperator.LT, column, SSColumnType.Int32, value);
        public static SSFilter LT(string column, long value) => new SSFilter(SSFilterOperator.LT, column, SSColumnType.Int64, value);
        public static SSFilter LT(string column, string value) => new SSFilter(SSFilterOperator.LT, column, SSColumnType.ShortString, value);
        public static SSFilter LT(string column, bool value) => new SSFilter(SSFilterOperator.LT, column, SSColumnType.Boolean, value);
        public static SSFilter LT(string column, double value) => new SSFilter(SSFilterOperator.LT, column, SSColumnType.Double, value);
        public static SSFilter LT(string column, DateTime value) => new SSFilter(SSFilterOperator.LT, column, SSColumnType.DateTime, value);
        public static SSFilter LT(string column, TimeSpan value) => new SSFilter(SSFilterOperator.LT, column, SSColumnType.TimeSpan, value);

        public static SSFilter LTE(string column, int value) => new SSFilter(SSFilterOperator.LTE, column, SSColumnType.Int32, value);
        public static SSFilter LTE(string column, long value) => new SSFilter(SSFilterOperator.LTE, column, SSColumnType.Int64, value);
        public static SSFilter LTE(string column, string value) => new SSFilter(SSFilterOperator.LTE, column, SSColumnType.ShortString, value);
        public static SSFilter LTE(string column, bool value) => new SSFilter(SSFilterOperator.LTE, column, SSColumnType.Boolean, value);
        public static SSFilter LTE(string column, double value) => new SSFilter(SSFilterOperator.LTE, column, SSColumnType.Double, value);
        public static SSFilter LTE(string column, DateTime value) => new SSFilter(SSFilterOperator.LTE, column, SSColumnType.DateTime, value);
        public static SSFilter LTE(string column, TimeSpan value) => new SSFilter(SSFilterOperator.LTE, column, SSColumnType.TimeSpan, value);

        /// <summary>
        /// Call before the filter is sent: it throws StructuredStorageException on the first bad
        /// node and replaces each leaf's cached value with the one fitted to its column.
        /// </summary>
        public void CheckColumns(SSColumns columns)
        {
            CheckColumns(this, columns);
        }
        private void CheckColumns(SSFilter filter, SSColumns columns)
        {
            // AND and OR need at least one child, and each child is checked recursively.
            if (filter.Operator == SSFilterOperator.AND || filter.Operator == SSFilterOperator.OR)
            {
                if (filter.ChildFilters != null && filter.ChildFilters.Length > 0)
                {
                    foreach (var childFilter in filter.ChildFilters)
                    {
                        CheckColumns(childFilter, columns);
                    }
                }
                else
                {
                    throw new StructuredStorageException("Filter for AND/OR operators must have at least one child filter.");
                }
            }
            else if (filter.Operator == SSFilterOperator.NOT)
            {
                if (filter.ChildFilters != null && filter.ChildFilters.Length == 1)
                {
                    CheckColumns(filter.ChildFilters[0], columns);
                }
                else
                {
                    throw new StructuredStorageException("Filter for NOT operator must have just one child filter.");
                }
            }
            else
            {
                // Every operator other than AND, OR and NOT is treated as a leaf and needs a known
                // column.
                if (!columns.TryGetValue(filter.ColumnName, out var column))
                {
                    throw new StructuredStorageException("Unknown column name '{0}' for filtering.", filter.ColumnName);
                }
                // Reading filter.Value first rebuilds the object from its string when the filter
                // came from JSON; FixValue then fits it to the column's declared type, with the
                // column's full name for error messages.
                filter.m_Value = SSColumn.FixValue("Filter", column.GetFullName(), column.Type, filter.Value);
            }
        }

        public void RegisterValidators(RalrovoValidationContext ctx) { /* Nothing to register here. */ }
        /// <summary>
        /// Each ValidateValue call takes a field name, a condition that is true when the field is
        /// invalid (as the negated Enum.IsDefined check shows), and the message to report.
        /// </summary>
        public void Validate(RalrovoValidationContext ctx)
        {
            // NOT counts as a junction here: it must also have no column and no value.
            bool opIsJunction = (Operator == SSFilterOperator.AND || Operator == SSFilterOperator.OR || Operator == SSFilterOperator.NOT);
            ctx.ValidateValue("op", !Enum.IsDefined(typeof(SSFilterOperator), Operator), $"Operator type '{Operator}' is not defined.");
            ctx.ValidateValue("col", opIsJunction && !String.IsNullOrEmpty(ColumnName), "Must be empty for given operator.");
            ctx.ValidateValue("col", !opIsJunction && String.IsNullOrEmpty(ColumnName), "Cannot be empty for given operator.");
            // Reading Value may convert m_ValueString, so a junction carrying a serialized value
            // is reported here.
            ctx.ValidateValue("val", opIsJunction && Value != null, "Expected empty value for given operator.");
            if (!opIsJunction)
            {
                // The column name rules are applied only to leaves, since junctions must have no
                // column name at all.
                bool colNameValid = SSVerification.CheckColumnName(ColumnName, out string colCheckMsg);
                ctx.ValidateValue("col", !colNameValid, colCheckMsg);
            }
            // Child filters:
            if (Operator == SSFilterOperator.NOT)
            {
                // Children are validated only when the count is right, so a wrong count gives one
                // error rather than a walk over a null or wrong-sized array.
                bool childrenInvalid = ChildFilters == null || ChildFilters.Length != 1;
                ctx.ValidateValue("children", childrenInvalid, "For given operator there must be just one child filter.");
                // Validate child filters:
                if (!childrenInvalid)
                {
                    ctx.ValidateList("children", ChildFilters, true, false);
                }
            }
            else if (Operator == SSFilterOperator.AND || Operator == SSFilterOperator.OR)
            {
                bool childrenInvalid = ChildFilters == null || ChildFilters.Length == 0;
                ctx.ValidateValue("children", childrenInvalid, "For given operator there must be one or more child filters.");
                // Validate child filters:
                if (!childrenInvalid)
                {
                    ctx.ValidateList("children", ChildFilters, true, false);
                }
            }
            else
            {
                // Leaves may have a null or empty child array, but any child makes them invalid.
                bool childrenInvalid = ChildFilters != null && ChildFilters.Length != 0;
                ctx.ValidateValue("children", childrenInvalid, "For given operator there must be no child filter.");
            }
        }

        /// <summary>
        /// Walks depth-first and takes the filter by ref so it can null the caller's variable or
        /// array slot. Example: And(Not(ApplyIf(false, x))) leaves the NOT with an empty array, so
        /// the NOT becomes null, the AND is then left empty and the whole filter becomes null.
        /// Leaves are never removed.
        /// </summary>
        internal static void RemoveUnappliedFilters(ref SSFilter filter)
        {
            if (filter == null)
                return;
            if (filter.m_ChildFilters != null)
            {
                for (int i = 0; i < filter.m_ChildFilters.Length; i++)
                {
                    RemoveUnappliedFilters(ref filter.m_ChildFilters[i]);
                }
                // A new array is built only when some child became null, so untouched nodes keep
                // their array.
                if (filter.ChildFilters.Any(f => f == null))
                {
                    filter.m_ChildFilters = filter.ChildFilters.Where(f => f != null).ToArray();
                }
            }
            bool opIsJunction = (filter.Operator == SSFilterOperator.AND || filter.Operator == SSFilterOperator.OR || filter.Operator == SSFilterOperator.NOT);
            bool childrenInvalid = filter.ChildFilters == null || filter.ChildFilters.Length == 0;
            if (opIsJunction && childrenInvalid)
            {
                filter = null; // remove filter
            }
        }
    }
}
