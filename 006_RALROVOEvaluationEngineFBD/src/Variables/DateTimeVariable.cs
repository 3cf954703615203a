/*
 * Stores a DateTime value for the evaluation engine behind the IVariable base, and converts it to
 * and from the numeric types through its tick count. Writing takes two phases: the setters and
 * CopyFrom change only m_temp_value and the pending attributes, and CommitValue then copies them
 * into m_value. All getters, copies and the storage string read m_value. Every access holds
 * m_value_access_lock, so a reader never sees a value paired with another value's attributes.
 * m_CycleInitValue keeps the last value reported as changed, for per-cycle change detection.
 */
using System;
using System.Globalization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;


namespace RALROVO.EvaluationEngine.FBD.Variables
{
  //
  // Displayable as "dd.MM yyyy HH:mm:ss.fff";
  // stored internally as a DateTime;
  // converted to a ticks string when serialized.
  //
  public class DateTimeVariable: IVariable
  {
    // The value being written is kept apart until it is committed.
    private DateTime m_temp_value;
    private DateTime m_value;
    /// <summary>
    /// Starts as default(DateTime), which equals MinValue, so the first change check reports true
    /// for any other committed value.
    /// </summary>
    private DateTime m_CycleInitValue;

    /// <summary>
    /// A value that cannot be converted, such as an unparsable string, becomes MinValue. The temp
    /// value is synced so a commit before any set keeps the initial value.
    /// </summary>
    public DateTimeVariable(string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node):
      base(parent_node, variable_name, unit, guid)
    {
      try
      {
        m_value = Convert.ToDateTime(init_value, CultureInfo.InvariantCulture);
      }
      catch
      {
        m_value = DateTime.MinValue;
      }
      m_temp_value = m_value;
    }

    public DateTimeVariable(string variable_name, string unit, object init_value, FunctionNode parent_node):
      this(variable_name, unit, Guid.Empty, init_value, parent_node)
    {
    }

    public DateTimeVariable(string variable_name, string unit, object init_value):
      this(variable_name, unit, Guid.Empty, init_value, null)
    {
    }

    public DateTimeVariable(string variable_name, string unit, Guid guid, object init_value):
      this(variable_name, unit, guid, init_value, null)
    {
    }

    #region IVariable Members
    public override Type UnderlyingType
    {
      get { return typeof(DateTime); }
    }

    /// <summary>
    /// MinValue is what SetBoolValue(false) and failed parses produce, so it reads as false, and so
    /// does MaxValue. Any date strictly between them reads as true.
    /// </summary>
    public override bool GetBoolValue()
    {
      bool local_copy;
      lock(m_value_access_lock)
        local_copy = m_value > DateTime.MinValue && m_value < DateTime.MaxValue;
      return local_copy;
    }

    public override bool GetBoolValue(out ValueAttributes value_attribs)
    {
      bool local_copy;
      lock(m_value_access_lock)
      {
        value_attribs = m_value_attributes;
        local_copy = m_value > DateTime.MinValue && m_value < DateTime.MaxValue;
      }
      return local_copy;
    }

    /// <summary>
    /// The tick count is cast to double, and counts above 2^53 (all dates after about year 29) are
    /// rounded, so a round trip through SetDoubleValue may not return the same ticks exactly.
    /// </summary>
    public override double GetDoubleValue()
    {
      double local_copy;
      lock(m_value_access_lock)
        local_copy = (double)m_value.Ticks;
      return local_copy;
    }

    public override double GetDoubleValue(out ValueAttributes value_attribs)
    {
      double local_copy;
      lock(m_value_access_lock)
      {
        value_attribs = m_value_attributes;
        local_copy = (double)m_value.Ticks;
      }
      return local_copy;
    }

    public override long GetInt64Value()
    {
      long local_copy;
      lock(m_value_access_lock)
        local_copy = m_value.Ticks;
      return local_copy;
    }

    public override long GetInt64Value(out ValueAttributes value_attribs)
    {
      long local_copy;
      lock(m_value_access_lock)
      {
        value_attribs = m_value_attributes;
        local_copy = m_value.Ticks;
      }
      return local_copy;
    }

    /// <summary>
    /// A null or empty format uses the same pattern that SetStringValue parses. No culture is
    /// passed, so the current culture applies.
    /// </summary>
    public override string GetStringValue(string formatting_string)
    {
      string local_copy;
      lock(m_value_access_lock)
        if(formatting_string == null || formatting_string == "")
          local_copy = m_value.ToString("dd.MM yyyy HH:mm:ss.fff");
        else
          local_copy = m_value.ToString(formatting_string);
      return local_copy;
    }

    public override string GetStringValue(string formatting_string, out ValueAttributes value_attribs)
    {
      string local_copy;
      lock(m_value_access_lock)
      {
        value_attribs = m_value_attributes;
        if(formatting_string == null || formatting_string == "")
          local_copy = m_value.ToString("dd.MM yyyy HH:mm:ss.fff");
        else
          local_copy = m_value.ToString(formatting_string);
      }
      return local_copy;
    }


    /// <summary>
    /// The destination gets ticks through SetInt64Value. This call is made while this variable's
    /// lock is held.
    /// </summary>
    public override void CopyTo(IVariable destination)
    {
      DateTime local_copy;
      lock(m_value_access_lock)
      {
        local_copy = m_value;
        destination.SetInt64Value(local_copy.Ticks, m_value_attributes);
      }
    }

    /// <summary>
    /// Only the runtime part of the attributes is passed on, with no value transformation.
    /// </summary>
    public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
    {
      DateTime local_copy;
      lock(m_value_access_lock)
      {
        local_copy = m_value;
        destination.SetInt64Value(selection_type, 
          local_copy.Ticks,
             m_value_attributes.RuntimeAttributes,
               ValueTransformation.None);
      }
    }

    /// <summary>
    /// The baseline is set to the incoming value as well, so after this value is committed
    /// XChangedDuringEvaluationAndNewValue returns false unless something else writes a different
    /// value.
    /// </summary>
    public override void CopyFrom(CommunicationVariable source)
    {
      lock(m_value_access_lock)
      {
        m_temp_value = new DateTime(source.GetInt64(ValueSelection.Value, 
          out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None));
        m_CycleInitValue = m_temp_value;
      }
    }

    /// <summary>
    /// Compares the committed value with the baseline and moves the baseline forward, so each
    /// change is reported once.
    /// </summary>
    public override bool XChangedDuringEvaluationAndNewValue()
    {
      bool b;
      lock(m_value_access_lock)
      {
        b = (m_value != m_CycleInitValue);
        if(b)
          m_CycleInitValue = m_value;
      }
      return b;
    }

    /// <summary>
    /// The communication value is read before the lock is taken. Ordering uses ticks, and the
    /// update-time comparison flags from the base class are ORed into the result.
    /// </summary>
    public override VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection)
    {
      RuntimeValueAttributes attribs;
      long arg = comm_variable.GetInt64(selection, out attribs, ValueTransformation.None);
      VariableComparison result;
      lock(m_value_access_lock)
      {
        if(m_value.Ticks == arg)
          result = VariableComparison.ValueEqual;
        else if(m_value.Ticks < arg)
          result = VariableComparison.ValueLess;
        else
          result = VariableComparison.ValueGreater;
        result |= CompareUpdateTime(attribs.Time);

      }
      return result;
    }

    public override void SetBoolValue(bool val, ValueAttributes value_data)
    {
      lock(m_value_access_lock)
      {
        m_temp_value_attributes = value_data;
        // true stores the current UTC time and false stores MinValue, so after a commit
        // GetBoolValue returns the same bool.
        m_temp_value = val ? DateTime.UtcNow : DateTime.MinValue;
      }
    }

    public override void SetDoubleValue(double val, ValueAttributes value_data)
    {
      lock(m_value_access_lock)
      {
        m_temp_value_attributes = value_data;
        // The cast to long truncates any fraction. A tick count outside the DateTime range throws
        // ArgumentOutOfRangeException after the attributes have been stored.
        m_temp_value = new DateTime((long)val);
      }
    }

    public override void SetInt64Value(long val, ValueAttributes value_data)
    {
      lock(m_value_access_lock)
      {
        m_temp_value_attributes = value_data;
        m_temp_value = new DateTime(val);
      }
    }

    public override void SetStringValue(string val, ValueAttributes value_data)
    {
      lock(m_value_access_lock)
      {
        try
        {
          m_temp_value_attributes = value_data;
          // Uses the same pattern as the default display format with the invariant culture. A null
          // or malformed string falls back to MinValue but keeps the new attributes.
          m_temp_value = DateTime.ParseExact(val, "dd.MM yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
        catch
        {
          m_temp_value = DateTime.MinValue;
        }
      }
    }

    public override object GetValue()
    {
      object local_copy;
      lock(m_value_access_lock)
      {
        local_copy = m_value;
      }
      return local_copy;
    }

    public override object GetValue(out ValueAttributes value_data)
    {
      object local_copy;
      lock(m_value_access_lock)
      {
        value_data = m_value_attributes;
        local_copy = m_value;
      }
      return local_copy;
    }

    public override void SetValue(object val, ValueAttributes value_attribs)
    {
      lock(m_value_access_lock)
      {
        try
        {
          m_temp_value_attributes = value_attribs;
          // No culture is given, so strings are converted with the current culture. A failure
          // falls back to MinValue.
          m_temp_value = Convert.ToDateTime(val);
        }
        catch
        {
          m_temp_value = DateTime.MinValue;
        }
      }
    }
    #endregion

    public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality)
    {
      lock(m_value_access_lock)
      {
        // The quality is replaced before the pending value moves into m_value, and both happen
        // under the same lock as the readers.
        TryToReplaceQuality(replace_bad_comm_quality);
        m_value = m_temp_value;
        ValueWritten(set_value_written);
      }
    }

    //
    //Serialization methods.
    public override string GetStringForStorage()
    {
      string copy;
      lock(m_value_access_lock)
        copy = XmlConvert.ToString(m_value.Ticks);
      return copy;
    }

    public override void SetFromStorageString(string val)
    {
      // Sets both the pending and the committed value, so the loaded value applies without a
      // commit. The change baseline and the attributes are left as they were.
      lock(m_value_access_lock)
        m_temp_value = m_value = new DateTime(XmlConvert.ToInt64(val));
    }
  }
}
