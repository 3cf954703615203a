/*
 * Holds the BACnet addressing and runtime state for one communication variable: the target object
 * and property, device binding by name, write priority and cancel control, read action, and COV
 * flags. The configuration members are saved and loaded as XML child elements of a CommItem.
 * PriorityControl, LastPrioControlValue, EnabledCOV, AvailableCOV, COVTimeout and Disable are
 * never written, so they start from their defaults after loading and are set by the driver at run
 * time.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet
{
    /// <summary>
    /// The driver changes instances of this class in place, so their flags are shared between
    /// polling, COV handling, RegisterData and StopDriver.
    /// </summary>
    public class BACNetHWAddress : ICommunicationParameters
    {
        public string DefaultName => "bACNetHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// TypeId comes from reflection on the runtime type, so a subclass reports its own GUID.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        #region Внутренние переменные
        private BacnetFullAddress m_bacnetAddress;
        private string m_deviceName;
        private bool m_useDevice = false;
        private bool m_useObjectName;
        private IVariable m_priorityControl;
        private int m_priority;
        private bool m_lPrioControl;
        private ReadAction m_readAction;
        private bool m_subscribeCOV;
        /// <summary>
        /// EnabledCOV and AvailableCOV both start false; RegisterData sets AvailableCOV to true
        /// before polling begins.
        /// </summary>
        private bool m_enabledCOV = false;
        private bool m_availableCOV = false;
        private Guid m_cancelVariable;
        private bool m_useGlobalCancel;
        private bool m_disable = false;
        /// <summary>
        /// Starts at construction time, so any later comparison treats it as already passed until
        /// TryToHandleCOV sets a new deadline.
        /// </summary>
        private DateTime m_covTimeout = DateTime.Now;

        #endregion

    #region Констуркторы
    /// <summary>
    /// Creates an empty BacnetFullAddress so LoadCommunicationParametersFromXML can assign its
    /// members directly.
    /// </summary>
    public BACNetHWAddress()
        {
            m_bacnetAddress = new BacnetFullAddress();
        }

        /// <summary>
        /// Sets the configuration values only. The COV flags, Disable, the deadline and
        /// LastPrioControlValue keep their field defaults.
        /// </summary>
        public BACNetHWAddress(BacnetFullAddress _bacAddres, bool _useDevice, string _deviceName, bool _useObjectName, IVariable _priorityControl, int _priority, ReadAction _readAction, Guid _cancelVariable, bool _useGlobalCencel, bool _subscribeCOV)
        {
            m_useDevice = _useDevice;
            m_deviceName = _deviceName;
            m_useObjectName = _useObjectName;
            m_priorityControl = _priorityControl;
            m_priority = _priority;
            m_readAction = _readAction;
            m_bacnetAddress = _bacAddres;
            m_cancelVariable = _cancelVariable;
            m_useGlobalCancel = _useGlobalCencel;
            m_subscribeCOV = _subscribeCOV;
        }
        #endregion

        #region ICommunicationParameters Members

        /// <summary>
        /// Writes the configuration members only. DBAddress joins network id and address with a
        /// slash, so network 5 with address 12 gives '5/12'. ReadAction is stored as its integer
        /// value and ObjectType as the PropertyType name.
        /// </summary>
        public void SaveCommunicationParametersToXML(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("DBAddress", XmlConvert.ToString(BacnetAddress.NetworkAddress.NetworkId) + "/" + XmlConvert.ToString(BacnetAddress.NetworkAddress.Address));
            writer.WriteElementString("ObjectType", BacnetAddress.PropertyType.Name);
            writer.WriteElementString("ObjectId", XmlConvert.ToString(BacnetAddress.ObjectId));
            writer.WriteElementString("UseDevice", XmlConvert.ToString(UseDevice));
            writer.WriteElementString("DeviceName", DeviceName);
            writer.WriteElementString("UseObjectName", XmlConvert.ToString(UseObjectName));
            writer.WriteElementString("Priority", XmlConvert.ToString(Priority));
            writer.WriteElementString("ReadAction", XmlConvert.ToString((int)ReadAction));
            writer.WriteElementString("CancelVariable", CancelVariable.ToString());
            writer.WriteElementString("UseGlobalCancel", XmlConvert.ToString(UseGlobalCancel));
            writer.WriteElementString("COVSubscribtion", XmlConvert.ToString(SubscribeCOV));
        }

        /// <summary>
        /// Reads child elements by name until the closing CommItem element, assigning into the
        /// existing BacnetAddress. Empty and unknown elements are skipped, while unparsable
        /// numbers, booleans or GUIDs throw.
        /// </summary>
        public void LoadCommunicationParametersFromXML(System.Xml.XmlReader reader)
        {

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "ObjectType":
                            BacnetAddress.PropertyType = BacnetObjectTypesCollection.GetTypeByName(reader.ReadString());
                            break;
                        case "DBAddress":
                            string dbId = reader.ReadString();
                            // A DBAddress without a slash is read as a single number and passed to
                            // the one-argument BacnetNetwork constructor.
                            if (dbId.Contains("/"))
                            {
                                string[] tmpstrArr = dbId.Split('/');
                                BacnetAddress.NetworkAddress = new BacnetNetwork(XmlConvert.ToInt32(tmpstrArr[0]), XmlConvert.ToInt32(tmpstrArr[1]));
                            }
                            else
                            {
                                BacnetAddress.NetworkAddress = new BacnetNetwork(XmlConvert.ToInt32(dbId));
                            }
                            break;
                        case "ObjectId":
                            BacnetAddress.ObjectId = XmlConvert.ToInt32(reader.ReadString());
                            break;
                        case "UseDevice":
                            UseDevice = XmlConvert.ToBoolean(reader.ReadString());
                            break;
                        case "DeviceName":
                            DeviceName = reader.ReadString();
                            break;
                        case "UseObjectName":
                            UseObjectName = XmlConvert.ToBoolean(reader.ReadString());
                            break;
                        case "Priority":
                            Priority = XmlConvert.ToInt32(reader.ReadString());
                            break;
                        case "ReadAction":
                            ReadAction = (ReadAction)XmlConvert.ToInt32(reader.ReadString());
                            break;
                        case "CancelVariable":
                            CancelVariable = new Guid(reader.ReadString());
                            break;
                        case "UseGlobalCancel":
                            UseGlobalCancel = XmlConvert.ToBoolean(reader.ReadString());
                            break;
                        case "COVSubscribtion":
                            SubscribeCOV = XmlConvert.ToBoolean(reader.ReadString());
                            break;
                    }
                }

                // The end check runs after every read, so the reader stops on the CommItem end tag
                // and leaves the following content to the caller.
                if (reader.LocalName == "CommItem" && reader.NodeType == XmlNodeType.EndElement)
                    return;
            }

        }

        #endregion



        #region Снаружи доступные переменные
        public bool SubscribeCOV
        {
            get { return m_subscribeCOV; }
            set { m_subscribeCOV = value; }
        }

        /// <summary>
        /// True while a COV subscription is active. TryToHandleCOV sets it on success and clears it
        /// once COVTimeout has passed.
        /// </summary>
        public bool EnabledCOV
        {
            get { return m_enabledCOV; }
            set { m_enabledCOV = value; }
        }

        /// <summary>
        /// Cleared after any failed subscription attempt, which keeps the item on polling until
        /// RegisterData sets it again.
        /// </summary>
        public bool AvailableCOV
        {
            get { return m_availableCOV; }
            set { m_availableCOV = value; }
        }

        /// <summary>
        /// Local renewal deadline, set to the current time plus COVResubscribe when a subscription
        /// succeeds.
        /// </summary>
        public DateTime COVTimeout
        {
            get { return m_covTimeout; }
            set { m_covTimeout = value; }
        }

        public BacnetFullAddress BacnetAddress
        {
            get { return m_bacnetAddress; }
            set { m_bacnetAddress = value; }
        }

        public bool UseDevice
        {
            get { return m_useDevice; }
            set { m_useDevice = value; }
        }

        public bool UseObjectName
        {
            get { return m_useObjectName; }
            set { m_useObjectName = value; }
        }
        /// <summary>
        /// Resolved by RegisterData from CancelVariable and UseGlobalCancel; null means no cancel
        /// control.
        /// </summary>
        public IVariable PriorityControl
        {
            get { return m_priorityControl; }
            set { m_priorityControl = value; }
        }

        public int Priority
        {
            get { return m_priority; }
            set { m_priority = value; }
        }
        /// <summary>
        /// Previous cancel-control value, which UpdateItem compares with the current one to detect
        /// a change from true to false.
        /// </summary>
        public bool LastPrioControlValue
        {
            get { return m_lPrioControl; }
            set { m_lPrioControl = value; }
        }


        public ReadAction ReadAction
        {
            get { return m_readAction; }
            set { m_readAction = value; }
        }
        public string DeviceName
        {
            get { return m_deviceName; }
            set { m_deviceName = value; }
        }

        public Guid CancelVariable
        {
            get { return m_cancelVariable; }
            set { m_cancelVariable = value; }
        }
        public bool UseGlobalCancel
        {
            get { return m_useGlobalCancel; }
            set { m_useGlobalCancel = value; }
        }
        /// <summary>
        /// Set by RegisterData when an object name is missing from its device's map. Disabled items
        /// are reported on each queue refill and never polled.
        /// </summary>
        public bool Disable
        {
            get { return m_disable; }
            set { m_disable = value; }
        }
        #endregion
    }
}
