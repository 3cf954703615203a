/*
 * Loads a digital setter gadget from its XML definition, binds it to a single variable and, when a
 * state button is pressed, writes that state's value to the variable. A state whose timed button
 * has a positive time also schedules a revert: OnButtonPressed records the default value, the
 * delay and the press time in shared fields, and Refresh writes the default value back once the
 * delay has passed. LoadFromXML must run before Refresh or OnButtonPressed, because it sets the
 * variable name and the states.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.Touchscreen
{
	public class DigitalSetterGadget : Gadget
	{
		public enum DigitalSetterLayout
		{
			Horizontal,
			Vertical
		}

		private string m_value_name;
		private StatesDescription m_states_description;
		public StatesDescription States { get { return m_states_description; } }

		public Color HighlightedForeColor;
		public Color HighlightedBackColor;
		public DigitalSetterLayout Layout;

		/// <summary>
		/// Seconds until the pending revert; -1 means no revert is pending, and Refresh acts only
		/// while it is above zero.
		/// </summary>
		private int m_time_to_fall;
		private long m_current_default_value;
		private DateTime m_button_pressed_time;

		public DigitalSetterGadget(VisualsManipulation value_provider)
			: base(value_provider)
		{
			m_time_to_fall = -1;
		}

		public override string[] LoadFromXML(XmlReader reader, string definiton_file_path)
		{
			// Set when either highlight colour is read; if neither appears, both fall back to the
			// gadget's text and background colours, but reading only one leaves the other at its
			// default Color.
			bool colors_was_initialized = false;
			string vcid = "";
			if (!reader.IsEmptyElement)
				while (Auxiliary.ReadAndMoveToContent(reader))
				{
					if (reader.NodeType != XmlNodeType.EndElement)
					{
						switch (reader.LocalName)
						{
							case "Location":
								GadgetLocation = ObjectLocation.LoadFromXML(reader);
								break;
							case "Value":
								try
								{
									m_value_name = Auxiliary.StringFromXMLAttribute(reader, "Name");
									vcid = Auxiliary.StringFromXMLAttribute(reader, "cId", "http://dev.scada-vendor.example/xml/esgid");
									// The plain name from the Name attribute is replaced by the
									// name resolved through the cId attribute.
									m_value_name = ValueProvider.VariablesManipulation.GetVariableSVC(vcid, m_value_name);
								}
								catch { }
								break;
							case "StatesDescription":
								m_states_description = StatesDescription.LoadFromXML(reader, definiton_file_path, ValueProvider);
								break;
							case "VisualAttributes":
								VisualAttributes = ObjectVisualAttributes.LoadFromXML(reader);
								break;
							case "HighlightedForeColor":
								HighlightedForeColor = ObjectVisualAttributes.ColorFromXMLAttr(reader);
								colors_was_initialized = true;
								break;
							case "HighlightedBackColor":
								HighlightedBackColor = ObjectVisualAttributes.ColorFromXMLAttr(reader);
								colors_was_initialized = true;
								break;
							case "Layout":
								try
								{
									Layout = StringToLayout(Auxiliary.StringFromXMLAttribute(reader, "Layout"));
								}
								catch { }
								break;
						}
					}
					// This check also runs for end elements, so the loop stops at the closing
					// DigitalSetter element.
					if (reader.LocalName == "DigitalSetter" && reader.NodeType == XmlNodeType.EndElement)
						break;
				}

			if (!colors_was_initialized)
			{
				HighlightedForeColor = VisualAttributes.TextColor;
				HighlightedBackColor = VisualAttributes.BackgroundColor;
			}

			// A StatesDescription element is required in the definition, since the states array is
			// read here. States without their own visual attributes take the gadget's
			// VisualAttributes.
			for (int i = 0; i < m_states_description.States.Length; i++)
				if (!m_states_description.States[i].HasOwnVisualAttributes)
					m_states_description.States[i].VisualAttributes = VisualAttributes;

			if (m_value_name != null)
				return new string[] { m_value_name };

			return new string[] { };
		}

		/// <summary>
		/// Any string other than "Vertical" gives Horizontal, including a missing or misspelt one.
		/// </summary>
		private DigitalSetterLayout StringToLayout(string layout_string)
		{
			if (layout_string == "Horizontal")
				return DigitalSetterLayout.Horizontal;

			if (layout_string == "Vertical")
				return DigitalSetterLayout.Vertical;

			return DigitalSetterLayout.Horizontal;
		}

		public override void Refresh(bool is_visible)
		{
			VariableImage rdb_image = ValueProvider.GetValueImage(m_value_name);
			if (rdb_image != null)
			{
				long value = Convert.ToInt64(rdb_image.Value);
				DigitalSetter current_control = WindowsControl as DigitalSetter;

				// Example: a button with Time 5 pressed at 10:00:00 is reverted by the first
				// Refresh at or after 10:00:05, which writes the default and resets the timer to
				// -1, so the revert happens once. How late it lands depends on how often Refresh
				// is called.
				if (m_time_to_fall > 0 && ValueProvider.CurrentUTCTime - m_button_pressed_time >= TimeSpan.FromSeconds(m_time_to_fall))
				{
					rdb_image = new VariableImage(
						rdb_image.GUID,
						m_current_default_value,
						RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.UDINT,
						RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGoodManual);

					ValueProvider.SetValue(m_value_name, rdb_image, false);
					m_time_to_fall = -1;
				}

				// Highlights from the value read before any revert above, so a reverted value
				// shows on the next Refresh.
				if (current_control != null)
					current_control.HighlightButton(value);
			}
		}

		internal void OnButtonPressed(DigitalSetter sender, StateDescription state)
		{
			if (ValueProvider.AllowOperate)
			{
				VariableImage rdb_image = ValueProvider.GetValueImage(m_value_name);

				if (rdb_image != null)
				{
					// Any press cancels a pending revert; a new revert is scheduled only if this
					// state's timed button has a positive time.
					if (m_time_to_fall >= 0)
						m_time_to_fall = -1;

					if (state.TimeButton.Time > 0)
					{
						m_time_to_fall = state.TimeButton.Time;
						m_current_default_value = state.TimeButton.DefaultValue;
						m_button_pressed_time = ValueProvider.CurrentUTCTime;
					}

					// The state value is written as UDINT and marked as a good manual value.
					rdb_image = new VariableImage(
						rdb_image.GUID,
						state.Value,
						RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableType.UDINT,
						RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGoodManual);

					ValueProvider.SetValue(m_value_name, rdb_image, false);
				}
			}
			else
			{
				// Shown instead of writing when the provider does not allow operation.
				MessageBox.Show(CANNOT_CHANGE_VALUE_STRING, "JalmeDor Touchscreen");
			}
		}
	}
}
