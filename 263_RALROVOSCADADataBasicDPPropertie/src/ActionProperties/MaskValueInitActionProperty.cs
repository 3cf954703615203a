/*
 * Implements an action that rewrites a 64-bit integer value property of its parent data point from
 * a pair of masks. The masks come from the operator through a
 * MaskValueActionParameterSerializationWrapper when interactive input is on, otherwise from the
 * configured non-interactive value. Execution combines the masks with the old value, writes the
 * result and logs old and new, or logs a misconfiguration when the target property is missing.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  [SerializationGuid("048DF84E-73E5-444E-8890-7CDEBA28E4CE")]
  public class MaskValueInitActionProperty : ObjectValueInitActionPropertyBase<MaskValueActionValue>
  {
    #region Construction

    public MaskValueInitActionProperty (DataPoint parentDataPoint)
      : this ("???", parentDataPoint)
    {
    }

    public MaskValueInitActionProperty (string name, DataPoint parentDataPoint)
      : base (name, parentDataPoint)
    {
    }

    public MaskValueInitActionProperty (string name, string targetPropertyName, bool interactiveValueInput, MaskValueActionValue nonInteractiveValue, DataPoint parentDataPoint)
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
        return new MaskValueActionParameterSerializationWrapper();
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
        // Unboxed as MaskValueActionValue, so the parameter must come from the matching wrapper.
        MaskValueActionValue value = parameter != null ? (MaskValueActionValue) parameter.Value : m_NonInteractiveValue;
        long oldValue = targetProperty.GetTypedValue<long>();
        // NopMask picks the bits kept from the old value and AndMask is ORed in: old 10 (1010),
        // NopMask 12 (1100), AndMask 1 gives 8 | 1 = 9.
        long newValue = (long) value.AndMask | (oldValue & (long) value.NopMask);

        targetProperty.SetValue (newValue, ValuePropertyAttributes.NowAndGood, false);

        // Write the standard action log
        returnValue.LogWritten = LogValueChangedByActionInDefaultManner (
          eventSystems, principal?.Identity, m_TargetPropertyName, "masked", oldValue, null, newValue, null);
      }
      else
      {
        // Write the standard misconfigured log
        returnValue.LogWritten = LogMisconfiguredInDefaultManner (
          eventSystems, principal?.Identity, m_TargetPropertyName, "masked");
      }

      //---------------------------------------------------------
      // Return result
      return returnValue;
    }

    public override string DefaultName { get { return "maskInitAction"; } }

    #endregion
  }
}
