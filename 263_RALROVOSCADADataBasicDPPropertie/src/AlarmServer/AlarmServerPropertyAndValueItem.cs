/*
 * Pairs an alarm-server settings property with the last alarm record kept for it, and the
 * constructor sets both public fields.
 */
using RALROVO.AlarmServer.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;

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
