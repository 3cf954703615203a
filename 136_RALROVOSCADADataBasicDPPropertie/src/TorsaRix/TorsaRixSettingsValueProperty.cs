/*
 * Collects properties that share one save period and turns their current values into ValueRecord
 * objects on a fixed time grid. Each property is wrapped once in a SaveItemParameters value, which
 * resolves its settings and the data point property to store. FillValueQueue is called repeatedly
 * with the current UTC time. Once the next save time has passed, it moves that time forward with
 * ShiftTime and enqueues one record for each property that CreateValueRecord can read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Simulation;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Backend.Shared;
using RALROVO.SCADA.Backend.Shared.Utility;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.AlarmSystem;
using RALROVO.SCADA.Shared.Automation;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.MathFormulas;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
    /// <summary>
    /// PropertyToSave is looked up by name when the struct is built and not looked up again while
    /// the item stays in a SaveGroup.
    /// </summary>
    struct SaveItemParameters
    {
        public readonly TorsaRixSettingsValueProperty TorsaRixSettingsValueProperty;
        public readonly TorsaRixSettingsValue TorsaRixSettings;
        public readonly DPValueProperty PropertyToSave;

        public SaveItemParameters( TorsaRixSettingsValueProperty torsaRixSettingsValueProperty )
        {
            TorsaRixSettingsValueProperty = torsaRixSettingsValueProperty;
            TorsaRixSettings = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>();

            // An empty or null name leaves PropertyToSave null, and CreateValueRecord then
            // produces no record for this item.
            if (!string.IsNullOrEmpty( TorsaRixSettings.NameOfPropertyToStore ))
                PropertyToSave = TorsaRixSettingsValueProperty.ParentDataPoint.ValueProperties[TorsaRixSettings.NameOfPropertyToStore];
            else
                PropertyToSave = null;
        }
    }



    internal class SaveGroup : System.Collections.IEnumerable
    {
        readonly TimeSpan m_SavePeriod;
        DateTime m_NextSaveTime;
        readonly List<SaveItemParameters> m_VariablesToSave;

        public SaveGroup( TimeSpan savePeriod )
        {
            m_SavePeriod = savePeriod;
            m_VariablesToSave = new List<SaveItemParameters>();
            // Starting at construction time makes the first FillValueQueue call at or after that
            // moment save at once.
            m_NextSaveTime = DateTime.UtcNow;
        }

        public void AddProperty( TorsaRixSettingsValueProperty valueProperty )
        {
            m_VariablesToSave.Add( new SaveItemParameters( valueProperty ) );
        }


        internal void RemoveProperty( TorsaRixSettingsValueProperty torsaRixSettingsValueProperty )
        {
            // Matches by == on the property reference and removes only the first match, so a
            // property added twice needs two calls.
            int index = m_VariablesToSave.FindIndex( sip => sip.TorsaRixSettingsValueProperty == torsaRixSettingsValueProperty );
            if (index >= 0 && index < m_VariablesToSave.Count)
                m_VariablesToSave.RemoveAt( index );
        }

        /// <summary>
        /// Returns last + n·granularity with n = ceil((utcNow − last) / granularity), raised to 1
        /// when that is zero, so the grid stays anchored at last. Example with a 60 s period:
        /// utcNow 150 s after last gives ceil(2.5) = 3, so last + 180 s. utcNow equal to last gives
        /// 0, raised to 1, so last + 60 s. Periods missed in between are skipped, not made up.
        /// </summary>
        static DateTime ShiftTime( DateTime utcNow, DateTime last, TimeSpan granularity )
        {
            double granularityPeriods = Math.Ceiling( (utcNow.Ticks - last.Ticks) / (double)granularity.Ticks );
            if (granularityPeriods == 0) granularityPeriods = 1;

            var nextValueTimestamp = last.AddMilliseconds( granularityPeriods * granularity.TotalMilliseconds );
            return nextValueTimestamp;
        }

        internal void FillValueQueue( DateTime utcNow, Queue<ValueRecord> recordsToSave_ReqOwnLock )
        {
            if (utcNow >= m_NextSaveTime)
            {
                // Advanced before the records are built, so each call that passes the check saves
                // exactly once.
                m_NextSaveTime = ShiftTime( utcNow, m_NextSaveTime, m_SavePeriod );
                

                for (int i = 0; i < m_VariablesToSave.Count; i++)
                {
                    ValueRecord rec = null;
                    // Every record of one call carries the same utcNow, and its Interval is the
                    // save period in seconds.
                    rec = CreateValueRecord( m_VariablesToSave[i], utcNow, m_SavePeriod.TotalSeconds );
                    if(rec != null)
                    {
                        // The queue itself is the lock object, so whoever dequeues must lock on
                        // the same queue.
                        lock (recordsToSave_ReqOwnLock)
                            recordsToSave_ReqOwnLock.Enqueue( rec );
                    }
                }
            }
        }


        internal static ValueRecord CreateValueRecord( SaveItemParameters sip, DateTime utcNow, double interval )
        {
            ValueRecord valueRecord = null;
            try
            {
                if (sip.PropertyToSave != null)
                {
                    // Only values whose quality has its lowest bit set are stored.
                    if (((int)sip.PropertyToSave.GetAttributes().Quality & 1) == 1)
                    {
                        // A property readable as several types is stored as bool first, then
                        // double, then string; a value readable as none of them yields no record.
                        if (sip.PropertyToSave.CanGetType( typeof(bool) ))
                        {
                            valueRecord = new ValueRecord( utcNow, sip.PropertyToSave.GetTypedValue<bool>() );
                        }
                        else if (sip.PropertyToSave.CanGetType( typeof(double) ))
                        {
                            var value = sip.PropertyToSave.GetTypedValue<double>();
                            // Math.Round rounds halves to even by default, so 0.125 with two
                            // places gives 0.12. A place count outside 0 to 15 throws, which the
                            // catch below logs.
                            value = Math.Round( value, sip.TorsaRixSettings.DecimalPlacesForDouble );
                            valueRecord = new ValueRecord( utcNow, value );
                        }
                        else if (sip.PropertyToSave.CanGetType( typeof(string) ))
                        {
                            valueRecord = new ValueRecord( utcNow, sip.PropertyToSave.GetTypedValue<string>() );
                        }
                    }
                }

                if (valueRecord != null)
                {
                    valueRecord.GoodThrough = valueRecord.UtcTimeStamp;
                    valueRecord.Interval = interval;
                    valueRecord.Keys = sip.TorsaRixSettings.Keys;
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and yields null, which FillValueQueue skips.
                valueRecord = null;
                ScadaServerTraceSource.Engine.TraceEvent( TraceEventType.Error, 0, "CreateValueRecord problem: {0}", e );
            }

            return valueRecord;
        }

        /// <summary>
        /// Enumerates the SaveItemParameters entries, each boxed as object.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_VariablesToSave.GetEnumerator();
        }
    }
}
