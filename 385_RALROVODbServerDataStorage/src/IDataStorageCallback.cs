namespace RALROVO.Db.Server.DataStorage
{
    using System;
    using System.Collections.Generic;

    using RALROVO.Db.Server.Shared;

    /// <summary>
    /// The result callback from an <see cref="IDataStorage"/> implementation
    /// </summary>
    /// <remarks>
    /// Every implementation should implement a different interface so the tester can have one class that reacts to it.<para />
    /// 
    /// Implementers of this interface are expected to be thread-safe.<para />
    /// </remarks>
    public interface IDataStorageCallback
    {
        #region public interface
        /// <summary>
        /// Called upon response to a <see cref="IDataStorage.ProcessData_ThreadSafe"/>
        /// </summary>
        /// <param name="callbackId">The ID given the request this is for.</param>
        /// <param name="values">Those values read from the given source; could be empty</param>
        /// <param name="moreDataAvailable">If true, there is more data available from the queried store; if <paramref name="error"/> is not 
        /// null, then this should be false.
        /// If the retrievl limit is hit, the user (e.g. the web service), will set this on its response.  Only one store can set it.</param>
        /// <param name="error">Any exception that was encountered while retrieving data (in which case <paramref name="values"/> will be null)</param>
        void GetDataResponse(String callbackId, IEnumerable<StoredValue> values, Boolean moreDataAvailable, Exception error);

        /// <summary>
        /// Called upon completion of a <see cref="IDataStorage.ProcessData_ThreadSafe"/> when you requested any particular data
        /// </summary>
        /// <param name="callbackId">The ID given the request this is for.</param>
        /// <param name="values">A map of variable name to the GetLimits response for it</param>
        /// <param name="error">Any exception that was encountered while retrieving data (in which case <paramref name="values"/> will be null)</param>
        void GetParticularDataResponse(String callbackId, Dictionary<String, IList<StoredValue>> values, Exception error);

        /// <summary>
        /// Called upon completion of a <see cref="IDataStorage.ProcessData_ThreadSafe"/> when you requested variable statistics
        /// </summary>
        /// <param name="callbackId">The ID given the request this is for.</param>
        /// <param name="values">Those values read from the given source; could be empty</param>
        /// <param name="error">If something went wrong with the operation (e.g. <paramref name="values"/> is null), what?  If null, probably something 
        /// storage software.</param>
        void GetVariableStatsResponse(String callbackId, IEnumerable<VariableStatistics> values, Exception error);
        #endregion
    } // end interface
} // end namespace
