/*
 * Three date-list entry kinds, SingleDate, DateRange and WeekNDay, numbered 0 to 2.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes
{
    public enum DateListItemType { 
        SingleDate = 0,
        DateRange = 1,
        WeekNDay = 2 
    }
}
