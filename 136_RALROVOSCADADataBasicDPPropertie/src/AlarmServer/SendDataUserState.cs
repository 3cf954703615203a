/*
 * Carries an item count and an alarm record origin; Empty holds a count of zero and origin None.
 */
namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
    internal struct SendDataUserState
    {
        public int Count;
        public AlarmRecordOrigin Origin;

        public static readonly SendDataUserState Empty = new SendDataUserState { Count = 0, Origin = AlarmRecordOrigin.None };
    }
}
