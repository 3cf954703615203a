/*
 * Gadget that shows one variable's value as text in a Label. LoadFromXML reads the location,
 * visual attributes, the variable name (resolved through GetVariableSVC with the cId attribute)
 * and an optional format string, and returns that name in a one-element array, or an empty array
 * when none was read. Refresh looks up the current value image by that name and writes the
 * formatted text, showing "???" when the value is missing or formatting fails.
 */
namespace RALROVO.AlvoTix.Touchscreen
{
    using System;
    using System.Windows.Forms;
    using System.Xml;

    public class IndicatorGadget : Gadget
    {
        /// <summary>
        /// Key passed to GetValueImage on each refresh; stays null until a Value element is read.
        /// </summary>
        private string m_value_name;
        /// <summary>
        /// Format specifier placed after the colon of a composite format item, for example "F2".
        /// </summary>
        private string m_format_string;
        
        public IndicatorGadget(VisualsManipulation value_provider)
            : base(value_provider)
        {        
        }

        public override string[] LoadFromXML(XmlReader reader, string definiton_file_path)
        {
            if (!reader.IsEmptyElement)
            {
                string id = "";

                // Reads until the Indicator end tag or until the reader runs out of content.
                while (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(reader))
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.LocalName)
                        {
                            // Location
                            case "Location":
                                GadgetLocation = ObjectLocation.LoadFromXML(reader);
                                break;

                            // Visual Properties
                            case "VisualAttributes":
                                VisualAttributes = ObjectVisualAttributes.LoadFromXML(reader);
                                break;

                            // Value
                            case "Value":
                                // Errors here are swallowed; if GetVariableSVC throws,
                                // m_value_name keeps the raw Name attribute.
                                try
                                {
                                    m_value_name = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute(reader, "Name");
                                    id = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute(reader, "cId", "http://dev.jalmedor.net/xml/esgid");
                                    m_value_name = ValueProvider.VariablesManipulation.GetVariableSVC(id, m_value_name); // works with SVC
                                }
                                catch {}
                                break;
                            case "FormatString":
                                m_format_string = reader.ReadString();
                                break;
                        }//switch
                    }//if

					// Stopping at its own end tag leaves the reader there for the caller to
					// continue with the next element.
					if (reader.LocalName == "Indicator" && reader.NodeType == XmlNodeType.EndElement)
						break;
                }//while

				if (m_value_name != null)
			        return new string [1]{m_value_name};
            }//if
			return new string [0];
        }//LoadFromXML

		#region Refresh
		public override void Refresh(bool is_visible)
		{
			Refresh(is_visible, false);
		}

		public override void Refresh(bool is_visible, bool forcePaint)
		{
			RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableImage val = ValueProvider.GetValueImage(m_value_name);

			// If the control is not a Label, Refresh changes nothing.
			Label indicator = WindowsControl as Label;
			if (indicator != null)
			{
				if (val != null)
				{
                    try
                    {
                        if (m_format_string != null && m_format_string != "")
                        {
                            // Surrounding spaces are trimmed, so " F2 " becomes "{0:F2}" and a
                            // double value of 3.14159 is shown as "3.14".
                            string format_string = "{0:" + m_format_string.Trim() + "}";
                            indicator.Text = String.Format(format_string, val.Value);
                        }
                        else
                        {
                            indicator.Text = String.Format("{0}", val.Value);
                        }
                    }
                    catch (Exception)
                    {
                        // A specifier the value cannot use throws a FormatException, shown as
                        // "???" instead of stopping the refresh.
                        indicator.Text = "???";
                    }
				}//if
				else
				{
					indicator.Text = "???";
				}//else
				// Invalidate queues a repaint so the new text appears.
				indicator.Invalidate();
			}//if
		}//Refresh
		#endregion
    }//class IndicatorGadget
}//namespace
