namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    /// <summary>
    /// Start goes online; Stop switches back to data-commissioning mode.
    /// </summary>
    public enum HmiCommissioningMode
    {
        /// <summary> Equivalent of go-on-line. </summary>
        Start,
        /// <summary> Equivalent of data-commission-mode. </summary>
        Stop
    }
}
