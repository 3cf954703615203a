/*
 * Reports this client's activity to the alarm server, at most once per 15 seconds and only on pass
 * 0, through a client created once with the orchestrator's endpoint and credentials.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.Channels;
using RALROVO.AlarmServer.ServerAccess;
using System;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Actions
{
    public class ReportActivity : EvaluationPart
    {
        public const string LogCat = "REPORT_ACTIVITY";
        private AlarmServerClient m_Client;
        private DateTime m_LastRun;
        private MessagingTraceLogOp_ m_Trace;
        protected MessagingTraceLogOp_ Trace { get { return m_Trace; } }
        public ReportActivity()
            : base("ReportActivity")
        {
            m_Trace = new MessagingTraceLogOp_(MessagingTraces.Engine, this, Id, Id);
        }
        public override int Action(int i)
        {
            int res = base.Action(i);

            // The same 15 seconds schedules the part and throttles the report through m_LastRun.
            NextIssueTime = TimeSpan.FromSeconds(15);
            EngineOrchestrator orchestrator = ParentEvaluation.GetEnginePartByName<EngineOrchestrator>("orchestrator");

            m_Client = m_Client ?? new AlarmServerClient(orchestrator.AlarmServerEndpointName) { Credentials = orchestrator.AlarmServerCredentials };

            // m_LastRun starts at MinValue, so the first pass-0 call reports at once; the returned
            // task is not awaited here.
            if (i == 0 && m_LastRun + NextIssueTime < DateTime.UtcNow)
            {
                
                m_LastRun = DateTime.UtcNow;
                m_Client.GetServerInfoAndReportActivityAsync(orchestrator.ClientDefinition.ClientFullId, 20);
            }
            return res;
        }
    }
}
