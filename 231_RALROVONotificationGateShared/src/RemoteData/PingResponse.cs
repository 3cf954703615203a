/*
 * Reports the server time, a health flag and a version string for a ping.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    using System;

    public class PingResponse
    {
        public DateTime ServerTime { get; set; }
        public bool IsOk { get; set; }
        public string Version { get; set; }
    }
}
