namespace RALROVO.Db.Server.DataStorage
{
    /// <summary>
    /// Operation to perform that especially matters to identifying its cost (for debugging)
    /// </summary>
    public enum WorkOperation
    {
        #region public interface
        /// <summary>
        /// Writing objects to the database
        /// </summary>
        InsertData,

        /// <summary>
        /// Requesting samples from the database
        /// </summary>
        GetData, 

        /// <summary>
        /// Getting particular samples (limits, nearest neighbours) from a time-line
        /// </summary>
        GetParticularData,

        /// <summary>
        /// Getting average statistics for a time-line
        /// </summary>
        GetVariableStats,

        /// <summary>
        /// Deleting a full variable from the system
        /// </summary>
        DeleteVariable,

        /// <summary>
        /// Deleting samples within a range
        /// </summary>
        DeleteData,

        /// <summary>
        /// Force a perma merge
        /// </summary>
        [System.Obsolete]
        ForcePermFilesMerge = 1000,

        // The names the file storage (425 FileDataStorage) reads the operations by.
        DeleteDataSelection = DeleteData,
        [System.Obsolete]
        ForceRealMerge = ForcePermFilesMerge
        #endregion
    }
}
