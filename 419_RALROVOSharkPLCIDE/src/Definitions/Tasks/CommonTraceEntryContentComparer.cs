using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// (written from its caller, the results console's ResultsView): trace entry contents
    /// compared by value, so another instance with the same content (item, sub-items, category,
    /// message, file, line, column and code) counts as the same.
    /// </summary>
    public sealed class CommonTraceEntryContentComparer : IEqualityComparer<CommonTraceEntryContent>
    {
        public static readonly CommonTraceEntryContentComparer Current = new CommonTraceEntryContentComparer();

        public bool Equals(CommonTraceEntryContent x, CommonTraceEntryContent y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return Equals(x.Item, y.Item)
                && (x.SubItems ?? new object[0]).SequenceEqual(y.SubItems ?? new object[0])
                && x.Category == y.Category
                && x.Message == y.Message
                && (x.File == null ? null : x.File.FullName) == (y.File == null ? null : y.File.FullName)
                && x.Line == y.Line
                && x.Column == y.Column
                && x.Code == y.Code;
        }

        public int GetHashCode(CommonTraceEntryContent obj)
        {
            if (obj == null)
                return 0;
            unchecked
            {
                int hash = obj.Item == null ? 0 : obj.Item.GetHashCode();
                hash = hash * 31 + (obj.Message == null ? 0 : obj.Message.GetHashCode());
                hash = hash * 31 + obj.Line;
                hash = hash * 31 + obj.Code;
                return hash;
            }
        }
    }
}
