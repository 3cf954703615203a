/*
 * Registers an IAlarmHistoryProvider together with the descriptor that names it.
 */
namespace RALROVO.SCADA.Shared.Alarms
{
    public interface IAlarmHistoryRegister
    {
        void Add(AlarmHistoryDescriptor descriptor, IAlarmHistoryProvider provider);
    }
}
