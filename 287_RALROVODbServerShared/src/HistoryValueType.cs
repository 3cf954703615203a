using System;

namespace RALROVO.Db.Server.Shared
{
    /// <summary>
    /// Identifies the value type for a specific variable
    /// </summary>
    public enum HistoryValueType
    {
        /// <summary>
        /// Value type corresponds to double or double[]
        /// </summary>
        Double,
        /// <summary>
        /// Value type corresponds to BLOB
        /// </summary>
        Blob,
        /// <summary>
        /// Value type corresponds to string
        /// </summary>
        String,
        /// <summary>
        /// Value type corresponds to long
        /// </summary>
        Int64,
        /// <summary>
        /// Value type not yet defined
        /// </summary>
        NotDefined,
        /// <summary>
        /// These members follow NotDefined, so appending further types keeps the existing numeric
        /// values stable.
        /// </summary>
        ISODateTime,
        Boolean
    }
}
