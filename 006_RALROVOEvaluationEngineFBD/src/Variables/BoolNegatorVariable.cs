/*
 * Wraps a boolean variable and presents its inverted value, as SlaveTerminal does for a negated
 * input. Every read takes the source's value and inverts it, and every write inverts the incoming
 * value before storing it in the source, so the wrapper itself holds no value. Value attributes,
 * commit and storage all go through to the source, so both views stay consistent.
 */
using System;
using System.Globalization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
internal class BoolNegatorVariable : IVariable, IInputTransformationVariable
{
  private IVariable m_source;

  /// <summary>
  /// Copies the source's parent node, name and unit once; the GUID stays Guid.Empty through the
  /// three-argument base constructor.
  /// </summary>
  public BoolNegatorVariable(IVariable source) : base(source.ParentNode, source.Name, source.Unit)
  {
    m_source = source;
  }

  public override System.Type UnderlyingType   {get { return typeof(System.Boolean);}}

  /// <summary>
  /// Reads are computed from the source on every call, so they follow later changes to the source.
  /// </summary>
  public override bool GetBoolValue()
  {
    return !m_source.GetBoolValue();
  }

  public override bool GetBoolValue(out ValueAttributes value_attribs)
  {
    return !m_source.GetBoolValue(out value_attribs);
  }

  /// <summary>
  /// Numeric views map the inverted boolean to 0 or 1: a true source gives 0, a false source gives
  /// 1.
  /// </summary>
  public override double GetDoubleValue()
  {
    if (m_source.GetBoolValue())
    {
      return 0;
    }
    return 1;
  }

  public override double GetDoubleValue(out ValueAttributes value_attribs)
  {
    if (m_source.GetBoolValue(out value_attribs))
    {
      return 0;
    }
    return 1;
  }

  public override long GetInt64Value()
  {
    if (m_source.GetBoolValue())
    {
      return 0;
    }
    return 1;
  }

  public override long GetInt64Value(out ValueAttributes value_attribs)
  {
    if (m_source.GetBoolValue(out value_attribs))
    {
      return 0;
    }
    return 1;
  }

  /// <summary>
  /// The formatting string is ignored; the result is "True" or "False", unlike GetStringForStorage,
  /// which writes "true" or "false".
  /// </summary>
  public override string GetStringValue(string formatting_string)
  {
    return (!m_source.GetBoolValue()).ToString(CultureInfo.InvariantCulture);
  }

  public override string GetStringValue(string formatting_string, out ValueAttributes value_attribs)
  {
    return (!m_source.GetBoolValue(out value_attribs)).ToString(CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Copies the negated value together with the ValueAttributes to the destination value
  /// </summary>
  public override void CopyTo(IVariable destination)
  {
    // The inverted value goes out with the source's attributes, because the wrapper stores no
    // attributes of its own.
    destination.SetBoolValue(!m_source.GetBoolValue(), m_source.ValueAttrs);
  }

  /// <summary>
  /// Zkopiruje negovanou hodnotu do komunikacni promenne.
  /// </summary>
  public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
  {    
    destination.SetBoolValue(selection_type, !m_source.GetBoolValue(), m_source.ValueAttrs.RuntimeAttributes, ValueTransformation.Default);
  }

  /// <summary>
  /// Prevezme negovanou hodnotu z komunikacni promenne.
  /// </summary>
  public override void CopyFrom(CommunicationVariable source)
  {
    RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.RuntimeValueAttributes runtimeValueAttributes;

    // Takes the communication variable's written value, inverts it and stores it in the source
    // together with the communication runtime attributes.
    bool b = !source.GetBool(ValueSelection.WrittenValue, out runtimeValueAttributes, ValueTransformation.Default);

    m_source.SetBoolValue(b, new ValueAttributes(runtimeValueAttributes));
  }

  public override bool XChangedDuringEvaluationAndNewValue()
  {
    // The wrapper keeps no value of its own to track, so it never reports a change.
    return false;
  }

  public override VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection)
  {
    RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.RuntimeValueAttributes runtimeValueAttributes;

    // The communication value is compared with the inverted value, so a source of false matches a
    // communication value of true.
    bool val = comm_variable.GetBool(selection, out runtimeValueAttributes, ValueTransformation.Default);
    VariableComparison result;

    lock (m_value_access_lock)
    {
      // The source's attributes are taken as the negator's, so CompareUpdateTime uses the source's time.
      result = ((GetBoolValue(out m_value_attributes) == val) ? VariableComparison.ValueSame : VariableComparison.ValueDifferent) | CompareUpdateTime((DateTime)runtimeValueAttributes.Time);                                        
    }

    return result;
  }


  /// <summary>
  /// A write through the negator is inverted before it reaches the source, so setting true stores
  /// false.
  /// </summary>
  public override void  SetBoolValue(bool val, ValueAttributes value_attribs)
  {
    m_source.SetBoolValue(!val, value_attribs);
  }

  public override void SetDoubleValue(double val, ValueAttributes value_attribs)
  {
    // Any nonzero value counts as true, so 2.5 stores 0.0 in the source and 0.0 stores 1.0.
    m_source.SetDoubleValue(Convert.ToDouble(!Convert.ToBoolean(val)), value_attribs);
  }

  public override void SetInt64Value(long val, ValueAttributes value_attribs)
  {
    m_source.SetInt64Value(Convert.ToInt64(!Convert.ToBoolean(val)), value_attribs);
  }

  public override void SetStringValue(string val, ValueAttributes value_attribs)
  {
    // Convert.ToBoolean accepts only "True" or "False" in any letter case, so text such as "1"
    // throws FormatException; the source receives the inverted value as "true" or "false".
    m_source.SetStringValue(System.Xml.XmlConvert.ToString(!Convert.ToBoolean(val)), value_attribs);
  }

  public override object GetValue()
  {
    return !m_source.GetBoolValue();
  }

  public override object GetValue(out ValueAttributes value_attribs)
  {
    return !m_source.GetBoolValue(out value_attribs);
  }

  public override void SetValue(object val, ValueAttributes value_attribs)
  {
    m_source.SetValue(!Convert.ToBoolean(val), value_attribs);
  }

  public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality)
  {
    // Committing forwards to the source, which owns the value-set flag and attributes.
    m_source.CommitValue(set_value_written, replace_bad_comm_quality);
  }

  public override string GetStringForStorage()
  {
    // Stored text is the inverted value, so reloading it through SetFromStorageString inverts it
    // back into the source.
    return System.Xml.XmlConvert.ToString(!m_source.GetBoolValue());
  }

  public override void SetFromStorageString(string val)
  {
    // XmlConvert.ToBoolean also accepts "1" and "0"; the source is stamped with
    // ValueAttributes.NowAndGood instead of the stored attributes.
    m_source.SetBoolValue(!System.Xml.XmlConvert.ToBoolean(val), ValueAttributes.NowAndGood);
  }
}
}
