/*
 * Empty ping request and a response carrying the server time and an ok flag.
 */
using System;

namespace RALROVO.Domain2.Shared.RemoteData
{
    public class PingRequest : RequestMessageBase
    {
        public PingRequest()
            : base()
        { }
    }

    public class PingResponse : ResponseMessageBase
    {
        public DateTime ServerTime { get; set; }
        public bool IsOk { get; set; }

        public PingResponse()
            : base()
        { }
    }
}
