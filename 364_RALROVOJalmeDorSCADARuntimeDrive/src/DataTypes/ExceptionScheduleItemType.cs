/*
 * Two exception-schedule entry kinds: CalendarEntry (0) and CalendarReference (1).
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes
{
    public enum ExceptionScheduleItemType { 
        CalendarEntry = 0,
        CalendarReference = 1
    }
}
