/*
 * Reasons a BACnet request can be rejected, numbered 0 to 9 without gaps. Other is 0 but is
 * declared last.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Bacnet rejection reason
    /// </summary>
    public enum BacnetRejectionReason
    {
        BufferOverflow = 1,
        InconsistentParameters = 2,
        InvalidParameterDataType = 3,
        InvalidTag = 4,
        MissingRequiredParameter = 5,
        ParameterOutOfRange = 6,
        TooManyArguments = 7,
        UndefinedEnumeration = 8,
        UnrecognizedService = 9,
        Other = 0,
    }
}
