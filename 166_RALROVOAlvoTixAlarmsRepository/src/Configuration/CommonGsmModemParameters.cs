/*
 * Holds the shared GSM modem settings and a list of per-number access rights, and round-trips them
 * through one GsmSmsSettings XML element. The AccessRights child is written by GSMRight.SaveToXml
 * and read back entry by entry through GSMRight.LoadFromXml. LoadFromXML matches children by name
 * and ignores unknown ones, so absent elements keep the current values, which on a fresh instance
 * are the constructor defaults.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.GSMSMS;
using System.Collections;

namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
	/// <summary>
	/// Defines general parameters for all SMS that are to be sent.
	/// </summary>
	public class CommonGsmModemParameters
	{
		private int					m_com_port;
		private int					m_baud_rate;
		private string				m_pin;
    private GSMModemKind mModemKind;
    private ArrayList mAccessRights;
		public int ComPort
		{
			get
			{
				return m_com_port;
			}
			set
			{
				m_com_port = value;
			}
		}

		public int BaudRate
		{
			get
			{
				return m_baud_rate;
			}
			set
			{
				m_baud_rate = value;
			}
		}

		public string Pin
		{
			get
			{
				return m_pin;
			}
			set
			{
				m_pin = value;
			}
		}

    public GSMModemKind ModemKind
    {
      get
      {
        return mModemKind;
      }
      set
      {
        mModemKind = value;
      }
    }
    
    /// <summary>
    /// Exposes the enum's underlying value narrowed to short, for callers that need the number
    /// rather than the enum.
    /// </summary>
    public short ModemKindShort
    {
      get
      {
        return (short)mModemKind;
      }
    }
    /// <summary>
    /// Returns the field itself and has no setter, so callers add or remove GSMRight entries on
    /// this list in place; LoadFromXML clears and refills the same list.
    /// </summary>
    public ArrayList Rights
    {
      get
      {
        return mAccessRights;
      }
    }

    public CommonGsmModemParameters():base()
		{
			m_com_port		= 1;
			m_baud_rate		= 9600;
			m_pin			= "1111";
      mModemKind = GSMModemKind.SAGEM_MC75;
      mAccessRights = new ArrayList();
		}

		public void SaveToXML(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("GsmSmsSettings");
			writer.WriteElementString("ComPort", System.Xml.XmlConvert.ToString(m_com_port));
			writer.WriteElementString("BaudRate", System.Xml.XmlConvert.ToString(m_baud_rate));
			writer.WriteElementString("Pin", m_pin);
      writer.WriteElementString("ModemKind", mModemKind.ToString());
			SaveRights(writer);
			writer.WriteEndElement();
		}

    private void SaveRights(System.Xml.XmlWriter writer)
    {
      writer.WriteStartElement("AccessRights");
      foreach (GSMRight right in mAccessRights)
      {
        right.SaveToXml(writer);
      }
      writer.WriteEndElement();
    }
		internal void LoadFromXML(System.Xml.XmlNode node)
		{
			foreach(System.Xml.XmlNode cnode in node.ChildNodes)
			{
				switch(cnode.Name)
				{
				// A non-integer ComPort such as "COM3" makes XmlConvert.ToInt32 throw, and the
				// catch falls back to port 1; BaudRate falls back to 9600 the same way.
				case "ComPort":
					try
					{
						m_com_port = System.Xml.XmlConvert.ToInt32(cnode.InnerText);
					}
					catch
					{
						m_com_port = 1;
					}	
					break;
				case "BaudRate":
					try
					{
						m_baud_rate = System.Xml.XmlConvert.ToInt32(cnode.InnerText);
					}
					catch
					{
						m_baud_rate = 9600;
					}
					break;
				case "Pin":
					m_pin = cnode.InnerText;
					break;
        // Matched case-insensitively; unlike ComPort and BaudRate, a name that is not a
        // GSMModemKind member is not caught here, so the exception leaves LoadFromXML.
        case "ModemKind":
          mModemKind = (RALROVO.GSMSMS.GSMModemKind)Enum.Parse(typeof(RALROVO.GSMSMS.GSMModemKind),
            cnode.InnerText, true);
          break;
        case "AccessRights":
          // Clearing first keeps a second load from appending duplicates to the rights already
          // held.
          mAccessRights.Clear();
          foreach (System.Xml.XmlNode rightNode in cnode.ChildNodes)
          {
            if (rightNode.Name == "Right")
            {
              GSMRight right = GSMRight.LoadFromXml(rightNode);
              // GSMRight.LoadFromXml returns null when the Access attribute cannot be parsed, so
              // such entries are dropped without notice.
              if (right != null)
              {
                mAccessRights.Add(right);
              }
            }
          }
				break;
				}
			}
		}
  }
}
