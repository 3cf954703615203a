/*
 * Four NPDU priorities, from Normal (0) to LifeSafety (3), passed to SendApduMessage.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Priority
    /// </summary>
    public enum BacnetNPDUPriority
    {
        LifeSafety = 3,
        Critical = 2,
        Urgent = 1,
        Normal = 0,
    }
}
