/*
 * Defines an alarm record origin enum and a pair of volatile stop flags that are read across
 * threads.
 */
namespace RALROVO.SCADA.Data.BasicDPProperties.AlarmServer
{
    internal enum AlarmRecordOrigin
    {
        None,
        BufferedMemory,
        BufferedFile,
        ClientReconnect,
        Current
    }

    internal struct AlarmServerCommunicationState
    {
        public volatile bool StopRequest;
        public volatile bool Stopped;
    }
}
