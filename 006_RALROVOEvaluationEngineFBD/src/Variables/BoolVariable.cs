/*
 * Holds a boolean value behind a two-stage buffer: every setter writes only the pending
 * m_temp_value and its attributes, CommitValue copies the pending value into m_value, and every
 * getter reads m_value, so within one evaluation pass readers see the last committed value rather
 * than values being written. All reads and writes are serialized on the inherited
 * m_value_access_lock. Numeric reads map true to 1 and false to 0, and numeric writes map zero to
 * false and anything else to true. m_CycleInitValue holds the last value reported as changed, so
 * XChangedDuringEvaluationAndNewValue reports each change once.
 */
using System;
using System.Xml;
using System.Globalization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	/// <summary>
	/// Boolean evaluation variable.
	/// </summary>
	public class BoolVariable : IVariable
	{
		private bool m_temp_value; // internal temporary value, read from evaluation, for next evaluation.
		private bool m_value;
		/// <summary>
		/// Last value already reported or taken from communication; compared with m_value to detect
		/// a change made by evaluation.
		/// </summary>
		private bool m_CycleInitValue;

		public BoolVariable(string variable_name, string unit, Guid guid, object init_value, FunctionNode parent_node) : base (parent_node, variable_name, unit, guid)
		{
			// If the conversion throws, m_value keeps its default false; for example the string
			// "1" throws and gives false, while the integer 1 gives true.
			try
			{
				m_value = Convert.ToBoolean (init_value, CultureInfo.InvariantCulture);
			}
			catch
			{}
			// Pending and committed values start equal, so a commit before any set keeps the
			// initial value.
			m_temp_value = m_value;
		}

		public BoolVariable (string variable_name, string unit, object init_value, FunctionNode parent_node) : this (variable_name, unit, Guid.Empty, init_value, parent_node)
		{}

		public BoolVariable (string variable_name, string unit, Guid guid, object init_value) : this (variable_name, unit, guid, init_value, null)
		{}

		public BoolVariable (string variable_name, string unit, object init_value) : this (variable_name, unit, init_value, null)
		{}

		public override Type UnderlyingType
		{
			get 
			{
				return typeof (System.Boolean);
			}
		}

		#region Values access
		public override bool GetBoolValue()
		{
			bool loc_value;
			lock (m_value_access_lock)
			{
				loc_value = m_value;
			}
			return loc_value;
		}

		public override bool GetBoolValue(out ValueAttributes value_attribs)
		{
			bool loc_value;

			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;

				loc_value = m_value;
			}
			return loc_value;
		}

		public override double GetDoubleValue()
		{
			double local_value;
			lock (m_value_access_lock)
			{
				// Committed true reads as 1.0 and false as 0.0; the pending value is never visible
				// here.
				local_value = (m_value == true) ? 1 : 0;
			}
			return local_value;
		}

		public override double GetDoubleValue(out ValueAttributes value_attribs)
		{
			double local_value;
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;

				local_value = (m_value == true) ? 1 : 0;
			}
			return local_value;
		}

		public override long GetInt64Value()
		{
			long local_value;
			lock (m_value_access_lock)
			{
				local_value = (m_value == true) ? 1 : 0;
			}
			return local_value;
		}

		public override long GetInt64Value(out ValueAttributes value_attribs)
		{
			long local_value;
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;

				local_value = (m_value == true) ? 1 : 0;
			}
			return local_value;
		}

		public override string GetStringValue(string formatting_string)
		{
			string local_value;
			lock (m_value_access_lock)
			{
				// Yields "true" or "false" from XmlConvert, the same form GetStringForStorage
				// writes and SetFromStorageString reads.
				local_value = XmlConvert.ToString (m_value);
			}
			return local_value;
		}

		public override string GetStringValue(string formatting_string, out ValueAttributes value_attribs)
		{
			string local_value;
			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;

				local_value = XmlConvert.ToString (m_value);
			}
			return local_value;
		}

		public override void CopyTo(IVariable destination)
		{
			lock (m_value_access_lock)
			{
				destination.SetBoolValue (m_value, m_value_attributes);
			}
		}

		public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
		{
			lock (m_value_access_lock)
			{
				destination.SetBoolValue (selection_type, m_value, m_value_attributes.RuntimeAttributes, ValueTransformation.None);
			}
		}

		public override void CopyFrom(CommunicationVariable source)
		{
			lock (m_value_access_lock)
			{
				// read raw/basic value - without period - tag specific transformations				
				m_temp_value = source.GetBool (ValueSelection.Basic, out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None);

				// ensure eval variable has current value immediatelly during first calc generation
				// otherwise there will be one scan delay
				m_CycleInitValue = m_temp_value;
			}
		}

		public override bool XChangedDuringEvaluationAndNewValue()
		{
			bool retval;

			lock (m_value_access_lock)
			{
				// True only when the committed value differs from the last reported one; syncing
				// m_CycleInitValue makes a second call return false. Example: after CopyFrom
				// receives false, an evaluation that commits true yields true once, then false.
				retval = (m_value == m_CycleInitValue) == false;
				if (retval)
				{
					m_CycleInitValue = m_value;
				}
			}

			return retval;
		}

		public override VariableComparison CompareTo (CommunicationVariable comm_variable, ValueSelection selection)
		{
			RuntimeValueAttributes runtime_values;
			// The communication value is read before taking the lock, so only the local value is
			// read under it.
			bool comm_variable_value = comm_variable.GetBool (selection, out runtime_values, ValueTransformation.None);

			VariableComparison retval;
			lock (m_value_access_lock)
			{
				retval = m_value == comm_variable_value ? VariableComparison.ValueEqual : VariableComparison.ValueUnequal;
				// Value equality and update-time comparison are combined as flags, so the result
				// can carry both.
				retval |= CompareUpdateTime (runtime_values.Time);
			}
			return retval;
		}


		public override void SetBoolValue(bool val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				m_temp_value = val;
			}
		}

		public override void SetDoubleValue(double val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				// Any non-zero value becomes true, e.g. 0.5 or -3 both give true; only exactly 0
				// gives false.
				m_temp_value = (val == 0 ? false : true);
			}
		}
		
		public override void SetInt64Value(long val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				m_temp_value_attributes = value_attribs;
				m_temp_value = (val == 0 ? false : true);
			}
		}

		public override void SetStringValue(string val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				try
				{
					// Attributes are stored before parsing, so on an unparseable string they are
					// kept while the pending value falls back to false.
					m_temp_value_attributes = value_attribs;
					// XmlConvert accepts "true", "false", "1" and "0".
					m_temp_value = XmlConvert.ToBoolean (val);
				}
				catch
				{
					m_temp_value = false;
				}
			}
		}

		public override object GetValue()
		{
			object ret_value;

			lock (m_value_access_lock)
			{
				ret_value = m_value;
			}

			return ret_value;
		}

		public override object GetValue(out ValueAttributes value_attribs)
		{
			object ret_value;

			lock (m_value_access_lock)
			{
				value_attribs = m_value_attributes;

				ret_value = m_value;
			}

			return ret_value;
		}

		public override void SetValue (object val, ValueAttributes value_attribs)
		{
			lock (m_value_access_lock)
			{
				try
				{
					m_temp_value_attributes = value_attribs;
					// Convert.ToBoolean uses the current culture here, unlike the constructor's
					// invariant-culture conversion; on failure the pending value becomes false.
					m_temp_value = Convert.ToBoolean (val);
				}
				catch
				{
					m_temp_value = false;
				}
			}
		}
		
		public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality)
		{
			lock (m_value_access_lock)
			{
				// Runs before the value is copied so quality handling applies to the attributes
				// committed in this call.
				TryToReplaceQuality (replace_bad_comm_quality);

				// Commit value
				m_value = m_temp_value;

				ValueWritten (set_value_written);
			}
		}

		public override string GetStringForStorage()
		{
			string local_value;
			lock (m_value_access_lock)
			{
				local_value = XmlConvert.ToString (m_value);
			}
			return local_value;
		}

		public override void SetFromStorageString(string val)
		{
			lock (m_value_access_lock)
			{
				// Writes the value and the pending value directly; an invalid string throws
				// and leaves them unchanged.
				m_temp_value = m_value = XmlConvert.ToBoolean (val);
			}
		}
		#endregion
	}
}
