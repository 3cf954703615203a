/*
 * Pairs an alarm server settings property with the last alarm record kept for it. The field
 * suffixes name a read-only-after-start rule and an alarm queue lock, but the class itself
 * enforces neither.
 */
using RALROVO.AlarmServer.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
    internal class AlarmServerPropertyAndValueItem
    {
        public AlarmServerSettingsValueProperty ValueProperty_ReadOnlyAfterStart;
        public AlarmRecord LastRecord_ReqAlarmQueueLock;

        public AlarmServerPropertyAndValueItem(AlarmServerSettingsValueProperty valueProperty, AlarmRecord lastRecord)
        {
            ValueProperty_ReadOnlyAfterStart = valueProperty;
            LastRecord_ReqAlarmQueueLock = lastRecord;
        }

    }
}
