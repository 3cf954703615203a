namespace RALROVO.Db.Server.DataStorage
{
    using System;
    using System.Collections.Generic;

    using RALROVO.Core.ServerMonitor.Core;

    /// <summary>
    /// Interface for persistent data storage.
    /// </summary>
    /// <remarks>
    /// Any implementation is NOT thread-safe (type safe).<para />
    /// 
    /// General Design Notes:
    ///  
    /// The time-lines work like this:
    /// 
    /// For DISCRETE time-lines (think integers, doubles, timestamp):
    ///  
    /// Each time you store say 5:12:15 with value 23 (or 5:12:15.2, whatever precision you store)
    /// You can only have one discrete value per timestamp; the next time you store a value at the same
    /// timestamp, the updated value will replace the old value.
    ///  
    /// The time-line holds an ordered set of Timestamp:ValueAtThatTimestamp.
    ///  
    /// Now you deliver the request discussed above:
    /// “give me N values since time T”
    /// Get the ordered set between time T and the edge (either the right or left edge depending on your direction),
    /// sort it by timestamp, and pick off the first N records.
    ///  
    /// Each time you add a value to a time-line, find and remove any values greater than the old maximum timestamp for 
    /// that time-line.  The greater than handles the case where a request was skipped and the data misplaced during 
    /// shutdown. This way we always know that new values don’t conflict or overlap with old values.  It also means you
    /// have to reprocess any aggregation after the update (anything for timestamps greater than your new point).
    ///  
    /// So, for example, you can store the highest value you encounter in a minute for existing graphs:
    /// <code>
    ///     00:00:00 - 10
    ///     00:00:01 - 15
    ///     00:00:02 - 35 
    ///     00:00:03 - 19
    ///     00:00:04 - 01
    /// </code>
    /// would store
    ///  
    /// <code>
    ///     00:00:00 - 35
    /// </code>
    ///  
    /// For COMPACT time-lines, think ranges (start and end;  see compact in Historian:  Values are constant over a range) 
    /// Here you store a value for a timestamp range per value.
    ///  
    /// The time-line holds ordered start and end timestamps.
    ///  
    /// Each time you add a value, find and remove (or clip, add, and leave?) any values greater or equal to the values 
    /// minimum timestamp.  This way your data set remains mathematically clean.
    ///  
    /// Similarly, when you add a value find and remove (or clip, add, and leave?) any values whose end timestamp 
    /// (exclusive probably) is between your minimum timestamp and end timestamp.  This way your data set represents 
    /// 1-to-1 mappings of what you get when you ask for a range.
    ///  
    /// For example (where => is exclusive and =< is inclusive):
    /// <code>
    ///     00:00:00 => 00:00:01 = 35 &lt;- replaced with 00:00:01 =&lt; 00:00:02 = 35 and 00:00:02 => 00:00:03 = 35?
    ///     00:00:01 => 00:00:02 = 35 &lt;- replaced with blank?
    /// </code>
    /// Would be replaced with (inclusive, exclusive, value):
    /// <code>
    ///     00:00:01 exclusive to 00:00:02 inclusive = 35 or [00:00:01, 00:00:02) = 35 (interval notation, can be confusing if you don't 
    ///         know math conventions)
    /// </code>
    /// </remarks>
    public interface IDataStorage
    {
        #region Events

        /// <summary>
        /// Kick off any cyclic or maintenance functions (updating server monitoring data)
        /// </summary>
        /// <param name="utcNow">The time of the kick.</param>
        /// <param name="serverMonitoringValues">
        /// Values that the server monitoring maintains (like a cache), and passes here for this object to update.
        /// </param>
        void MaintenanceKick(DateTime utcNow, ValuesStore serverMonitoringValues);

        #endregion

        #region public interface

        /// <summary>
        /// Process some requests for this datastorage
        /// </summary>
        /// <param name="workItems">The operations to perform</param>
        /// <param name="callback">The object to hold to call with the outcome of the operations.  
        /// Note:  it is not guaranteed to be called in any order, with an item for <paramref name="workItems" />; 
        /// however, the responses should each also contain the original callback ID.</param>
        void ProcessData_ThreadSafe(IEnumerable<WorkItem> workItems, IDataStorageCallback callback);

        /// <summary>
        /// Cleanly shut this data storage down
        /// </summary>
        void Shutdown();
        #endregion
    } // end interface
} // end namespace
