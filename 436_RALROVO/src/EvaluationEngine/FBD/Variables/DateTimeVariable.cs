using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Globalization;
using System.Xml;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
    /// <summary>
    /// Variable for holding a value of type DateTime.
    /// </summary>
    public class DateTimeVariable : IVariable
    {
        /// <summary>
        /// Holds the value
        /// </summary>
        private DateTime m_value = DateTime.MinValue;
        /// <summary>
        /// Holds the temporary value
        /// </summary>
        private DateTime m_temp_value = DateTime.MinValue;

        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <param name="variable_name">Name of variable</param>
        /// <param name="unit">Engineering units for variable</param>
		/// <param name="guid">Holds the unique id for this instance</param>
        /// <param name="init_value">initial variable value</param>
        /// <param name="parent_node">Parent function node of the variable</param>
        public DateTimeVariable(string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node) :
            base(parent_node, variable_name, unit, guid)
        {
            // Values that Convert.ToDateTime cannot handle, including null, fall back to
            // DateTime.MinValue. This serves as the "unset" value throughout this class.
            try
            {
                // The invariant culture makes configured date strings parse the same way on every
                // host locale.
                m_value = Convert.ToDateTime(init_value, CultureInfo.InvariantCulture);
            }
            catch
            {
                m_value = DateTime.MinValue; 
            }
        }

        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <param name="variable_name">Name of variable</param>
        /// <param name="unit">Engineering units for variable</param>
        /// <param name="init_value">initial variable value</param>
        /// <param name="parent_node">Parent function node of the variable</param>
        public DateTimeVariable(string variable_name, string unit, object init_value, FunctionNode parent_node) :
            this(variable_name, unit, Guid.Empty, init_value, parent_node)
        {
        }

        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <param name="variable_name">Name of variable</param>
        /// <param name="unit">Engineering units for variable</param>
        /// <param name="init_value">initial variable value</param>
        public DateTimeVariable(string variable_name, string unit, object init_value) : 
			this(variable_name, unit, Guid.Empty, init_value, null)
		{
        }

		/// <summary>
		/// Creates a new object.
		/// </summary>
		/// <param name="variable_name">Name of variable</param>
		/// <param name="unit">Engineering units for variable</param>
		/// <param name="guid">Holds the unique id for this instance</param>
		/// <param name="init_value">initial variable value</param>
		public DateTimeVariable(string variable_name, string unit, Guid guid, object init_value) : 
			this(variable_name, unit, guid, init_value, null)
		{
		}
		#region OVERRIDES

		/// <summary>
		/// Gets the underlying type of variable
		/// </summary>
		public override Type UnderlyingType
		{
			// Conversions to numbers use raw ticks (100-nanosecond units since 0001-01-01), not a
			// Unix time.
			get { return typeof(DateTime); }
		}

        /// <summary>
        /// Gets the value as a bool value.
        /// 
        /// If the value is DateTime.MinValue or DateTime.MaxValue then the value is evaluated as 'false' otherwise it is 'true'.
        /// </summary>
        /// <returns>The value as a bool value.</returns>
        public override bool GetBoolValue()
        {
            lock (m_value_access_lock)
            {
                // Both ends of the DateTime range count as "no time", so only a real timestamp
                // reads as true.
                return !(m_value == DateTime.MinValue || m_value == DateTime.MaxValue);
            }
        }

		/// <summary>
		/// Gets the value as a bool value.
		/// 
		/// If the value is DateTime.MinValue or DateTime.MaxValue then the value is evaluated as 'false' otherwise it is 'true'.
		/// </summary>
		/// <param name="value_attribs">Value attributes for the value</param>
		/// <returns>The value as a bool value.</returns>
		public override bool GetBoolValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return !(m_value == DateTime.MinValue || m_value == DateTime.MaxValue);
			}
		}

        /// <summary>
        /// Gets the value as type double.
        /// 
        /// The return value is same as value.Ticks.
        /// </summary>
        /// <returns>DateTime ticks</returns>
        public override double GetDoubleValue()
        {
            lock (m_value_access_lock)
            {
                // Ticks are converted to double. Values beyond 2^53 (every current date is in this
                // range) lose their lowest digits, so comparisons on the double value are
                // approximate.
                return (long)m_value.Ticks;
            }
        }

		/// <summary>
		/// Gets the value as type double.
		/// 
		/// The return value is same as value.Ticks.
		/// </summary>
		/// <param name="value_attribs">Value attributes for the value</param>
		/// <returns>DateTime ticks</returns>
		public override double GetDoubleValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return (long)m_value.Ticks;
			}
		}

        /// <summary>
        /// Gets the value as type Int64.
        /// 
        /// The return value is same as value.Ticks.
        /// </summary>
        /// <returns>DateTime ticks</returns>
        public override Int64 GetInt64Value()
        {
            lock (m_value_access_lock)
            {
                // The tick count is returned without loss, and DateTimeKind is dropped. A UTC time
                // and a local time with the same clock reading return equal numbers.
                return (long)m_value.Ticks;
            }
        }

		/// <summary>
		/// Gets the value as type Int64.
		/// 
		/// The return value is same as value.Ticks.
		/// </summary>
		/// <param name="value_attribs">Value attributes for the value</param>
		/// <returns>DateTime ticks</returns>
		public override Int64 GetInt64Value(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return (long)m_value.Ticks;
			}
		}

		/// <summary>
		/// Gets the value as type string
		/// </summary>
		/// <param name="formatting_string">Format for stringing. If this is null or "" then the date and time are
        /// displayed in format 'dd.MM yyyy HH:mm:ss.fff'.</param>
        /// <returns>A string containing the date and time</returns>
        public override string GetStringValue(String formatting_string)
        {
            lock (m_value_access_lock)
            {
                // The default pattern has no separator between the month and the year. Example: 3
                // Feb 2020 14:05:06.007 gives "03.02 2020 14:05:06.007". This matches what
                // SetStringValue parses.
                if (formatting_string == null || formatting_string == "")
                    return m_value.ToString("dd.MM yyyy HH:mm:ss.fff");
                else
                    return m_value.ToString(formatting_string);
            }
        }

		/// <summary>
		/// Gets the value as type string
		/// </summary>
		/// <param name="formatting_string">Format for stringing. If this is null or "" then the date and time are
		/// displayed in format 'dd.MM yyyy HH:mm:ss.fff'.</param>
        /// <param name="value_attribs">Value attributes for the value</param>
		/// <returns>A string containing the date and time</returns>
		public override string GetStringValue(String formatting_string, out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				if (formatting_string == null || formatting_string == "")
					return m_value.ToString("dd.MM yyyy HH:mm:ss.fff");
				else
					return m_value.ToString(formatting_string);
			}
		}

        /// <summary>
        /// Copies the content of this variable to the destination variable.
        /// State of this variable isn't changed.
        /// </summary>
        /// <param name="destination">The variable that should receive the content of this variable.</param>
        public override void CopyTo(IVariable destination)
		{
			lock (m_value_access_lock)
			{
				// The destination receives ticks as Int64, so it must accept SetInt64Value. The
				// timestamp's Kind is lost.
				destination.SetInt64Value(m_value.Ticks, m_value_attributes);
			}
		}

        /// <summary>
        /// Copies the content of this variable to the destination variable.
        /// State of this variable isn't changed.
        /// </summary>
        /// <param name="destination">The variable that should receive the content of this variable.</param>
        /// <param name="selection_type">Indicates whether to copy 'Input' or 'Output'. Latter is only applicable to IO Variable</param>
        public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
		{
			lock (m_value_access_lock)
			{
				destination.SetInt64Value(selection_type, m_value.Ticks, m_value_attributes.RuntimeAttributes, ValueTransformation.None);
			}
		}

		/// <summary>
		/// Compare the content with other variable
		/// </summary>
		/// <param name="comm_variable">The variable to compare.</param>
		/// <param name="selection">Indicates whether to do the comparison with 'Input' value or 'Output' value of 'comm_variable'</param>
		public override VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection)
		{
			RuntimeValueAttributes attributes;
			// The communication point's value is read as Int64 ticks before taking this variable's
			// lock, so the two objects are never locked together.
			long other_value = comm_variable.GetInt64(selection, out attributes, ValueTransformation.None);

			lock (m_value_access_lock)
			{
                VariableComparison ret;
				// Comparison uses raw ticks, so DateTimeKind is ignored. Unlike the boolean
				// variable, this one reports an ordering.
				if (m_value.Ticks == other_value)
                    ret = VariableComparison.ValueEqual;
                else if (m_value.Ticks < other_value)
                    ret = VariableComparison.ValueLess;
                else
                    ret = VariableComparison.ValueGreater;
                // The timestamp comparison flags are combined with the value flags.
                ret |= CompareUpdateTime(attributes.Time);
				return ret;
            }
		}

		/// <summary>
		/// Sets the temporary value. If the bool value is true, the set value is DateTime.UtcNow otherwise DateTime.MinValue
		/// </summary>
		/// <param name="val">The bool value</param>
        /// <param name="value_data">The attributes for the value</param>
        public override void SetBoolValue(bool val, ValueAttributes value_data)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_data;
				// True stamps the current UTC time and false stages MinValue. Reading the value
				// back as a boolean therefore gives the same result, unless UtcNow equals
				// MaxValue, which cannot happen in practice.
				m_temp_value = val ? DateTime.UtcNow : DateTime.MinValue;
			}
		}

        /// <summary>
        /// Sets the temporary value. The string is parsed in format 'dd.MM yyyy HH:mm:ss.fff'.
        /// </summary>
        /// <param name="val">The value</param>
        /// <param name="value_data">The attributes for the value</param>
        public override void SetStringValue(string val, ValueAttributes value_data)
        {
			lock (m_value_access_lock)
			{
				try
				{
					m_temp_value_attributes = value_data;
					// Only the exact default display pattern is accepted. Anything else stages
					// MinValue, while the new attributes are still kept.
					m_temp_value = DateTime.ParseExact(val,"dd.MM yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
				}
				catch
				{
                    // Set default temp value only if value couldn't be transformed
					m_temp_value = DateTime.MinValue;
				}
			}
        }

        /// <summary>
        /// Gets the value as an object
        /// </summary>
        /// <returns>the value as an object</returns>
        public override object GetValue()
        {
            lock (m_value_access_lock)
            {
                return m_value;
            }
        }

		/// <summary>
		/// Gets the value as an object
		/// </summary>
        /// <param name="value_data">Value attributes for the value</param>
		/// <returns>the value as an object</returns>
		public override object GetValue(out ValueAttributes value_data)
		{
			lock (m_value_access_lock)
			{
                value_data = m_value_attributes;
				return m_value;
			}
		}

        /// <summary>
        /// Sets the temporary value
        /// </summary>
        /// <param name="val">The object value</param>
        /// <param name="value_attribs">The attributes for the value</param>
        public override void SetValue(object val, ValueAttributes value_attribs)
        {
			lock (m_value_access_lock)
			{
				try
				{
					m_temp_value_attributes = value_attribs;
					// This conversion uses the current culture, unlike the constructor. A null
					// input yields MinValue without throwing.
					m_temp_value = Convert.ToDateTime(val);
				}
				catch
				{
					// Set default temp value only if value couldn't be transformed
					m_temp_value = DateTime.MinValue;
				}
			}
        }

		/// <summary>
		/// Copies the temporary value to the regular value.
		/// </summary>
		/// <param name="set_value_written">Determines whether last value update attribute value is updated.</param>
		/// <param name="replace_bad_comm_quality">Replaces bad value com quality</param>
		public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality)
		{
			lock (m_value_access_lock)
			{
				// Quality is adjusted, the staged value is copied and the written time is updated
				// under one lock, so readers never see a half-finished commit.
				TryToReplaceQuality(replace_bad_comm_quality);
				m_value = m_temp_value;
				ValueWritten(set_value_written);
			}
		}

		/// <summary>
		/// Get the string value 
		/// </summary>
		/// <returns>Returns the value as string</returns>
		public override string GetStringForStorage()
		{
			lock (m_value_access_lock)
			{
				// Stored as a tick count, not as a date string, so the stored value does not
				// depend on culture or format. The DateTimeKind is not kept.
				return System.Xml.XmlConvert.ToString(m_value.Ticks);
			}
		}
		#endregion OVERRIDES
    }
}
