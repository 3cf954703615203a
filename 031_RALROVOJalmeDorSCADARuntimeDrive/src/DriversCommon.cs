/*
 * Defines the per-tag BACnet addressing used by the driver: which device, object and property to
 * read, and how to read it (plain property read or alarm status). It also sets the write priority
 * and whether to subscribe to change-of-value notifications. BACNetHWAddress is loaded from and
 * saved to a flat list of XML elements, rendered through ToString for its address strings, and
 * copied with CloneCommunicationParameters. Besides its configured fields it carries runtime COV
 * and priority-control state, which neither the XML nor the clone carries over. A static table
 * lists named properties per object type.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet
{
    public enum ReadAction { ReadProperty, AlarmStatus };
    /// <summary>
    /// Each member's numeric value is the number in its name, so casting Seg480 to int gives 480.
    /// </summary>
    public enum Segmentation { Seg50 = 50, Seg128 = 128, Seg206 = 206, Seg480 = 480, Seg1024 = 1024, Seg1476 = 1476 };
    public enum RegisterCOVResult { Registered, NotAvailable, Skipped };

    /// <summary>
    /// Pairs an object type with a display name, a numeric property id and the expected value type;
    /// it is used as the row type of the Properties table.
    /// </summary>
    public struct TPropertyId
    {
      public BacnetObject ObjectId;
      public String Name;
      public int Id;
      public BacnetValueType Type;
      public TPropertyId(BacnetObject ObjId, String Nm, int PropId, BacnetValueType PropType)
      {
        ObjectId = ObjId; Name = Nm; Id = PropId; Type = PropType;
      }
    }

    public class BACNetHWAddress : ICommunicationParameters
    {
        public string DefaultName => "bACNetHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        BacnetFullAddress m_BacnetAddress;
        private BacnetPriorityLevel m_Priority; 
        private string m_DeviceName = "";
        private bool m_UseDevice;
        private bool m_UseObjectName;
        /// <summary>
        /// Global cancel is on for a new instance. A UseGlobalCancel element whose text is not
        /// exactly "true" turns it off during loading.
        /// </summary>
        private bool m_UseGlobalCancel = true;
        private Guid m_CancelVariable = Guid.Empty;
        private ReadAction m_ReadAction;
        private bool m_SubbscribeCOV;
        private bool m_Disable;
        /// <summary>
        /// m_AvailableCOV, m_EnabledCOV, m_COVTimeout, m_LastPrioControlValue and m_PriorityControl
        /// are never written to XML or copied by the clone. They keep their constructor defaults
        /// (false, null, construction time) until set through their properties.
        /// </summary>
        private bool m_AvailableCOV;
        private bool m_EnabledCOV;
        private DateTime m_COVTimeout = DateTime.Now;
        private bool m_LastPrioControlValue;

        private RALROVO.EvaluationEngine.FBD.Variables.IVariable m_PriorityControl;

      /// <summary>
      /// A new address targets an analog input's present value as REAL. Loading later resets the
      /// type to the NULL tag when no PropertyType element is present.
      /// </summary>
      public BACNetHWAddress()
      {
        m_BacnetAddress = new BacnetFullAddress();
        m_BacnetAddress.ObjectType = BacnetObject.BACNET_OBJECT_TYPE_ANALOG_INPUT;
        m_BacnetAddress.PropertyId = BacnetProperty.BACNET_PROPERTY_PRESENT_VALUE;
        m_BacnetAddress.PropertyType = BacnetValueType.BACNET_APPLICATION_TAG_REAL;
      }

      public BacnetFullAddress BacnetAddress { get { return m_BacnetAddress;} }
        public ReadAction ReadAction { get { return m_ReadAction; } set { m_ReadAction = value; } }
        public bool SubscribeCOV { get { return m_SubbscribeCOV; } set { m_SubbscribeCOV = value; } }
        public BacnetPriorityLevel Priority { get { return m_Priority; } set { m_Priority = value; } }
        public bool UseObjectName { get { return m_UseObjectName; } set { m_UseObjectName = value; } }
        public string DeviceName { get { return m_DeviceName; } set { m_DeviceName = value; } }
        public bool UseDevice { get { return m_UseDevice; } set { m_UseDevice = value; } }
        public bool UseGlobalCancel { get { return m_UseGlobalCancel; } set { m_UseGlobalCancel = value; } }
        public Guid CancelVariable { get { return m_CancelVariable; } set { m_CancelVariable = value; } }
        public bool Disable { get { return m_Disable; } set { m_Disable = value; } }
        public bool AvailableCOV { get { return m_AvailableCOV; } set { m_AvailableCOV = value; } }
        public bool EnabledCOV { get { return m_EnabledCOV; } set { m_EnabledCOV = value; } }
        public DateTime COVTimeout { get { return m_COVTimeout; } set { m_COVTimeout = value; } }

        public EvaluationEngine.FBD.Variables.IVariable PriorityControl { get { return m_PriorityControl; } set { m_PriorityControl = value; } }
        public bool LastPrioControlValue { get { return m_LastPrioControlValue; } set { m_LastPrioControlValue = value; } }

      public Guid DriverGuid
      {
        get { return BACNetDriverImplementation.DriverGUID; }
      }

      /// <summary>
      /// Both outputs come from ToString, so the read and write addresses are always the same text.
      /// </summary>
      public void GetAddressStrings(out string read_address, out string write_address)
      {
        read_address = ReadAddressString;
        write_address = WriteAddressString;
      }

      /// <summary>
      /// ReadProperty defers to the full address's own text. AlarmStatus shows only the object type
      /// and instance. Any other value, such as an out-of-range cast, gives "???".
      /// </summary>
      public override string ToString()
      {
        switch(m_ReadAction)
        {
         case ReadAction.ReadProperty:
           return m_BacnetAddress.ToString();

         case ReadAction.AlarmStatus:
           return "AlarmStatus: "+m_BacnetAddress.ObjectType.ToString()+" / "+m_BacnetAddress.ObjectInstance.ToString();

         default:
           return "???";
        }
      }

      public string ReadAddressString
      {
        get
        {
          return this.ToString();
        }
      }

      public string WriteAddressString
      {
        get
        {
          return this.ToString();
        }
      }

      /// <summary>
      /// Writes one element per field in a fixed order, with network before address. The loader
      /// matches by name, but this order also lets it derive the address type from the final pair.
      /// Disable, ArrayIndex and the runtime COV fields are not written.
      /// </summary>
      public void SaveCommunicationParametersToXML(XmlWriter text_writer)
      {
        text_writer.WriteElementString("DestinationNetwork", XmlConvert.ToString(m_BacnetAddress.NetworkAddress.Network));
        text_writer.WriteElementString("DestinationAddress", XmlConvert.ToString(m_BacnetAddress.NetworkAddress.LonAddress));
        text_writer.WriteElementString("ObjectId", XmlConvert.ToString(m_BacnetAddress.ObjectId));
        text_writer.WriteElementString("ObjectName", m_BacnetAddress.ObjectName);
        text_writer.WriteElementString("ReadAction", m_ReadAction.ToString());
        text_writer.WriteElementString("SubscribeCOV", XmlConvert.ToString(m_SubbscribeCOV));
        text_writer.WriteElementString("PropertyId", XmlConvert.ToString((int)m_BacnetAddress.PropertyId));
        text_writer.WriteElementString("PropertyType", XmlConvert.ToString((int)m_BacnetAddress.PropertyType));
        text_writer.WriteElementString("Priority", XmlConvert.ToString((int)m_Priority));
        text_writer.WriteElementString("UseObjectName", XmlConvert.ToString(m_UseObjectName));
        text_writer.WriteElementString("DeviceName", m_DeviceName);
        text_writer.WriteElementString("UseDevice", XmlConvert.ToString(m_UseDevice));
        text_writer.WriteElementString("UseGlobalCancel", XmlConvert.ToString(m_UseGlobalCancel));
        text_writer.WriteElementString("CancelVariable", CancelVariable.ToString());
      }

      /// <summary>
      /// A null string yields the default in all three helpers. GetInt also falls back when
      /// XmlConvert cannot parse, so "abc" gives def. GetBool treats only the exact lowercase
      /// "true" as true, so "True" or "1" read as false.
      /// </summary>
      public static char GetChar(string str, char def) { return (str == null) ? def : str[0]; }
      public static int GetInt(string str, int def) { if (str == null) return def; try { return XmlConvert.ToInt32(str); } catch { return def; } }
      public static bool GetBool(string str, bool def) { if (str == null) return def; return str == "true"; }

      /// <summary>
      /// Resets the addressing fields to fixed defaults first, so any of them missing from the XML
      /// take those values. Object name, device name, priority, CancelVariable and the flags other
      /// than Disable are not reset; when their elements are missing they keep their current
      /// values.
      /// </summary>
      public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
      {
        m_BacnetAddress.NetworkAddress.Network = -1;
        m_BacnetAddress.NetworkAddress.LonAddress = 0;
        m_BacnetAddress.NetworkAddress.AddressType = BacnetNetAddressType.BAC_NO_ADDR;
        m_BacnetAddress.ObjectId = 0;
        m_ReadAction = ReadAction.ReadProperty;
        m_BacnetAddress.PropertyId = BacnetProperty.BACNET_PROPERTY_PRESENT_VALUE;
        m_BacnetAddress.PropertyType = BacnetValueType.BACNET_APPLICATION_TAG_NULL;
        m_BacnetAddress.ArrayIndex = -1;
        m_Disable = false;  

        // Reads node by node until the helper reports no more content or the closing CommParams
        // element is reached. Empty elements such as <ObjectName/> are skipped and leave their
        // field unchanged.
        while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
        {
        if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
        {
          // Set back to -1 for every non-empty element and never assigned by any case, so after
          // loading ArrayIndex is always -1.
          m_BacnetAddress.ArrayIndex = -1;

          switch (comm_params_reader.LocalName)
          {
            // The address type follows from the pair. Network 0 with address 0 is broadcast,
            // network 0 with a nonzero address is local, and any other network is remote,
            // including -1 from unreadable text. It is computed again when DestinationAddress
            // arrives: for network 0 followed by address 5, this step gives broadcast (address
            // still 0) and the next corrects it to local.
            case "DestinationNetwork": 
              m_BacnetAddress.NetworkAddress.Network = GetInt(comm_params_reader.ReadString(), -1);
              if (m_BacnetAddress.NetworkAddress.Network == 0)
                if (m_BacnetAddress.NetworkAddress.LonAddress == 0)
                  m_BacnetAddress.NetworkAddress.AddressType = BacnetNetAddressType.BAC_BROADCAST; 
                else
                  m_BacnetAddress.NetworkAddress.AddressType = BacnetNetAddressType.BAC_LOCAL_ADDR;
              else
                m_BacnetAddress.NetworkAddress.AddressType = BacnetNetAddressType.BAC_REMOTE_ADDR;
              break;

            case "DestinationAddress":
              m_BacnetAddress.NetworkAddress.LonAddress = GetInt(comm_params_reader.ReadString(), 0);
               if (m_BacnetAddress.NetworkAddress.Network == 0)
                 if (m_BacnetAddress.NetworkAddress.LonAddress == 0)
                   m_BacnetAddress.NetworkAddress.AddressType = BacnetNetAddressType.BAC_BROADCAST; 
                 else
                   m_BacnetAddress.NetworkAddress.AddressType = BacnetNetAddressType.BAC_LOCAL_ADDR;
              else
                 m_BacnetAddress.NetworkAddress.AddressType = BacnetNetAddressType.BAC_REMOTE_ADDR;
              break;

            // A missing element leaves 0 from the reset, but unparsable text gives 1.
            case "ObjectId": m_BacnetAddress.ObjectId = GetInt(comm_params_reader.ReadString(), 1); break;
            case "ObjectName": m_BacnetAddress.ObjectName = comm_params_reader.ReadString(); break;

            // Matches names case-insensitively. An unknown name is swallowed and ReadProperty from
            // the reset stays in place.
            case "ReadAction": 
              try { m_ReadAction = (ReadAction)Enum.Parse(typeof(ReadAction), comm_params_reader.ReadString(), true); } catch { }
              break;

            // Unlike the GetBool fields, XmlConvert accepts "1" and "0" here, and any other text
            // throws out of the loader.
            case "SubscribeCOV": 
              m_SubbscribeCOV = XmlConvert.ToBoolean(comm_params_reader.ReadString());
              break;

            case "PropertyId": 
              m_BacnetAddress.PropertyId = (BacnetProperty)GetInt(comm_params_reader.ReadString(), (int)BacnetProperty.BACNET_PROPERTY_PRESENT_VALUE); 
              break;
            case "PropertyType": 
              m_BacnetAddress.PropertyType = (BacnetValueType)GetInt(comm_params_reader.ReadString(), (int)BacnetValueType.BACNET_APPLICATION_TAG_NULL); 
              break;
            // There is no range check: any integer is cast to the priority enum, and unparsable
            // text gives 0.
            case "Priority": 
              m_Priority = (BacnetPriorityLevel)GetInt(comm_params_reader.ReadString(), 0); 
              break;
            case "UseObjectName":
              m_UseObjectName = GetBool(comm_params_reader.ReadString(), false);
              break;

            case "DeviceName":
              m_DeviceName = comm_params_reader.ReadString(); 
              break;
            case "UseDevice":
              m_UseDevice = GetBool(comm_params_reader.ReadString(), false);
              break;
            case "UseGlobalCancel":
              m_UseGlobalCancel = GetBool(comm_params_reader.ReadString(), false);
              break;
            // The Guid constructor throws on malformed text, so the load ends with an exception.
            case "CancelVariable":
              m_CancelVariable = new System.Guid(comm_params_reader.ReadString());
              break;
          }
        }

        if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement) return;
        }
      }

      /// <summary>
      /// Copies the network address via Assign, then copies each configured field one by one.
      /// Disable and the runtime COV and priority-control state are not copied, so the clone starts
      /// with its constructor defaults for them.
      /// </summary>
      public ICommunicationParameters CloneCommunicationParameters()
      {
        var result = new BACNetHWAddress();
        result.BacnetAddress.NetworkAddress.Assign(m_BacnetAddress.NetworkAddress);  
        result.BacnetAddress.ObjectId = m_BacnetAddress.ObjectId;
        result.BacnetAddress.ObjectName = m_BacnetAddress.ObjectName;
        result.BacnetAddress.PropertyId = m_BacnetAddress.PropertyId;
        result.BacnetAddress.PropertyType = m_BacnetAddress.PropertyType;
        result.BacnetAddress.ArrayIndex = m_BacnetAddress.ArrayIndex;
        result.UseObjectName = m_UseObjectName;
        result.ReadAction = m_ReadAction;
        result.SubscribeCOV = m_SubbscribeCOV;
        result.Priority = m_Priority;
        result.UseDevice = m_UseDevice;
        result.DeviceName = m_DeviceName;
        result.UseGlobalCancel = m_UseGlobalCancel;
        result.CancelVariable = m_CancelVariable;
        return result;
      }

      /// <summary>
      /// Static lookup of selectable properties, each row tying an object type to a display name,
      /// property id and value type. The device rows cover local time and local date.
      /// </summary>
      public static TPropertyId[] Properties = new TPropertyId[]
      {
        new TPropertyId(BacnetObject.BACNET_OBJECT_TYPE_ANALOG_INPUT,"Present Value",(int)BacnetProperty.BACNET_PROPERTY_PRESENT_VALUE,BacnetValueType.BACNET_APPLICATION_TAG_REAL),
        new TPropertyId(BacnetObject.BACNET_OBJECT_TYPE_ANALOG_INPUT,"Max Value",47,BacnetValueType.BACNET_APPLICATION_TAG_REAL),
        new TPropertyId(BacnetObject.BACNET_OBJECT_TYPE_ANALOG_INPUT,"Max Value",47,BacnetValueType.BACNET_APPLICATION_TAG_REAL),
        new TPropertyId(BacnetObject.BACNET_OBJECT_TYPE_DEVICE,"Local time",(int)BacnetProperty.BACNET_PROPERTY_LOCAL_TIME,BacnetValueType.BACNET_APPLICATION_TAG_TIME),
        new TPropertyId(BacnetObject.BACNET_OBJECT_TYPE_DEVICE,"Local date",(int)BacnetProperty.BACNET_PROPERTY_LOCAL_DATE,BacnetValueType.BACNET_APPLICATION_TAG_DATE)
      };

      /// <summary>
      /// Returns a fresh default description on every call; nothing from this address goes into it.
      /// </summary>
      public CommunicationDataTypeDescription GetTypeDescription()
      {
          return new CommunicationDataTypeDescription();
      }
    }
}
