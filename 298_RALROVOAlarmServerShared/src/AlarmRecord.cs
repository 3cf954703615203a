/*
 * Holds one alarm state change or command as a flat set of public fields. Clone copies the record,
 * and the Suitable and MakesSense predicates classify it from Kind, RecordFlags and GenericState.
 * The record travels as a WCF data contract through the DataMember fields, and it is stored
 * through ReadFrom and WriteTo, which must use the same names under the same namespace. AlarmPoint
 * overwrites Id on the records it stores and compares ServerReceptionTime to order commands, so
 * both fields matter outside this class.
 */
using System;
using System.Runtime.Serialization;

using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Persistence.Serialization;



namespace RALROVO.AlarmServer.Shared
{
    /// <summary>
    /// Record of one alarm state change or command, carried over WCF and also written to storage
    /// through IRalrovoSerializable; the two paths are independent, so a new field needs both a
    /// DataMember and matching ReadFrom and WriteTo lines.
    /// </summary>
    [DataContract]
    [ SerializationGuid( "D0783377-0F7D-4823-B744-76A91AD35DD2" ) ]
    public class AlarmRecord : IRalrovoSerializable
    {
        #region Data
        /// <summary>
        /// Key of the alarm point. The CurrentRecord and LastCommand setters of AlarmPoint restamp
        /// it with the point's own Id, and AlarmPointCollection keys points by it.
        /// </summary>
        [DataMember]
        public string          Id;
        [DataMember]
        public DateTime        ClientChangeTime;
        /// <summary>
        /// AlarmPoint compares this value to decide whether a new command replaces the stored one
        /// and whether a new current record discards a stored command.
        /// </summary>
        [DataMember]
        public DateTime        ServerReceptionTime;
        /// <summary>
        /// Bit flags that are tested by masking, so several states such as Active and Memory can be
        /// set at once.
        /// </summary>
        [DataMember]
        public State           GenericState;
        [DataMember]
        public AlarmCommand    Command;
        /// <summary>
        /// Bit flags; a StateChange counts as current state or is redistributed only when
        /// AlarmServerRestarted or Updated is set.
        /// </summary>
        [DataMember]
        public RecordFlags     RecordFlags;
        [DataMember]
        public double          Importance;
        /// <summary>
        /// Separates state changes from commands; every predicate below tests it first.
        /// </summary>
        [DataMember]
        public RecordKind      Kind;
        [DataMember]
        public string          ChangeMethod;
        [DataMember]
        public string          User;
        [DataMember]
        public string          SubmitterInstanceId;
        [DataMember]
        public string          SubmitterInstanceName;
        [DataMember]
        public Guid            SubmitterTypeId;
        [DataMember]
        public string          ApplicationState;
        [DataMember]
        public string          ApplicationTag;
        [DataMember]
        public string          LogLine;
        #endregion

        #region Operations
        /// <summary>
        /// Leaves every string null and every value at its default until ReadFrom or the caller
        /// fills the fields.
        /// </summary>
        public AlarmRecord() {}

        /// <summary>
        /// Assigns all sixteen fields one to one; the flags parameter goes to RecordFlags.
        /// </summary>
        public AlarmRecord(
            string id, 
            DateTime clientChangeTime, 
            DateTime serverReceptionTime, 
            State genericState, 
            AlarmCommand command, 
            RecordFlags flags,
            double importance,
            RecordKind kind,
            string changeMethod,
            string user,
            string submitterInstanceId,
            string submitterInstanceName,
            Guid submitterTypeId,
            string applicationState, 
            string applicationTag,
            string logLine )
        {
            Id                    = id;
            ClientChangeTime      = clientChangeTime;
            ServerReceptionTime   = serverReceptionTime;
            GenericState          = genericState;
            Command               = command;
            RecordFlags           = flags;
            Importance            = importance;
            Kind                  = kind;
            ChangeMethod          = changeMethod;
            User                  = user;
            SubmitterInstanceId   = submitterInstanceId;
            SubmitterInstanceName = submitterInstanceName;
            SubmitterTypeId       = submitterTypeId;
            ApplicationState      = applicationState;
            ApplicationTag        = applicationTag;
            LogLine               = logLine;
        }

        /// <summary>
        /// Field-by-field copy. Every field is a string or a value type, so the copy shares nothing
        /// mutable, and an AlarmPoint can restamp its Id without touching the original.
        /// </summary>
        public AlarmRecord Clone()
        {
            return new AlarmRecord
            {
                Id                    = Id,
                ClientChangeTime      = ClientChangeTime,
                ServerReceptionTime   = ServerReceptionTime,
                GenericState          = GenericState,
                Command               = Command,
                RecordFlags           = RecordFlags,
                Importance            = Importance,
                Kind                  = Kind,
                ChangeMethod          = ChangeMethod,
                User                  = User,
                SubmitterInstanceId   = SubmitterInstanceId,
                SubmitterInstanceName = SubmitterInstanceName,
                SubmitterTypeId       = SubmitterTypeId,
                ApplicationState      = ApplicationState,
                ApplicationTag        = ApplicationTag,
                LogLine               = LogLine
            };
        }

        /// <summary>
        /// True if the alarmrecord is a state change.
        /// </summary>
        public bool SuitableForReaction()
        {
            // Only Kind decides the result; the flags and the state are ignored.
            return Kind == RecordKind.StateChange;
        }

        public bool SuitableForCurrentStateOnAlarmServer()
        {
            // Either bit is enough. A StateChange carrying only ClientReconnected gives false, and
            // so does any Command.
            return Kind == RecordKind.StateChange && ( RecordFlags & ( RecordFlags.AlarmServerRestarted | RecordFlags.Updated ) ) > 0;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads as Command, or StateChange with
        /// AlarmServerRestarted or Updated. It differs from SuitableForCurrentStateOnAlarmServer
        /// only by also accepting commands.
        /// </summary>
        public bool SuitableForRedistributionToClients()
        {
            // Redistribute all commands. State change only after server restart or update.
            return Kind == RecordKind.Command || 
                   Kind == RecordKind.StateChange && ( RecordFlags & ( RecordFlags.AlarmServerRestarted | RecordFlags.Updated ) ) > 0;
        }
        #endregion

        public bool MakesSenseToBeAcknowledged()
        {
            // Masks Active and Acknowledged and requires the result to be exactly Active. Active
            // alone gives true, Active|Acknowledged gives false, and any state without Active
            // gives false.
            return ( GenericState & ( State.Active | State.Acknowledged ) ) == State.Active;
        }

        public bool MakesSenseToBeReset()
        {
            // Requires Memory set and Active clear. Memory or Memory|Acknowledged gives true,
            // while Active|Memory gives false because the alarm is still active.
            return ( GenericState & ( State.Active | State.Memory ) ) == State.Memory;
        }

        #region IRalrovoSerializable
        public string DefaultName 
        { 
            get { return "alarmRecord"; }
        }
		/// <summary>
		/// The last argument of each call is the fallback passed to the reader, so a record stored
		/// without kind would read as StateChange and one without flags as RecordFlags.Unknown.
		/// Names and namespace must stay identical to WriteTo.
		/// </summary>
		public void ReadFrom( IReader reader )
		{
			// Id is an attribute while every other field is an element, matching WriteTo.
			this.Id                    = reader.ReadValueAsAttribute < string    >( "http://vendor.example/server/alarms-events1.0", "id",            String.Empty );
			this.ClientChangeTime      = reader.ReadValueAsElement   < DateTime  >( "http://vendor.example/server/alarms-events1.0", "clientChangeTime", DateTime.MinValue );
			this.ServerReceptionTime   = reader.ReadValueAsElement   < DateTime  >( "http://vendor.example/server/alarms-events1.0", "serverReceptionTime", DateTime.MinValue );
			this.GenericState          = reader.ReadValueAsElement   < State     >( "http://vendor.example/server/alarms-events1.0", "gstate", RALROVO.AlarmServer.Shared.Data.State.Unknown );
			this.Command               = reader.ReadValueAsElement   < AlarmCommand >( "http://vendor.example/server/alarms-events1.0", "cmd", RALROVO.AlarmServer.Shared.Data.AlarmCommand.NoCommand );
			this.RecordFlags           = reader.ReadValueAsElement   < RecordFlags  >( "http://vendor.example/server/alarms-events1.0", "flags", RALROVO.AlarmServer.Shared.Data.RecordFlags.Unknown );
			this.Importance            = reader.ReadValueAsElement   < Double       >( "http://vendor.example/server/alarms-events1.0", "importance", 0.0 );
			this.Kind                  = reader.ReadValueAsElement   < RecordKind   >( "http://vendor.example/server/alarms-events1.0", "kind", RALROVO.AlarmServer.Shared.Data.RecordKind.StateChange );
			this.ChangeMethod          = reader.ReadValueAsElement   < String    >( "http://vendor.example/server/alarms-events1.0", "chMethod", String.Empty );
			this.User                  = reader.ReadValueAsElement   < String    >( "http://vendor.example/server/alarms-events1.0", "user", String.Empty );
			this.SubmitterInstanceId   = reader.ReadValueAsElement   < String    >( "http://vendor.example/server/alarms-events1.0", "subInstId", String.Empty );
			this.SubmitterInstanceName = reader.ReadValueAsElement   < String    >( "http://vendor.example/server/alarms-events1.0", "subInstName", String.Empty );
			this.SubmitterTypeId       = reader.ReadValueAsElement   < Guid      >( "http://vendor.example/server/alarms-events1.0", "subTypeId", Guid.Empty );
			this.ApplicationState      = reader.ReadValueAsElement   < String    >( "http://vendor.example/server/alarms-events1.0", "appState", String.Empty );
			this.ApplicationTag        = reader.ReadValueAsElement   < String    >( "http://vendor.example/server/alarms-events1.0", "appTag", String.Empty );
			this.LogLine               = reader.ReadValueAsElement   < String    >( "http://vendor.example/server/alarms-events1.0", "logLine", String.Empty );
		}

		public Guid TypeId
		{
			// Passes the runtime type, so a subclass is looked up through its own
			// SerializationGuid attribute rather than through AlarmRecord's.
			get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); }
        }

        public void WriteTo( IWriter writer )
        {
            // Writes in the same order and under the same names that ReadFrom reads. A null string
            // field is handed to the writer as it is.
            writer.WriteValueAsAttribute < String    >( "http://vendor.example/server/alarms-events1.0", "id",               this.Id );
            writer.WriteValueAsElement   < DateTime  >( "http://vendor.example/server/alarms-events1.0", "clientChangeTime", this.ClientChangeTime );
            writer.WriteValueAsElement   < DateTime  >( "http://vendor.example/server/alarms-events1.0", "serverReceptionTime", this.ServerReceptionTime );
            writer.WriteValueAsElement   < State     >( "http://vendor.example/server/alarms-events1.0", "gstate", this.GenericState );
            writer.WriteValueAsElement   < AlarmCommand >( "http://vendor.example/server/alarms-events1.0", "cmd", this.Command );
            writer.WriteValueAsElement   < RecordFlags  >( "http://vendor.example/server/alarms-events1.0", "flags", this.RecordFlags );
            writer.WriteValueAsElement   < Double       >( "http://vendor.example/server/alarms-events1.0", "importance", this.Importance );
            writer.WriteValueAsElement   < RecordKind   >( "http://vendor.example/server/alarms-events1.0", "kind", this.Kind );
            writer.WriteValueAsElement   < String       >( "http://vendor.example/server/alarms-events1.0", "chMethod", this.ChangeMethod );
            writer.WriteValueAsElement   < String       >( "http://vendor.example/server/alarms-events1.0", "user", this.User );
            writer.WriteValueAsElement   < String       >( "http://vendor.example/server/alarms-events1.0", "subInstId", this.SubmitterInstanceId );
            writer.WriteValueAsElement   < String       >( "http://vendor.example/server/alarms-events1.0", "subInstName", this.SubmitterInstanceName );
            writer.WriteValueAsElement   < Guid         >( "http://vendor.example/server/alarms-events1.0", "subTypeId", this.SubmitterTypeId );
            writer.WriteValueAsElement   < String       >( "http://vendor.example/server/alarms-events1.0", "appState", this.ApplicationState );
            writer.WriteValueAsElement   < String       >( "http://vendor.example/server/alarms-events1.0", "appTag", this.ApplicationTag );
            writer.WriteValueAsElement   < String       >( "http://vendor.example/server/alarms-events1.0", "logLine", this.LogLine );
        }
        #endregion

        public override string ToString()
        {
            // Quoted Id followed by the state, e.g. Id A1 with GenericState Active gives "A1",
            // Active.
            return String.Format( "\"{0}\", {1}", Id, GenericState ); 
        }
    }
}
