namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Written from 419's trace of an unresolved metadata target (the class never came).
    /// </summary>
    public static class ObjectStringExtensions
    {
        /// <summary>The object's text; "null" for none (for traces of a value that may be missing).</summary>
        public static string ToStringSafe(this object value)
        {
            return value == null ? "null" : value.ToString();
        }
    }
}
