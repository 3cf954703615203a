using System;
using System.Globalization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	/// <summary>
	/// The string-variable type
	/// </summary>
	public class StringVariable : IVariable
	{
		/// <summary>
		/// Value staged by the setters and CopyFrom; it only becomes visible to readers when
		/// CommitValue copies it into m_value.
		/// </summary>
		private string m_temp_value;

		/// <summary>
		/// Committed value returned by every getter and written to storage. The constructor and the
		/// storage path set it directly and set the staged value to match.
		/// </summary>
		private string m_value;

		/// <summary>
		/// Baseline used for change detection. CopyFrom resets it, and
		/// XChangedDuringEvaluationAndNewValue moves it forward whenever it reports a change.
		/// </summary>
		private string m_CycleInitValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="StringVariable"/> class.
		/// </summary>
		/// <param name="variable_name">Name of the variable.</param>
		/// <param name="unit">The unit.</param>
        /// <param name="guid">The unique guid of this variable</param>
		/// <param name="init_value">The init value.</param>
		/// <param name="parent_node">The parent node.</param>
		public StringVariable(string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node)
            : base(parent_node, variable_name, unit, guid)
		{
			// Convert.ToString returns an empty string for null, so the fallback here only covers
			// a conversion that throws.
			try
			{
				m_value = Convert.ToString(init_value, CultureInfo.InvariantCulture);
			}
			catch
			{
				m_value = "";
			}
			m_temp_value = m_value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StringVariable"/> class.
		/// </summary>
		/// <param name="variable_name">Name of the variable.</param>
		/// <param name="unit">The unit.</param>
		/// <param name="init_value">The init value.</param>
        /// <param name="parent_node">The parent node.</param>
		public StringVariable(string variable_name, string unit, object init_value, FunctionNode parent_node)
            : this(variable_name, unit, Guid.Empty, init_value, parent_node)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StringVariable"/> class.
		/// </summary>
		/// <param name="variable_name">Name of the variable.</param>
		/// <param name="unit">The unit.</param>
		/// <param name="init_value">The init value.</param>
		public StringVariable(string variable_name, string unit, object init_value)
            : this(variable_name, unit, Guid.Empty, init_value, null)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="StringVariable"/> class.
        /// </summary>
        /// <param name="variable_name">Name of the variable.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="guid">The unique guid of this variable</param>
        /// <param name="init_value">The init value.</param>
        public StringVariable(string variable_name, string unit, Guid guid, object init_value)
            : this(variable_name, unit, guid, init_value, null)
        {
        }

		#region IVariable implementation

		/// <summary>
		/// Gets a value indicating the underlying type of this variable.
		/// </summary>
		/// <value>The type of the underlying.</value>
		public override Type UnderlyingType
		{
			get { return typeof (string); }
		}

		/// <summary>
		/// Gets the value (as <see cref="Boolean"/>) of this variable.
		/// </summary>
		/// <returns></returns>
		public override bool GetBoolValue()
		{
			// Case-insensitive only for "true". Any other text, including "1" or "yes", reads as
			// false.
			lock (m_value_access_lock)
				return m_value.ToUpper() == "TRUE";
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
				// A null m_value makes ToUpper throw. Every setter maps null to an empty string,
				// and the staged value starts equal to the committed value.
				return m_value.ToUpper() == "TRUE";
			}
		}

		/// <summary>
		/// Gets the value (as <see cref="Double"/>) of this variable.
		/// </summary>
		/// <returns></returns>
		public override double GetDoubleValue()
		{
			lock (m_value_access_lock)
			{
				double val = Double.NaN;
				try
				{
					// XmlConvert parses with XML Schema rules and does not depend on culture. For
					// example, "1.5" gives 1.5 and "1,5" fails.
					val = System.Xml.XmlConvert.ToDouble(m_value);
				}
				catch { }
				// NaN means the text could not be parsed as a double.
				return val;
			}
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
				double val = Double.NaN;
				value_attribs = m_value_attributes;
				try
				{
					val = System.Xml.XmlConvert.ToDouble(m_value);
				}
				catch { }
				return val;
			}
		}

		/// <summary>
		/// Gets the value (as <see cref="Int64"/>) of this variable.
		/// </summary>
		/// <returns></returns>
		public override long GetInt64Value()
		{
            lock (m_value_access_lock)
			{
				long val = 0L;
                try
                {
                    // Anything that is not an integer literal, such as "1.0" or text out of range,
                    // falls back to 0. A real 0 and a failed parse therefore look the same.
                    val = System.Xml.XmlConvert.ToInt64(m_value);
                }
                catch { }
                return val;
			}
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
				long val = 0L;
				value_attribs = m_value_attributes;
                try
                {
                    val = System.Xml.XmlConvert.ToInt64(m_value);
                }
                catch { }
                return val;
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
				return m_value;
		}

		/// <summary>
		/// Gets the value (as <see cref="String"/>) of this variable.
		/// </summary>
		/// <param name="formatting_string">The formatting string.</param>
		/// <param name="value_attribs">The valid.</param>
		/// <returns></returns>
		public override string GetStringValue(string formatting_string, out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return m_value;
			}
		}

		/// <summary>
		/// Copies the value, the quality and substitute flag of this variable to the
		/// given variable <paramref name="destination"/>.
		/// </summary>
		/// <param name="destination">The destination.</param>
		public override void CopyTo(IVariable destination)
		{
			lock (m_value_access_lock)
				destination.SetStringValue(m_value, m_value_attributes);
		}

		/// <summary>
		/// Copies the value, the quality and substitute flag of this variable to the 
		/// given variable <paramref name="destination"/>.
		/// </summary>
		/// <param name="destination">The destination.</param>
		/// <param name="selection_type">Actual or planned value of <paramref name="destination"/>.</param>
		public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
		{
			// The text is passed through unchanged (ValueTransformation.Id), together with only
			// the runtime part of the attributes.
			lock (m_value_access_lock)
				destination.SetStringValue(selection_type, m_value, m_value_attributes.RuntimeAttributes, ValueTransformation.Id);
		}

		/// <summary>
		/// Copies to this variable the value, the quality and substitute flag given by
		/// the given variable <paramref name="source"/>.
		/// </summary>
		/// <param name="source">The source.</param>
		public override void CopyFrom(CommunicationVariable source)
		{
			lock (m_value_access_lock)
			{
				// The value is staged, not committed, so the getters only see it after the next
				// CommitValue.
				m_temp_value = source.GetString(ValueSelection.Act, out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.Id);
				// The baseline is set to the incoming value so that the copy itself does not count
				// as a change. The following change check then compares the committed value
				// against this.
				m_CycleInitValue = m_temp_value;
			}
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
				// Compared against the committed value, so a value that is staged but not yet
				// committed is never reported as a change.
				bool changed = m_value != m_CycleInitValue;
				if (changed)
				{
					// Moving the baseline means a second call with no new commit returns false.
					// Each change is reported exactly once.
					m_CycleInitValue = m_value;
				}
				return changed;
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
				RuntimeValueAttributes attribs;
				string string_value = 
						comm_variable.GetString(selection, out attribs, ValueTransformation.Id);
				VariableComparison res;
				lock (m_value_access_lock)
				{
					// The first comparison is an ordinal equality test. The less/greater ordering
					// below uses culture-sensitive string.CompareTo.
					if (m_value == string_value)
						res = VariableComparison.ValueEqual;
					else
					{ if (m_value.CompareTo(string_value) < 0) res = VariableComparison.ValueLess;
						else res = VariableComparison.ValueGreater;
					}
					// The update-time comparison flags are combined with the value result, so the
					// caller gets both in one enum value.
					res |= CompareUpdateTime(attribs.Time);
				}
				return res;
		}
		
		/// <summary>
		/// Sets the value (as <see cref="Boolean"/>) and the valid flag of this variable.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		public override void SetBoolValue(bool val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				m_temp_value = val ? "true" : "false";
			}
		}

		/// <summary>
		/// Sets the value (as <see cref="Double"/>) and the valid flag of this variable.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		public override void SetDoubleValue(double val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				// Formatted culture-invariant, so the XmlConvert read path parses it back.
				m_temp_value = val.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Sets the value (as <see cref="Int64"/>) and the valid flag of this variable.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		public override void SetInt64Value(long val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				m_temp_value = val.ToString();
			}
		}

		/// <summary>
		/// Sets the value (as <see cref="String"/>) and the valid flag of this variable.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		public override void SetStringValue(string val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				if (val == null) val = string.Empty;
				m_temp_value_attributes = value_attribs;
				m_temp_value = val;
			}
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
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		/// <returns></returns>
		public override object GetValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return m_value;
			}
		}

		/// <summary>
		/// Sets the value of this variable from a .NET object type.
		/// </summary>
		/// <param name="val">The val.</param>
		/// <param name="value_attribs">The value timestamp, quality and substitute flag.</param>
		public override void SetValue(object val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				try
				{
					m_temp_value_attributes = value_attribs;
					// A null val throws here and falls back to an empty string. In that case the
					// attributes have already been staged.
					m_temp_value = val.ToString();
				}
				catch
				{
					m_temp_value = "";
				}
			}
		}

		/// <summary>
		/// Commits the preset value.
		/// </summary>
        public override void CommitValue ( bool set_value_written, bool replace_bad_comm_quality)
		{
			lock ( m_value_access_lock )
			{
                // The quality is adjusted before the value is swapped, and both happen under the
                // same lock, so readers never see the new value with the old quality.
                TryToReplaceQuality(replace_bad_comm_quality);
				m_value = m_temp_value;
				ValueWritten(set_value_written);
			}
		}
		#endregion

		#region Save and restore

		/// <summary>
		/// Gets the string for storage to disk.
		/// </summary>
		/// <returns></returns>
		public override string GetStringForStorage()
		{
			lock (m_value_access_lock)
				return m_value;
		}

		/// <summary>
		/// Sets the from storage string.
		/// </summary>
		/// <param name="val">The val.</param>
		public override void SetFromStorageString(string val)
		{
			lock (m_value_access_lock)
			{
				if (val == null) val = string.Empty;
				// Restored values skip change tracking, and go straight to the committed value;
				// the staged value is set to match.
				m_value = val;
				m_temp_value = val;
			}
		}

		#endregion
	}
}
