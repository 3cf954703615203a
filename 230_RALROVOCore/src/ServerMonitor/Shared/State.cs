/*
 * Server states; because Empty is -1, default(State) is Running, not Empty.
 */
namespace RALROVO.Core.ServerMonitor.Shared
{
    public enum State { Empty = -1, Running = 0, Ok = 1, Stopped = 2, CantConnect = 3, Error = 4 };


}
