/*
 * Per-variable address for the Sunny WebBox driver. It names which device type a value comes from,
 * the device key and channel name matched against reply entries, what to do when a reply carries
 * no value, and, for power reducer boxes, which setpoint a write sends. SunnyDriver reads these
 * fields when it builds the process data request, matches reply values and decides whether a write
 * goes out. Saving writes only the fields that matter for the device type. Loading resets most
 * fields and then reads known elements up to the CommParams end tag.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SunnyWebBox
{
    /// <summary>
    /// WebBox variables are read through the plant overview and PlantDevice variables through
    /// per-device process data. PowerReducerBox variables are only written; polling them ends in a
    /// reported error. The loader's Enum.Parse also accepts the alias names, which map onto the
    /// same two values.
    /// </summary>
    public enum DeviceType
    {
        WebBox = 0,
        PlantDevice = 1,
        PowerReducerBox =2,
        // The SunnyWebBox device tools' (204) names: the WebBox found itself, an SMA device found behind it.
        DiscoveredDevice = WebBox, NetworkedDevice = PlantDevice, SMA = PlantDevice
    }

    /// <summary>
    /// Chooses the setpoint a write sends to a power reducer box; with None, WriteItem skips the
    /// request and returns true.
    /// </summary>
    public enum PowerControlType
    {
        None = 0x00,
        ActivePowerControl = 0x01,
        CosPhi = 0x02
    }

    /// <summary>
    /// Характеристики задания уставки выдачи активной мощности:
    ///         PLimit
    ///         PMax
    /// </summary>
    public enum WriteLimitReferenceParameter
    {
        /// <summary>
        /// SunnyDriver.SaveToXML omits this setting when it equals PLimit, the parameters' default.
        /// </summary>
        PLimit = 1,
        PMax = 5
    }

    /// <summary>
    /// Read and write addresses are the same string, and clones copy all five fields.
    /// </summary>
    public class SunnyAddress : ICommunicationParameters
    {
        public string DefaultName => "sunnyAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        private DeviceType m_DeviceType = DeviceType.WebBox;//Тип устройства, к которому производится запрос
        /// <summary>
        /// Matched against each device's "key" in a process data reply and used to group devices in
        /// the request; overview reads pass a null key.
        /// </summary>
        private string m_DeviceKey;
        /// <summary>
        /// Channel name, compared without regard to case with each reply entry's "meta" field.
        /// </summary>
        private string m_Meta;
        /// <summary>
        /// Applies only when a reply entry's value is empty or missing.
        /// </summary>
        private NoValueAction m_NoValueAction = NoValueAction.KeepLastValue;
        /// <summary>
        /// Used only when DeviceType is PowerReducerBox.
        /// </summary>
        private PowerControlType m_PowerControl = PowerControlType.None;

        public DeviceType DeviceType
        {
            get
            {
                return m_DeviceType;
            }
            set
            {
                m_DeviceType = value;
            }
        }

        public string DeviceKey
        {
            get
            {
                return m_DeviceKey;
            }
            set
            {
                m_DeviceKey = value;
            }
        }

        public string Meta
        {
            get
            {
                return m_Meta;
            }
            set
            {
                m_Meta = value;
            }
        }

        public NoValueAction NoValueAction
        {
            get
            {
                return m_NoValueAction;
            }
            set
            {
                m_NoValueAction = value;
            }
        }

        public PowerControlType PowerControl
        {
            get
            {
                return m_PowerControl;
            }
            set
            {
                m_PowerControl = value;
            }
        }

        public SunnyAddress()
        {

        }

        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            // Links these parameters to SunnyDriver through its static GUID.
            get { return SunnyDriver.DriverGUID; }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        public string ReadAddressString
        {
            // Device type, key and meta become one string; for example PlantDevice, "WR1" and
            // "Pac" give "PlantDevice/WR1:Pac".
            get { return string.Format("{0}/{1}:{2}", m_DeviceType, m_DeviceKey, m_Meta); }
        }

        public string WriteAddressString
        {
            get { return ReadAddressString; }
        }

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("DeviceType", m_DeviceType.ToString());
            // A power reducer box keeps only PowerControl, while other types keep key, meta and
            // NoValueAction. A value set for the other group is not saved and comes back at its
            // default after reload.
            if (m_DeviceType == DeviceType.PowerReducerBox)
            {
                text_writer.WriteElementString("PowerControl", m_PowerControl.ToString());
            }
            else
            {
                text_writer.WriteElementString("DeviceKey", m_DeviceKey);
                text_writer.WriteElementString("Meta", m_Meta);
                text_writer.WriteElementString("NoValueAction", m_NoValueAction.ToString());
            }
        }

        public void LoadCommunicationParametersFromXML(XmlReader commParamsReader)
        {
            // Resetting first keeps earlier values from surviving when an element is absent.
            // NoValueAction is not reset and keeps its current value.
            m_DeviceType = DeviceType.WebBox;
            m_DeviceKey = string.Empty;
            m_Meta = string.Empty;
            m_PowerControl = PowerControlType.None;
            while (Auxiliary.ReadAndMoveToContent(commParamsReader))
            {
                // Empty elements are skipped, so an empty Meta element leaves the empty string set
                // above.
                if (commParamsReader.NodeType == XmlNodeType.Element && !commParamsReader.IsEmptyElement)
                {
                    switch (commParamsReader.LocalName)
                    {
                        case "DeviceKey": m_DeviceKey = commParamsReader.ReadString(); break;
                        case "Meta": m_Meta = commParamsReader.ReadString(); break;
                        // Parsing ignores case, and bad text is swallowed, so the field keeps its
                        // reset value.
                        case "DeviceType": try { m_DeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), commParamsReader.ReadString(), true); } catch { } break;
                        case "NoValueAction": try { m_NoValueAction = (NoValueAction)Enum.Parse(typeof(NoValueAction), commParamsReader.ReadString(), true); } catch { } break;
                        case "PowerControl": try { m_PowerControl = (PowerControlType)Enum.Parse(typeof(PowerControlType), commParamsReader.ReadString(), true); } catch { } break;
                    }
                }
                // Stops at the CommParams end tag so the caller's reader is positioned there;
                // otherwise reading goes on until ReadAndMoveToContent returns false.
                if (commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }

        public ICommunicationParameters CloneCommunicationParameters()
        {
            // Strings are immutable, so sharing them between the original and the clone cannot tie
            // the two together.
            SunnyAddress Clone = new SunnyAddress();
            Clone.m_DeviceType = this.m_DeviceType;
            Clone.m_DeviceKey = this.m_DeviceKey;
            Clone.m_Meta = this.m_Meta;
            Clone.m_NoValueAction = this.m_NoValueAction;
            Clone.m_PowerControl = this.m_PowerControl;

            return Clone;
        }

        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationDataTypeDescription GetTypeDescription()
        {
            // Always returns a new description with its default settings.
            return new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationDataTypeDescription();
        }

        #endregion
    }
}
