/*
 * Implements an action that sets a 64-bit integer value property of its parent data point, either
 * to a value the operator enters or to a configured non-interactive value. A wrapper is offered
 * only when interactive input is on; a null parameter at execution selects the configured value.
 * Execution records the old value, writes the new one and logs both, or logs a misconfiguration
 * when the target is missing.
 */
using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  [SerializationGuid("3E2FAB7A-0D51-41F1-81A1-D44854AA0D06")]
  public class Int64ValueInitActionProperty : ValueInitActionPropertyBase<long>
  {
    #region Construction

    public Int64ValueInitActionProperty (DataPoint parentDataPoint)
      : this ("???", parentDataPoint)
    {
    }

    public Int64ValueInitActionProperty (string name, DataPoint parentDataPoint)
      : base (name, parentDataPoint)
    {
    }

    public Int64ValueInitActionProperty (string name, string targetPropertyName, bool interactiveValueInput, long nonInteractiveValue, DataPoint parentDataPoint)
      : base (name, targetPropertyName, interactiveValueInput, nonInteractiveValue, parentDataPoint)
    {
    }

    #endregion

    #region Overrides

    public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
    {
      //---------------------------------------------------------
      // Create result
      if (m_InteractiveValueInput)
        return new Int64ValueActionParameterSerializationWrapper (0);
      else
        return null;
    }

    #endregion

    #region Overrides

    public override ExecuteActionResult ExecuteActionInDefaultManner (
      ActionParameterSerializationWrapper parameter, Core.Access.Authentication.PrincipalBase principal, IEventSystemRegister eventSystems, IActionsRegister executeActions)
    {
      //---------------------------------------------------------
      // Calculate result
      ExecuteActionResult returnValue = ExecuteActionResult.ExecutedInDefaultMannerBase;

      DPValueProperty targetProperty = ParentDataPoint.GetValueProperty (m_TargetPropertyName);
      if (targetProperty != null)
      {
        // Read before SetValue so the log can show what was replaced.
        long oldValue = targetProperty.GetTypedValue<long>();
        // The parameter's value is unboxed as long, so it must come from an Int64 wrapper; a boxed
        // int or other type throws InvalidCastException.
        long newValue = parameter != null ? (long) parameter.Value : m_NonInteractiveValue;

        targetProperty.SetValue (newValue, ValuePropertyAttributes.NowAndGood, false);

        // Write the standard action log
        returnValue.LogWritten = LogValueChangedByActionInDefaultManner (
          eventSystems, principal?.Identity, m_TargetPropertyName, "Int64", oldValue, targetProperty.Unit, newValue, targetProperty.Unit);
      }
      else
      {
        // Write the standard misconfigured log
        returnValue.LogWritten = LogMisconfiguredInDefaultManner (
          eventSystems, principal?.Identity, m_TargetPropertyName, "Int64");
      }

      //---------------------------------------------------------
      // Return result
      return returnValue;
    }

    public override string DefaultName {  get { return "int64InitAction"; } }

    #endregion
  }
}
