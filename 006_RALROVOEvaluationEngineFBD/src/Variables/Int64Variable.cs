/*
 * Holds a 64-bit integer for a function node as a committed value that readers see and a staged
 * value that writers fill. The value setters and CopyFrom write only m_temp_value and its
 * attributes. CommitValue then moves the staged value into m_value, so a write stays invisible to
 * every Get method until it is committed. Outside the constructor, each access to the value fields
 * happens under m_value_access_lock. XChangedDuringEvaluationAndNewValue tracks changes against a
 * per-cycle baseline.
 */
using System;
using System.Globalization;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	public class Int64Variable : IVariable
	{
		private long m_temp_value;
		private long m_value;

		//_________ These variables are used for recognizing of changes of the variable.
		// The fully protected variable "m_value" can not be used, because it is a part
		// of a FB.
		private long m_CycleInitValue;

		/// <summary>
		/// Represents int-64 variable for standard FBD library
		/// </summary>
		/// <param name="variable_name">
		///		Variable name
		/// </param>
		/// <param name="unit">
		///		Variable Unit
		/// </param>
		/// <param name="guid">
		///		Unique identification
		/// </param>
		/// <param name="init_value">
		///		Initial value of the variable
		/// </param>
		/// <param name="parent_node">
		///		Node containing the variable
		/// </param>
		public Int64Variable(string variable_name, string unit, Guid guid, object init_value,
			FunctionNode parent_node)
			: base(parent_node, variable_name, unit, guid)
		{
			try
			{
				// Convert.ToInt64 rounds to the nearest even integer (2.5 gives 2, 3.5 gives 4)
				// and returns 0 for null; input it cannot convert falls into the catch and also
				// gives 0.
				m_value = Convert.ToInt64(init_value, CultureInfo.InvariantCulture);
			}
			catch
			{
				m_value = 0;
			}
			// Staged and committed values start equal. m_CycleInitValue keeps its default 0, so
			// with an initial value of 5 the first XChangedDuringEvaluationAndNewValue call
			// returns true, unless CopyFrom ran first.
			m_temp_value = m_value;
		}

		/// <summary>
		/// Overloads without a guid pass Guid.Empty, and those without a parent node pass null.
		/// </summary>
		public Int64Variable(string variable_name, string unit,
			object init_value, FunctionNode parent_node)
			: this(variable_name, unit, System.Guid.Empty, init_value, parent_node)
		{
		}

		public Int64Variable(string variable_name, string unit,
			object init_value)
			: this(variable_name, unit, System.Guid.Empty, init_value, null)
		{
		}
		public Int64Variable(string variable_name, string unit, Guid guid, object init_value)
			: this(variable_name, unit, guid, init_value, null)
		{
		}


		//_________ Member Functions


		/// <summary>
		/// Returns underlaying type
		/// </summary>
		public override Type UnderlyingType
		{
			get
			{
				return typeof(long);
			}
		}

		public override bool GetBoolValue()
		{
			bool ret_val;
			lock (m_value_access_lock)
			{
				ret_val = (m_value == 0) ? false : true;
			}
			return ret_val;
		}
		public override bool GetBoolValue(out ValueAttributes value_attribs)
		{
			bool ret_val;
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				ret_val = (m_value == 0) ? false : true;
			}
			return ret_val;
		}

		public override double GetDoubleValue()
		{
			double ret_val;
			lock (m_value_access_lock)
			{
				ret_val = m_value;
			}
			return ret_val;
		}
		public override double GetDoubleValue(out ValueAttributes value_attribs)
		{
			double ret_val;
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				ret_val = m_value;
			}
			return ret_val;
		}
		public override long GetInt64Value()
		{
			long ret_val;
			lock (m_value_access_lock)
			{
				ret_val = m_value;
			}
			return ret_val;
		}
		public override long GetInt64Value(out ValueAttributes value_attribs)
		{
			long ret_val;
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				ret_val = m_value;
			}
			return ret_val;
		}
		public override string GetStringValue(string formatting_string)
		{
			string ret_val;
			lock (m_value_access_lock)
			{
				// A null or empty format gives the plain invariant XML form, so -42 becomes "-42".
				// Otherwise the .NET format string is applied with the invariant culture, so "D5"
				// turns 42 into "00042".
				ret_val = (formatting_string == null || formatting_string == "")
					? XmlConvert.ToString(m_value)
					: m_value.ToString(formatting_string, CultureInfo.InvariantCulture);
			}
			return ret_val;
		}
		public override string GetStringValue(string formatting_string, out ValueAttributes value_attribs)
		{
			string ret_val;
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				ret_val = (formatting_string == null || formatting_string == "")
					? XmlConvert.ToString(m_value)
					: m_value.ToString(formatting_string, CultureInfo.InvariantCulture);
			}
			return ret_val;
		}


		public override void CopyTo(IVariable destination)
		{
			lock (m_value_access_lock)
			{
				// Pushes the committed value and its attributes through the destination's
				// SetInt64Value. For an Int64Variable destination this only stages the value,
				// which appears after that variable's CommitValue.
				destination.SetInt64Value(m_value, m_value_attributes);
			}
		}

		public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
		{
			lock (m_value_access_lock)
			{
				destination.SetInt64Value(selection_type, m_value, m_value_attributes.RuntimeAttributes, ValueTransformation.None);
			}
		}

		public override void CopyFrom(CommunicationVariable source)
		{
			lock (m_value_access_lock)
			{
				// Fills the staged value and the runtime part of the staged attributes from the
				// source's regular value.
				m_temp_value = source.GetInt64(ValueSelection.RegularValue, out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None);

				// Moving the baseline to the incoming value means that, once it is committed
				// unchanged, XChangedDuringEvaluationAndNewValue reports no change for it.
				m_CycleInitValue = m_temp_value;
			}
		}
		/**
		 *  This is nice optimization of XChagedDuringEvaluation().
		 *  This method can be called once for every evaluation cycle.
		 *  For examples see COR-interlocking plugin.
		 *  We keep status for every input variable, so it is not possible
		 *  to compare a status of every variable every time.
		 */
		public override bool XChangedDuringEvaluationAndNewValue()
		{
			bool ret_val;
			bool val_override;
			lock (m_value_access_lock)
			{
				// Compares the committed value with the baseline and, on a difference, moves the
				// baseline to it, so only the first call after a change returns true. For example,
				// baseline 5 and committed 7 give true and baseline 7; a second call then gives
				// false.
				val_override = (m_value != m_CycleInitValue);
				if (val_override)
					m_CycleInitValue = m_value;

				// the value changed and is different

				ret_val = val_override;
			}

			return ret_val;
		}
		public override VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection)
		{
			RuntimeValueAttributes temp_attrs;
			long comm_var_value = comm_variable.GetInt64(selection, out temp_attrs, ValueTransformation.None);

			VariableComparison result;
			lock (m_value_access_lock)
			{
				if (m_value == comm_var_value)
					result = VariableComparison.ValueEqual;
				else if (m_value < comm_var_value)
					result = VariableComparison.ValueLess;
				else
					result = VariableComparison.ValueGreater;
				// The value result (1, 2 or 4) is OR-ed with the update flag from
				// CompareUpdateTime; for example, ValueLess (1) with UpdateSame (16) gives 17.
				result |= CompareUpdateTime(temp_attrs.Time);
			}
			return result;
		}

		public override void SetBoolValue(bool val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				m_temp_value = val ? 1 : 0;
			}
		}

		public override void SetDoubleValue(double val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				// The cast truncates toward zero, so 2.7 stages 2 and -2.7 stages -2. SetValue
				// differs: its Convert.ToInt64 rounds 2.7 to 3.
				m_temp_value = (long)val;
			}
		}

		public override void SetInt64Value(long val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				m_temp_value = val;
			}
		}

		public override void SetStringValue(string val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				try
				{
					m_temp_value_attributes = value_attribs;
					// XmlConvert accepts only an integer literal such as "12". An input like "1.5"
					// or "abc" throws, and the catch stages 0 while keeping the attributes
					// assigned just before.
					m_temp_value = XmlConvert.ToInt64(val);
				}
				catch
				{
					m_temp_value = 0;
				}
			}
		}

        // Sys: konverze na datovy typ, trosku zpomaluje
		public override object GetValue()
		{
			object obj;
			lock (m_value_access_lock)
			{
				obj = m_value;
			}
			return obj;
		}

	    public override object GetValue(out ValueAttributes value_attribs)
		{
			object obj;
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				obj = m_value;
			}
			return obj;
		}
		public override void SetValue(object val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				try
				{
					m_temp_value_attributes = value_attribs;
					// Follows the same conversion rules as the constructor; on failure the catch
					// stages 0 with the given attributes.
					m_temp_value = Convert.ToInt64(val);
				}
				catch
				{
					m_temp_value = 0;
				}
			}
		}

		public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality)
		{
			lock (m_value_access_lock)
			{
				// Quality replacement, the copy of the staged value and ValueWritten run in this
				// order inside one lock, so no reader sees the new value before all three finish.
				TryToReplaceQuality(replace_bad_comm_quality);
				m_value = m_temp_value;
				ValueWritten(set_value_written);
			}
		}


		public override string GetStringForStorage()
		{
			string ret_str;
			lock (m_value_access_lock)
			{
				ret_str = XmlConvert.ToString(m_value);
			}
			return ret_str;
		}
		public override void SetFromStorageString(string val)
		{
			lock (m_value_access_lock)
			{
				// Writes the committed and the staged value directly, skipping attributes; an
				// unparseable string throws.
				m_temp_value = m_value = XmlConvert.ToInt64(val);
			}
		}
	}
}
