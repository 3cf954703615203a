/*
 * Orders cached variables by the string value of their ids, using culture-sensitive
 * string.Compare.
 */
namespace RALROVO.Db.Server.Infrastructure.Variables {
    public class CachedVariableIdComparer : System.Collections.Generic.IComparer<CachedVariable> {
        /// <summary>
        /// Shared instance, usable anywhere since the comparer holds no state.
        /// </summary>
        public static readonly CachedVariableIdComparer Default = new CachedVariableIdComparer();

        public int Compare(CachedVariable x, CachedVariable y) {
            return string.Compare(x.Id.Value, y.Id.Value);
        }
    }
}
