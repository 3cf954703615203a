/*
 * Carries the outcome of an orchestrator check: connection and readiness flags, short and full
 * error text, and the ping output.
 */
namespace RALROVO.SCADA.Orchestrator.Client
{
    using RALROVO.Core.Rest.RemoteData;

    public struct OrchestratorCheckResult
    {
        public bool IsConnected;
        public bool IsReady;
        public string ErrorMessageShort;
        public string ErrorMessageFull;

        public PingOutput PingOutput;
    }
}
