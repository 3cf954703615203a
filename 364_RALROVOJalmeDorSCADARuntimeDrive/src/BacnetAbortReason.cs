/*
 * Reasons a BACnet transaction can be aborted, numbered 0 to 4. Other is 0 but is declared last,
 * so declaration order is not numeric order.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Abort reason
    /// </summary>
    public enum BacnetAbortReason
    {
        BufferOverflow = 1,
        InvalidApduInThisState = 2,
        PreemptedByHigherPriorityTask = 3,
        SegmentationNotSupported = 4,
        Other = 0,
    }
}
