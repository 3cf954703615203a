/*
 * Carries a MaskValueActionValue as an action parameter, so an operator-supplied pair of masks can
 * be serialized and handed to the mask init action. SetValue accepts only that struct type and
 * reports success as a bool; ReadFrom and WriteTo persist the struct as one object element named
 * value.
 */
using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.Core.Utility;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
  [SerializationGuid("206DC8E3-1009-4972-9BB8-CA79E571CB05")]
  public class MaskValueActionParameterSerializationWrapper : ActionParameterSerializationWrapper
  {
    #region Private fields

    private MaskValueActionValue m_Value;

    #endregion

    #region Construction

    /// <summary>
    /// Starts with both masks zero; applied by MaskValueInitActionProperty these set the target to
    /// 0, since 0 | (old &amp; 0) is 0.
    /// </summary>
    public MaskValueActionParameterSerializationWrapper ()
      : this (new MaskValueActionValue () { AndMask = 0, NopMask = 0 })
    {
    }

    public MaskValueActionParameterSerializationWrapper (MaskValueActionValue value)
    {
      m_Value = value;
    }

    #endregion

    #region Overrides

    public override Type WrappedValueType
    {
      get { return typeof (MaskValueActionValue); }
    }

    public override object Value { get { return m_Value; } }

    public override bool SetValue (object value)
    {
      //---------------------------------------------------------
      // Return result
      if (value != null)
      {
        // The cast unboxes; a value of another type throws InvalidCastException, which is
        // swallowed so the method returns false and the previous value stays.
        try
        {
          m_Value = (MaskValueActionValue) value;
          return true;
        }
        catch
        {
        }
      }

      // Reached for null or for a value of the wrong type.
      return false;
    }

    public override void ReadFrom (IReader reader)
    {
      m_Value = reader.ReadObject<MaskValueActionValue> ("http://dev.vendor.example/scada/basic-props", "value");
    }

    public override void WriteTo (IWriter writer)
    {
      writer.WriteObject ("http://dev.vendor.example/scada/basic-props", "value", m_Value);
    }

    #endregion
  }
}
