using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Globalization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
    /// <summary>
    /// Variable for holding a value byte array.
    /// </summary>
    public class ByteArrayVariable : IVariable
    {
        /// <summary>
        /// Holds the byte array value
        /// </summary>
        private ByteArrayValue m_value;
        /// <summary>
        /// Holds the temporary byte array value
        /// </summary>
        private ByteArrayValue m_temp_value;
        /// <summary>
        /// Value at the start of the cycle; XChangedDuringEvaluationAndNewValue compares against it.
        /// </summary>
        private ByteArrayValue m_CycleInitValue;

        /// <summary>
		/// Creates a new object.
        /// </summary>
		/// <param name="variable_name">Name of variable</param>
		/// <param name="unit">Engineering units for variable</param>
		/// <param name="guid">Holds the unique id for this instance</param>
		/// <param name="init_value">initial variable value</param>
        /// <param name="parent_node">Parent function node of the variable</param>
        public ByteArrayVariable(string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node)
            : base(parent_node, variable_name, unit, guid)
        {
            // The cast unboxes only an exact ByteArrayValue. Any other object, or null, throws and
            // falls back to the default.
            try
            {
                m_value = (ByteArrayValue)init_value;
            }
            catch
            {
                // If ByteArrayValue is a struct, the default is a zeroed identification and a null
                // data array. CreateStringValue handles a null array.
                m_value = default(ByteArrayValue);
            }
            m_temp_value = m_value;
        }

        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <param name="variable_name">Name of variable</param>
        /// <param name="unit">Engineering units for variable</param>
        /// <param name="init_value">initial variable value</param>
        /// <param name="parent_node">Parent function node of the variable</param>
        public ByteArrayVariable(string variable_name, string unit, object init_value, FunctionNode parent_node) :
            this(variable_name, unit, Guid.Empty, init_value, parent_node)
        {
        }

        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <param name="variable_name">Name of variable</param>
        /// <param name="unit">Engineering units for variable</param>
        /// <param name="init_value">initial variable value</param>
        public ByteArrayVariable(string variable_name, string unit, object init_value) :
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
        public ByteArrayVariable(string variable_name, string unit, Guid guid, object init_value) :
            this(variable_name, unit, guid, init_value, null)
        {
        }


        #region OVERRIDES

        /// <summary>
        /// Gets the underlying type of variable
        /// </summary>
        public override Type UnderlyingType
        {
            // This variable supports no numeric, boolean or string conversions. Those members
            // throw ApplicationException, so callers must check the type first.
            get { return typeof(ByteArrayValue); }
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <returns>Not implemented</returns>
        public override bool GetBoolValue()
        {
            throw new ApplicationException("Byte array doesn't have a bool value.");
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="value_attribs">Not implemented</param>
        /// <returns>Not implemented</returns>
		public override bool GetBoolValue(out ValueAttributes value_attribs)
		{
			throw new ApplicationException("Byte array doesn't have a bool value.");
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <returns>Not implemented</returns>
        public override double GetDoubleValue()
        {
            throw new ApplicationException("Byte array doesn't have a double value.");
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="value_attribs">Not implemented</param>
        /// <returns>Not implemented</returns>
		public override double GetDoubleValue(out ValueAttributes value_attribs)
		{
			throw new ApplicationException("Byte array doesn't have a double value.");
		}

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <returns>Not implemented</returns>
        public override Int64 GetInt64Value()
        {
			throw new ApplicationException("Byte array doesn't have a int64 value.");
        }

		/// <summary>
		/// Not implemented
		/// </summary>
		/// <param name="value_attribs">Not implemented</param>
		/// <returns>Not implemented</returns>
		public override Int64 GetInt64Value(out ValueAttributes value_attribs)
		{
			throw new ApplicationException("Byte array doesn't have a int64 value.");
        }

        /// <summary>
        /// Creates a string from the variable value
        /// </summary>
        private string CreateStringValue()
        {
            StringBuilder sb = new StringBuilder();
            // Example output for identification 5 with bytes {1, 2}: "5:[2]-{1, 2, }". The
            // trailing separator is part of the format.
            sb.Append(string.Format("{0}:", m_value.ArrayIdentification));
            // When the data array is null, only the identification and the colon are written.
            if (m_value.DataArray != null)
            {
                // The doubled braces emit a literal "{" through string.Format.
                sb.Append(string.Format("[{0}]-{{", m_value.DataArray.Length));
                for (int i = 0; i < m_value.DataArray.Length; i++)
                {
                    sb.Append(string.Format("{0}, ", m_value.DataArray[i]));
                }
                sb.Append("}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the byte array value as a string
        /// </summary>
        /// <param name="formatting_string">not used</param>
        /// <returns>the byte array value as a string</returns>
        public override string GetStringValue(String formatting_string)
        {
            lock (m_value_access_lock)
            {
                return CreateStringValue();
            }
        }

        /// <summary>
        /// Gets the byte array value as a string
        /// </summary>
        /// <param name="formatting_string">not used</param>
        /// <param name="value_attribs">Value attributes for the value</param>
        /// <returns>the byte array value as a string</returns>
        public override string GetStringValue(String formatting_string, out ValueAttributes value_attribs)
        {
            lock (m_value_access_lock)
            {
                value_attribs = m_value_attributes;
                return CreateStringValue();
            }
        }

        /// <summary>
        /// Copies the content of this variable to the destination variable.
        /// State of this variable isn't changed.
        /// </summary>
        /// <param name="destination">The variable that should receive the content of this variable.</param>
        public override void CopyTo(IVariable destination)
        {
            // A destination of any other type is silently left unchanged, with no exception.
            if (destination is ByteArrayVariable)
            {
                lock (m_value_access_lock)
                {
                    (destination as ByteArrayVariable).SetByteArrayValue(m_value, m_value_attributes);
                }
            }
        }

		/// <summary>
		/// Copies the content of this variable to the destination variable.
		/// State of this variable isn't changed.
		/// </summary>
		/// <param name="destination">The variable that should receive the content of this variable.</param>
		/// <param name="selection_type">Determines whether input value or output value of the variable should be copied.</param>
		public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
        {
            throw new ApplicationException("not implemented for byte array");
        }

		/// <summary>
		/// Copy to this variable the content of source variable
		/// </summary>
		/// <param name="source">The variable that should be copied to this variable.</param>
		public override void CopyFrom(CommunicationVariable source)
        {
            lock (m_value_access_lock)
            {
				throw new ApplicationException("not implemented for byte array");
			}
        }

		/// <summary>
		/// Compare the content with other variable
		/// </summary>
		/// <param name="comm_variable">The variable to compare.</param>
		/// <param name="selection">Indicates whether to do the comparison with 'Input' value or 'Output' value of 'comm_variable'</param>
		public override VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection)
		{
			throw new ApplicationException("not implemented for byte array");
		}

		/// <summary>
        /// Not implemented
		/// </summary>
        /// <param name="val">not used</param>
        /// <param name="value_data">not used</param>
		public override void SetBoolValue(bool val, ValueAttributes value_data)
		{
			throw new ApplicationException("not implemented for byte array");
        }

		/// <summary>
        /// Not implemented
		/// </summary>
        /// <param name="val">not used</param>
		/// <param name="value_data">not used</param>
        public override void SetDoubleValue(double val, ValueAttributes value_data)
        {
            throw new ApplicationException("not implemented for byte array");
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="val">not used</param>
        /// <param name="value_data">not used</param>
        public override void SetInt64Value(Int64 val, ValueAttributes value_data)
        {
            throw new ApplicationException("not implemented for byte array");
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="val">not used</param>
        /// <param name="value_data">not used</param>
        public override void SetStringValue(string val, ValueAttributes value_data)
        {
            throw new ApplicationException("not implemented for byte array");
        }

        /// <summary>
        /// Returns the value as an object
        /// </summary>
		/// <returns>Returns the value as System.Object</returns>
		public override object GetValue()
        {
            lock (m_value_access_lock)
            {
				return m_value;
			}
		}

		/// <summary>
		/// Returns the value as an object
		/// </summary>
        /// <param name="value_data">Value, quality and comm status</param>
		/// <returns>Returns the value as System.Object</returns>
		public override object GetValue(out ValueAttributes value_data)
		{
			lock (m_value_access_lock)
			{
				value_data = m_value_attributes;
				return m_value;
			}
		}
		
        /// <summary>
        /// Stages a copy of the incoming data. The array is cloned, so later changes to the
        /// caller's buffer do not reach this variable.
        /// </summary>
        public void SetByteArrayValue(ByteArrayValue val, ValueAttributes value_attribs)
        {
            lock (m_value_access_lock)
            {
                // This assigns members of m_temp_value in place. That only updates the staged
                // value if m_temp_value is a field of a struct or a shared reference.
                m_temp_value.ArrayIdentification = val.ArrayIdentification;

				m_temp_value_attributes = value_attribs;

				if (val.DataArray != null)
                {
                    // Allocates a fresh array of the same length. An empty source array gives an
                    // empty copy, not null.
                    m_temp_value.DataArray = new byte[val.DataArray.Length];
                    val.DataArray.CopyTo(m_temp_value.DataArray, 0);
                }
				else
                    m_temp_value.DataArray = null;
            }
        }

        /// <summary>
        /// Gets the byte array value
        /// </summary>
        /// <returns>The byte array value</returns>
        public ByteArrayValue GetByteArrayValue()
        {
            lock (m_value_access_lock)
            {
                // Returns the committed value as it is held. The data array is not cloned on the
                // way out.
                return m_value;
            }
        }

		/// <summary>
		/// Sets the temporary value
		/// </summary>
		/// <param name="val">The byte array value</param>
        /// <param name="value_attribs">The attributes for the value</param>
        public override void SetValue(object val, ValueAttributes value_attribs)
        {
			lock (m_value_access_lock)
			{
				try
				{
					m_temp_value_attributes = value_attribs;
					// Unlike SetByteArrayValue, this stores the incoming data array without
					// copying it.
					m_temp_value = (ByteArrayValue)val;
				}
				catch
				{
					m_temp_value = default(ByteArrayValue);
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
				TryToReplaceQuality(replace_bad_comm_quality);
				// Assigning the staged value shares the staged data array with the committed
				// value. A later SetValue replaces the staged field, so the two do not stay
				// linked.
				m_value = m_temp_value;
				ValueWritten(set_value_written);
			}
		}

		/// <summary>
		/// Get the string value 
		/// </summary>
		/// <returns>Returns the value as string</returns>
		public override bool XChangedDuringEvaluationAndNewValue()
		{
			lock (m_value_access_lock)
			{
				bool changed = m_value.ArrayIdentification != m_CycleInitValue.ArrayIdentification || m_value.DataArray != m_CycleInitValue.DataArray;
				if (changed)
					m_CycleInitValue = m_value;
				return changed;
			}
		}

		public override string GetStringForStorage()
		{
			lock (m_value_access_lock)
			{
				using (TextWriter tw = new StringWriter(CultureInfo.InvariantCulture))
				{
					// The writer is closed before ToString so that all buffered XML reaches the
					// StringWriter.
					XmlTextWriter xtw = new XmlTextWriter(tw);
					// SaveToXML writes only the inner content. SetFromStorageString wraps it in a
					// single root element before loading it.
					m_value.SaveToXML(xtw);
					xtw.Close();

					return tw.ToString();
				}
			}
		}

		/// <summary>
		/// Set value to variable type from storage string. Shouldn't be called elsewhere than 
		/// from VariableManager and FileStorageManager classes.
		/// </summary>
		/// <param name="val">val The new value. Must be convertable to variable type.</param>
		public override void SetFromStorageString(string val)
		{
			lock (m_value_access_lock)
			{
				// The wrapper supplies a single root element, so stored content made of several
				// sibling elements still loads as one XML document.
				val = "<Value>" + val + "</Value>";
				try
				{
					XmlDocument dom = new XmlDocument();
					dom.LoadXml(val);

					// ChildNodes[0] is the wrapper element, so LoadFromXML reads the stored
					// children under it. Any parse failure resets the value to the default instead
					// of throwing.
					m_value = ByteArrayValue.LoadFromXML(dom.ChildNodes[0]);
				}
				catch (Exception)
				{
					m_value = default(ByteArrayValue);
				}
				m_temp_value = m_value;
			}
		}
        #endregion OVERRIDES
    }
}
