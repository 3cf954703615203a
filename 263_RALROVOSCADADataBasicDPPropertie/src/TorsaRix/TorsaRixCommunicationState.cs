/*
 * Holds volatile stop-request and stopped flags that are read and written across threads.
 */
namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
    internal struct TorsaRixCommunicationState
    {
        public volatile bool StopRequest;
        public volatile bool Stopped;
    }
}
