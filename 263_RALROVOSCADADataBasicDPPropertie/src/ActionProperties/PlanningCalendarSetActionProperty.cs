/*
 * Applies operator-supplied calendar changes to a planning calendar value property on the parent
 * data point. CreateActionParameterWrapper hands out a wrapper to carry the changes, and
 * ExecuteActionInDefaultManner reads the current calendar, builds a new value with the changes
 * applied and stores it. The target property is named by a single string persisted as the
 * definition attribute, defaulting to PlanningCalendar. A missing property is logged as a
 * misconfiguration instead.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  /// <summary>
  /// Action that applies the calendar changes passed by the operator to a data point's planning
  /// calendar property.
  /// </summary>
  [SerializationGuid("E6625F08-D4A7-41BC-A861-2388B2837BCF")]
  public class PlanningCalendarSetActionProperty : DPActionProperty
  {
    #region Construction

    public PlanningCalendarSetActionProperty (DataPoint parentDataPoint)
      : this ("???", parentDataPoint)
    {
    }

    public PlanningCalendarSetActionProperty (string name, DataPoint parentDataPoint)
      : base (name, parentDataPoint)
    {
      // Same default as the reader uses when the definition attribute is absent.
      m_DefinitionPropertyName = "PlanningCalendar";
    }

    public PlanningCalendarSetActionProperty (string name, string definitionPropertyName,
      DataPoint parentDataPoint)
      : base (name, parentDataPoint)
    {
      m_DefinitionPropertyName = definitionPropertyName;
    }

    #endregion

    #region DPProperty implementation

    /// <summary>
    /// Both flags are false, as for the other action properties shown.
    /// </summary>
    public override bool IsServerProperty { get { return false; } }

    public override bool IsDefinitionProperty { get { return false; } }

    #endregion

    #region DPActionProperty implementation

    public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
    {
      // Returned every time, since the action needs the operator's changes as input.
      return new PlanningCalendarSetActionPropertySerializationWrapper();
    }

    public override ExecuteActionResult ExecuteActionInDefaultManner (
      ActionParameterSerializationWrapper parameter, Core.Access.Authentication.PrincipalBase principal,
      IEventSystemRegister eventSystems, IActionsRegister executeActions)
    {
      //---------------------------------------------------------
      // Calculate result
      ExecuteActionResult returnValue = ExecuteActionResult.ExecutedInDefaultMannerBase;

      // Looked up by name on each run; the current calendar is then read, a new value built from
      // it with the changes applied and stored, and the out result discarded. The log records N/A
      // for old and new rather than the calendars.
      DPValueProperty definitionProperty = m_ParentDataPoint.GetValueProperty (m_DefinitionPropertyName);
      // parameter must be non-null and hold the PlanningCalendarSetActionWrapperValue of its
      // wrapper; a null parameter throws NullReferenceException and another type throws
      // InvalidCastException.
      if (definitionProperty != null)
      {
        //-----------------------------------------------------
        // Set the new value: the changes applied to the calendar's current value
        definitionProperty.SetValue (
          definitionProperty.GetTypedValue<PlanningCalendarEvents> ().CreateNewValueByApplyingChangesAndGetResult (
            (PlanningCalendarSetActionWrapperValue) parameter.Value, out _),
          ValuePropertyAttributes.NowAndGood, false);

        // Write the standard action log
        returnValue.LogWritten = LogValueChangedByActionInDefaultManner (
          eventSystems, principal?.Identity, m_DefinitionPropertyName, "Calendar", "N/A", null, "N/A", null);
      }
      else
      {
        // Write the standard misconfigured log
        returnValue.LogWritten = LogMisconfiguredInDefaultManner (
          eventSystems, principal?.Identity, m_DefinitionPropertyName, "Calendar");
      }

      //---------------------------------------------------------
      // Return result
      return returnValue;
    }

    public override string DefaultName { get { return "panCalSetAction"; } }

    #endregion

    #region IRalrovoSerializable implementation
    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess (IReader reader)
    {
      base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess (reader);

      // Stored as an attribute, unlike the element-based names of the other actions; a missing
      // attribute falls back to PlanningCalendar.
      m_DefinitionPropertyName = StringHelper.InternSafe (reader.ReadValueAsAttribute ("http://dev.vendor.example/scada/basic-props", "definition", "PlanningCalendar"));
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess (IWriter writer)
    {
      base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess (writer);

      writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/basic-props", "definition", m_DefinitionPropertyName);
    }
    #endregion

    #region Public properties

    public string DefinitionPropertyName { get { return m_DefinitionPropertyName; } set { m_DefinitionPropertyName = value; } }

    #endregion

    #region Private fields

    /// <summary>
    /// Name of the value property holding the PlanningCalendarEvents value to change.
    /// </summary>
    private string m_DefinitionPropertyName;

    #endregion
  }
}
