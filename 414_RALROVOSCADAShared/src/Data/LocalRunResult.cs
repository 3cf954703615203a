namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Return value of <see cref="DPCore.LocalRun(ILocalRunServices)"/>. For type of device drivers, situation of communication error on output property is stored here: <see cref="CommErrorOnOutputProperty"/>.
    /// </summary>
    public struct LocalRunResult
    {
        #region Static fields

        /// <summary>
        /// default value: CommErrorOnOutputProperty is false.
        /// </summary>
        public static readonly LocalRunResult Empty;

        #endregion

        #region Fields
        /// <summary>
        /// True reports a communication error on the output property for this run cycle.
        /// </summary>
        public bool CommErrorOnOutputProperty;

        #endregion
    }
}
