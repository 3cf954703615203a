/*
 * Holds the two integers that address one CAN-requested value, ValueId and Group, and moves them
 * to and from XML and into copies. WriteToXml emits a CANParams element with ValueId and Group
 * children. LoadFromXml reads them back until the CANParams end tag. CloneParameters builds an
 * independent instance with the same two numbers.
 */
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    public class CANRequestParameters : ITalneroValueParameters
    {
        /// <summary>
        /// Starts at the constructor default unless a constructor argument, the setter or
        /// LoadFromXml replaces it.
        /// </summary>
        private int m_ValueId;
        private int m_Group;
        public int ValueId
        {
            get { return m_ValueId; }
            set { m_ValueId = value; }
        }
        public int Group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }
        #region ITalneroValueParameters Members

        /// <summary>
        /// Writes both the start and the end of CANParams, so callers place it inside their own
        /// parent element. Example: ValueId 0x200800 and Group 3 produce a CANParams element
        /// holding ValueId 2099200 and Group 3, since XmlConvert writes decimal.
        /// </summary>
        public void WriteToXml(XmlWriter text_writer)
        {
            text_writer.WriteStartElement("CANParams");
            text_writer.WriteElementString("ValueId", XmlConvert.ToString(m_ValueId));
            text_writer.WriteElementString("Group", XmlConvert.ToString(m_Group));
            text_writer.WriteEndElement();
        }

        public void LoadFromXml(System.Xml.XmlReader commParamsReader)
        {
            // Empty elements and unknown names are skipped. A value that fails to parse as an
            // Int32 is swallowed, and the field keeps what it held before, which on a new instance
            // is the constructor default.
            while (Auxiliary.ReadAndMoveToContent(commParamsReader))
            {
                switch (commParamsReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (commParamsReader.IsEmptyElement)
                            break;
                        switch (commParamsReader.LocalName)
                        {
                            case "ValueId":
                                try
                                {
                                    m_ValueId = XmlConvert.ToInt32(commParamsReader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            case "Group":
                                try
                                {
                                    m_Group = XmlConvert.ToInt32(commParamsReader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                // Checked after every node, so the closing CANParams tag ends the loop instead of
                // reading on into whatever follows it.
                if (commParamsReader.LocalName == "CANParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        public ITalneroValueParameters CloneParameters()
        {
            // Returns a new object, so changing the copy leaves this one unchanged.
            return new CANRequestParameters(m_ValueId, m_Group);
        }
        
        #endregion


        /// <summary>
        /// LoadFromXml keeps these values for any element that is missing or unparseable.
        /// </summary>
        public CANRequestParameters()
        {
            m_ValueId = 0x7d8;
            m_Group = 3;
        }
        public CANRequestParameters(int valueId, int group)
        {
            m_ValueId = valueId;
            m_Group = group;
        }
    }
}
