/*
 * Shows the state of one alarm variable on the touchscreen. LoadFromXML reads the gadget's
 * location, visual attributes, variable name and state list from its XML definition. It must run
 * before Refresh and Click, because they use the variable name and states it stores. Refresh
 * checks each state's bit mask against the variable's current numeric value, then restyles a label
 * or shows a state image inside the gadget's panel. Click opens a modal alarm dialog for the alarm
 * item linked to the variable's GUID.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.AlarmsRepository.Runtime;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.Touchscreen
{
    public class AlarmIndicatorGadget: Gadget
    {
        /// <summary>
        /// Value at the last restyle. Together with m_first_refresh, it lets Refresh skip restyling
        /// the label and panel while the value stays the same.
        /// </summary>
        private UInt64 m_last_value;
        private string m_value_name;
        private StatesDescription m_states_description;
        /// <summary>
        /// True until a matching state has been applied, and set back to true when no state
        /// matches, so the next matching value restyles even if it equals m_last_value.
        /// </summary>
        private bool m_first_refresh = true;

        public AlarmIndicatorGadget(VisualsManipulation value_provider)
            : base(value_provider)
        { }

		/// <summary>
		/// Reads child elements up to the closing AlarmIndicator element. It returns the one
		/// variable name the gadget needs, or an empty array if the element is empty or no name was
		/// read.
		/// </summary>
		public override string[] LoadFromXML(XmlReader reader, string definiton_file_path)
		{
			if (!reader.IsEmptyElement) {
                string e = "";
				while (Auxiliary.ReadAndMoveToContent(reader)) {
					if (reader.NodeType != XmlNodeType.EndElement) {
						switch (reader.LocalName) {
							case "Location":
								GadgetLocation = ObjectLocation.LoadFromXML(reader);
								break;
							case "VisualAttributes":
								VisualAttributes = ObjectVisualAttributes.LoadFromXML(reader);
								break;
							case "Value":
                                // Any exception while reading the Value attributes or resolving
                                // the name is swallowed, so m_value_name may keep the raw Name
                                // attribute or stay null.
                                try
                                {
                                    m_value_name = Auxiliary.StringFromXMLAttribute(reader, "Name");
                                    e = Auxiliary.StringFromXMLAttribute(reader, "cId", "http://dev.jalmedor.net/xml/esgid");
                                    // Replaces the raw name with what GetVariableSVC returns for
                                    // the cId attribute and that name.
                                    m_value_name = ValueProvider.VariablesManipulation.GetVariableSVC(e, m_value_name);
                                }
                                catch
                                { }
								break;
							case "StatesDescription":
								m_states_description = StatesDescription.LoadFromXML(reader, definiton_file_path, ValueProvider);
								break;
						}
					}
					// Stops at this gadget's own end element, so the elements after it are left
					// for the caller to read.
					if (reader.LocalName == "AlarmIndicator" && reader.NodeType == XmlNodeType.EndElement) {
						break;
					}
				}

                if (m_value_name != null)
                {
                    return new String[] { m_value_name };
                }
			}
			return new string[0];
		}

        public override void Refresh(bool is_visible)
        {
            VariableImage value_image = ValueProvider.GetValueImage(m_value_name);

            MyPanel panel = WindowsControl as MyPanel;

            if (panel != null && panel.Controls.Count > 0)
            {
                MyLabel indicator_label = null;
                MyPictureBox indicator_picturebox = null;

                // Only the first label and the first picture box among the panel's children are
                // used.
                foreach (Control ctr in panel.Controls)
                {
                    if (indicator_label == null)
                        indicator_label = ctr as MyLabel;
                    if (indicator_picturebox == null)
                        indicator_picturebox = ctr as MyPictureBox;
                }

                if (indicator_label != null)
                {
                    String prev_text = indicator_label.Text;

                    // With no value image, the else branch shows the label with "???" and hides
                    // the picture box.
                    if (value_image != null && m_states_description.States != null)
                    {
                        UInt64 Value = Convert.ToUInt64(value_image.Value);

                        bool igstate_found = false;

                        // The loop does not stop at the first match. The first matching state
                        // updates m_last_value, so later matches in the same pass skip the restyle
                        // block and only set image and visibility. For example, if states 0 and 2
                        // both match, state 0 sets the text and colours, and state 2 decides
                        // whether the picture or the label is shown.
                        for (int i = 0; i < m_states_description.States.Length; ++i)
                        {
                            if (m_states_description.States[i].BitMask.CheckValue(Value))
                            {
                                igstate_found = true;

                                // Restyles only when the value has changed or the flag was reset,
                                // which avoids reapplying fonts and moving the panel on every
                                // refresh.
                                if (m_first_refresh || Value != m_last_value)
                                {
                                    m_first_refresh = false;
                                    m_last_value = Value;

                                    indicator_label.Text = m_states_description.States[i].Text;
                                    indicator_label.ForeColor = m_states_description.States[i].VisualAttributes.TextColor;
                                    indicator_label.BackColor = m_states_description.States[i].VisualAttributes.BackgroundColor;
                                    indicator_label.Font = m_states_description.States[i].StateFont;
                                    indicator_label.TextAlign = m_states_description.States[i].VisualAttributes.TextAlignment;

                                    panel.BorderStyle = m_states_description.States[i].VisualAttributes.Border;
                                    // The panel's position and size are OriginalLocation shifted
                                    // for the state's border, rounded with Math.Round's default
                                    // to-even rule, so 10.5 becomes 10 and 11.5 becomes 12.
                                    ObjectLocation shifted_location = ObjectLocation.GetShiftedLocation(OriginalLocation, m_states_description.States[i].VisualAttributes.Border);
                                    panel.Location = new Point((int)Math.Round(shifted_location.X), (int)Math.Round(shifted_location.Y));
                                    panel.Size = new Size((int)Math.Round(shifted_location.W), (int)Math.Round(shifted_location.H));
                                }

                                if (m_states_description.States[i].HasImage && indicator_picturebox != null)
                                {
                                    indicator_label.Visible = false;
                                    // Assigns only when the image is a different object, so the
                                    // same image is not set again on every refresh.
                                    if (!Object.ReferenceEquals(indicator_picturebox.Image, m_states_description.States[i].StateImage))
                                        indicator_picturebox.Image = m_states_description.States[i].StateImage;
                                    if (m_states_description.States[i].StretchImage)
                                        indicator_picturebox.SizeMode = PictureBoxSizeMode.StretchImage;
                                    else
                                        indicator_picturebox.SizeMode = PictureBoxSizeMode.Normal;
                                    indicator_picturebox.Visible = true;
                                }
                                else
                                {
                                    if (indicator_picturebox != null)
                                    {
                                        indicator_picturebox.Image = null;
                                        indicator_picturebox.Visible = false;
                                    }
                                    indicator_label.Visible = true;
                                }
                            }
                        }

                        // When no state matches, the label shows "---" and the flag is armed, so
                        // the next matching value restyles fully.
                        if (!igstate_found)
                        {
                            indicator_label.Text = "---";
                            m_first_refresh = true;
                        }
                    }
                    else
                    {
                        indicator_label.Visible = true;
                        if (indicator_picturebox != null)
                            indicator_picturebox.Visible = false;
                        indicator_label.Text = "???";
                    }

                    // A repaint is requested only when the text changes, so a change in colour or
                    // image with the same text does not call InvalidateEx here.
                    if (indicator_label.Text != prev_text)
                        panel.InvalidateEx();
                }
            }
        }


        /// <summary>
        /// Operating alarms is allowed if the user may operate or the configuration permits alarm
        /// control without login. The dialog is shown only if the value image, the alarm collection
        /// and the alarm item for the GUID all exist, and otherwise it is disposed unshown.
        /// </summary>
        public void Click(Object sender, EventArgs e)
        {
            using (AlarmDialog dlg = new AlarmDialog(new SetValueDelegate(ValueProvider.SetAlarmAckResValue), ValueProvider.AlarmsManip))
            {
                dlg.Owner = TouchscreenForm.TouchscreenMainForm;
                dlg.TopMost = TouchscreenForm.TouchscreenMainForm.TopMost;
                dlg.TranslateForm((TouchscreenForm.TouchscreenMainForm as TouchscreenForm).mLocalizationDictionary);
                dlg.Text = (TouchscreenForm.TouchscreenMainForm as TouchscreenForm).mLocalizationDictionary.GetTranslatedText("AlarmOperation", "Alarm operation");
                dlg.SetAllowOperate(ValueProvider.AllowOperate || TouchscreenConfiguration.CurrentConfiguration.AlarmControlWithoutLogin);

                VariableImage value_image = ValueProvider.GetValueImage(m_value_name);

                if (value_image != null && ValueProvider.Alarms != null)
                {
                    AlarmItem item = ValueProvider.Alarms.GetAlarmItem(value_image.GUID);
                    if (item != null)
                    {
                        dlg.SetAlarmItem(item);
                        dlg.ShowDialog();
                    }
                }

                // Clears the dialog's alarm item before disposal, on every path, including those
                // where none was set.
                dlg.SetAlarmItem(null);
            }
        }
    }
}
