using System;
using System.Xml;
using System.Globalization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
    /// <summary>
    /// Variable for holding a value of type bool: true, false.
    /// </summary>
    public class BoolVariable : IVariable
    {
        /// <summary>
        /// Hold bool value
        /// </summary>
        private bool m_value = false;
        /// <summary>
        /// Hold temporary bool value
        /// </summary>
        private bool m_temp_value = false;
		
        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <param name="variable_name">Name of variable</param>
        /// <param name="unit">Engineering units for variable</param>
        /// <param name="guid">Holds the unique id for this instance</param>
        /// <param name="init_value">initial variable value</param>
        /// <param name="parent_node">Parent function node of the variable</param>
        public BoolVariable(string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node) :
            base(parent_node, variable_name, unit, guid)
        {
            // A value that Convert.ToBoolean rejects (for example a non-boolean string or an
            // unconvertible object) leaves the field at its false initializer instead of failing
            // construction.
            try
            {
                // The invariant culture keeps string parsing independent of the machine locale, so
                // a configured "True" or "False" reads the same on every host.
                m_value = Convert.ToBoolean(init_value, CultureInfo.InvariantCulture);
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <param name="variable_name">Name of variable</param>
        /// <param name="unit">Engineering units for variable</param>
        /// <param name="init_value">initial variable value</param>
        /// <param name="parent_node">Parent function node of the variable</param>
        public BoolVariable(string variable_name, string unit, object init_value, FunctionNode parent_node) :
            this(variable_name, unit, Guid.Empty, init_value, parent_node)
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="variable_name">Name of this variable.</param>
        /// <param name="unit">Engineering units for variable.</param>
        /// <param name="guid">Holds the unique id for this instance</param>
        /// <param name="init_value">Initial value of this variable.</param>
        public BoolVariable(string variable_name, string unit, Guid guid, object init_value) :
            this(variable_name, unit, guid, init_value, null)
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="variable_name">Name of this variable.</param>
        /// <param name="unit">Engineering units for variable.</param>
        /// <param name="init_value">Initial value of this variable.</param>
        public BoolVariable(string variable_name, string unit, object init_value) :
            this(variable_name, unit, init_value, null)
        {
        }

        #region OVERRIDES

        /// <summary>
        /// Gets the underlying type of variable
        /// </summary>
        public override Type UnderlyingType
        {
            get { return typeof(bool); }
        }

        /// <summary>
        /// Returns the value stored in this variable as type bool.
        /// </summary>
        /// <returns>The variable value as type bool.</returns>
        public override bool GetBoolValue()
        {
            // Every read and write of the value and its attributes goes through the shared lock so
            // that a reader never sees a value from one commit paired with attributes from
            // another.
            lock (m_value_access_lock)
            {
				return m_value;
			}
        }

		/// <summary>
		/// Returns the value stored in this variable as type bool.
		/// </summary>
		/// <param name="value_attribs">Value attributes for the value</param>
		/// <returns>The variable value as type bool.</returns>
		public override bool GetBoolValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				// The attributes are read under the same lock as the value, so both returned items
				// always belong to the same commit.
				value_attribs = m_value_attributes;
				return m_value;
			}
		}

		/// <summary>
		/// Returns the value stored in this variable as type double.
		/// 
		/// The value is 0.0 if bool value equals false otherwise 1.0.
		/// </summary>
        /// <returns>The bool value.</returns>
        public override double GetDoubleValue()
        {
            lock (m_value_access_lock)
            {
				// False maps to 0.0 and true maps to 1.0, which mirrors SetDoubleValue, where any
				// nonzero input becomes true.
				return m_value ? 1.0 : 0.0;
            }
        }

		/// <summary>
		/// Returns the value stored in this variable as type double.
		/// 
		/// The value is 0.0 if bool value equals false otherwise 1.0.
		/// </summary>
        /// <param name="value_attribs">Value attributes for the value</param>
        /// <returns>The bool value.</returns>
		public override double GetDoubleValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return m_value ? 1.0 : 0.0;
			}
		}

		/// <summary>
		/// Returns the value stored in this variable as type int64.
		/// 
		/// The value is 0 if bool value equals false otherwise 1.
		/// </summary>
		/// <returns>The bool value.</returns>
        public override Int64 GetInt64Value()
        {
            lock (m_value_access_lock)
            {
				// The mapping matches SetInt64Value, so a round trip through Int64 keeps the value
				// unchanged.
				return m_value ? (Int64)1 : (Int64)0;
            }
        }

		/// <summary>
		/// Returns the value stored in this variable as type int64.
		/// 
		/// The value is 0 if bool value equals false otherwise 1.
		/// </summary>
		/// <param name="value_attribs">Value attributes for the value</param>
		/// <returns>The bool value.</returns>
		public override Int64 GetInt64Value(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return m_value ? (Int64)1 : (Int64)0;
			}
		}

		/// <summary>
		/// Get the value as type string
		/// </summary>
		/// <returns>Returns (XmlConvert.ToString())</returns>
        public override string GetStringValue(String formatting_string)
        {
            lock (m_value_access_lock)
            {
				// XmlConvert writes lowercase "true" or "false" regardless of culture, and the
				// formatting string is ignored for a boolean.
				return System.Xml.XmlConvert.ToString(m_value);
			}
        }

		/// <summary>
		/// Get the value as type string
		/// </summary>
		/// <param name="value_attribs">Value attributes for the value</param>
		/// <returns>Returns (XmlConvert.ToString())</returns>
		public override string GetStringValue(String formatting_string, out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return System.Xml.XmlConvert.ToString(m_value);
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
				// The destination receives the committed value, not the staged one, together with
				// its attributes. What the destination does with them is up to the destination's
				// own SetBoolValue.
				destination.SetBoolValue(m_value, m_value_attributes);
			}
		}

        /// <summary>
        /// Copies the content of this variable to the destination variable.
        /// State of this variable isn't changed.
        /// </summary>
        /// <param name="destination">The variable that should receive the content of this variable.</param>
		/// <param name="selection_type">Indicates whether 'Input' or 'Output' </param>
        public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
		{
			lock (m_value_access_lock)
			{
				// Only the runtime part of the attributes is passed on to the communication point,
				// and no transformation is applied.
				destination.SetBoolValue(selection_type, m_value, m_value_attributes.RuntimeAttributes, ValueTransformation.None);
			}
		}

        /// <summary>
        /// Copy to this variable the content of source variable
        /// </summary>
        /// <param name="source">The variable that should be copied into this variable.</param>
        public override void CopyFrom(CommunicationVariable source)
        {
			lock (m_value_access_lock)
			{
				// The read lands in the staged slot, so the value only becomes visible after
				// CommitValue. Its runtime attributes are written directly into the staged
				// attributes.
				m_temp_value = source.GetBool(ValueSelection.Input, out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None);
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
			// The communication point is read before taking this variable's lock, so the two
			// objects are never locked at the same time from this call.
			bool other_value = comm_variable.GetBool(selection, out attributes, ValueTransformation.None);

			lock (m_value_access_lock)
			{
                // Booleans have no ordering, so the result only reports equal or not equal.
                VariableComparison ret = (m_value == other_value) ? VariableComparison.ValueEqual : VariableComparison.ValueNotEqual;
				// The timestamp comparison flags are combined with the value flags in one result.
				ret |= CompareUpdateTime(attributes.Time);
				return ret;
            }
		}

		/// <summary>
		/// Sets the temporary value
		/// </summary>
		/// <param name="val">The bool value</param>
		/// <param name="value_attribs">The attributes for the value</param>
        public override void SetBoolValue(bool val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				// Setters only stage a value. Readers keep seeing the old value until CommitValue
				// copies the staged value across.
				m_temp_value_attributes = value_attribs;
				m_temp_value = val;
			}
		}

        /// <summary>
        /// Sets the temporary value. If the double value is '0' the set value is 'false' otherwise 'true'
        /// </summary>
        /// <param name="val">The double value</param>
        /// <param name="value_attribs">The attributes for the value</param>
        public override void SetDoubleValue(double val, ValueAttributes value_attribs)
        {
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				// Any nonzero value, including NaN and negative numbers, becomes true. For
				// example, 0.0 gives false and -0.5 gives true.
				m_temp_value = (val == 0) ? false : true;
			}
        }

        /// <summary>
        /// Sets the temporary value. If the 64 bit integer value is '0' the set value is 'false' otherwise 'true'
        /// </summary>
        /// <param name="val">The 64 bit integer value</param>
        /// <param name="value_attribs">The attributes for the value</param>
        public override void SetInt64Value(Int64 val, ValueAttributes value_attribs)
        {
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				m_temp_value = (val == 0) ? false : true;
			}
        }

        /// <summary>
        /// Sets the temporary value. The string value is converted to bool value
        /// </summary>
        /// <param name="val">The string value</param>
        /// <param name="value_attribs">The attributes for the value</param>
        public override void SetStringValue(string val, ValueAttributes value_attribs)
        {
			lock (m_value_access_lock)
			{
				// The attributes are assigned before the conversion. If parsing fails, the new
				// attributes are still kept along with a staged value of false.
				try
				{
					m_temp_value_attributes = value_attribs;
					// XmlConvert accepts only "true", "false", "1" and "0", with surrounding
					// whitespace allowed. Case variants such as "True" throw and stage false.
					m_temp_value = System.Xml.XmlConvert.ToBoolean(val);
				}
				catch
				{
					// Set default temp value only if value couldn't be transformed
					m_temp_value = false;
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
        /// <param name="value_attribs">Value attributes for the value</param>
		/// <returns>the value as an object</returns>
		public override object GetValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
                value_attribs = m_value_attributes;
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
					// Convert.ToBoolean uses the current culture here, unlike the constructor. A
					// null input yields false without throwing.
					m_temp_value = Convert.ToBoolean(val);
				}
				catch
				{
					// Set default temp value only if value couldn't be transformed
					m_temp_value = false;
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
				// Quality is adjusted before the staged value is copied. Both steps and the
				// written-time update happen under one lock, so the commit is seen as a single
				// unit.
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
				// Uses the same XmlConvert text form that SetFromStorageString parses, so a saved
				// value round-trips exactly.
				return System.Xml.XmlConvert.ToString(m_value);
			}
		}

		/// <summary>
		/// Set value to variable type from storage string. Shouldn't be called elsewhere than 
		/// from VariableManager and FileStorageManager classes.
		/// </summary>
		/// <param name="val">val The new value. Must be convertable to variable type.</param>
		protected override void SetFromStorageString(string val)
		{
			lock (m_value_access_lock)
			{
				// There is no catch here, so text that XmlConvert cannot parse throws to the
				// caller. The value is written directly rather than staged, and the attributes are
				// left untouched.
				m_value = System.Xml.XmlConvert.ToBoolean(val);
			}
		}
		#endregion OVERRIDES
    }
}
