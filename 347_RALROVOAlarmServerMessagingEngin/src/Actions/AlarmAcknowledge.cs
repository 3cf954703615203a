/*
 * Automatically acknowledges alarms. On each run it sets NextIssueTime to five seconds. While the
 * engine is running, it walks the orchestrator's private alarm points and builds a change-state
 * record for each point that qualifies. Each record is marked active and acknowledged and pushed
 * to the alarm-state refresher. The engine parts are looked up by name on every call.
 */
using System;
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using RALROVO.AlarmServer.Messaging.EngineV2.Channels;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.AlarmServer.Shared.Data;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Actions {
	public class AlarmAcknowledge: EvaluationPart {
		public const string LogCat = "ALARM_ACKNOWLEDGE";
		private MessagingTraceLogOp_ m_Trace;

		protected MessagingTraceLogOp_ Trace {
			get { return m_Trace; }
		}

		public AlarmAcknowledge()
			: base( "ack_alarms" ) {
			m_Trace = new MessagingTraceLogOp_( MessagingTraces.Engine, this, Id, Id );
		}

		public override int Action(int i) {
			int result = base.Action( i );
			// Set before the running-state test, so the five-second value is applied even while
			// the engine is not running.
			NextIssueTime = TimeSpan.FromSeconds( 5 );

			var orchestrator = ParentEvaluation.GetEnginePartByName<EngineOrchestrator>("orchestrator");
			var engineAlarmRefresher = ParentEvaluation.GetEnginePartByName<AlarmsStateRefresher>("as_update");
			var channelAccess = ParentEvaluation.GetEnginePartByName<ChannelAccess>("channel_access");
			if ( ParentEvaluation.CurrentState == EngineStates.RUNNING ) {
				foreach ( AlarmPoint ap in orchestrator.AlarmPointManager.PrivatePoints.Values ) {
					// Equality, not a flag test: a point whose state already carries Acknowledged,
					// or any flag besides Active, is skipped. A point with a command pending is
					// skipped too.
					if (
						ap.CurrentRecord.Command == AlarmCommand.NoCommand &&
						ap.CurrentRecord.GenericState == State.Active ) {
						var record = orchestrator.AlarmPointManager.CreateChangeStateRecord( ap );

						// State is combined as flags, so the new record keeps Active and adds
						// Acknowledged.
						record.GenericState = State.Active | State.Acknowledged;

						engineAlarmRefresher.PushChange(record, null);
					}
				}
			}
			return result;
		}
	}
}
