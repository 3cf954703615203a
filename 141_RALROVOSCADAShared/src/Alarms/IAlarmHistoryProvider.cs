/*
 * Contract for an alarm-history source: filter data points by a rights table, then fetch an
 * AlarmHistory page for a UTC range, offset and count.
 */
using System;
using System.Threading.Tasks;
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Alarms
{
    public interface IAlarmHistoryProvider
    {
        DataPoint[] FilterOutDataPointsForHistory(GenericEffectiveRightsTable rightsTable, DataPoint[] dataPoints);
        Task<AlarmHistory> GetAlarmHistoryAsync(Guid projectId, DataPoint[] dataPoints, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount);
    }
}
