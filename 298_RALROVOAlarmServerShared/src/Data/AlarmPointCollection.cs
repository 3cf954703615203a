/*
 * Indexes alarm points by the Id of each point's current record and serves lookups that return
 * null when nothing matches. Removal swallows any exception. GetStats_ReqReadConfLock walks every
 * point to count active, acknowledged and memory states. Clear and AddRange are internal, so only
 * this assembly can rebuild the whole set.
 */
using System;
using System.Collections.Generic;

using RALROVO.AlarmServer.Shared.Definition;



namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Search-capabilities class for structure of AlarmPoints.
    /// </summary>
    public class AlarmPointCollection
    {
        private Dictionary<string, AlarmPoint> m_Alarms;

        public AlarmPointCollection()
        {
			m_Alarms = new Dictionary<string, AlarmPoint>();
        }

        public void Add( AlarmPoint alarmPoint ) 
        {
			// Throws if another point already has this Id or if CurrentRecord is null. The key is
			// taken once here and does not follow later changes to the record.
			m_Alarms.Add( alarmPoint.CurrentRecord.Id, alarmPoint );
        }

        public void Remove( string id ) 
        {
            // A missing id just makes Remove return false; the catch also swallows the exception a
            // null id raises.
            try { m_Alarms.Remove(id); }
            catch { }
        }

        public AlarmPoint this[ string id ]
        {
            get 
            { 
                AlarmPoint alarmPoint;
                // A missing id gives null instead of KeyNotFoundException; a null id still throws
                // from TryGetValue.
                if( m_Alarms.TryGetValue( id, out alarmPoint ) )
                {
                    return alarmPoint;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Retrieves all the alarm definitions.
        /// </summary>
        /// <returns>All alarm-point definitions.</returns>
        public IEnumerable< AlarmPoint > GetAllAlarmPoints()
        {
            // Live view of the dictionary; adding or removing points while a caller enumerates it
            // makes the enumeration throw.
            return m_Alarms.Values;
        }

        /// <summary>
        /// Clear whole structure.
        /// </summary>
        internal void Clear()
        {
            m_Alarms.Clear();
        }

        internal void AddRange( IEnumerable< AlarmPoint > alarmPoints )
        {
            if( alarmPoints != null )
            {
                foreach( AlarmPoint point in alarmPoints )
                {
					// A duplicate Id throws partway through, and the points before it stay added.
					m_Alarms.Add( point.CurrentRecord.Id, point );
                }
            }
        }

        /// <summary>
        /// Retrieves statistic-information about AlarmPoints.
        /// OBLIGATORY RequestReadConfLock();
        /// </summary>
        public AlarmStatistics GetStats_ReqReadConfLock()
        {
            AlarmStatistics stat = new AlarmStatistics();
            // Normal alarms total count.
            stat.TotalAlarmCount = m_Alarms.Count;
            // Counters are independent, so Active|Memory raises both ActiveAlarmCount and
            // MemoryAlarmCount. A point with no current record counts only toward the total.
            foreach( AlarmPoint point in m_Alarms.Values )
            {
                // Alarmpoint current state.
                AlarmRecord currentAlarmRecord = point.CurrentRecord;
                if( currentAlarmRecord != null )
                {
                    State gstate = currentAlarmRecord.GenericState;

                    if( ( gstate & RALROVO.AlarmServer.Shared.Data.State.Active ) == State.Active )
                    {
                        stat.ActiveAlarmCount++;
                    }
                    if( ( gstate & RALROVO.AlarmServer.Shared.Data.State.Acknowledged ) == State.Acknowledged )
                    {
                        stat.AcknowledgedAlarmCount++;
                    }
                    if( ( gstate & RALROVO.AlarmServer.Shared.Data.State.Memory ) == State.Memory )
                    {
                        stat.MemoryAlarmCount++;
                    }
                }
            }
            return stat;
        }

        public int Count
        {
            get { return m_Alarms.Count; }
        }
    }
}
