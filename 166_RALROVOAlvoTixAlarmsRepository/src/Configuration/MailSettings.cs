/*
 * Holds the per-variable mail reaction: a usage mode plus sender, recipient, subject, header,
 * footer and body text, serialized to and from a Mail element. LoadFromXML assigns through the
 * public setters and ignores unknown child names. Absent elements leave the previous values, which
 * after construction are null strings and the default UsedSettings value.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
	/// <summary>
	/// Defines Mail settings that are connected to a variable.
	/// </summary>
	public class MailSettings
	{
		private UsedSettings	m_mode;
		private string						m_from;
		private string						m_subject;
		private string						m_mail_header;
		private string						m_mail_footer;
		private string						m_mail_to;
		private string						m_text;

		public UsedSettings Mode
		{
			get
			{
				return m_mode;
			}
			set
			{
				m_mode	= value;
			}
		}

		public string From
		{
			get
			{
				return m_from;
			}
			set
			{
				m_from	= value;
			}
		}

		public string Subject
		{
			get
			{
				return m_subject;
			}
			set
			{
				m_subject = value;
			}
		}

		public string MailHeader
		{
			get
			{
				return m_mail_header;
			}
			set
			{
				m_mail_header = value;
			}
		}

		public string MailFooter
		{
			get
			{
				return m_mail_footer;
			}
			set
			{
				m_mail_footer = value;
			}
		}

		public string MailAddress
		{
			get
			{
				return m_mail_to;
			}
			set
			{
				m_mail_to = value;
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
		public MailSettings():base()
		{
		}

		public void SaveToXML(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("Mail");
			writer.WriteElementString("Mode", m_mode.ToString());
			writer.WriteElementString("From", m_from);
			// The recipient is stored under the element name MailTo while the property is
			// MailAddress; LoadFromXML maps it back to MailAddress.
			writer.WriteElementString("MailTo", m_mail_to);
			writer.WriteElementString("Subject", m_subject);
			writer.WriteElementString("MailHeader", m_mail_header);
			writer.WriteElementString("MailFooter", m_mail_footer);
			writer.WriteElementString("Text", m_text);
			writer.WriteEndElement();
		}

		public void LoadFromXML(System.Xml.XmlNode item)
		{
			foreach(System.Xml.XmlNode n in item.ChildNodes)
			{
				switch(n.Name)
				{
				// Mode is written with ToString and read by name; no try/catch surrounds this
				// parse, so a bad Mode value escapes LoadFromXML after earlier elements were
				// already applied.
				case "Mode":
					Mode = (UsedSettings)Auxiliary.EnumParse(typeof(UsedSettings), n.InnerText);
					break;
				case "From":
					From = n.InnerText;
					break;
				case "MailTo":
					MailAddress = n.InnerText;
					break;
				case "Subject":
					Subject = n.InnerText;
					break;
				case "MailHeader":
					MailHeader = n.InnerText;
					break;
				case "MailFooter":
					MailFooter = n.InnerText;
					break;
				case "Text":
					Text = n.InnerText;
					break;
				}
			}
		}
	}
}
