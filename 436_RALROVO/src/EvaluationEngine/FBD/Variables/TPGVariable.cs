using System;
using System.IO;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Globalization;
using System.Diagnostics;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
    /// <summary>
    /// Engine-side variable for a time-profile value. Writers fill a staging copy (m_temp_value);
    /// readers see the effective copy (m_value) only after CommitValue moves it across, so every
    /// access to either copy goes through m_value_access_lock.
    /// </summary>
    public class TPGVariable : IVariable
    {
        #region Constructor
        public TPGVariable(
            string variable_name, 
            string unit,
            Guid guid, 
            object init_value, 
            FunctionNode parent_node)
            : base(parent_node, variable_name, unit, guid)
        {
            // Any failure here, including a cast from a non-TPGValue init_value, falls back to the
            // minimal well-defined value, so construction never leaves m_value null.
            try
            {
				if (init_value != null)
				{
					// The cast throws InvalidCastException for any other type, and that throw is
					// caught below.
					m_value = (TPGValue)init_value;
				}
				else
				{
					// This is also the default value of TPGCommunicationVariable.m_value
					// and should be equal to that one, since engine variables have to 
					// have matching type of the comm. variables they are bound to.
					m_value = TPGValue.CreateMinimalWellDefined();
				}
            }
            catch
            {
				// This fallback matches the null-argument branch, so a bad init_value and a
				// missing one give the same starting state.
				m_value = TPGValue.CreateMinimalWellDefined();
            }
        }
        public TPGVariable(
            string variable_name,
            string unit,
            object init_value,
            FunctionNode parent_node)
            : this(variable_name, unit, Guid.Empty, init_value, parent_node) { }
        public TPGVariable(
            string variable_name,
            string unit,
            object init_value)
            : this(variable_name, unit, Guid.Empty, init_value, null) { }
        public TPGVariable(
            string variable_name,
            string unit,
            Guid guid,
            object init_value)
            : this(variable_name, unit, guid, init_value, null) { }
        #endregion

        #region Overridden Properties
        /// <summary>
        /// Binding and type checks compare against this, so it must stay TPGValue and not
        /// TPGVariable.
        /// </summary>
        public override Type UnderlyingType
        {
            get { return typeof(TPGValue); }
        }
        #endregion

        #region Implementation of IVariable interface
        // TPG specific values reading methods
        public void SetCurrentValues(DateTime associated_date_time)
        {
            // Moves the value's current entries to the given moment. The scalar getters below read
            // CurrentValues, so this call decides what they return.
            lock (m_value_access_lock)
            {
                m_value.SetCurrentValues(associated_date_time);
            }
        }

        public override bool GetBoolValue()
        {
            lock (m_value_access_lock)
            {
                return m_value.CurrentValues.BoolValue;
            }
        }
        /// <summary>
        /// Value and attributes are read under one lock, so the pair always comes from the same
        /// commit.
        /// </summary>
        public override bool GetBoolValue(out ValueAttributes value_attribs)
        {
            lock (m_value_access_lock)
            {
                value_attribs = m_value_attributes;
                return m_value.CurrentValues.BoolValue;
            }
        }

        public override double GetDoubleValue()
        {
            lock (m_value_access_lock)
            {
                return m_value.CurrentValues.DoubleValue;
            }
        }
        public override double GetDoubleValue(out ValueAttributes value_attribs)
        {
            lock (m_value_access_lock)
            {
                value_attribs = m_value_attributes;
                return m_value.CurrentValues.DoubleValue;
            }
        }

        public override Int64 GetInt64Value()
        {
            lock (m_value_access_lock)
            {
                return m_value.CurrentValues.Int64Value;
            }
        }
        public override Int64 GetInt64Value(out ValueAttributes value_attribs)
        {
            lock (m_value_access_lock)
            {
                value_attribs = m_value_attributes;
                return m_value.CurrentValues.Int64Value;
            }
        }

        public override string GetStringValue(string formatting_string)
        {
            lock (m_value_access_lock)
            {
                string s = m_value.CurrentValues.StringValue;
                // A null current string is reported as the literal "TPG" rather than null, so
                // callers can always print the result. formatting_string is not used.
                return s == null ? "TPG" : s;
            }
        }
        public override string GetStringValue(string formatting_string, out ValueAttributes value_attribs)
        {
            lock (m_value_access_lock)
            {
                value_attribs = m_value_attributes;

                string s = m_value.CurrentValues.StringValue;
                return s == null ? "TPG" : s;
            }
        }

        /// <summary>
        /// Only TPG-to-TPG copies happen. Any other destination type is left untouched without an
        /// error.
        /// </summary>
        public override void CopyTo(IVariable destination)
        {
            if (destination is TPGVariable)
            {
                // The source value and attributes are read under the source lock, which is released
                // before the destination takes its own lock in SetTPGValue.
                TPGValue src_value;
                ValueAttributes src_attribs;
                lock (m_value_access_lock)
                {
                    src_value = m_value;
                    src_attribs = m_value_attributes;
                }
                // Failures in the destination are swallowed, so one bad binding does not stop
                // the caller's evaluation pass.
                try
                {
                    (destination as TPGVariable).SetTPGValue(src_value, src_attribs);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// This won't set tpg value according to the TPG "selection" semantics and will not enforce
        /// the check of tpg value to have the same number of items as the selected range.
        /// It is assumed the the caller will do this check itself, or assure that signal range
        /// and tpg value will have the same number of items.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="selection_type"></param>
        public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type)
        {
            lock (m_value_access_lock)
            {
                try
                {
                    TPGCommunicationVariable dest_comm_var = destination as TPGCommunicationVariable;
                    // Only the runtime part of the attributes travels to the communication
                    // variable, with no value transformation applied.
                    dest_comm_var.SetTPGValue(
                        selection_type,
                        m_value, m_value_attributes.RuntimeAttributes,
                        ValueTransformation.None);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// This shouldn't assume the TPG sematics on received value, for it it already a 
        /// tpg value.
        /// </summary>
        /// <param name="source"></param>
        public override void CopyFrom(CommunicationVariable source)
        {
            // A null source, a non-TPG source or a read failure all leave the staging value as it
            // was. The next commit then republishes the previous value.
            try
            {
                if (source != null)
                {
                    if (source is TPGCommunicationVariable)
                    {
                        lock (m_value_access_lock)
                        {
                            TPGCommunicationVariable source2 = source as TPGCommunicationVariable;
                            // Both the value and its runtime attributes go into the staging slot.
                            // Neither becomes visible before CommitValue.
                            TPGValue tval = source2.GetTPGValue(ValueSelection.Input,
                                out m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None);
                            TPGValue.Assign(ref m_temp_value, tval);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This should only compare the values and their qualities without performing any conversions
        /// nor transformations.
        /// It it also presupposed that the caller of this method will guarantee that the inconsistency
        /// in sizes of comparing tpg values will not happen. Check to prevent such a condition won't be
        /// done there.
        /// </summary>
        /// <param name="comm_variable"></param>
        /// <param name="selection"></param>
        /// <returns></returns>
        public override VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection)
        {
            // NotValid is the result for a null source, a non-TPG source or any exception.
            VariableComparison comparison = VariableComparison.NotValid;
            TPGCommunicationVariable tpg_comm_var = comm_variable as TPGCommunicationVariable;
            try
            {
                if (comm_variable != null)
                {
                    if (comm_variable is TPGCommunicationVariable)
                    {
                        lock (m_value_access_lock)
                        {
                            // Start as "different". The bits are replaced by ValueEqual only when
                            // the items and special events match exactly.
                            comparison = VariableComparison.ValueLess | VariableComparison.ValueGreater;
                            RuntimeValueAttributes rt_time;

                            TPGValue tval = (TPGValue)comm_variable.GetValue(selection,
                                out rt_time, ValueTransformation.None);

                            TPGItem[] items2 = tval.GetItemsCopy();
                            TPGItem[] items1 = m_value.GetItemsCopy();

                            // -1 marks a missing SpecialEvents array. A null array therefore
                            // equals only another null array, never an empty one: null versus
                            // length 0 gives -1 versus 0.
                            int event_length2 = -1, event_length1 = -1;

                            if (tval.SpecialEvents != null)
                                event_length2 = tval.SpecialEvents.Length;
                            if (m_value.SpecialEvents != null)
                                event_length1 = m_value.SpecialEvents.Length;

                            // Sizes are compared first, so the element loops below cannot index
                            // past either array.
                            if (items1.Length == items2.Length &&
                                event_length1 == event_length2)
                            {
                                bool are_items_equal = true;

                                for (int i = 0; i < items1.Length; i++)
                                    if (items1[i] != items2[i])
                                    {
                                        are_items_equal = false;
                                        break;
                                    }

                                if (are_items_equal)
                                    for (int i = 0; i < event_length2; i++)
                                        if (tval.SpecialEvents[i] != m_value.SpecialEvents[i])
                                        {
                                            are_items_equal = false;
                                            break;
                                        }

                                if (are_items_equal)
                                    comparison = VariableComparison.ValueEqual;
                            }

                            // The update-time comparison is OR-ed onto the value result, so
                            // callers test the value bits and the time bits separately.
                            comparison |= CompareUpdateTime(rt_time.Time);
                        }
                    }
                }
            }
            catch
            {
                comparison = VariableComparison.NotValid;
            }

            return comparison;
        }


        // The implementation of the following methods could be wrong, since the
        // value attribute is changed while the variable value is not changed.
        // Now these methods just throw and exception.
        public override void SetBoolValue(bool val, ValueAttributes value_data)
        {
            // Scalar writes always throw. A TPG variable can only be written with a whole TPGValue
            // through SetValue or SetTPGValue.
            throw new ApplicationException("not implemented");
        }
        public override void SetDoubleValue(double val, ValueAttributes value_data)
        {
            throw new ApplicationException("not implemented");
        }

        public override void SetInt64Value(Int64 val, ValueAttributes value_data)
        {
            throw new ApplicationException("not implemented");
        }
        public override void SetStringValue(string val, ValueAttributes value_data)
        {
            throw new ApplicationException("not implemented");
        }

        public override object GetValue()
        {
            lock (m_value_access_lock)
            {
                return m_value;
            }
        }
		public override object GetValue(out ValueAttributes value_data)
		{
			lock (m_value_access_lock)
			{
				value_data = m_value_attributes;
				// The effective value is returned as the field holds it. Callers therefore see
				// what the last commit left.
				return m_value;
			}
		}
        /// <summary>
        /// Writes go to the staging slot only. The value becomes effective at the next CommitValue.
        /// </summary>
        public void SetTPGValue(TPGValue val, ValueAttributes value_attribs)
        {
            System.Diagnostics.Debug.WriteLine("TPGVariable (evaluation engine) - SetTPGValue()");
            lock (m_value_access_lock)
            {
                m_temp_value_attributes = value_attribs;
                TPGValue.Assign(ref m_temp_value, val);
            }
        }
        public TPGValue GetTPGValue()
        {
            lock (m_value_access_lock)
            {
                return m_value;
            }
        }
        /// <summary>
        /// A non-TPGValue argument makes the cast throw. The staging value is then reset to the
        /// minimal well-defined value, while the new attributes are already stored.
        /// </summary>
        public override void SetValue(object val, ValueAttributes value_attribs)
        {
            lock (m_value_access_lock)
            {
                try
                {
                    m_temp_value_attributes = value_attribs;
                    TPGValue.Assign(ref m_temp_value, (TPGValue)val);
                }
                catch
                {
                    m_temp_value = TPGValue.CreateMinimalWellDefined();
                }
            }
        }

        /// <summary>
        /// The order is quality replacement, then value copy, then notification. Listeners reached
        /// through ValueWritten therefore see the committed value.
        /// </summary>
        public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality)
        {
            lock (m_value_access_lock)
            {
                // Try to replace quality. Input variables should always try to replace the
                // quality with their own communication quality, while output ones should
                // try to replace the quality only if no write happened.
                TryToReplaceQuality(replace_bad_comm_quality);

                // Copy value to effective value
                TPGValue.Assign(ref m_value, m_temp_value);

                // Notify the variable about the effective value update
                ValueWritten(set_value_written);
            }
        }

        /// <summary>
        /// The lock keeps m_value from being replaced while it is serialized.
        /// </summary>
        public override string GetStringForStorage()
        {
            lock (m_value_access_lock)
            {
				using (StringWriter sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
				{
					// The StringWriter uses the invariant culture, so any text it formats comes
					// out the same on every machine.
					XmlTextWriter txt_writer = new XmlTextWriter(sw);
                    // The attributes are saved as attribute tags prior to calculation engine
                    // restart and are read by GetValue() after the restart. The only problem
                    // is that these attributes are no more TPGvalue attributes, but attributes
                    // of TPGItems in m_value.m_items container. Since calculation engine
                    // has no visibility into the internals of TPGValue, this should be
                    // handled elsewhere and must be solved differently, IF real persistency
                    // would be needed for calculation variables, since they also can be UDFB
                    // member properties.

                    m_value.SaveToXMLWithBackwardCompatibility(txt_writer);
					// Closing flushes the XML writer. Without it the returned string could be cut
					// short.
					txt_writer.Close();
					return sw.ToString();
				}
            }
        }

        /// <summary>
        /// Failures never throw out of here. Malformed or empty storage text leaves the minimal
        /// well-defined value.
        /// </summary>
        protected override void SetFromStorageString(string val)
        {
			lock (m_value_access_lock)
			{
				// The stored text may hold several top-level elements. Wrapping it in one Value
				// root makes it a single XML document LoadXml can parse, for example "<a/><b/>"
				// becomes "<Value><a/><b/></Value>".
				val = "<" + "Value" + ">" + val + "</" + "Value" + ">";
				try
				{
					XmlDocument xml_doc = new XmlDocument();
					xml_doc.LoadXml(val);
					XmlNodeList node_list = xml_doc.ChildNodes;

                    // The first child of the document is the Value wrapper added above.
                    m_value = TPGValue.LoadFromXMLAndMakeWellDefined(node_list[0]);
				}
				catch (Exception)
				{
                    m_value = TPGValue.CreateMinimalWellDefined();
				}
                TPGValue.Assign(ref m_temp_value, m_value);
			}
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Live data going to calculation engine is stored here.
        /// </summary>
        private TPGValue m_temp_value;

        /// <summary>
        /// Effective data to be used by the calculation engine.
        /// </summary>
        private TPGValue m_value;
        #endregion
    }
}
