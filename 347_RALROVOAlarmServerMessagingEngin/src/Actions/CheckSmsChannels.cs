/*
 * Monitors every channel from channel access with background health checks and mirrors each
 * channel's health into a private alarm point. In Prepare the per-channel maps are reset, seeded
 * with each channel's current Info.IsOk and a last-check time of MinValue, and each channel's
 * alarm point is looked up by a composed id. In Active, each pass calls CheckChannel, which keeps
 * at most one asynchronous check per channel, collects it when it completes and returns the last
 * known state. State changes are logged, and any mismatch with the alarm point is pushed through
 * the state refresher.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.Channels;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using System;
using System.Collections.Generic;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Actions
{
    public class CheckSmsChannels : EvaluationPart
    {
        public const string LogCat = "GSM_CHANNEL_CHECK";

        /// <summary>
        /// Holds a channel's alarm point only if Prepare found it, so a channel without a point is
        /// still checked but never reported.
        /// </summary>
        private Dictionary<ChannelBase, Shared.Definition.AlarmPoint> m_Gsm2ApMap = new Dictionary<ChannelBase, Shared.Definition.AlarmPoint>();
        /// <summary>
        /// A pending asynchronous check per channel; an entry means a check is in flight, and it is
        /// removed once its result is read or, during a transition, once it completes.
        /// </summary>
        private Dictionary<ChannelBase, IAsyncResult> m_Gsm2ResultMap = new Dictionary<ChannelBase, IAsyncResult>();
        /// <summary>
        /// UTC time each channel's last result was read; MinValue makes the first check start at
        /// once, since now minus MinValue exceeds any check rate.
        /// </summary>
        private Dictionary<ChannelBase, DateTime> m_Gsm2ResultTime = new Dictionary<ChannelBase, DateTime>();
        /// <summary>
        /// Last known health per channel, seeded in Prepare from Info.IsOk and replaced when a
        /// check completes; CheckChannel returns this value.
        /// </summary>
        private Dictionary<ChannelBase, bool> m_Gsm2StateMap = new Dictionary<ChannelBase, bool>();

        private Func<ChannelBase, bool> m_CheckDelegate;

        private MessagingTraceLogOp_ m_Trace;

        protected MessagingTraceLogOp_ Trace { get { return m_Trace; } }


        public CheckSmsChannels()
            : base("check_gsm_channels")
        {
            // Check() runs first and IsOk is read after it returns; the delegate is started with
            // BeginInvoke, so the check runs off the evaluation pass.
            m_CheckDelegate = (ChannelBase x) =>
                {
                    x.Check();
                    return x.Info.IsOk;
                };



            m_Trace = new MessagingTraceLogOp_(MessagingTraces.Engine, this, Id, Id);
        }

        public override int Action(int i)
        {
            int res = base.Action(i);
            EngineOrchestrator orchestrator = ParentEvaluation.GetEnginePartByName<EngineOrchestrator>("orchestrator");
            AlarmsStateRefresher aStateRefresher = ParentEvaluation.GetEnginePartByName<AlarmsStateRefresher>("as_update");
            ChannelAccess cAccess = ParentEvaluation.GetEnginePartByName<ChannelAccess>("channel_access");

            switch (ParentEvaluation.CurrentState)
            {
                case RunModeStates.Active:
                    {


                        // During a transition no new check starts, and completed checks are
                        // dropped without reading their result; approval is withheld while any
                        // check is still pending.
                        if (ParentEvaluation.IsTransition)
                        {
                            foreach (var origChnl in cAccess.GetAllChannels())
                            {
                                var key = origChnl.OriginalChannel;

                                IAsyncResult invRes;
                                if (m_Gsm2ResultMap.TryGetValue(key, out invRes) && invRes.IsCompleted)
                                {
                                    m_Gsm2ResultMap.Remove(key);
                                }
                            }
                            this.StateTransitionApproved = m_Gsm2ResultMap.Count == 0;
                            break;
                        }

                        foreach (var origChnl in cAccess.GetAllChannels())
                        {
                            var key = origChnl.OriginalChannel;



                            // The previous state is read before CheckChannel can overwrite it; the
                            // key is expected to have been seeded in Prepare.
                            bool prevState = m_Gsm2StateMap[key];
                            bool chnlState = CheckChannel(key);

                            // Logs only on a change of state: true to false logs "not
                            // initialized", false to true logs "ok", and an unchanged state logs
                            // nothing.
                            if (!chnlState && prevState)
                            {
                                Trace.LogSpecEvent(MessagingTraces.Evaluation, string.Format("channel {0} is not initialized", key.Id));
                            }
                            else if (chnlState && !prevState)
                            {
                                Trace.LogSpecEvent(MessagingTraces.Evaluation, string.Format("channel {0} ok", key.Id));
                            }



                            // Pushes only when the point disagrees with the channel: a healthy
                            // channel with a non-Ok point becomes Ok, and a failing channel whose
                            // point lacks the Active bit becomes Active; a failing channel with a
                            // point already Active pushes nothing.
                            if (m_Gsm2ApMap.ContainsKey(key))
                            {
                                var ap = m_Gsm2ApMap[key];
                                var cr = orchestrator.AlarmPointManager. CreateChangeStateRecord(ap);

                                if (chnlState && ap.CurrentRecord.GenericState != State.Ok)
                                {
                                    cr.GenericState = State.Ok;
                                    cr.LogLine = "channel ok";
                                    aStateRefresher.PushChange(cr, null);
                                }
                                else if (!chnlState && (ap.CurrentRecord.GenericState & State.Active) == 0)
                                {
                                    cr.GenericState = State.Active;
                                    cr.LogLine = "channel not initialized";
                                    aStateRefresher.PushChange(cr, null);
                                }
                            }
                        }
                    }
                    break;

                case RunModeStates.Prepare:
                    {
                        // Clears all four maps so no channel or pending check from an earlier run
                        // remains.
                        m_Gsm2ApMap.Clear();
                        m_Gsm2ResultMap.Clear();
                        m_Gsm2ResultTime.Clear();
                        m_Gsm2StateMap.Clear();

                        foreach (var origChnl in cAccess.GetAllChannels())
                        {
                            m_Gsm2ResultTime[origChnl.OriginalChannel] = DateTime.MinValue;
                            m_Gsm2StateMap[origChnl.OriginalChannel] = origChnl.Info.IsOk;
                            Shared.Definition.AlarmPoint ap = null;

                            // The id joins three parts with underscores, e.g. parts A and B with
                            // channel id 3 give A_B_3.
                            var apCellId = orchestrator.ClientDefinition.ClientPrivateAPPrefix + "_" +
                                           orchestrator.ClientDefinition.ClientChannels + "_" + origChnl.OriginalChannel.Id;

                            if (orchestrator.AlarmPointManager.PrivatePoints.TryGetValue(apCellId, out ap))
                            {
                                m_Gsm2ApMap[origChnl.OriginalChannel] = ap;
                            }
                            else
                            {
                                // Only logged; the channel is still checked each pass but its
                                // state is never pushed.
                                Trace.LogError(MessagingTraces.Evaluation, string.Format("can't find alarm point '{0}'", apCellId));
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            return res;
        }

        /// <summary>
        /// With no pending check, starts one once the check rate has elapsed; with a completed one,
        /// records the time and result and removes it; otherwise does nothing. The stored state may
        /// lag by one check, e.g. with a 60 s rate and the last result read 30 s ago, the previous
        /// state is returned.
        /// </summary>
        bool CheckChannel(ChannelBase chnl)
        {
            IAsyncResult res;
            if (!m_Gsm2ResultMap.TryGetValue(chnl, out res))
            {
                if (!m_Gsm2ResultTime.TryGetValue(chnl, out DateTime checkTime))
                {
                    m_Gsm2ResultTime[chnl] = DateTime.MinValue;
                }

                // Time is measured from when the last result was read, not from when that check
                // started.
                if ((DateTime.UtcNow - m_Gsm2ResultTime[chnl]) > MessagingSettings.DefaultGsmChannelCheckRate)
                {
                    m_Gsm2ResultMap[chnl] = m_CheckDelegate.BeginInvoke(chnl, null, null);
                }
            }
            else if (res.IsCompleted)
            {
                m_Gsm2ResultTime[chnl] = DateTime.UtcNow;
                m_Gsm2StateMap[chnl] = m_CheckDelegate.EndInvoke(res);
                m_Gsm2ResultMap.Remove(chnl);
            }

            return m_Gsm2StateMap[chnl];
        }
    }
}
