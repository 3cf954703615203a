/*
 * Publishes the evaluation's health into the client's internal "evaluation" error alarm point: Ok
 * when no parts have been evicted, Active with a list of the evicted parts otherwise. Action is
 * scheduled every 5 seconds; in Prepare it only checks that the point exists and logs if not, and
 * in Active, outside transitions, it publishes unless the enable condition is false.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.Channels;
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using System;
using System.Linq;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Actions
{
    public class ReportEvaluationErrors : CompositionPart
    {
        /// <summary>
        /// Name of the Condition part whose logical value gates publishing in Active; the setter
        /// goes through SetDependency rather than a plain assignment.
        /// </summary>
        string m_EnableCondition;

        public string EnableCondition
        {
            get { return m_EnableCondition; }
            set { SetDependency(ref m_EnableCondition, value); }
        }

        public ReportEvaluationErrors()
            : base("ReportEvaluationErrors")
        {
        }

        /// <summary>
        /// Returns quietly when the point is missing, since Prepare has already logged that. Pushes
        /// only on a mismatch, so with two evicted parts and a point already Active nothing is
        /// pushed, even if the list of parts changed.
        /// </summary>
        void PublishErrors()
        {
            EngineOrchestrator orchestrator = ParentEvaluation.GetEnginePartByName<EngineOrchestrator>("orchestrator");
            AlarmsStateRefresher aStateRefresher = ParentEvaluation.GetEnginePartByName<AlarmsStateRefresher>("as_update");
            ChannelAccess cAccess = ParentEvaluation.GetEnginePartByName<ChannelAccess>("channel_access");


            var id = orchestrator.ClientDefinition.GetInternalErrorApId("evaluation");
            Shared.Definition.AlarmPoint ap = null;
            if (!orchestrator.AlarmPointManager.PrivatePoints.TryGetValue(id, out ap))
            {
                return;
            }
            var cr = orchestrator.AlarmPointManager.CreateChangeStateRecord(ap);
            if (ParentEvaluation.EvictedParts.Count() == 0 && (ap.CurrentRecord.GenericState != State.Ok))
            {
                cr.GenericState = State.Ok;
                cr.LogLine = "no exceptions caught";

                aStateRefresher.PushChange(cr, null);
            }
            else if (ParentEvaluation.EvictedParts.Count() != 0 && ((ap.CurrentRecord.GenericState & State.Active) == 0))
            {
                cr.GenericState = State.Active;
                // Lists each evicted part formatted with "F", one per line under the header.
                cr.LogLine = string.Format("evicted parts:{0}{1}", Environment.NewLine, string.Join(Environment.NewLine, ParentEvaluation.EvictedParts.Select((part) => part.ToString("F", null)).ToArray()));
                aStateRefresher.PushChange(cr, null);
            }
        }

        public override int Action(int i)
        {
            var res = base.Action(i);

            NextIssueTime = TimeSpan.FromSeconds(5);

            // The condition is consulted only in Active; in Prepare the point lookup always runs.
            if (ParentEvaluation.CurrentState == RunModeStates.Active && !GetPartRes<Condition>(EnableCondition).LogicalValue.Value)
            {
                return res;
            }
            EngineOrchestrator orchestrator = ParentEvaluation.GetEnginePartByName<EngineOrchestrator>("orchestrator");
            AlarmsStateRefresher aStateRefresher = ParentEvaluation.GetEnginePartByName<AlarmsStateRefresher>("as_update");
            ChannelAccess cAccess = ParentEvaluation.GetEnginePartByName<ChannelAccess>("channel_access");

            switch (ParentEvaluation.CurrentState)
            {
                case RunModeStates.Active:
                    {
                        if (!ParentEvaluation.IsTransition)
                        {
                            PublishErrors();
                        }
                        break;
                    }
                case RunModeStates.Prepare:
                    {
                        var id = orchestrator.ClientDefinition.GetInternalErrorApId("evaluation");
                        Shared.Definition.AlarmPoint ap = null;
                        if (!orchestrator.AlarmPointManager.PrivatePoints.TryGetValue(id, out ap))
                        {
                            
                            Trace.LogError(MessagingTraces.Evaluation, string.Format("can't find alarm point '{0}'", id));
                        }
                        break;
                    }
                default:
                    break;
            }
            return res;
        }
    }
}
