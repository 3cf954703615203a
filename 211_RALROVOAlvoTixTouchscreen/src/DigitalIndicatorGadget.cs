/*
 * Shows a numeric value as one of several configured states. LoadFromXML reads the location, the
 * visual attributes, the watched value name and the state list, and returns the names of the
 * values the gadget reads. Refresh reads the watched value, matches it against each state's Value
 * and restyles the label and picture box inside the panel held in WindowsControl. It remembers the
 * last main value and the last secondary reading, so a matched state is only re-applied when one
 * of them changed, on the first call, or while an image is animating.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.Touchscreen
{
	/// <summary>
	/// The gadget remembers and compares current value and can visualize them by changing color/string/image.
	/// </summary>
	public class DigitalIndicatorGadget : Gadget
	{
        #region Member variables
		/// <summary>
		/// Parsed states; each state's Value is compared with the watched value, and a state may
		/// name a second value whose reading replaces its text.
		/// </summary>
		private StatesDescription m_states_description;
		private string m_value_name;
        /// <summary>
        /// Secondary reading at the last restyle; double.MinValue also marks a failed read, so
        /// repeated failures compare equal and force no restyle.
        /// </summary>
        private double mLastShownValue = double.MinValue;
        /// <summary>
        /// Main value from the previous Refresh, updated whether or not a state matched.
        /// </summary>
        private long m_last_value = long.MinValue;
        /// <summary>
        /// Forces the first matching Refresh to style the controls even when the values equal the
        /// starting sentinels.
        /// </summary>
        private bool m_first_refresh = true;
		#endregion
		#region Constructors
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="value_provider"></param>
		public DigitalIndicatorGadget(VisualsManipulation value_provider) : base(value_provider)
		{
		}
		#endregion

		#region Public methods

		///
		/// <summary>
		/// Loads settings from XML definition
		/// </summary>
		/// <param name="reader">XML definition reader</param>
		public override string[] LoadFromXML(XmlReader reader, string definiton_file_path)
		{
			// An empty element yields no value names and leaves every field unset.
			if (!reader.IsEmptyElement)
			{
				string cID = "";
				// Reads child elements until the closing DigitalIndicator tag; elements with other
				// names are skipped.
				while (Auxiliary.ReadAndMoveToContent(reader))
				{
					if (reader.NodeType != XmlNodeType.EndElement)
					{
						switch (reader.LocalName)
						{
							case "Location":
								GadgetLocation = ObjectLocation.LoadFromXML(reader);
								break;
							case "VisualAttributes":
								VisualAttributes = ObjectVisualAttributes.LoadFromXML(reader);
								break;
							case "Value":
								// The Name attribute and the namespaced cId attribute are passed
								// to GetVariableSVC to get the name used at refresh; if any step
								// throws, m_value_name keeps whatever was last assigned.
								try
								{
									m_value_name = Auxiliary.StringFromXMLAttribute(reader, "Name");
									cID = Auxiliary.StringFromXMLAttribute(reader, "cId", "http://dev.jalmedor.net/xml/esgid");
									m_value_name = ValueProvider.VariablesManipulation.GetVariableSVC(cID, m_value_name);
								}
								catch
								{
								}
								break;
							case "StatesDescription":
								m_states_description = StatesDescription.LoadFromXML(reader, definiton_file_path, ValueProvider);
								break;
						}
					}
					if (reader.LocalName == "DigitalIndicator" && reader.NodeType == XmlNodeType.EndElement)
						break;
				}
				// The returned array lists each state's secondary value name first, then the main
				// value name; null names are left out.
				ArrayList coll = new ArrayList();
				if (m_states_description.States != null)
				foreach(StateDescription sd in m_states_description.States)
				{
					if (sd.ValueName != null)
					{
						coll.Add(sd.ValueName);
					}
				}
				if (m_value_name != null)
				{
					coll.Add(m_value_name);
				}
				string []ret_val = new string[coll.Count];
				coll.CopyTo(ret_val);
				return ret_val;
			}
			else
				return new string[] {};
		}
		/// <summary>
		/// Refresh the gadget.
		/// </summary>
		/// <param name="is_visible">Flag, if the gadget is visible</param>
		public override void Refresh(bool is_visible)
		{
			// A null result leads to the "???" branch below.
			VariableImage val_data = ValueProvider.GetValueImage(m_value_name);
			// refresh windows control
			MyPanel panel_control = WindowsControl as MyPanel;
			if (panel_control != null && panel_control.Controls.Count > 0)
			{
				MyLabel label_control = null;
                MyPictureBox pic_control = null;
				// Only the first MyLabel and the first MyPictureBox among the panel's children are
				// used; other controls are ignored.
				foreach (Control control in panel_control.Controls)
				{
					if (label_control == null)
					{
						label_control = control as MyLabel;
					}
					if (pic_control == null)
					{
						pic_control = control as MyPictureBox;
					}
					
				}
				if (label_control != null)
				{
					if (val_data != null && m_states_description.States != null)
					{
						// States are matched on the value as a whole number.
						long value = Convert.ToInt64(val_data.Value);
						bool isUsed = false;
						for (int i = 0; i < m_states_description.States.Length; i++)
						{
							// The loop does not stop at the first match, so when several states
							// share a Value, the last one's styling ends up on screen.
							if (m_states_description.States[i].Value == value) // we have to find the value
							{
                                isUsed = true;

                                double lastShownValue = double.MinValue;
                                VariableImage showImage = null;

                                // The secondary value is read on every refresh; any failure,
                                // including a null image when the state has no ValueName, leaves
                                // lastShownValue at double.MinValue.
                                try
                                {
                                    showImage = ValueProvider.GetValueImage(m_states_description.States[i].ValueName);
                                    lastShownValue = Convert.ToDouble(showImage.Value);
                                }
                                catch
                                { 
                                }

                                // Example: if the main value stays 3 and the secondary reading
                                // stays 21.5, no control is touched; if the secondary changes to
                                // 22.0, the whole state is re-applied. An animated image causes a
                                // restyle on every call.
                                if (m_first_refresh || value != m_last_value || lastShownValue != mLastShownValue || pic_control.IsAnimated())
                                {
                                    m_first_refresh = false;
                                    mLastShownValue = lastShownValue;
                                    
                                    label_control.Text = m_states_description.States[i].Text;
                                    // Without a secondary value name, the state's fixed Text
                                    // stays.
                                    if (m_states_description.States[i].ValueName != null && m_states_description.States[i].ValueName.Length > 0) // we have value name for text (eg. speed)
                                    {
                                        try
                                        {
                                            if (m_states_description.States[i].ValueFormatString != null && m_states_description.States[i].ValueFormatString != "")
                                            {
                                                // E.g. a ValueFormatString of " 0.0 " becomes
                                                // "{0:0.0}", so 12.345 shows as "12.3"; a format or
                                                // read failure leaves the state Text in place.
                                                string format_string = "{0:" + m_states_description.States[i].ValueFormatString.Trim() + "}";
                                                label_control.Text = string.Format(format_string, showImage.Value);
                                            }
                                            else
                                            {
												label_control.Text = string.Format("{0}", showImage.Value);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    label_control.ForeColor = m_states_description.States[i].VisualAttributes.TextColor;
                                    label_control.BackColor = m_states_description.States[i].VisualAttributes.BackgroundColor;
                                    label_control.Font = m_states_description.States[i].StateFont;
                                    label_control.TextAlign = m_states_description.States[i].VisualAttributes.TextAlignment;
                                    panel_control.BorderStyle = m_states_description.States[i].VisualAttributes.Border;
                                    panel_control.BackColor = m_states_description.States[i].VisualAttributes.BackgroundColor;
                                    // The panel is moved and sized from OriginalLocation shifted
                                    // by this state's border, with each coordinate rounded to the
                                    // nearest pixel.
                                    ObjectLocation x = ObjectLocation.GetShiftedLocation(OriginalLocation, m_states_description.States[i].VisualAttributes.Border);
                                    panel_control.Location = new Point((int)Math.Round(x.X), (int)Math.Round(x.Y));
                                    panel_control.Size = new Size((int)Math.Round(x.W), (int)Math.Round(x.H));
                                    if (m_states_description.States[i].HasImage && pic_control != null)
                                    {
                                        label_control.Visible = false;
                                        pic_control.Visible = true;
                                        // This compares references: the image is swapped and its
                                        // animation restarted only when the state brings a
                                        // different image object, so an animation already running
                                        // is not reset on every refresh.
                                        if (pic_control.Image != m_states_description.States[i].StateImage)
                                        {
                                            // need to change the image
                                            pic_control.StopAnimate();

                                            pic_control.Image = m_states_description.States[i].StateImage;
                                            pic_control.StartAnimate();
                                        }
                                        if (m_states_description.States[i].StretchImage)
                                        {
                                            pic_control.SizeMode = PictureBoxSizeMode.StretchImage;
                                        }
                                        else
                                        {
                                            pic_control.SizeMode = PictureBoxSizeMode.Normal;
                                        }

                                        // Invalidates the parent's area under the panel, because
                                        // the transparent panel does not paint its own background.
                                        panel_control.InvalidateEx();
                                    }
                                    else
                                    {
                                        // A state without an image falls back to the label and
                                        // drops any previous image.
                                        pic_control.Image = null;
                                        label_control.Visible = true;
                                        pic_control.Visible = false;
                                        panel_control.InvalidateEx();
                                    }
                                }
							}
						}
                        // A value matching no state shows "---"; colors, position and visibility
                        // from the last styled state are left as they were.
                        if (!isUsed)
                        {
                            label_control.Text = "---";
                        }
                        // Stored after the loop, so the next call compares against this call's
                        // value.
                        m_last_value = value;
					}
					else
					{
						// With no reading or no state list, the label is made visible and shows
						// "???" on every call, regardless of the change tracking.
						label_control.Visible = true;
                        if (pic_control != null)
                        {
                            pic_control.Visible = false;
                        }
						label_control.Text = "???";
                        if (panel_control != null)
                        {
                            panel_control.InvalidateEx();
                        }
					}
				}
			}
		}

		#endregion

	}
}
