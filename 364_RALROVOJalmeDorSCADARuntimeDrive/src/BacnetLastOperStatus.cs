namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Result of the last operation; only Ok (0) is not a failure. Error, Reject and Abort match
    /// the PDU kinds of the same name, detailed by BacnetErrorClass with BacnetErrorCode,
    /// BacnetRejectionReason and BacnetAbortReason.
    /// </summary>
    public enum BacnetLastOperStatus
    {
        /// <summary>
        /// Operation started.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Ret data is specific error class&code.
        /// </summary>
        Error = 1,
        /// <summary>
        /// Reject error occurs.
        /// </summary>
        Reject = 2,
        /// <summary>
        /// Abort error occurs.
        /// </summary>
        Abort = 3,
        /// <summary>
        /// Other error in data returned by device.
        /// </summary>
        NonBacnetError = 4,
        /// <summary>
        /// Returned invalid data type.
        /// </summary>
        InvalidDataType = 5,
        /// <summary>
        /// Command is timed out.
        /// </summary>
        Timeout = 6,
        /// <summary>
        /// Returned invalid Invoke ID.
        /// </summary>
        InvalidInvokeId = 7,
        /// <summary>
        /// Returned previously used (not current) Invoke ID - obsolete.
        /// </summary>
        InvalidInvokeIdPrevious = 8,
        /// <summary>
        /// PDU is too big for sending over this device.
        /// </summary>
        PacketTooLarge = 9,
        // The names the BACnet driver (031) uses.
        NoError = Ok, Rejected = Reject, Aborted = Abort, NoResponse = Timeout, OtherError = NonBacnetError, BadArgType = InvalidDataType, InvalidInvokeID = InvalidInvokeId

    }
}
