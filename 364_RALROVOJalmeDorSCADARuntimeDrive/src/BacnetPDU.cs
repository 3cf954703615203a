namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Bacnet Protocol Data Unit
    /// </summary>
    public enum BacnetPDU
    {
        /// <summary>
        /// Confirmed service request
        /// </summary>
        ConfServiceReq,
        /// <summary>
        /// Implicit values by position, ConfServiceReq 0 through Abort 7, matched against the high
        /// nibble; never reorder.
        /// </summary>
        UnConfServiceReq,
        SimpleAck,
        ComplexACK,
        SegmentACK,
        Error,
        Reject,
        Abort,
    }
}
