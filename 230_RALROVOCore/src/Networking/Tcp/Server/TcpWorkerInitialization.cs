/*
 * Value type pairing an ITcpServerDriver with a TimeSpan timeout.
 */
using System;

namespace RALROVO.Core.Networking.Tcp.Server
{
    public struct TcpWorkerInitialization
    {
        public ITcpServerDriver Driver;
        public TimeSpan Timeout;
    }
}
