/*
 * Holds the Talnero driver's two numeric settings, ReceiveTimeout and PauseBetweenRequests, which
 * start at 5000 and 100. The LoadFromXML and SaveToXML members spelled with capital XML pass a
 * fresh TalneroDriver and this object to LegacyXmlSerialization. ReadFrom and WriteTo route
 * through that helper with those same methods as callbacks. LoadFromXml, spelled with lowercase
 * xml, parses DriverParams child elements straight into the fields. The driver uses
 * PauseBetweenRequests as the millisecond delay for Thread.Sleep after each poll.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    public class TalneroDriverParameters : IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new TalneroDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new TalneroDriver(), this, writer);
        public string DefaultName => "talneroDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// The type's reflection GUID, so every instance of this exact type reports the same id.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private const int DefaultReceiveTimeout = 5000;
        /// <summary>
        /// Read as milliseconds, since the driver passes PauseBetweenRequests to Thread.Sleep.
        /// </summary>
        private const int DefaultPauseBetweenRequests = 100;
        private int m_ReceiveTimeout;
        private int m_PauseBetweenRequests;
        #region IDriverParameters Members

        /// <summary>
        /// No range check is made here; any int is stored.
        /// </summary>
        public int ReceiveTimeout
        {
            get
            {
                return m_ReceiveTimeout;
            }
            set
            {
                m_ReceiveTimeout = value;
            }
        }

        /// <summary>
        /// A negative value other than -1 makes Thread.Sleep in UpdateItem throw
        /// ArgumentOutOfRangeException, which UpdateItem catches and reports as a communication
        /// error.
        /// </summary>
        public int PauseBetweenRequests
        {
            get
            {
                return m_PauseBetweenRequests;
            }
            set
            {
                m_PauseBetweenRequests = value;
            }
        }
        #endregion
        
        /// <summary>
        /// These defaults hold until a load supplies values that parse.
        /// </summary>
        public TalneroDriverParameters()
        {
            m_ReceiveTimeout = DefaultReceiveTimeout;
            m_PauseBetweenRequests = DefaultPauseBetweenRequests;
        }


        #region IDriverParameters Members

        /// <summary>
        /// Unlike the driver's LoadFromXML, this method does not reset to defaults first, so any
        /// element that is missing or fails to parse keeps the field's current value. Empty and
        /// unknown elements are skipped, and the loop stops at the DriverParams end tag.
        /// </summary>
        public void LoadFromXml(XmlReader commParamsReader)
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
                            case "ReceiveTimeout":
                                try
                                {
                                    m_ReceiveTimeout = XmlConvert.ToInt32(commParamsReader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            case "PauseBetweenRequests":
                                try
                                {
                                    m_PauseBetweenRequests = XmlConvert.ToInt32(commParamsReader.ReadString());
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

                if (commParamsReader.LocalName == "DriverParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        #endregion
    }
}
