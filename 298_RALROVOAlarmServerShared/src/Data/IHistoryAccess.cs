using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Provides methods to access the alarm history.
    /// </summary>
    public interface IHistoryAccess
    {
        /// <summary>
        /// Inserts a new alarm record into the history.
        /// </summary>
        /// <param name="record">The new record.</param>
        /// <returns>An exception that occurred during the the operation or null if the operation succeeded.</returns>
        Exception Insert(AlarmRecord record);

        /// <summary>
        /// Inserts new alarm records into the history.
        /// </summary>
        /// <param name="records">The new records.</param>
        /// <returns>An exception that occurred during the the operation or null if the operation succeeded.</returns>
        Exception Insert(IEnumerable<AlarmRecord> records);

        /// <summary>
        /// Gets the alarm history of a single alarm point.
        /// The specified period is a half-open interval ('from' is inclusive and 'to' is
        /// exclusive).
        /// </summary>
        /// <param name="id">The ID of the alarm point.</param>
        /// <param name="from">The start of the time period.</param>
        /// <param name="to">The end of the time period.</param>
        /// <returns>The alarm history.</returns>
        [Obsolete()]
        IList<AlarmRecord> Get(string id, DateTime from, DateTime to);

        /// <summary>
        /// Gets the alarm history. The specified period is a half-open interval ('from' is
        /// inclusive and 'to' is exclusive).
        /// </summary>
        /// <param name="from">The start of the time period.</param>
        /// <param name="to">The end of the time period.</param>
        /// <returns>The alarm history.</returns>
        [Obsolete()]
        IList<AlarmRecord> Get(DateTime from, DateTime to);

        /// <summary>
        /// Gets the alarm history of multiple alarm points.
        /// The specified period is a half-open interval ('from' is inclusive and 'to' is exclusive).
        /// If the 'ids' array is either null or empty, no results will be returned.
        /// </summary>
        /// <param name="ids">The IDs of the alarm points.</param>
        /// <param name="from">The start of the time period.</param>
        /// <param name="to">The end of the time period.</param>
        /// <param name="offset">The offset of the first record returned.</param>
        /// <param name="count">The maximum number of records to be returned.</param>
        /// <param name="nextOffset">Recieves the new offset after the results or -1
        /// if there are no more results.</param>
        /// <returns>The alarm history.</returns>
        [Obsolete()]
        IList<AlarmRecord> Get(string[] ids, DateTime from, DateTime to, int offset, int count, out int nextOffset);

        /// <summary>
        /// Gets the alarm history of multiple alarm points.
        /// The specified period is a half-open interval ('from' is inclusive and 'to' is exclusive).
        /// If the 'ids' array is either null or empty, no results will be returned.
        /// </summary>
        /// <param name="ids">The IDs of the alarm points.</param>
        /// <param name="from">The start of the time period.</param>
        /// <param name="to">The end of the time period.</param>
        /// <param name="offset">The offset of the first record returned.</param>
        /// <param name="count">The maximum number of records to be returned.</param>
        /// <returns>The alarm history.</returns>
        Task<GetHistoryResult> GetAsync(string[] ids, DateTime from, DateTime to, int offset, int count);

        /// <summary>
        /// Reads the most recent values for the ids in the specified AlarmPointCollection.
        /// </summary>
        /// <param name="alarmPoints">The Alarm Point Collection.</param>
        void GetLastValues(AlarmPointCollection alarmPoints);

        /// <summary>
        /// Gets a value that indicates whether the history is initialized.
        /// </summary>
        bool Initialized { get; }
    }
}
