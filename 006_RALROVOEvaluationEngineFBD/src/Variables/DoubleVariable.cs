/*
 * Holds one double-valued variable, with writes staged in m_temp_value until CommitValue copies
 * them to m_value. Reads return only the committed value. CopyFrom loads a communication value
 * into the staged value and sets the baseline for XChangedDuringEvaluationAndNewValue. All access
 * goes through m_value_access_lock. The four constructors chain to the first: without a guid they
 * use Guid.Empty, and without a parent node they use null.
 */
using System;
using System.Globalization;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	public class DoubleVariable : IVariable
	{
		private double m_temp_value;

		private double m_value;
		private double m_CycleInitValue;

        public DoubleVariable(string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node)
            : base(parent_node, variable_name, unit, guid)
		{
			try
			{
				m_value = Convert.ToDouble(init_value, CultureInfo.InvariantCulture);
			}
			catch
			{
				// An init_value that cannot be converted becomes NaN, not 0.
				m_value = double.NaN;
			}
			m_temp_value = m_value;
		}

        public DoubleVariable(string variable_name, string unit, Guid guid, object init_value)
            : this(variable_name, unit, guid, init_value, null)
        {
        }
        public DoubleVariable(string variable_name, string unit, object init_value, FunctionNode parent_node)
            : this(variable_name, unit, Guid.Empty, init_value, parent_node)
        {
        }

        public DoubleVariable(string variable_name, string unit, object init_value)
            : this(variable_name, unit, Guid.Empty, init_value ,null)
        {
        }



		public override Type UnderlyingType
		{
			get { return typeof (double); }
		}

		/// <summary>
		/// NaN != 0 is true, so a NaN value reads as true.
		/// </summary>
		public override bool GetBoolValue()
		{
			lock (m_value_access_lock)
				return m_value != 0;
		}

		public override bool GetBoolValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return m_value != 0;
			}
		}
		public override double GetDoubleValue()
		{
			lock (m_value_access_lock)
				return m_value;
		}
		public override double GetDoubleValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return m_value;
			}
		}
		/// <summary>
		/// The cast truncates toward zero: 2.9 reads as 2 and -2.9 as -2.
		/// </summary>
		public override long GetInt64Value()
		{
			lock (m_value_access_lock)
				return (long) m_value;
		}
		public override long GetInt64Value(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return (long) m_value;
			}
		}
		public override string GetStringValue(string formatting_string)
		{
			lock (m_value_access_lock)
			{
				if (formatting_string == null || formatting_string == "")
					return XmlConvert.ToString(m_value);    //Fixes problems with single precision floats
				return m_value.ToString(formatting_string, CultureInfo.InvariantCulture);
			}
		}
		public override string GetStringValue(string formatting_string, out ValueAttributes value_attribs)
		{
            lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				if (formatting_string == null || formatting_string == "")
					return XmlConvert.ToString(m_value);
				return m_value.ToString(formatting_string, CultureInfo.InvariantCulture);
			}
		}

		public override void CopyTo(IVariable destination)
		{
			lock (m_value_access_lock)
				destination.SetDoubleValue(m_value, m_value_attributes);
		}
		public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
		{
			lock (m_value_access_lock)
				destination.SetDoubleValue(selection_type, m_value, m_value_attributes.RuntimeAttributes, ValueTransformation.None);
		}

		public override void CopyFrom(CommunicationVariable source)
		{
			lock (m_value_access_lock)
			{
				// Only the staged value and the baseline change here. Readers keep seeing the old
				// m_value until CommitValue.
				m_temp_value = source.GetDouble(ValueSelection.CurrentValue, out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None);
				m_CycleInitValue = m_temp_value;
			}
		}

		public override bool XChangedDuringEvaluationAndNewValue()
		{
			lock (m_value_access_lock)
			{
				// Since NaN never equals NaN, a committed NaN reports a change on every call, even
				// right after the baseline is reset.
				var changed = (m_value != m_CycleInitValue);
				if (changed)
					m_CycleInitValue = m_value;
				return changed;
			}
		}
		public override VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection)
		{
			RuntimeValueAttributes attribs;
			// Reads the communication value before taking the lock, so the comparison holds only
			// this variable's lock.
			double val = comm_variable.GetDouble(selection, out attribs, ValueTransformation.None);
			lock (m_value_access_lock)
			{
				VariableComparison comparison;
				// If either side is NaN, neither == nor < holds, so the result is ValueGreater.
				if (m_value == val)
					comparison = VariableComparison.ValueEqual;
				else if (m_value < val)
					comparison = VariableComparison.ValueLess;
				else
					comparison = VariableComparison.ValueGreater;
				comparison |= CompareUpdateTime(attribs.Time);
				return comparison;
			}
		}

		public override void SetBoolValue(bool val, ValueAttributes value_data)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_data;
				m_temp_value = val ? 1 : 0;
			}
		}

		public override void SetDoubleValue(double val, ValueAttributes value_data)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_data;
				m_temp_value = val;
			}
		}

		public override void SetInt64Value(long val, ValueAttributes value_data)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_data;
				m_temp_value = val;
			}
		}
		public override void SetStringValue(string val, ValueAttributes value_data)
		{
			lock (m_value_access_lock)
			{
				try
				{
					// The attributes are staged before parsing, so a string that fails to parse
					// leaves the new attributes with a value of 0. XmlConvert reads the invariant
					// XML form, such as "1.5" or "INF".
					m_temp_value_attributes = value_data;
					m_temp_value = XmlConvert.ToDouble(val);
				}
				catch
				{
					m_temp_value = 0;	//Not sure what to do here
				}
			}
		}

        public override object GetValue()
        {
            lock (m_value_access_lock)
                return m_value;
        }
        public override object GetValue(out ValueAttributes value_data)
        {
            lock (m_value_access_lock)
            {
                value_data = m_value_attributes;
                return m_value;
            }
        }
		public override void SetValue(object val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				try
				{
					m_temp_value_attributes = value_attribs;
					// As in SetStringValue, the attributes are already staged when the conversion
					// fails; here the value falls back to NaN.
					m_temp_value = Convert.ToDouble(val);
				}
				catch
				{
					m_temp_value = double.NaN;	//Not sure what to do here
				}
			}
		}
        public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality)
        {
            lock (m_value_access_lock)
            {
                // The quality is adjusted before the value is copied, and ValueWritten runs after
                // it, all under one lock.
                this.TryToReplaceQuality(replace_bad_comm_quality);
                m_value = m_temp_value;
                ValueWritten(set_value_written);
            }
        }
		public override string GetStringForStorage()
		{
			lock (m_value_access_lock)
				return XmlConvert.ToString(m_value);
		}
		/// <summary>
		/// Writes the committed value directly, bypassing the cycle baseline; the staged value is
		/// set to match.
		/// </summary>
		public override void SetFromStorageString(string val)
		{
			lock (m_value_access_lock)
				m_temp_value = m_value = XmlConvert.ToDouble(val);
		}
	}
}
