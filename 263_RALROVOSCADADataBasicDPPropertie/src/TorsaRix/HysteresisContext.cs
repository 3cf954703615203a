/*
 * Decides when a TorsaRix-configured property value is written as a record, keeping a minimum gap
 * between change-driven saves. The change check saves at once on the first call or once the gap
 * has passed, and otherwise marks the change as pending. GetPendingRecordToSave, polled
 * separately, flushes that pending change into a shared queue after the gap. Both methods share
 * m_FirstRun, m_ValueChanged and m_NextChangePossible under one lock.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Logging;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
  internal class HysteresisContext
  {
    /// <summary>
    /// Resolved once in the constructor from the parent data point's value properties by the
    /// configured name; stays null when no name is configured.
    /// </summary>
    private DPValueProperty m_HystReference;
    private SaveItemParameters m_SaveItemParameters;
    private bool m_FirstRun;
    /// <summary>
    /// Earliest UTC time another change-driven save may happen; it starts at DateTime.MinValue, so
    /// the first change is never held back.
    /// </summary>
    private DateTime m_NextChangePossible;
    private static object m_ValueChangedLock = new object();
    private bool m_ValueChanged; // whether value changed since last save

    /// <summary>
    /// Last observed value per type, starting at false, 0.0 and null, so the first read of true, of
    /// a nonzero number or of any string counts as a change.
    /// </summary>
    private bool m_LastBoolValue;
    private double m_LastDoubleValue;
    private string m_LastStringValue;

    public DPValueProperty HystReference { get { return m_HystReference; } }
    internal SaveItemParameters SaveItemParameters { get { return m_SaveItemParameters; } }

    public HysteresisContext(TorsaRixSettingsValueProperty torsaRixValueProperty)
    {
      m_SaveItemParameters = new SaveItemParameters(torsaRixValueProperty);

      if (!String.IsNullOrEmpty(m_SaveItemParameters.TorsaRixSettings.NameOfPropertyAsHystReference))
      {
        m_HystReference = torsaRixValueProperty.ParentDataPoint.ValueProperties[m_SaveItemParameters.TorsaRixSettings.NameOfPropertyAsHystReference];
      }

      m_FirstRun = true;
    }

    internal RALROVO.Db.Server.Shared.ValueRecord GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess(bool useSourcePropertyTimestamp)
    {
      bool valueChanged = false;
      if (m_SaveItemParameters.PropertyToSave != null)
      {
        // Types are tried in the order bool, double, string, and only the first one the property
        // can supply is compared. The last value is updated even when the save is later held back.
        if (m_SaveItemParameters.PropertyToSave.CanGetType(typeof(bool)))
        {
          if (m_LastBoolValue.CompareTo(m_SaveItemParameters.PropertyToSave.GetTypedValue<bool>()) != 0)
          {
            valueChanged = true;
          }
          m_LastBoolValue = m_SaveItemParameters.PropertyToSave.GetTypedValue<bool>();
        }
        else if (m_SaveItemParameters.PropertyToSave.CanGetType(typeof(double)))
        {
          if (m_LastDoubleValue.CompareTo(m_SaveItemParameters.PropertyToSave.GetTypedValue<double>()) != 0)
          {
            valueChanged = true;
          }
          m_LastDoubleValue = m_SaveItemParameters.PropertyToSave.GetTypedValue<double>();
        }
        else if (m_SaveItemParameters.PropertyToSave.CanGetType(typeof(string)))
        {
          if (m_LastStringValue == null || m_LastStringValue.CompareTo(m_SaveItemParameters.PropertyToSave.GetTypedValue<string>()) != 0)
          {
            valueChanged = true;
          }
          m_LastStringValue = m_SaveItemParameters.PropertyToSave.GetTypedValue<string>();
        }
      }

      bool saveNow = false;
      lock (m_ValueChangedLock)
      {
        if (m_FirstRun)
        {
          saveNow = true;
          m_FirstRun = false;
        }
        if (valueChanged) // value has changed since last save, let's save it
        {
          m_ValueChanged = valueChanged;
          // Example: with MinHystChangeRate of 5 s, a change at t=0 saves and moves the gap end to
          // t=5. A change at t=2 only leaves m_ValueChanged true and returns null, to be flushed
          // later by GetPendingRecordToSave.
          if (m_NextChangePossible <= DateTime.UtcNow)
          {
            saveNow = true;
            m_NextChangePossible = DateTime.UtcNow + m_SaveItemParameters.TorsaRixSettings.MinHystChangeRate;
            m_ValueChanged = false;
          }
        }
      }

      if (saveNow)
      {
        return SaveGroup.CreateValueRecord(m_SaveItemParameters, DateTime.UtcNow, m_SaveItemParameters.TorsaRixSettings.Interval.TotalSeconds, useSourcePropertyTimestamp);
      }

      return null;
    }

    internal void GetPendingRecordToSave(Queue<RALROVO.Db.Server.Shared.ValueRecord> recordsToSave_ReqOwnLock, bool useSourcePropertyTimestamp)
    {
      bool valueChanged = false;
      lock (m_ValueChangedLock)
      {
        // A pending change is flushed only after the gap. Taking it clears the flag and starts a
        // new gap, so each held-back change yields at most one record.
        valueChanged = m_ValueChanged && m_NextChangePossible <= DateTime.UtcNow; // must be calculated inside lock
        if (valueChanged) // we want to avoid race conditions and multithreading issues so we calculate valueChanged inside lock
        {
          m_NextChangePossible = DateTime.UtcNow + m_SaveItemParameters.TorsaRixSettings.MinHystChangeRate;
          m_ValueChanged = false;
        }
      }

      if (valueChanged) // value has changed since last save, let's save it
      {
        // this path is here if value has changed since last save and time had elapsed since last save and no save happened during that period
        var newRecordToSave = SaveGroup.CreateValueRecord(m_SaveItemParameters, DateTime.UtcNow, m_SaveItemParameters.TorsaRixSettings.Interval.TotalSeconds, useSourcePropertyTimestamp);
        if (newRecordToSave != null)
        {
          lock (recordsToSave_ReqOwnLock)
          {
            recordsToSave_ReqOwnLock.Enqueue(newRecordToSave);
          }
        }
      }
    }
  }
}
