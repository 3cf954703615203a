/*
 * Implements an action that adds the current value of one value property, the difference, to
 * another, the target, on the same data point, and writes the sum back to the target. It takes no
 * operator input, so no parameter wrapper is created. Both property names come from constructors,
 * the public properties or deserialization, and default to Inc and Output. Each run logs the
 * change, or logs a misconfiguration when either property is missing.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  [SerializationGuid("2E0A871A-AF8E-4234-8D27-E3145AEB6BD3")]
  public class IncDecActionProperty : DPActionProperty
  {
    #region Construction

    public IncDecActionProperty (DataPoint parentDataPoint)
      : this ("???", parentDataPoint)
    {
    }

    public IncDecActionProperty (string name, DataPoint parentDataPoint)
      : this (name, "Inc", "Output", parentDataPoint)
    {
    }

    /// <summary>
    /// Stores only the names; the properties are looked up by name at each execution, so a missing
    /// property shows up then as a misconfiguration.
    /// </summary>
    public IncDecActionProperty (string name, string diffPropertyName, string targetPropertyName,
      DataPoint parentDataPoint)
      : base (name, parentDataPoint)
    {
      m_DifferencePropertyName = diffPropertyName;
      m_TargetPropertyName = targetPropertyName;
    }

    #endregion

    #region DPProperty implementation

    public override bool IsServerProperty {  get { return false; } }

    public override bool IsDefinitionProperty { get { return false; } }

    #endregion

    #region DPActionProperty implementation

    public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
    {
      // Null tells callers the action takes no parameter; the amount comes from the difference
      // property.
      return null;
    }

    public override ExecuteActionResult ExecuteActionInDefaultManner (
      ActionParameterSerializationWrapper parameter, Core.Access.Authentication.PrincipalBase principal,
      IEventSystemRegister eventSystems, IActionsRegister executeActions)
    {
      //---------------------------------------------------------
      // Calculate result
      ExecuteActionResult returnValue = ExecuteActionResult.ExecutedInDefaultMannerBase;

      DPValueProperty diffProperty = ParentDataPoint.GetValueProperty (m_DifferencePropertyName);
      DPValueProperty targetProperty = ParentDataPoint.GetValueProperty(m_TargetPropertyName);

      // Both lookups must succeed; if either fails, nothing is written and the misconfigured log
      // names only the target property.
      if (diffProperty != null && targetProperty != null)
      {
        double oldValue = targetProperty.GetTypedValue<double>();
        // Both values are read as double: with target 10.5 and difference -2 the target becomes
        // 8.5, so a negative difference decrements.
        double newValue = diffProperty.GetTypedValue<double>() + oldValue;

        targetProperty.SetValue (newValue, ValuePropertyAttributes.NowAndGood, false);

        // Write the standard action log
        returnValue.LogWritten = LogValueChangedByActionInDefaultManner (
          eventSystems, principal?.Identity, m_TargetPropertyName, "Inc/Dec", oldValue, targetProperty.Unit, newValue, targetProperty.Unit);
      }
      else
      {
        // Write the standard misconfigured log
        returnValue.LogWritten = LogMisconfiguredInDefaultManner (
          eventSystems, principal?.Identity, m_TargetPropertyName, "Inc/Dec");
      }

      //---------------------------------------------------------
      // Return result
      return returnValue;
    }

    public override string DefaultName { get { return "incDecAction"; } }

    #endregion

    #region IRalrovoSerializable implementation
    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess (IReader reader)
    {
      base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess (reader);

      // Elements missing from stored data fall back to the same Inc and Output defaults the
      // constructors use; the names are read in the order WriteContent writes them.
      m_DifferencePropertyName = StringHelper.InternSafe (reader.ReadValueAsElement ("http://dev.vendor.example/scada/basic-props", "diff", "Inc"));
      m_TargetPropertyName = StringHelper.InternSafe (reader.ReadValueAsElement ("http://dev.vendor.example/scada/basic-props", "target", "Output"));
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess (IWriter writer)
    {
      base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess (writer);

      writer.WriteValueAsElement ("http://dev.vendor.example/scada/basic-props", "diff", m_DifferencePropertyName);
      writer.WriteValueAsElement ("http://dev.vendor.example/scada/basic-props", "target", m_TargetPropertyName);
    }
    #endregion

    #region Public properties

    public string TargetPropertyName { get { return m_TargetPropertyName; } set { m_TargetPropertyName = value; } }

    public string DifferencePropertyName { get { return m_DifferencePropertyName; } set { m_DifferencePropertyName = value; } }

    #endregion

    #region Private fields

    /// <summary>
    /// Name of the value property whose value is added to the target on each execution.
    /// </summary>
    private string m_DifferencePropertyName;

    private string m_TargetPropertyName;

    #endregion
  }
}
