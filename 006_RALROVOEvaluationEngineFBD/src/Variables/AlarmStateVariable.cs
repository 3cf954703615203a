/*
 * Holds an alarm state as a long. Writes are staged in m_temp_value and become visible in m_value
 * only when CommitValue runs. SetInt64Value, and the setters that go through it, change only the
 * low byte (request bits such as REQ_TO_ACK and REQ_TO_RES). They keep bits 8–31 of the committed
 * value, where the ALARM_ACTIVE, ACK and MEM bits lie. CopyFrom loads a communication value into
 * both the staged value and the cycle baseline m_CycleInitValue.
 * XChangedDuringEvaluationAndNewValue then reports whether the committed value has moved from that
 * baseline. Every read and write is done under the lock m_value_access_lock.
 */
using System;
using System.Globalization;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	public class AlarmStateVariable : IVariable
	{
		public const long REQ_TO_ACK_BIT_MASK = 0x1;
		public const long REQ_TO_RES_BIT_MASK = 0x2;
		public const long ALARM_ACTIVE_BIT_MASK = 0x100;
		public const long ALARM_ACK_BIT_MASK = 0x200;
		public const long ALARM_MEM_BIT_MASK = 0x400;

		private long m_temp_value;

		private long m_value;
		private long m_CycleInitValue;

		public AlarmStateVariable(string variable_name, Guid guid, object init_value, FunctionNode parent_node)
            :base(parent_node, variable_name, "", guid)
		{
            try
            {
                // An init_value that cannot be converted leaves the committed and staged values at
                // 0.
                m_value = Convert.ToInt64(init_value, CultureInfo.InvariantCulture);
            }
            catch
            {
                m_value = 0; //not sure what else to do here
            }
            m_temp_value = m_value;
		}

		public override Type UnderlyingType
		{
			get { return typeof (AlarmState); }
		}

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
				return (double) m_value;
		}
		public override double GetDoubleValue(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return (double) m_value;
			}
		}
		public override long GetInt64Value()
		{
			lock (m_value_access_lock)
				return m_value;
		}
		public override long GetInt64Value(out ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;
				return m_value;
			}
		}
		public override string GetStringValue(string formatting_string)
		{
			lock (m_value_access_lock)
			{
				if (formatting_string == null || formatting_string == "")
					return XmlConvert.ToString(m_value);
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
				destination.SetInt64Value(m_value, m_value_attributes);
		}
		public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
		{
			lock (m_value_access_lock)
				destination.SetInt64Value(selection_type, m_value, m_value_attributes.RuntimeAttributes, ValueTransformation.None);
		}

		public override void CopyFrom(CommunicationVariable source)
		{
			lock (m_value_access_lock)
			{
				// Only the staged value and the baseline change here. m_value still holds the old
				// value until CommitValue.
				m_temp_value = source.GetInt64(ValueSelection.CurrentValue, out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None);
				m_CycleInitValue = m_temp_value;
			}
		}

		public override bool XChangedDuringEvaluationAndNewValue()
		{
			lock (m_value_access_lock)
			{
				// Resets the baseline after a change, so a second call returns false unless the
				// committed value moves again.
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
			// m_value's lock and never both locks.
			long val = comm_variable.GetInt64(selection, out attribs, ValueTransformation.None);
			lock (m_value_access_lock)
			{
				VariableComparison comparison;
				if (m_value == val)
					comparison = VariableComparison.ValueEqual;
				else if (m_value < val)
					comparison = VariableComparison.ValueLess;
				else
					comparison = VariableComparison.ValueGreater;
				// Adds the time flag from CompareUpdateTime to the value ordering, so callers get
				// both results in one value.
				comparison |= CompareUpdateTime(attribs.Time);
				return comparison;
			}
		}

		public override void SetBoolValue(bool val, ValueAttributes value_attribs)
		{
			SetInt64Value(val ? 1 : 0, value_attribs);
		}

		public override void SetDoubleValue(double val, ValueAttributes value_attribs)
		{
			// The cast truncates toward zero, so 2.9 becomes 2 before only its low byte is staged.
			SetInt64Value((long) val, value_attribs);
		}

		public override void SetInt64Value(long val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				// 0xFFFFFF00 is a uint literal widened to long, so it keeps bits 8–31 of the
				// committed value and clears the bits above them. Only val's low byte is taken:
				// committed 0x100 with val 0x1FF stages 0x1FF.
				m_temp_value = (m_value & 0xFFFFFF00) | (val & 0xff);
			}
		}
		public void ForceValue(long val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				// The low byte becomes the old low byte XOR the new one, so each bit set in val
				// toggles a request bit. Bits above the low byte come from val. Committed low byte
				// 0x01 with val 0x203 gives 0x202.
				long loc_value = (m_value & 0xff) ^ (val & 0xff);
				m_temp_value = (val & unchecked((long)0xffffffffffffff00)) | loc_value;
				m_temp_value_attributes = value_attribs;
			}
		}
		public void ForceValueImage(long val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				// Stages val as it is, with no masking or toggling, so it can replace every bit.
				m_temp_value = val;
				m_temp_value_attributes = value_attribs;
			}
		}
		public override void SetStringValue(string val, ValueAttributes value_attribs)
		{
			// A failed conversion stages a low byte of 0, keeping the alarm-state bits and the previous staged attributes.
			try
			{
				SetInt64Value(Convert.ToInt64(val), value_attribs);
			}
			catch
			{
				lock (m_value_access_lock)
					m_temp_value = m_value & 0xFFFFFF00; //Not sure what else to do here
			}
		}

        public override object GetValue()
        {
            lock (m_value_access_lock)
                return m_value;
        }
        public override object GetValue(out ValueAttributes value_attribs)
        {
            lock (m_value_access_lock)
            {
                value_attribs = m_value_attributes;
                return m_value;
            }
        }


		public override void SetValue(object val, ValueAttributes value_attribs)
		{
			try
			{
				SetInt64Value(Convert.ToInt64(val), value_attribs);
			}
			catch
			{
				// A failed conversion stages the committed value with its low byte cleared, and
				// keeps the earlier staged attributes.
				lock (m_value_access_lock)
					m_temp_value = m_value & 0xFFFFFF00; //Not sure what else to do here
			}
		}

        public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality)
        {
            lock (m_value_access_lock)
            {
                // The quality is adjusted before the staged value is copied, and ValueWritten runs
                // after it, all under one lock so readers never see half a commit.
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
		public override void SetFromStorageString(string val)
		{
			// Sets both the committed and the staged value at once. The cycle baseline is left
			// alone, so the next change check compares the loaded value against the old baseline.
			lock (m_value_access_lock)
				m_temp_value = m_value = XmlConvert.ToInt64(val);
		}
	}
}
