using System;
using System.Globalization;
using System.IO;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	/// <summary>
	/// TPG variable type
	/// </summary>
	public class TPGVariable : IVariable
	{
		/// <summary>
		/// Staged time-program value, published by CommitValue. Writes go through TPGValue.Assign
		/// rather than plain assignment.
		/// </summary>
		private TPGValue m_temp_value;
		private TPGValue m_value;
		/// <summary>
		/// Baseline for change detection, compared item by item and special event by special event
		/// against m_value.
		/// </summary>
		private TPGValue m_CycleInitValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="TPGVariable"/> class.
		/// </summary>
		/// <param name="variable_name">Name of the variable.</param>
		/// <param name="unit">The unit.</param>
        /// <param name="guid">The unique guid of this variable</param>
		/// <param name="init_value">The init value.</param>
		/// <param name="parent_node">The parent node.</param>
		public TPGVariable(string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node)
            : base(parent_node, variable_name, unit, guid)
		{
			try
			{
				// A non-TPGValue init value makes the cast throw. The catch then substitutes a
				// minimal well-defined program, just as it does for null.
				if (init_value != null)
				{
					m_value = (TPGValue) init_value;
				}
				else
				{
					m_value = TPGValue.CreateMinimalWellDefined();
				}

			}
			catch
			{
				m_value = TPGValue.CreateMinimalWellDefined();
			}
			TPGValue.Assign(ref m_temp_value, m_value);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TPGVariable"/> class.
		/// </summary>
		/// <param name="variable_name">Name of the variable.</param>
		/// <param name="unit">The unit.</param>
		/// <param name="init_value">The init value.</param>
        /// <param name="parent_node">The parent node.</param>
		public TPGVariable(string variable_name, string unit, object init_value, FunctionNode parent_node)
            : this(variable_name, unit, Guid.Empty, init_value, parent_node)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TPGVariable"/> class.
		/// </summary>
		/// <param name="variable_name">Name of the variable.</param>
		/// <param name="unit">The unit.</param>
		/// <param name="init_value">The init value.</param>
		public TPGVariable(string variable_name, string unit, object init_value)
            : this(variable_name, unit, Guid.Empty, init_value, null)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="TPGVariable"/> class.
        /// </summary>
        /// <param name="variable_name">Name of the variable.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="guid">The unique guid of this variable</param>
        /// <param name="init_value">The init value.</param>
        public TPGVariable(string variable_name, string unit, Guid guid, object init_value)
            : this(variable_name, unit, guid, init_value, null)
        {
        }
		#region Public method

		/// <summary>
		/// Sets the current value of this TPG into the current time of the "local oscillator"
		/// </summary>
		/// <param name="associated_date_time">The associated date time.</param>
		public void SetCurrentValues(DateTime associated_date_time)
		{
			// This acts on the committed value. The Current values read by the Get methods come
			// from this call.
			lock (m_value_access_lock)
				m_value.SetCurrentValues(associated_date_time);
		}

		#endregion

		#region IVariable implementation

		/// <summary>
		/// Gets a value indicating the underlying type of this variable.
		/// </summary>
		/// <value>The type of the underlying.</value>
		public override Type UnderlyingType
		{
            get { return typeof(TPGValue); }
		}

		/// <summary>
		/// Gets the value (as <see cref="Boolean"/>) of this variable.
		/// </summary>
		/// <returns></returns>
		public override bool GetBoolValue()
		{
			lock (m_value_access_lock)
				return m_value.CurrentValues.BoolValue;
		}

		/// <summary>
		/// Gets the value (as <see cref="Boolean"/>) of this variable.
		/// </summary>
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		/// <returns></returns>
		public override bool GetBoolValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return m_value.CurrentValues.BoolValue;
			}
		}

		/// <summary>
		/// Gets the value (as <see cref="Double"/>) of this variable.
		/// </summary>
		/// <returns></returns>
		public override double GetDoubleValue()
		{
			lock (m_value_access_lock)
				return m_value.CurrentValues.DoubleValue;
		}

		/// <summary>
		/// Gets the value (as <see cref="Double"/>) of this variable.
		/// </summary>
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		/// <returns></returns>
		public override double GetDoubleValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return m_value.CurrentValues.DoubleValue;
			}
		}

		/// <summary>
		/// Gets the value (as <see cref="Int64"/>) of this variable.
		/// </summary>
		/// <returns></returns>
		public override long GetInt64Value()
		{
			lock (m_value_access_lock)
				return m_value.CurrentValues.Int64Value;
		}

		/// <summary>
		/// Gets the value (as <see cref="Int64"/>) of this variable.
		/// </summary>
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		/// <returns></returns>
		public override long GetInt64Value(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return m_value.CurrentValues.Int64Value;
			}
		}

		/// <summary>
		/// Gets the value (as <see cref="String"/>) of this variable.
		/// </summary>
		/// <param name="formatting_string">The formating string.</param>
		/// <returns></returns>
		public override string GetStringValue(string formatting_string)
		{
			lock (m_value_access_lock)
			{
				string val = m_value.CurrentValues.StringValue;
				// Because of this condition, a non-null string (including an empty one) is
				// returned as it is, and only null gives "TPG".
				return val != null || val == "" ? val : "TPG";
			}
		}

		/// <summary>
		/// Gets the value (as <see cref="String"/>) of this variable.
		/// </summary>
		/// <param name="formatting_string">The formatting string.</param>
		/// <param name="value_attribs">The valid upon return.</param>
		/// <returns></returns>
		public override string GetStringValue(string formatting_string, out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				string val = m_value.CurrentValues.StringValue;
				return val != null || val == "" ? val : "TPG";
			}
		}

		/// <summary>
		/// Copies the value, the quality and substitute flag of this variable to the
		/// given variable <paramref name="destination"/>.
		/// </summary>
		/// <param name="destination">The destination.</param>
		public override void CopyTo(IVariable destination)
		{
			// Only TPG destinations receive a value. For any other variable type the call has no
			// effect.
			if (destination is TPGVariable)
			{
				// The source lock is released before SetTPGValue takes the destination's lock.
				TPGValue value;
				ValueAttributes value_attribs;
				lock (m_value_access_lock)
				{
					value = m_value;
					value_attribs = m_value_attributes;
				}
				try
				{
					(destination as TPGVariable).SetTPGValue(value, value_attribs);
				}
				catch { }
			}
		}

		/// <summary>
		/// Copies the value, the quality and substitute flag of this variable to the 
		/// given variable <paramref name="destination"/>.
		/// </summary>
		/// <param name="destination">The destination.</param>
		/// <param name="selection_type">Actual or planned value of <paramref name="destination"/>.</param>
		public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
		{
			lock (m_value_access_lock)
			{
				try
				{
					// If destination is not a TPG communication variable, the cast gives null. The
					// resulting exception is swallowed and nothing is written.
					TPGCommunicationVariable tpg_source = destination as TPGCommunicationVariable;
					tpg_source.SetTPGValue(selection_type, m_value,
                        m_value_attributes.RuntimeAttributes, ValueTransformation.Id);
				}
				catch { }
			}
		}


		/// <summary>
		/// Copies to this variable the value, the quality and substitute flag given by
		/// the given variable <paramref name="source"/>.
		/// </summary>
		/// <param name="source">The source.</param>
		public override void CopyFrom(CommunicationVariable source)
		{
            try
            {
                if (source != null && source is TPGCommunicationVariable)
                {
                    lock (m_value_access_lock)
                    {
                        TPGCommunicationVariable comm_var = source as TPGCommunicationVariable;
                        // The runtime attributes are written straight into the staged attributes
                        // through the out parameter.
                        TPGValue v = comm_var.GetTPGValue(ValueSelection.Act, out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.Id);
                        // this can not be replaced with something like m_temp_value = v because of a nasty reference
                        // problem with clone.
                        TPGValue.Assign(ref m_temp_value, v);
                        // the same is here valid too
                        TPGValue.Assign(ref m_CycleInitValue, v);
                    }
		        }
            }
            catch { }
		}

		/// <summary>
		/// Returns true if the value changed since the last point in time
		/// that this method was called. This method is used to determine if
		/// an action has to be carried out after every of a sequence of
		/// repeated evaluations.
		/// </summary>
		/// <returns>True if the value has changed</returns>
		public override bool XChangedDuringEvaluationAndNewValue()
		{
			lock (m_value_access_lock)
			{
				// Copies are compared so that the loops work on stable snapshots of both values.
				TPGItem[] old_items = m_CycleInitValue.GetItemsCopy();
				TPGItem[] new_items = m_value.GetItemsCopy();
				int oldLength = -1;
				int newLength = -1;
				// -1 marks missing special events, so "none" and "empty array" count as different
				// lengths.
				if (m_CycleInitValue.SpecialEvents != null) oldLength = m_CycleInitValue.SpecialEvents.Length;
				if (m_value.SpecialEvents != null) newLength = m_value.SpecialEvents.Length;
				// If the item count or the special-event count differs, the method updates the
				// baseline and returns true.
				if (old_items.Length == new_items.Length && oldLength == newLength)
				{
					bool equal = true;
					for (int i = 0; i < old_items.Length; i++)
					{
						if (old_items[i] != new_items[i])
						{
							equal = false;
							break;
						}
					}
					if (equal)
					{
						for (int i = 0; i < oldLength; i++)
						{
							if (m_CycleInitValue.SpecialEvents[i] != m_value.SpecialEvents[i])
							{
								equal = false;
								break;
							}
						}
					}
					// The baseline moves forward after every comparison, whether the
					// values are equal or not.
					TPGValue.Assign(ref m_CycleInitValue, m_value);
				    return !equal;
				}
				TPGValue.Assign(ref m_CycleInitValue, m_value);
			    return true;
			}
		}


		/// <summary>
		/// Compares the value of this variable (real time value)
		/// with the value of the given variable <paramref name="comm_variable"/>.
		/// </summary>
		/// <param name="comm_variable">The given variable.</param>
		/// <param name="selection">Effective or unit value of given variable.</param>
		/// <returns>A value of type <see cref="VariableComparison"/></returns>
		public override VariableComparison CompareTo(CommunicationVariable comm_variable, 
				ValueSelection selection)
		{
			VariableComparison _result = VariableComparison.NotValid;

            try
            {
                if (comm_variable != null && comm_variable is TPGCommunicationVariable)
                {
                    lock (m_value_access_lock)
                    {

                        RuntimeValueAttributes attribs;
                        // Starts as "both less and greater", meaning unequal and unordered. It
                        // becomes ValueEqual only if every item and special event matches.
                        _result = VariableComparison.ValueLess | VariableComparison.ValueGreater;

                        // The cast throws if the variable holds something other than a TPGValue.
                        // The catch turns that into NotValid.
                        TPGValue other = (TPGValue)comm_variable.GetValue(selection, out attribs, ValueTransformation.Id);
                        TPGItem[] new_items = other.GetItemsCopy();
                        TPGItem[] old_items = m_value.GetItemsCopy();


                        int oldLength = -1;
                        int newLength = -1;
                        if (other.SpecialEvents != null) oldLength = other.SpecialEvents.Length;
                        if (m_value.SpecialEvents != null) newLength = m_value.SpecialEvents.Length;
                        if (new_items.Length == old_items.Length && oldLength == newLength)
                        {
                            bool equal = true;
                            for (int i = 0; i < new_items.Length; i++)
                            {
                                if (new_items[i] != old_items[i])
                                {
                                    equal = false;
                                    break;
                                }
                            }
                            if (equal)
                            {
                                for (int i = 0; i < oldLength; i++)
                                {
                                    if (other.SpecialEvents[i] != m_value.SpecialEvents[i])
                                    {
                                        equal = false;
                                        break;
                                    }
                                }
                            }
                            if (equal)
                            {
                               _result = VariableComparison.ValueEqual;
                            }
                        }
                        _result |= CompareUpdateTime(attribs.Time);

                    }
                }
            }
            catch
            {
                // Any failure, such as a null value or the wrong value type, reports NotValid,
                // dropping even the update-time flags.
                _result = VariableComparison.NotValid;
            }
		    return _result;
		}

		/// <summary>
		/// Sets the value (as <see cref="Boolean"/>) and the valid flag of this variable.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <param name="value_data">The value timestamp, quality and substitute flag.</param>
		public override void SetBoolValue(bool val, ValueAttributes value_data)
		{
		    // Scalar writes are not supported. Callers have to use SetTPGValue or SetValue with a
		    // TPGValue.
		    throw new ApplicationException("not implemented");
		}

		/// <summary>
		/// Sets the value (as <see cref="Double"/>) and the valid flag of this variable.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <param name="value_data">The value timestamp, quality and substitute flag.</param>
		public override void SetDoubleValue(double val, ValueAttributes value_data)
		{
		    throw new ApplicationException("not implemented");
		}

		/// <summary>
		/// Sets the value (as <see cref="Int64"/>) and the valid flag of this variable.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <param name="value_data">The value timestamp, quality and substitute flag.</param>
		public override void SetInt64Value(long val, ValueAttributes value_data)
		{
		    throw new ApplicationException("not implemented");
		}

		/// <summary>
		/// Sets the value (as <see cref="String"/>) and the valid flag of this variable.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <param name="value_data">The value timestamp, quality and substitute flag.</param>
		public override void SetStringValue(string val, ValueAttributes value_data)
		{
		    throw new ApplicationException("not implemented");
		}

		/// <summary>
		/// Gets the value as a .NET object type.
		/// </summary>
		/// <returns></returns>
		public override object GetValue()
		{
			lock (m_value_access_lock)
				return m_value;
		}

		/// <summary>
		/// Gets the value of this variable as a .NET object type.
		/// </summary>
		/// <param name="value_data">The value timestamp, quality and substitute flag.</param>
		/// <returns></returns>
		public override object GetValue(out ValueAttributes value_data)
		{
			lock (m_value_access_lock)
			{
				value_data = m_value_attributes;
				return m_value;
			}
		}

		/// <summary>
		/// Sets the value of this variable from a .NET object type.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		public void SetTPGValue(TPGValue val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				TPGValue.Assign(ref m_temp_value, val);
			}
		}

		/// <summary>
		/// Gets the TPG value.
		/// </summary>
		/// <returns></returns>
		public TPGValue GetTPGValue()
		{
			lock (m_value_access_lock)
			{
				// Returns the live committed instance, not a copy, so the caller shares state with
				// this variable.
				return m_value;
			}
		}

		/// <summary>
		/// Sets the value of this variable.
		/// </summary>
		/// <remarks>Compatibility method for old editors in funcblock.dll.</remarks>
		/// <param name="val">The val.</param>
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		public override void SetValue(object val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				try
				{
					m_temp_value_attributes = value_attribs;
					// A non-TPGValue throws and stages a minimal well-defined program. The
					// attributes are still applied in that case.
					TPGValue.Assign(ref m_temp_value, (TPGValue) val);
				}
				catch
				{
					m_temp_value = TPGValue.CreateMinimalWellDefined();
				}
			}
		}

		/// <summary>
		/// Commits the preset value.
		/// </summary>
		public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality)
		{
			lock (m_value_access_lock)
			{
                TryToReplaceQuality(replace_bad_comm_quality);
				// Assign is used instead of a reference copy, which keeps staged and committed
				// from sharing one TPGValue instance.
				TPGValue.Assign(ref m_value, m_temp_value);
				ValueWritten(set_value_written);
			}
		}
		#endregion

        #region Persistency

        /// <summary>
        /// Gets the string for storage to disk.
        /// </summary>
        /// <returns></returns>
        public override string GetStringForStorage()
        {
            lock (m_value_access_lock)
            {
                using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
                {
                    // The writer is closed before the buffer is read, so all buffered XML is
                    // flushed into the string.
                    XmlTextWriter writer = new XmlTextWriter(sw);
                    m_value.SaveToXMLWithBackwardCompatibility(writer);
                    writer.Close();
                    string txt = sw.ToString();
                    return txt;
                }
            }
        }

        /// <summary>
        /// Sets the from storage string.
        /// </summary>
        /// <param name="val">The val.</param>
        public override void SetFromStorageString(string val)
        {
            lock (m_value_access_lock)
            {
                // The stored text is the content of an element, so it is wrapped in a single root
                // element to make it a well-formed document.
                val = "<Value>" +val+ "</Value>";
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external entities and DTDs are never fetched while
                    // parsing.
                    doc.XmlResolver = null;
                    doc.LoadXml(val);
                    m_value = TPGValue.LoadFromXMLAndMakeWellDefined(doc.ChildNodes[0]);
                }
                catch(Exception)
                {
                    // Unparseable stored text resets the value to a minimal well-defined program
                    // instead of failing the restore.
                    m_value = TPGValue.CreateMinimalWellDefined();
                }
                TPGValue.Assign(ref m_temp_value, m_value);
            }
        }
        #endregion
    }
}
