/*
 * Holds the per-variable sound reaction: usage mode, wav file path, repeat count and priority, and
 * writes them to or reads them from a Sound element. The constructor only sets priority to Normal;
 * mode, file and count keep their type defaults until set or loaded.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

/// <summary>
/// Contains the Configuration and runtime objects used by the AlarmsRepository APIs.
/// </summary>
namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
	/// <summary>
	/// Defines Sound settings that are connected to a variable.
	/// </summary>
	public class SoundSettings
	{
		/// <summary>
		/// Defines the priority of sounds.
		/// </summary>
		public enum SoundPriority
		{
			/// <summary>
			/// Priority is saved by member name, so these numeric values do not appear in the XML;
			/// renaming a member changes what is written and stops older files from parsing.
			/// </summary>
			Low		= 0x0000,
			Normal	= 0x0040,
			High	= 0x0080,
		};

		private UsedSettings	m_mode;
		private string			m_wav_file;
		private int				m_repeat_count;
		private SoundPriority	m_priority;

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

		public string WavFile
		{
			get
			{
				return m_wav_file;
			}
			set
			{
				m_wav_file	= value;
			}
		}

		public int RepeatCount
		{
			get
			{
				return m_repeat_count;
			}
			set
			{
				m_repeat_count = value;
			}
		}

		public SoundPriority Priority
		{
			get
			{
				return m_priority;
			}
			set
			{
				m_priority = value;
			}
		}

		public SoundSettings():base()
		{
			m_priority	= SoundPriority.Normal;
		}

		public void SaveToXML(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("Sound");
			writer.WriteElementString("Mode", m_mode.ToString());
			writer.WriteElementString("WavFile", m_wav_file);
			writer.WriteElementString("RepeatCount", System.Xml.XmlConvert.ToString(m_repeat_count));
			writer.WriteElementString("Priority", m_priority.ToString());
			writer.WriteEndElement();
		}

		public void LoadFromXML(System.Xml.XmlNode item)
		{
			foreach(System.Xml.XmlNode n in item.ChildNodes)
			{
				switch(n.Name)
				{
				case "Mode":
					Mode = (UsedSettings)Auxiliary.EnumParse(typeof(UsedSettings), n.InnerText);
					break;
				case "WavFile":
					WavFile = n.InnerText;
					break;
				// A non-integer RepeatCount falls back to 0 rather than failing the whole load,
				// while bad Mode or Priority names are not caught.
				case "RepeatCount":
					try
					{
						RepeatCount = System.Xml.XmlConvert.ToInt32(n.InnerText);
					}
					catch
					{
						RepeatCount = 0;
					}
					break;
				case "Priority":
					Priority	= (SoundPriority)Auxiliary.EnumParse(typeof(SoundPriority), n.InnerText);
					break;
				}
			}
		}
	}
}
