using RALROVO.AlarmServer.ServerAccess;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using System;
using System.ComponentModel;
using System.Linq;
using ASCD = RALROVO.AlarmServer.Shared.Data;
using ASD = RALROVO.AlarmServer.Shared;
using ASS = RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    /// <summary>
    /// <para>this is an class module that implements the messages refreshing capability. by default (due to the specification) to update the alarm states according to the data received from messages evaluation module, the pushed alarm state shall be done not so often than every 2 seconds.</para>
    /// <para>the general alarm state and alarm state history should serve as the indication source about the messages sent. several of them be processed during 1-2 seconds</para>
    /// <para>this module is an external content provider for the message processing part, the message processing part does not know anything about this state updating</para>
    /// </summary>
    public class AlarmsStateRefresher : MessagingEnginePartBase
    {
        /// <summary>
        /// the client object to work with
        /// </summary>
        protected AlarmServerClient AlarmServerClient;
        /// <summary>
        /// <para>returns the engine orchestrator associated with this module</para>
        /// </summary>
        public EngineOrchestrator Orchestrator { get => this.ParentEngine.GetPartByName<EngineOrchestrator>("orchestrator"); }
        /// <summary>
        /// <para>returns the evaluation module associated with this module</para>
        /// </summary>
        public EvaluationDomain Evaluation { get => this.ParentEngine.GetPartByName<EvaluationDomain>("evaluation"); }
        /// <summary>
        /// <para>the method, that pushes the alarm state change to the alarm service. this change will be processed by the AS, invoke the ESC rules and etc.</para>
        /// </summary>
        /// <param name="callback">the callback to be executed after the change has been actually pushed</param>
        public virtual void PushChange(ASD.AlarmRecord change, Action<AsyncCompletedEventArgs> callback = null)
        {
            // Returns at once; the outcome arrives through the completion wrapper set up in
            // OnEnteredEngine, which passes the callback on as UserState.
            AlarmServerClient.SetAlarmChangeAsync(change, callback);
        }
        /// <summary>
        /// <para>the method, that pushes the alarm state change to the alarm service with the specified user setup. this change will be processed by the AS, invoke the ESC rules and etc.</para>
        /// </summary>
        /// <param name="callback">the callback to be executed after the change has been actually pushed</param>
        public virtual void PushChangeAs(ASD.AlarmRecord change, UserInfo user, Action<AsyncCompletedEventArgs> callback = null)
        {
            AlarmServerClient.SetAlarmChangeAsAsync(change, user, callback);
        }
        public AlarmsStateRefresher() : base("as_update") { }
        protected sealed override void OnRUNNING()
        {
            this.DoUpdateAndRefresh();
        }
        protected sealed override void OnAS_CHANGE_INIT()
        {
        }
        protected override void OnGETTING_AS_CONFIG()
        {
            this.DoUpdateAndRefresh();
        }
        protected virtual void DoUpdate()
        {
            // Read before fetching changes so the block below applies them against one consistent
            // set of alarm points.
            var alarmPoints = Orchestrator.AlarmServerConfiguration.AlarmPoints;
            //collecting changes to alalrm collection
            var recs = AlarmServerClient.GetChangedStates(null);
            //issuing changes to the message evaluation part in a non async safe mode
            if (Evaluation == null)
                return;
            // The changes are applied inside the evaluation part's action block so they do not
            // race with message evaluation.
            Evaluation.IssueActionBlock((x, y) =>
            {
                for (int i = 0; i < recs.Length; i++)
                {
                    var chg = recs[i];
                    // Looked up before the null check on chg, so a null record throws here.
                    var ap = alarmPoints[chg.Id];
                    if (chg != null && chg.SuitableForReaction() && ap != null)
                    {
                        ap.CurrentRecord = chg;
                    }
                }
            });
        }
        protected override void OnEnteredEngine()
        {
            // A fresh client per engine entry; OnExitedEngine closes and clears it.
            AlarmServerClient = new AlarmServerClient(Orchestrator.AlarmServerEndpointName);
            AlarmServerClient.Credentials = Orchestrator.AlarmServerCredentials;
            EventHandler<AsyncCompletedEventArgs> wrapper = (sender, args) =>
            {
                if (args.Error != null)
                {
                    MessagingTraces.AsRefresher.LogError("an error occured during sending a change to the alarm server", args.Error);
                }
                //the asynchronous callback is ran if specified
                if (args.UserState is Action<AsyncCompletedEventArgs> callback)
                    callback(args);
            };
            // One handler serves both completion events, so error logging and callback dispatch
            // stay identical for both push methods.
            AlarmServerClient.SetAlarmChangeAsCompleted += wrapper;
            AlarmServerClient.SetAlarmChangeCompleted += wrapper;
        }
        protected override void OnExitedEngine()
        {
            try
            {
                AlarmServerClient.Close();
            }
            catch (Exception ex)
            {
                MessagingTraces.AsRefresher.LogError("error during client disposing", ex);
            }
            AlarmServerClient = null;
        }
        protected void DoUpdateAndRefresh()
        {
            MessagingTraces.AsRefresher.LogEvent(System.Diagnostics.TraceEventType.Start, $"started updating and commiting to the AS");
            //recheck updates
            do
            {
                MessagingTraces.AsRefresher.LogEvent(System.Diagnostics.TraceEventType.Verbose, $"updating alarm points");
                this.DoUpdate();
                MessagingTraces.AsRefresher.LogEvent(System.Diagnostics.TraceEventType.Verbose, $"alarm points have been updated");
                DateTime dateStart = DateTime.UtcNow;
                // Waits up to 2 seconds between refreshes, checking every 100 ms, and leaves early
                // when the engine begins a state transition.
                WaitUntil(() => this.ParentEngine.EngineState.IsTransition() || ((DateTime.UtcNow - dateStart) > TimeSpan.FromSeconds(2d)), TimeSpan.FromMilliseconds(100d));
            }
            while (!this.ParentEngine.EngineState.IsTransition());
        }

        protected delegate void ChangeAs(ASD.AlarmRecord change, UserInfo user);
    }
}
