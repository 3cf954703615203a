/*
 * Stores the single Offset used by health-requested values and round-trips it through a
 * HealthParams XML element with one Offset child. Parsing follows the same pattern as the CAN
 * parameters: empty or unknown elements are skipped, an unparseable number leaves Offset as it
 * was, and reading stops at the HealthParams end tag. CloneParameters returns a separate instance
 * carrying the same offset.
 */
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    public class HealthRequestParameters : ITalneroValueParameters
    {
        private int m_Offset;
        public int Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }
        #region ITalneroValueParameters Members

        public void WriteToXml(XmlWriter text_writer)
        {
            text_writer.WriteStartElement("HealthParams");
            text_writer.WriteElementString("Offset", XmlConvert.ToString(m_Offset));
            text_writer.WriteEndElement();
        }

        /// <summary>
        /// If Offset is missing or fails XmlConvert.ToInt32, the exception is swallowed and the
        /// current value, 0 on a default instance, survives.
        /// </summary>
        public void LoadFromXml(System.Xml.XmlReader commParamsReader)
        {
            while (Auxiliary.ReadAndMoveToContent(commParamsReader))
            {
                switch (commParamsReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (commParamsReader.IsEmptyElement)
                            break;
                        switch (commParamsReader.LocalName)
                        {
                            case "Offset":
                                try
                                {
                                    m_Offset = XmlConvert.ToInt32(commParamsReader.ReadString());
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

                // Checked after every node, so the loop stops at the closing HealthParams tag
                // instead of reading into the next sibling.
                if (commParamsReader.LocalName == "HealthParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        public ITalneroValueParameters CloneParameters()
        {
            return new HealthRequestParameters(m_Offset);
        }
        
        #endregion

        
        /// <summary>
        /// Offset 0 is also what the CANStatus and Operation status rows of the variable table use.
        /// </summary>
        public HealthRequestParameters()
        {
            m_Offset = 0;
        }
        public HealthRequestParameters(int offset)
        {
            m_Offset = offset;
        }
    }
}
