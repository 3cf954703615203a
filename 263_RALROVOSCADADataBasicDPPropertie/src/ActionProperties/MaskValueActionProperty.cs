/*
 * Implements an action that changes one value property of its parent data point according to a
 * StateMapping. A mapping of type Value writes its fixed decimal value; any other mapping
 * transforms the current bits through ProduceMaskedOutput. The action takes no operator parameter,
 * so everything comes from the configured mapping and property name. Each outcome is logged, and a
 * missing property or a Value mapping without a value is logged as a misconfiguration. The
 * mapping, target name and a time-button duration are persisted with the property's content.
 */
using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  [SerializationGuid("01A4AAC0-700F-44F9-B965-D46EBB41AEEE")]
  public class MaskValueActionProperty : DPActionProperty
  {
    #region Private fields

    /// <summary>
    /// Name of the value property to modify, looked up on each execution; defaults to Source.
    /// </summary>
    private string m_ToBeModifiedPropertyName;

    /// <summary>
    /// Decides the result: a fixed decimal for Value mappings, otherwise a mask applied to the
    /// current value.
    /// </summary>
    private StateMapping m_MaskValue;

    /// <summary>
    /// Persisted as timeFuncDur; zero when not given to a constructor.
    /// </summary>
    private TimeSpan m_TimeButtonFunctionDuration;

    #endregion

    #region Construction

    public MaskValueActionProperty (DataPoint parentDataPoint)
      : this ("???", parentDataPoint)
    {
    }

    public MaskValueActionProperty (string name, DataPoint parentDataPoint)
      : base (name, parentDataPoint)
    {
      // Matches the reader's fallbacks, so a new instance and one read from data without these
      // elements agree.
      m_ToBeModifiedPropertyName = "Source";
      m_TimeButtonFunctionDuration = TimeSpan.Zero;
    }

    public MaskValueActionProperty (string name,
      string toBeModifiedPropertyName, StateMapping maskValue, DataPoint parentDataPoint)
      : base (name, parentDataPoint)
    {
      m_ToBeModifiedPropertyName = toBeModifiedPropertyName;
      m_MaskValue = maskValue;
    }

    public MaskValueActionProperty (string name,
      string toBeModifiedPropertyName, TimeSpan timeButtonFunctionDuration,
      StateMapping maskValue, DataPoint parentDataPoint)
      : base (name, parentDataPoint)
    {
      m_ToBeModifiedPropertyName = toBeModifiedPropertyName;
      m_MaskValue = maskValue;
      m_TimeButtonFunctionDuration = timeButtonFunctionDuration;
    }

    #endregion

    #region Public properties

    public StateMapping MaskValue { get { return m_MaskValue; } set { m_MaskValue = value; } }

    /// <summary>
    /// No setter; change it only through a constructor or deserialization.
    /// </summary>
    public string ToBeModifiedPropertyName { get { return m_ToBeModifiedPropertyName; } }

    public TimeSpan TimeButtonFunctionDuration { get { return m_TimeButtonFunctionDuration; } }

    #endregion

    #region DPProperty implementation

    public override bool IsServerProperty {  get { return false; } }

    public override bool IsDefinitionProperty { get { return false; } }

    #endregion

    #region DPActionProperty implementation

    /// <summary>
    /// Null tells callers no operator input is needed.
    /// </summary>
    public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
    {
      return null;
    }

    public override ExecuteActionResult ExecuteActionInDefaultManner (
      ActionParameterSerializationWrapper parameter, Core.Access.Authentication.PrincipalBase principal, IEventSystemRegister eventSystems, IActionsRegister executeActions)
    {
      //---------------------------------------------------------
      // Calculate result
      ExecuteActionResult returnValue = ExecuteActionResult.ExecutedInDefaultMannerBase;

      DPValueProperty toBeModifiedProperty = ParentDataPoint.GetValueProperty (m_ToBeModifiedPropertyName);
      if (toBeModifiedProperty != null)
      {
        // A Value mapping replaces the property outright instead of masking it.
        if (m_MaskValue.Type == StateMappingType.Value)
        {
          // Without a value there is nothing to write, so the property is left unchanged and the
          // misconfiguration is logged.
          if (m_MaskValue.Value.HasValue)
          {
            // Read as decimal, the type of the mapping's value, so the log shows old and new in
            // the same type.
            decimal oldValue = toBeModifiedProperty.GetTypedValue<decimal>();

            toBeModifiedProperty.SetValue (m_MaskValue.Value.Value, ValuePropertyAttributes.NowAndGood, false);

            // Write the standard action log
            returnValue.LogWritten = LogValueChangedByActionInDefaultManner (
              eventSystems, principal?.Identity, m_ToBeModifiedPropertyName, "decimal", oldValue, null, m_MaskValue.Value.Value, null);
          }
          else
          {
            returnValue.LogWritten = LogMisconfiguredInDefaultManner (
              eventSystems, principal?.Identity, m_ToBeModifiedPropertyName, "decimal");
          }
        }
        else
        {
          // The current value is cast to ulong so the mapping works on the raw 64-bit pattern,
          // then cast back to long for storage.
          long oldValue = toBeModifiedProperty.GetTypedValue<long>();
          long newValue = (long) m_MaskValue.ProduceMaskedOutput ((ulong) oldValue);

          toBeModifiedProperty.SetValue (newValue, ValuePropertyAttributes.NowAndGood, false);

          // Write the standard action log
          returnValue.LogWritten = LogValueChangedByActionInDefaultManner (
            eventSystems, principal?.Identity, m_ToBeModifiedPropertyName, "masked", oldValue, null, newValue, null);
        }
      }
      else
      {
        // Write the standard misconfigured log
        returnValue.LogWritten = LogMisconfiguredInDefaultManner (
          eventSystems, principal?.Identity, m_ToBeModifiedPropertyName, "masked");
      }

      //---------------------------------------------------------
      // Return result
      return returnValue;
    }

    public override string DefaultName { get { return "maskValueAction"; } }

    #endregion

    #region IRalrovoSerializable implementation
    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess (IReader reader)
    {
      base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess (reader);

      // Missing elements fall back to Source and TimeSpan.Zero; the order mask, toBeModified,
      // timeFuncDur must match WriteContent.
      m_MaskValue = reader.ReadObject<StateMapping> ("http://dev.vendor.example/scada/basic-props", "mask");
      m_ToBeModifiedPropertyName = StringHelper.InternSafe (reader.ReadValueAsElement ("http://dev.vendor.example/scada/basic-props", "toBeModified", "Source"));
      m_TimeButtonFunctionDuration = reader.ReadValueAsElement ("http://dev.vendor.example/scada/basic-props", "timeFuncDur", TimeSpan.Zero);
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess (IWriter writer)
    {
      base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess (writer);

      //---------------------------------------------------------
      // Write values
      writer.WriteObject ("http://dev.vendor.example/scada/basic-props", "mask", m_MaskValue);
      writer.WriteValueAsElement ("http://dev.vendor.example/scada/basic-props", "toBeModified", m_ToBeModifiedPropertyName);
      // Passes default(TimeSpan) as the default, which equals the TimeSpan.Zero the reader falls
      // back to.
      writer.WriteValueAsElement ("http://dev.vendor.example/scada/basic-props", "timeFuncDur", m_TimeButtonFunctionDuration, default (TimeSpan));
    }
    #endregion
  }
}
