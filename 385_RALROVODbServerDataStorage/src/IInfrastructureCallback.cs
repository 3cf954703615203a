namespace RALROVO.Db.Server.DataStorage
{
    /// <summary>
    /// Allows infrastructure to communicate with the core shared functionality and threads.
    /// </summary>
    public interface IInfrastructureCallback
    {
        /// <summary>
        /// Catch all to see if the specified time-line has previously been seen (in buffer, cache, or backfill)
        /// </summary>
        bool TimeLineIdExists(string timeLineId);
    }
}
