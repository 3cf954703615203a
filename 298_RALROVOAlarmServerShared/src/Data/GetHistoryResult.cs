using System.Collections.Generic;

namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// The result type of Alarm History Service's GetHistory method.
    /// </summary>
    public struct GetHistoryResult
    {
        /// <summary>
        /// Gets/sets the alarm history.
        /// </summary>
        public IList<AlarmRecord> History;

        /// <summary>
        /// Gets/sets the offset of the first record of the next page of the query.
        /// </summary>
        public int NextOffset;
    }
}
