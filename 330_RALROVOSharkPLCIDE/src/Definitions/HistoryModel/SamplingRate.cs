namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    /// <summary>
    /// The numeric values may be persisted, so they should be kept stable.
    /// </summary>
    public enum SamplingRate
    {
        /// <summary>
        ///  As fast as possible
        /// </summary>
        AsFastAsPossible = 0,
        /// <summary>
        ///  Default sampling rate
        /// </summary>
        DefaultRate = 1
    }
}
