/*
 * Holds the communication settings for one value of a device driver, plus the driver-wide timing
 * settings. KACOHWAddress stores a device address, value order, request code, device type and
 * writable flag. It saves them as XML child elements and turns them into pipe-separated read or
 * write address strings. Both classes send the generic reader and writer calls through
 * LegacyXmlSerialization to their own XML methods. Loading always resets the defaults first. On a
 * writable address, ValueOrder is read as a WriteValueOrder member instead of a position.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO {
    #region KACOHWAddress
    public class KACOHWAddress : ICommunicationParameters {
        public string DefaultName => "kACOHWAddress";
        /// <summary>
        /// Generic deserialization ends up in LoadCommunicationParametersFromXML, and WriteTo ends
        /// up in SaveCommunicationParametersToXML, so both formats share one element layout.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        #region Private vars
        private KACODeviceType m_DeviceType;
        private byte m_DeviceAddress;
        /// <summary>
        /// Declared as short, but loading parses it with XmlConvert.ToByte, so a loaded value is
        /// always between 0 and 255.
        /// </summary>
        private short m_ValueOrder;
        private byte m_RequestCode;
        private bool m_IsWritable;
        #endregion

        public KACODeviceType DeviceType
        {
            get { return m_DeviceType; }
            set { m_DeviceType = value; }
        }

        /// <summary>
        /// Address of the modbus device
        /// </summary>
        public Byte DeviceAddress {
            get { return m_DeviceAddress; }
            set { m_DeviceAddress = value; }
        }

        /// <summary>
        /// Order of value inside the KACO modbus subframe starting from zero to ...
        /// </summary>
        public Int16 ValueOrder
        {
            get { return m_ValueOrder; }
            set { m_ValueOrder = value; }
        }

        public Byte RequestCode
        {
            get { return m_RequestCode; }
            set { m_RequestCode = value; }
        }

        public bool IsWritable
        {
            get { return m_IsWritable; }
            set { m_IsWritable = value; }
        }

        public KACOHWAddress() {
            SetDefaultParameters();
        }

        public void SaveCommunicationParametersToXML(XmlWriter text_writer) {
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_DeviceAddress));
            text_writer.WriteElementString("ValueOrder", XmlConvert.ToString(m_ValueOrder));
            text_writer.WriteElementString("RequestCode", XmlConvert.ToString(m_RequestCode));
            // The device type is stored as its integer value, so every alias in KACODeviceType
            // that shares a value saves the same number.
            text_writer.WriteElementString("DeviceType", XmlConvert.ToString((int)m_DeviceType));
            text_writer.WriteElementString("IsWritable", XmlConvert.ToString(m_IsWritable));
        }

        public Guid DriverGuid {
            get { return KACOUpdateDriver.DriverGUID; }
        }

        /// <summary>
        /// Exactly one of the two outputs is non-empty, chosen by IsWritable. The other is an empty
        /// string, not null.
        /// </summary>
        public void GetAddressStrings(out String read_address, out String write_address) {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        public string ReadAddressString {
            // The bytes and the short are formatted in decimal. For example, DeviceAddress 3,
            // RequestCode 16 and ValueOrder 2 give "3|16|2".
            get {
                if (!m_IsWritable)
                    return
                        String.Format("{0}|{1}|{2}", m_DeviceAddress, m_RequestCode, m_ValueOrder);
                else
                    return "";
            }
        }

        public string WriteAddressString {
            get {
                // ValueOrder 1 on device 3 gives "3|PowerLimit". If ValueOrder matches no
                // WriteValueOrder member, such as 0 or 4, Enum.GetName returns null and
                // String.Format prints it as empty, giving "3|".
                if (m_IsWritable)
                    return
                        String.Format("{0}|{1}", m_DeviceAddress, Enum.GetName(typeof(WriteValueOrder), (WriteValueOrder)m_ValueOrder));
                else
                    return "";
            }
        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader) {

            // Resetting first means any element missing from the XML keeps its default rather than
            // a value from an earlier load.
            SetDefaultParameters();

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader)) {
                #region Xml Loading
                // Self-closing elements and unknown element names fall through without changes, so
                // for example <Address/> leaves the address at 0.
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                    switch (comm_params_reader.LocalName) {
                        case "Address":
                            // XmlConvert.ToByte throws FormatException on non-numeric text and
                            // OverflowException on values outside 0–255, and that exception ends
                            // the load.
                            DeviceAddress = XmlConvert.ToByte(comm_params_reader.ReadString());
                            break;
                        case "ValueOrder":
                            ValueOrder = XmlConvert.ToByte(comm_params_reader.ReadString());
                            break;
                        case "RequestCode":
                            RequestCode = XmlConvert.ToByte(comm_params_reader.ReadString());
                            break;
                        case "DeviceType":
                            // The integer is cast without checking, so any number loads, including
                            // bit combinations the Flags enum allows.
                            DeviceType = (KACODeviceType)XmlConvert.ToInt32(comm_params_reader.ReadString());
                            break;
                        case "IsWritable":
                            IsWritable = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                            break;
                    }
                #endregion

                // Reaching the closing CommParams element ends the load. Without it the loop keeps
                // going while ReadAndMoveToContent returns true.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }

        /// <summary>
        /// With ValueOrder 1 and IsWritable false, a new address reads the first value in the
        /// subframe. If it is later made writable, the same 1 stands for PowerLimit.
        /// </summary>
        private void SetDefaultParameters() {
            DeviceAddress = 0x00;
            ValueOrder = 0x01;
            RequestCode = 0x00;
            DeviceType = KACODeviceType.Powador_00xi_01xi_02;
            IsWritable = false;
        }

        /// <summary>
        /// The new instance's constructor first applies the defaults, and then all five settings
        /// are copied over them.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters() {
            KACOHWAddress new_params = new KACOHWAddress();
            new_params.DeviceAddress = DeviceAddress;
            new_params.ValueOrder = ValueOrder;
            new_params.RequestCode = RequestCode;
            new_params.DeviceType = DeviceType;
            new_params.IsWritable = IsWritable;
            return new_params;
        }

        public CommunicationDataTypeDescription GetTypeDescription() {
            return new CommunicationDataTypeDescription();
        }
    }

    /// <summary>
    /// Each main member is its own power of two. The aliases reuse those values, so a stored number
    /// loads as the same device whichever name was used to set it.
    /// </summary>
    [Flags()]
    public enum KACODeviceType {
        Powador_00xi_01xi_02 = 0x01,
        Powador_000xi = 0x02,
        Powador_100k_XP = 0x04,
        ArgusBox16S = 0x08,
        ArgusBox24S = 0x10,
        Powador_390TL3 = 0x20,
        // The names the driver editor's value table (072) and the device tools (194) use (saved as numbers).
        Powador001XX_02XX = Powador_00xi_01xi_02,
        Powador00xi = Powador_00xi_01xi_02,
        Powador000XX = Powador_000xi,
        POWADOR_000xi = Powador_000xi,
        Powador100KXP = Powador_100k_XP,
        PowadorArgus16 = ArgusBox16S,
        PowadorArgus16S = ArgusBox16S,
        PowadorArgus24 = ArgusBox24S,
        PowadorArgus24S = ArgusBox24S,
        PowadorTL3 = Powador_390TL3,
        Powador390TL3 = Powador_390TL3,
        // Models the device tools' variable switch (194) names that the value table gives no values.
        BLUEPLANET_3_0 = 0x40,
        BLUEPLANET_5 = 0x80,
        POWADOR_127TL_A_D = 0x100,
        XMC_SENSOR_CONSOLE = 0x200,
        XMC_SENSOR_BOX = 0x400,
    }

    #endregion

    public class KACODriverParams : IDriverParameters {
        /// <summary>
        /// Both directions pass a newly created KACOUpdateDriver along with this object to the
        /// legacy helpers, which then call the XML methods below.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new KACOUpdateDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new KACOUpdateDriver(), this, writer);
        public string DefaultName => "kACODriverParams";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		#region Private vars
		/// <summary>
		/// The field initializers and the constructor set the same defaults, 1500 and 500. Neither
		/// setter checks the range, so zero or negative values are accepted.
		/// </summary>
		private int m_ResponseTimeout = 1500;
        private int m_DelayBetweenTelegrams = 500;
        #endregion

        public int ResponseTimeout {
			get { return m_ResponseTimeout; }
			set { m_ResponseTimeout = value; }
		}
        public int DelayBetweenTelegrams {
            get { return m_DelayBetweenTelegrams; }
            set { m_DelayBetweenTelegrams = value; }
        }
		#region Construction
		public KACODriverParams() {
			m_ResponseTimeout = 1500;
            m_DelayBetweenTelegrams = 500;
		}
		#endregion
	}

    /// <summary>
    /// A writable address must hold one of these numbers, 1 to 3, in ValueOrder for
    /// WriteAddressString to include a name.
    /// </summary>
    public enum WriteValueOrder {
        PowerLimit = 1,
        Q_Ind = 2,
        Q_Cap = 3
    }
}
