/*
 * Holds the per-variable SMS reaction: a usage mode, the target number and the message text, saved
 * as an SMS element with Mode, Number and Text children and read back from the same names.
 * LoadFromXML assigns through the public setters, skips unknown child elements and leaves
 * unchanged any value whose element is absent.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

/// <summary>
/// Contains the Configuration and runtime objects used by the AlarmsRepository APIs.
/// </summary>
namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
    /// <summary>
    /// Defines required parameters for an SMS message that is to be sent.
    /// </summary>
    public class SMSSettings
    {
        public static string RemoveDiacriticalMarks(string text)
        {
            return text;
        }



	/// <summary>
	/// Types of used mode of a message.
	/// </summary>
	private UsedSettings	m_mode;
	private string			m_number;
	private string			m_text;

        public UsedSettings Mode
        {
                get
                {
                        return m_mode;
                }
                set
                {
                        m_mode = value;
                }
        }

        public string Number
        {
                get
                {
                        return m_number;
                }
                set
                {
                        m_number = value;
                }
        }

        public string Text
        {
                get
                {
                        return m_text;
                }
                set
                {
                        m_text = value;
                }
        }
        
        /// <summary>
        /// Leaves Number and Text null and Mode at the default UsedSettings value until they are
        /// set or loaded.
        /// </summary>
        public SMSSettings():base()
        {
        }

	public void SaveToXML(System.Xml.XmlWriter writer)
	{
		writer.WriteStartElement("SMS");
        writer.WriteElementString("Mode", m_mode.ToString());
        writer.WriteElementString("Number", m_number);
        writer.WriteElementString("Text", m_text);
        writer.WriteEndElement();
	}

	public void LoadFromXML(System.Xml.XmlNode item)
	{
		foreach(System.Xml.XmlNode n in item.ChildNodes)
		{
			switch(n.Name)
			{
			// The mode is saved by enum name and parsed here without a try/catch, so an unknown
			// name propagates out, with any elements before it already applied.
			case "Mode":
				Mode = (UsedSettings)Auxiliary.EnumParse(typeof(UsedSettings), n.InnerText);
				break;
			case "Number":
				Number = n.InnerText;
				break;
			case "Text":
				Text = n.InnerText;
				break;
			}
		}
	}
  }
}
