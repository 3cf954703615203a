/*
 * Holds the rate figures of one API call: method name, request and response lengths, duration, and
 * a failure flag; the lengths and duration may be absent.
 */
#pragma warning disable 1591

namespace RALROVO.SCADA.Orchestrator.Client
{
    using System;

    public struct OrchestratorRateData
    {
        public string ApiMethodName;

        public Int64? RequestMessageLength;
        public Int64? ResponseMessageLength;

        public TimeSpan? MessageDuration;

        public bool Failed;
    }
}
