/*
 * Tracks one property's value for the TorsaRix save logic and decides when a ValueRecord should be
 * produced, allowing at most one recorded change per MinHystChangeRate.
 * GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess compares the current value with the
 * last one seen. It then either returns a record at once or leaves the change pending.
 * GetPendingRecordToSave later moves such a pending change into a shared queue once the wait has
 * passed. Both paths share the pending flag and the next allowed time, guarded by one lock.
 */
using System;
using System.Collections.Generic;

using RALROVO.Db.Server.Shared;
using RALROVO.Db.ServerAccess;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
    internal class HysteresisContext
    {
        /// <summary>
        /// Static, so one lock object serializes these sections across every HysteresisContext
        /// instance, not just this one.
        /// </summary>
        private static object m_ValueChangedLock = new object();


        private DPValueProperty m_HystReference;
        private SaveItemParameters m_SaveItemParameters;
        
        private bool m_FirstRun;
        /// <summary>
        /// Earliest UTC time at which another change may be recorded; it starts at
        /// DateTime.MinValue, so the first detected change always passes.
        /// </summary>
        private DateTime m_NextChangePossible;
        private bool m_LastBoolValue;
        private double m_LastDoubleValue;
        private string m_LastStringValue;
        /// <summary>
        /// Set when a change was seen but held back by the rate limit; cleared whenever a record
        /// for it is produced.
        /// </summary>
        private bool m_ValueChanged;
        


        public DPValueProperty HystReference
        {
            get { return m_HystReference; }
        }

        internal SaveItemParameters SaveItemParameters
        {
            get { return m_SaveItemParameters; }
        }
        

        public HysteresisContext(TorsaRixSettingsValueProperty torsaRixValueProperty)
        {
            m_SaveItemParameters = new SaveItemParameters(torsaRixValueProperty);
            // When the setting's name is null or empty, no reference property is looked up and
            // HystReference stays null.
            if (!string.IsNullOrEmpty(m_SaveItemParameters.TorsaRixSettings.NameOfPropertyAsHystReference))
            {
                m_HystReference = torsaRixValueProperty.ParentDataPoint.ValueProperties[m_SaveItemParameters.TorsaRixSettings.NameOfPropertyAsHystReference];
            }
            // Makes the first call to GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess
            // produce a record even when no change is detected.
            m_FirstRun = true;            
        }

        internal ValueRecord GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess()
        {
            bool valueHasChanged = false;
            if (m_SaveItemParameters.PropertyToSave != null) 
            {
                // The type is probed in the order bool, double, string, and only the first
                // readable type is compared. The last-seen fields start at false and 0, so a first
                // value of false or 0 counts as unchanged. A string always counts as changed on
                // the first call because m_LastStringValue starts null.
                if (m_SaveItemParameters.PropertyToSave.CanGetType(typeof(bool)))
                {
                    if (m_LastBoolValue.CompareTo(m_SaveItemParameters.PropertyToSave.GetTypedValue<bool>()) != 0)
                    {
                        valueHasChanged = true;
                    }
                    m_LastBoolValue = m_SaveItemParameters.PropertyToSave.GetTypedValue<bool>();
                }
                else if (m_SaveItemParameters.PropertyToSave.CanGetType(typeof(double)))
                {
                    if (m_LastDoubleValue.CompareTo(m_SaveItemParameters.PropertyToSave.GetTypedValue<double>()) != 0)
                    {
                        valueHasChanged = true;
                    }
                    m_LastDoubleValue = m_SaveItemParameters.PropertyToSave.GetTypedValue<double>();
                }
                else if (m_SaveItemParameters.PropertyToSave.CanGetType(typeof(string)))
                {
                    if (m_LastStringValue == null || m_LastStringValue.CompareTo(m_SaveItemParameters.PropertyToSave.GetTypedValue<string>()) != 0)
                    {
                        valueHasChanged = true;
                    }
                    m_LastStringValue = m_SaveItemParameters.PropertyToSave.GetTypedValue<string>();
                }
            }


            bool record = false;
            lock (m_ValueChangedLock)
            {
                if (m_FirstRun)
                {
                    record = true;
                    m_FirstRun = false;
                }
                if (valueHasChanged)
                {
                    m_ValueChanged = valueHasChanged;
                    // Example with a MinHystChangeRate of 10 s: a change at t=0 records and moves
                    // the next allowed time to t=10. A change at t=3 only leaves m_ValueChanged
                    // set, and GetPendingRecordToSave records it at t=10 or later.
                    if (m_NextChangePossible <= DateTime.UtcNow)
                    {
                        record = true;
                        m_NextChangePossible = DateTime.UtcNow + m_SaveItemParameters.TorsaRixSettings.MinHystChangeRate;
                        m_ValueChanged = false;
                    }
                }
            }
            if (record)
            {
                return SaveGroup.CreateValueRecord(m_SaveItemParameters, DateTime.UtcNow, m_SaveItemParameters.TorsaRixSettings.Interval.TotalSeconds);                
            }
            return null;
        }

        internal void GetPendingRecordToSave(Queue<ValueRecord> recordsToSave_ReqOwnLock)
        {
            bool record = false;
            lock (m_ValueChangedLock)
            {
                // Resetting the time and the flag inside the lock keeps a second caller from
                // recording the same pending change twice.
                record = (m_ValueChanged && (m_NextChangePossible <= DateTime.UtcNow));
                if (record)
                {
                    m_NextChangePossible = DateTime.UtcNow + m_SaveItemParameters.TorsaRixSettings.MinHystChangeRate;
                    m_ValueChanged = false;
                }
            }
            if (record)
            {
                ValueRecord valueRecordData = SaveGroup.CreateValueRecord(m_SaveItemParameters, DateTime.UtcNow, m_SaveItemParameters.TorsaRixSettings.Interval.TotalSeconds);
                if (valueRecordData != null)
                {
                    // The queue is locked on itself, so every other writer of the same queue must
                    // lock that same object.
                    lock (recordsToSave_ReqOwnLock)
                    {
                        recordsToSave_ReqOwnLock.Enqueue(valueRecordData);
                    }
                }
            }
        }        
    }
}
