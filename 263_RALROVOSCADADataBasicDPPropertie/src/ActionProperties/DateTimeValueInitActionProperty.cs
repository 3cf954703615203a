/*
 * Implements an action that sets a DateTime value property of its parent data point, either to a
 * value the operator enters or to a fixed value configured for non-interactive use.
 * CreateActionParameterWrapper decides which: it returns a wrapper only when interactive input is
 * on, and ExecuteActionInDefaultManner treats a null parameter as a request for the configured
 * value. Execution reads the old value, writes the new one and logs the change, or logs a
 * misconfiguration when the target property is missing. A TimeZoneHelper is persisted after the
 * base content.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  [SerializationGuid("6B0030B3-78FB-40EA-854C-D4DFC41DF3F2")]
  public class DateTimeValueInitActionProperty : ValueInitActionPropertyBase<DateTime>
  {
    #region Private fields

    /// <summary>
    /// Set through the TimeZoneHelper property or by deserialization, and written back with the
    /// property's content.
    /// </summary>
    private TimeZoneHelper m_TimeZoneHelper;
    #endregion

    #region Construction

    public DateTimeValueInitActionProperty (DataPoint parentDataPoint)
      : this ("???", parentDataPoint)
    {
    }

    public DateTimeValueInitActionProperty (string name, DataPoint parentDataPoint)
      : base (name, parentDataPoint)
    {
    }

    public DateTimeValueInitActionProperty (string name, string targetPropertyName,
      bool interactiveValueInput, DateTime nonInteractiveValue, DataPoint parentDataPoint)
      : base (name, targetPropertyName, interactiveValueInput, nonInteractiveValue, parentDataPoint)
    {
    }

    #endregion

    #region Public properties

    public TimeZoneHelper TimeZoneHelper { get { return m_TimeZoneHelper; }  set { m_TimeZoneHelper = value; } }

    #endregion

    #region Overrides

    public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
    {
      // The wrapper starts at DateTimeHelper.UtcMin for the operator to fill in; returning null
      // when input is not interactive makes execution fall back to m_NonInteractiveValue.
      if (m_InteractiveValueInput)
        return new DateTimeValueActionParameterSerializationWrapper (DateTimeHelper.UtcMin);
      else
        return null;
    }

    public override ExecuteActionResult ExecuteActionInDefaultManner (
      ActionParameterSerializationWrapper parameter, Core.Access.Authentication.PrincipalBase principal,
      IEventSystemRegister eventSystems, IActionsRegister executeActions)
    {
      //---------------------------------------------------------
      // Calculate result
      ExecuteActionResult returnValue = ExecuteActionResult.ExecutedInDefaultMannerBase;

      DPValueProperty targetProperty = m_ParentDataPoint.GetValueProperty (m_TargetPropertyName);
      if (targetProperty != null)
      {
        // Read before SetValue so the log can report the value being replaced.
        DateTime oldValue = targetProperty.GetTypedValue<DateTime>();
        // parameter.Value is unboxed to DateTime, so a wrapper holding any other type throws
        // InvalidCastException here.
        DateTime newValue = parameter != null ? (DateTime) parameter.Value : m_NonInteractiveValue;

        targetProperty.SetValue (newValue, ValuePropertyAttributes.NowAndGood, false);

        // Write the standard action log
        returnValue.LogWritten = base.LogValueChangedByActionInDefaultManner (
          eventSystems, principal?.Identity, m_TargetPropertyName, "DateTime", oldValue, targetProperty.Unit, newValue, targetProperty.Unit);
      }
      else
      {
        // Write the standard misconfigured log
        returnValue.LogWritten = LogMisconfiguredInDefaultManner (
          eventSystems, principal?.Identity, m_TargetPropertyName, "DateTime");
      }

      //---------------------------------------------------------
      // Return result
      return returnValue;
    }

    public override string DefaultName {  get { return "dateTimeInitAction"; } }

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess (IReader reader)
    {
      base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess (reader);

      // Read after the base content, in the same order WriteContent writes it; changing one order
      // without the other misreads stored data.
      m_TimeZoneHelper = TimeZoneHelper.ReadFrom(reader, (string) null);
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess (IWriter writer)
    {
      base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess (writer);

      // m_TimeZoneHelper is a struct: unless set or read, it is the empty helper, which writes no
      // time zone attribute.
      m_TimeZoneHelper.WriteTo (writer);
    }

    #endregion
  }
}
