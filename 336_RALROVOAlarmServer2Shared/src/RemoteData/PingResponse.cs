/*
 * Ping reply carrying the server's clock and a health flag.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class PingResponse
    {
        public DateTime ServerTime { get; set; }
        public Boolean IsOk { get; set; }
    }
}
