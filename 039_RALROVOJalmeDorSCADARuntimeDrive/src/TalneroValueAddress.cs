/*
 * Holds the address settings for one Talnero driver variable: device type, node and device ids, a
 * serial number, request kind, value and variable types, a factor K, and a request-specific
 * parameters object. The settings are written as a flat sequence of XML elements and read back by
 * element name, starting from defaults. While loading, the request kind and the parameters object
 * are set together by the RequestType, HealthParams and CANParams elements. The Core
 * IReader/IWriter persistence is routed through the same XML save and load methods.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    /// <summary>
    /// Saved and loaded by member name, so the explicit numbers do not show up in the XML text.
    /// </summary>
    public enum DeviceType
    {
        Unknown = 0,
        Inverter = 63107026,
        String = 63107027,
        IrradiationSensor = 268435455,
    }

    public class TalneroAddress : ICommunicationParameters
    {
        public string DefaultName => "talneroAddress";
        /// <summary>
        /// Passes the reader to the shared legacy XML helper along with
        /// LoadCommunicationParametersFromXML, so both persistence paths share one format.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// Taken from the runtime type, so a subclass reports its own GUID.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        DeviceType m_DeviceType;
        int m_NodeId;
        int m_DeviceId;
        UInt64 m_SmartControlSerial;
        RequestType m_RequestType;
        ITalneroValueParameters m_ValueParameters;
        protected ValueDataType m_ValueDataType;
        VariableType m_VariableType;
        double m_K;

        public DeviceType DeviceType { get => m_DeviceType; set => m_DeviceType = value; }
        public int NodeId { get => m_NodeId; set => m_NodeId = value; }
        public int DeviceId { get => m_DeviceId; set => m_DeviceId = value; }
        public ulong SmartControlSerial { get => m_SmartControlSerial; set => m_SmartControlSerial = value; }
        public RequestType RequestType { get => m_RequestType; set => m_RequestType = value; }
        public ITalneroValueParameters ValueParameters { get => m_ValueParameters; set => m_ValueParameters = value; }
        public ValueDataType ValueType { get => m_ValueDataType; set => m_ValueDataType = value; }
        public VariableType VariableType { get => m_VariableType; set => m_VariableType = value; }
        public double K { get => m_K; set => m_K = value; }

        /// <summary>
        /// Defaults are set here so a new address always starts with a HealthRequestParameters
        /// object and GetHealth.
        /// </summary>
        public TalneroAddress()
        {
            SetDefaultParameters();
        }

        public System.Guid DriverGuid
        {
            get { return TalneroDriver.DriverGUID; }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        public string ReadAddressString
        {
            // With the defaults this gives "Inverter/0:GetHealth"; DeviceId, serial and K are not
            // part of it, so addresses differing only in those produce the same text.
            get { return $"{m_DeviceType}/{m_NodeId}:{m_RequestType}"; }
        }

        public string WriteAddressString
        {
            get { return ReadAddressString;}
        }

        /// <summary>
        /// Enums are written by name and numbers through XmlConvert, which is culture-independent;
        /// with the defaults, K is written as "1".
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("DeviceType", m_DeviceType.ToString());
            text_writer.WriteElementString("DeviceId", XmlConvert.ToString(m_DeviceId));
            text_writer.WriteElementString("NodeId", XmlConvert.ToString(m_NodeId));
            text_writer.WriteElementString("SmartControlSerial", XmlConvert.ToString(m_SmartControlSerial));
            text_writer.WriteElementString("RequestType", m_RequestType.ToString());
            text_writer.WriteElementString("ValueDataType", m_ValueDataType.ToString());
            text_writer.WriteElementString("K", XmlConvert.ToString(m_K));
            text_writer.WriteElementString("VariableType", m_VariableType.ToString());
            // A missing parameters object is replaced by health parameters before writing, so
            // saving can change this instance.
            if (ValueParameters == null)
                m_ValueParameters = new HealthRequestParameters();
            ValueParameters.WriteToXml(text_writer);
        }

        public void LoadCommunicationParametersFromXML(XmlReader commParamsReader)
        {
            // Resets every field first, so elements absent from the XML keep their defaults
            // instead of values from an earlier load.
            SetDefaultParameters();
            while (Auxiliary.ReadAndMoveToContent(commParamsReader))
            {
                // Empty elements such as <K/> are skipped, leaving the default in place.
                if (commParamsReader.NodeType == XmlNodeType.Element && !commParamsReader.IsEmptyElement)
                {
                    switch (commParamsReader.LocalName)
                    {
                        case "DeviceType":
                            // Parsing ignores case, so "inverter" gives Inverter; an unknown name
                            // throws, the catch swallows it, and the field keeps its default.
                            try { m_DeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), commParamsReader.ReadString(), true); }
                            catch { }
                            break;
                        case "DeviceId":
                            // Out-of-range text such as "3000000000" overflows Int32; the error is
                            // swallowed and the field keeps its default.
                            try { m_DeviceId = XmlConvert.ToInt32(commParamsReader.ReadString()); }
                            catch { }
                            break;
                        case "NodeId":
                            try { m_NodeId = XmlConvert.ToInt32(commParamsReader.ReadString()); }
                            catch { }
                            break;
                        case "SmartControlSerial":
                            // Negative or non-numeric text fails here and leaves the serial at 0.
                            try { m_SmartControlSerial = XmlConvert.ToUInt64(commParamsReader.ReadString()); }
                            catch { }
                            break;
                        case "K":
                            // XmlConvert also accepts "INF" and "NaN" for K.
                            try { m_K = XmlConvert.ToDouble(commParamsReader.ReadString()); }
                            catch { }
                            break;
                        case "ValueDataType":
                            try { m_ValueDataType = (ValueDataType)Enum.Parse(typeof(ValueDataType), commParamsReader.ReadString(), true); }
                            catch { }
                            break;
                        case "VariableType":
                            try { m_VariableType = (VariableType)Enum.Parse(typeof(VariableType), commParamsReader.ReadString(), true); }
                            catch { }
                            break;
                        case "RequestType":
                            try
                            {
                                m_RequestType = (RequestType)Enum.Parse(typeof(RequestType), commParamsReader.ReadString(), true);
                                // Only GetEfbBlock replaces the parameters object here, and the
                                // new object is not loaded from XML; for the other kinds the
                                // current object is kept.
                                if (m_RequestType == RequestType.GetEfbBlock)
                                {
                                    m_ValueParameters = new EfficencyBlockParameters();
                                }
                            }
                            catch { }
                            break;
                        // The last of RequestType, HealthParams and CANParams wins: RequestType
                        // CANRequest followed by HealthParams ends as GetHealth. This case has no
                        // try/catch, so errors from LoadFromXml reach the caller.
                        case "HealthParams":
                            m_RequestType = RequestType.GetHealth;
                            ValueParameters = new HealthRequestParameters();
                            ValueParameters.LoadFromXml(commParamsReader);
                            break;
                        case "CANParams":
                            m_RequestType = RequestType.CANRequest;
                            ValueParameters = new CANRequestParameters();
                            ValueParameters.LoadFromXml(commParamsReader);
                            break;
                        default:
                            break;
                    }
                }
                // The loop ends at the closing CommParams tag or when ReadAndMoveToContent returns
                // false.
                if(commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// The new instance first receives defaults from its constructor, and each field is then
        /// overwritten.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            TalneroAddress addr = new TalneroAddress();
            addr.m_DeviceType = m_DeviceType;
            addr.m_DeviceId = m_DeviceId;
            addr.m_K = m_K;
            addr.m_NodeId = m_NodeId;
            addr.m_RequestType = m_RequestType;
            addr.m_SmartControlSerial = m_SmartControlSerial;
            addr.m_ValueDataType = m_ValueDataType;
            addr.m_VariableType = m_VariableType;
            // The parameters are obtained through CloneParameters instead of sharing the
            // reference.
            addr.m_ValueParameters = m_ValueParameters.CloneParameters();
            return addr;
        }

        /// <summary>
        /// Returns a fresh default description that holds nothing from this address.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }
        /// <summary>
        /// Shared by the constructor and the loader, so both start from the same baseline.
        /// </summary>
        private void SetDefaultParameters()
        {
            m_DeviceType = DeviceType.Inverter;
            m_DeviceId = 0;
            m_NodeId = 0;
            m_SmartControlSerial = 0;
            m_RequestType = RequestType.GetHealth;
            m_ValueDataType = ValueDataType.SINT32;
            m_K = 1;
            m_VariableType = VariableType.CANDeviceStatus;
            m_ValueParameters = new HealthRequestParameters();
        }
    }
}
