/*
 * Holds one alarm reaction: the watched variable, a user description, and mail, SMS and sound
 * settings, which the constructor creates empty, plus a connection id that starts as the default.
 * SaveToXML writes everything as one Item element, with a nested Variable element first and then
 * each settings object's own XML in the fixed order mail, SMS, sound.
 */
using System;
using System.Xml;

using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.DataAccess;

namespace RALROVO.AlvoTix.AlarmsRepository.Configuration {	
	public class ReactionDefinition {
		public const string		DEFAULT_CONNECTION_ID = "DefaultConnection";
		private VariableItem	m_variable;
		private string			m_variable_description;
		private MailSettings	m_mail_settings;
		private SMSSettings		m_sms_settings;
		private SoundSettings	m_sound_settings;
		private bool			m_should_save;
		private string			m_connection_id;

		#region Properties

		/// <summary>
		/// User entered description.
		/// </summary>
		public string VariableDescription {
			get { return m_variable_description; }
			set { 
				m_variable_description = value;
				if(m_mail_settings != null) {
					// The description is copied into the mail text only while that text is exactly
					// "", so a mail text already set is kept; e.g. with Text "" and description
					// "Pump fault", the mail text becomes "Pump fault".
					if(m_mail_settings.Text == "") {
						m_mail_settings.Text = m_variable_description;
					}
				}
			}
		}			

		public VariableItem Variable {
			get { return m_variable; }
			set { m_variable = value; }
		}
		
		public MailSettings MailSettings {
			get { return m_mail_settings; }
			set { m_mail_settings = value; }
		}
		public SMSSettings SMSSettings {
			get { return m_sms_settings; }
			set { m_sms_settings = value; }
		}
		public SoundSettings SoundSettings {
			get { return m_sound_settings; }
			set { m_sound_settings = value; }
		}

		/// <summary>
		/// ConnectionID, default for GuidLinking
		/// </summary>
		public string ConnectionID
		{
			get { return m_connection_id; }
			set { m_connection_id = value; }
		}

		/// <summary>
		/// This variable should be saved to XML.
		/// </summary>
		public bool ShouldSave {
			get { return m_should_save; }
			set { m_should_save = value; }
		}		
		#endregion

		public ReactionDefinition() {
			m_sms_settings = new SMSSettings();
			m_mail_settings = new MailSettings();
			m_sound_settings = new SoundSettings();

			// New definitions are marked for saving and use DEFAULT_CONNECTION_ID until another
			// connection id is assigned.
			m_should_save = true;
			m_connection_id = DEFAULT_CONNECTION_ID;
		}
		
		#region XML conversion
		public void SaveToXML(XmlWriter writer) {
			// beginning of item element
			writer.WriteStartElement("Item");
			writer.WriteAttributeString("UserDescription", m_variable_description);
			writer.WriteStartElement("Variable");
			// Variable must be non-null here, since its GUID and engine name are read directly;
			// the GUID is written in XmlConvert's string form.
			writer.WriteAttributeString("GUID", XmlConvert.ToString(m_variable.AccessGUID));
			// The saved name always carries the prefix: a name that already starts with it is
			// written as is, otherwise prefix, dot and name are joined, e.g. prefix "P" and name
			// "Temp" give "P.Temp".
			if(m_variable.EngineVariable.Name.StartsWith(m_variable.VariableNamePrefix)) {
				writer.WriteAttributeString("Name",  m_variable.EngineVariable.Name);
			} else {
				writer.WriteAttributeString("Name",  m_variable.VariableNamePrefix + "." + m_variable.EngineVariable.Name);
			}
			// The connection id goes into a namespaced cId attribute on the Variable element.
			writer.WriteAttributeString("cId", "http://dev.example/xml/cid", m_connection_id);
			// end of variable element
			writer.WriteEndElement();
			// Each settings object writes its own elements inside Item, after Variable has been
			// closed.
			m_mail_settings.SaveToXML(writer);
			m_sms_settings.SaveToXML(writer);
			m_sound_settings.SaveToXML(writer);
			// end of item element
			writer.WriteEndElement();
		}
		#endregion
	}	
}
