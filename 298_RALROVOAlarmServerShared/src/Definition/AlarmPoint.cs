/*
 * Tracks one alarm point: a name that doubles as its permission path, a fixed Id, a metadata set
 * and, under one lock, the current record and the latest command. Both record setters stamp the
 * point's Id onto the record they store. A current record that arrived later than the stored
 * command discards that command. Only name, id and metadata are persisted, and reading back gives
 * the point a fresh empty current record.
 */
using System;

using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence.Serialization;



namespace RALROVO.AlarmServer.Shared.Definition
{
    /// <summary>
    /// Represents actual stage of alarm-point.
    /// </summary>
    [SerializationGuid( "1C7F9BFE-E99C-4265-865D-24142C4DB31E" )]
    public class AlarmPoint : IObjectWithPermissions, IRalrovoSerializable
    {
        #region Variables and properties
        private string m_Name;
        /// <summary>
        /// Guards only m_CurrentRecord and m_LastCommand; Name and Metadata are read and written
        /// without it.
        /// </summary>
        private object m_RecordLock = new object();
        private AlarmRecord m_CurrentRecord;
        private AlarmRecord m_LastCommand;
        private RALROVO.AlarmServer.Shared.Data.MetadataSet m_Metadata;
        private string m_Id = string.Empty;

        public RALROVO.AlarmServer.Shared.Data.MetadataSet Metadata
        {
            get { return m_Metadata; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }


        public AlarmRecord CurrentRecord
        {
            get { lock( m_RecordLock ) { return m_CurrentRecord; } }
            set 
            {
                lock( m_RecordLock ) 
                {
                    m_CurrentRecord = value;

                    if( m_CurrentRecord != null )
                    {
                        // This changes the caller's record object itself, so a record shared
                        // elsewhere should be cloned first.
                        m_CurrentRecord.Id = this.Id;

						// Drops the command only if it arrived strictly earlier. A command at t=5
						// is cleared by a record at t=6 and kept by a record at t=5.
						if( m_LastCommand != null && 
							m_LastCommand.ServerReceptionTime < m_CurrentRecord.ServerReceptionTime )
							m_LastCommand = null;
					}
				}
			}
		}

		public AlarmRecord LastCommand
		{
			get { lock( m_RecordLock ) { return m_LastCommand; } }
			set 
			{
				lock( m_RecordLock )
				{
					// Any value is accepted while no command is stored. Otherwise only a non-null
					// command at least as recent is accepted: with t=5 stored, t=4 is ignored and
					// t=5 replaces it. A null value cannot clear a stored command.
					if( m_LastCommand == null || value != null && m_LastCommand.ServerReceptionTime <= value.ServerReceptionTime )
					{
						m_LastCommand = value;
						if( m_LastCommand != null )
							m_LastCommand.Id = this.Id;
					}
				}
			}
		}

        public string Id
        {
            get { return m_Id; }
            private set { m_Id = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves Metadata and CurrentRecord null until ReadFrom runs.
        /// </summary>
        public AlarmPoint() {}
        public AlarmPoint( string name, AlarmRecord currentAlarmRecord )
        {
            m_Name = name;
            m_CurrentRecord = currentAlarmRecord;
            // A null record throws NullReferenceException here. The Id is fixed from this record
            // and changes afterwards only through ReadFrom.
            this.Id = currentAlarmRecord.Id;

            m_Metadata = new MetadataSet();
        }
        #endregion

        #region IObjectWithPermissions members and properties
        public string Path
        {
            get { return this.m_Name; }
        }
        #endregion

        #region IRalrovoSerializable

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); }
        }

        public string DefaultName 
        { 
            get { return "alarmPoint"; }
        }

		public void ReadFrom( IReader reader )
		{
			m_Name = reader.ReadValueAsAttribute<string>( "http://vendor.example/server/alarms-events1.0", "name", String.Empty );
			// Id must be read before CurrentRecord is assigned below, because that setter stamps
			// this Id onto the new empty record.
			this.Id = reader.ReadValueAsAttribute<string>( "http://vendor.example/server/alarms-events1.0", "id", String.Empty );
            m_Metadata = reader.ReadObject<MetadataSet>( "http://vendor.example/server/alarms-events1.0", "metadata" );
            // A missing metadata entry becomes an empty set, so Metadata is not null after
            // reading.
            if( m_Metadata == null )
            {
                m_Metadata = new MetadataSet();
            }
            // Here could be empty record in persistence settings...
			this.CurrentRecord = new AlarmRecord();
		}

        /// <summary>
        /// No record is written, so current state and pending command are lost across a save and
        /// load.
        /// </summary>
        public void WriteTo( IWriter writer )
        {
			writer.WriteValueAsAttribute<string>( "http://vendor.example/server/alarms-events1.0", "name", m_Name );
			writer.WriteValueAsAttribute<string>( "http://vendor.example/server/alarms-events1.0", "id", this.Id );
            writer.WriteObject( "http://vendor.example/server/alarms-events1.0", "metadata", m_Metadata );
        }
        #endregion
    }
}
