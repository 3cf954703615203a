/*
 * Holds the identity and capabilities of one BACnet device and stores them as XML. The 32-bit
 * DeviceId is split by read-only properties into an object type (upper 10 bits) and an instance
 * number (lower 22 bits). Both constructors always create or clone a BacnetNetworkAddress, so the
 * address members start with an object to work on. SaveToXml writes only the child elements, and
 * the caller supplies the enclosing Device element; LoadFromXml reads the same layout back and
 * stops at the Device end tag. Compare treats two devices as equal by address, id, segmentation
 * and APDU size only.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    #region Using Directives

    using System;
    using System.Xml;

    #endregion Using Directives

    /// <summary>
    /// Represents a BACnet device.
    /// </summary>
    public class BacnetDevice
    {
        #region --Private Variables--

        /// <summary>
        /// Device's Id
        /// </summary>
        private int m_DeviceId;
        /// <summary>
        /// Adpu max size
        /// </summary>
        private int m_MaxApduSize;
        /// <summary>
        /// Segmentetion type
        /// </summary>
        private BacnetSegmentation m_Segmentation;
        /// <summary>
        /// Vendor's id
        /// </summary>
        private VendorId m_VendorId;
        /// <summary>
        /// Device's name
        /// </summary>
        private String m_Name;
        /// <summary>
        /// Device's description
        /// </summary>
        private String m_Description;
        /// <summary>
        /// Device's address
        /// </summary>
        private BacnetNetworkAddress m_Address;
        /// <summary>
        /// Support cov subscription
        /// </summary>
        private bool m_SupportCOV = true;

        #endregion --Private Variables--

        #region --Public Properties--

        /// <summary>
        /// Gets or sets the network address of the device.
        /// </summary>
        public BacnetNetworkAddress NetworkAddress
        {
            get { return m_Address; }
            // Null may be assigned here; NetworkString then reports "Not available", but
            // LoadFromXml recreates an empty address before filling it.
            set { m_Address = value; }
        }
        /// <summary>
        /// The device id has the following pattern: 
        /// 10 bit object id type
        /// 22 bit instance number
        /// Gets or sets a value of type <see cref="DeviceId"/>.
        /// </summary>
        public int DeviceId 
        { 
            get { return m_DeviceId; } 
            set { m_DeviceId = value; } 
        }
        /// <summary>
        /// Gets or sets the max size of an application protocol data unit.
        /// </summary>
        public int MaxApduSize 
        { 
            get { return m_MaxApduSize; } 
            set { m_MaxApduSize = value; } 
        }
        /// <summary>
        /// Gets or sets the supported segmenation type value of the device.
        /// </summary>
        public BacnetSegmentation Segmentation 
        { 
            get { return m_Segmentation; } 
            set { m_Segmentation = value; } 
        }
        /// <summary>
        /// Gets or sets a value, indicating if the deivce supports COV subscriptions.
        /// </summary>
        public bool SupportCOV 
        { 
            get { return m_SupportCOV; } 
            set { m_SupportCOV = value; } 
        }
        /// <summary>
        /// Gets or sets the vendor's id of the device.
        /// </summary>
        public VendorId VendorId 
        { 
            get { return m_VendorId; } 
            set { m_VendorId = value; } 
        }
        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        public String Name 
        { 
            get { return m_Name; } 
            set { m_Name = value; } 
        }
        /// <summary>
        /// Gets or sets the decription of the device.
        /// </summary>
        public String Description 
        { 
            get { return m_Description; } 
            set { m_Description = value; } 
        }
        /// <summary>
        /// Gets the device type.
        /// </summary>
        public BacnetObject DeviceType 
        { 
            // The shift keeps the upper 10 bits as the object type. Example: DeviceId 0x02000005
            // shifted right by 22 gives 8, which is then cast to BacnetObject.
            get { return (BacnetObject)(m_DeviceId >> 22); } 
        }
        /// <summary>
        /// Gets the device instance.
        /// </summary>
        public int DeviceInstance 
        { 
            // The mask keeps the lower 22 bits. Example: 0x02000005 & 0x3FFFFF gives instance 5.
            // The largest instance this can return is 4194303.
            get { return m_DeviceId & 0x3FFFFF; } 
        }
        /// <summary>
        /// Gets the local ip of the device.
        /// </summary>
        public String IpString
        {
            get
            {
                // Shows only the physical part of the address, as text. A physical address that is
                // not set gives the fixed placeholder instead.
                if (m_Address.PhysicalAddress != null)
                    return m_Address.PhysicalAddress.ToString();
                else
                    return "Not available";
            }
        }
        /// <summary>
        /// Gets the network address of the device.
        /// </summary>
        public String NetworkString
        {
            get
            {
                // Unlike IpString, this property tolerates a null address.
                if (m_Address != null)
                    return m_Address.ToString();
                else
                    return "Not available";
            }
        }
        #endregion --Public Properties--

        #region --Construcotrs--

        /// <summary>
        /// The defaults are an empty address, a maximum APDU size of 206 and no segmentation.
        /// DeviceId stays 0, and SupportCOV stays true from its field initializer.
        /// </summary>
        public BacnetDevice()
        {
            m_Address = new BacnetNetworkAddress();
            m_MaxApduSize = 206;
            m_Segmentation = BacnetSegmentation.NoSegmentation;
        }

        /// <summary>
        /// A non-null address goes through BacnetNetworkAddress.CloneAddress instead of being
        /// stored as the caller's reference. A null address falls back to a new empty address, as
        /// in the default constructor.
        /// </summary>
        public BacnetDevice(BacnetNetworkAddress address)
        {
            if(address != null)
                m_Address = BacnetNetworkAddress.CloneAddress(address);
            else
                m_Address = new BacnetNetworkAddress();

            m_MaxApduSize = 206;
            m_Segmentation = BacnetSegmentation.NoSegmentation;
        }
        #endregion --Construcotrs--

        #region --Overrides--
        /// <summary>
        /// Gets the device asa <see cref="T:System.String"/>
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/>
        /// </returns>
        public override string ToString()
        {
            // Shows the instance number, not the full DeviceId. Example: "<network text> / 5 /
            // NoSegmentation 206".
            return NetworkString + " / " + DeviceInstance.ToString() + " / " + m_Segmentation.ToString() + " " + m_MaxApduSize;
        }
        #endregion

        #region --Publics--

        /// <summary>
        /// The device argument must not be null, because its address is dereferenced first.
        /// Addresses are compared through BacnetNetworkAddress.Compare. Name, Description, VendorId
        /// and SupportCOV take no part, so devices that differ only in those fields count as equal.
        /// </summary>
        public bool Compare(BacnetDevice device)
        {
            if (!device.NetworkAddress.Compare(m_Address))
                return false;
            if (device.DeviceId != m_DeviceId)
                return false;
            if (device.Segmentation != m_Segmentation)
                return false;
            if (device.MaxApduSize != m_MaxApduSize)
                return false;
            return true;
        }

        /// <summary>
        /// Loads device from xml format
        /// </summary>
        /// <param name="xmlReader">Instance of <see cref="XmlReader"/></param>
        public void LoadFromXml(XmlReader xmlReader)
        {
            // The NetworkAddress children are written straight into m_Address, so an address
            // object must exist first. Address fields absent from the XML keep their current
            // values.
            if (m_Address == null)
                m_Address = new BacnetNetworkAddress();
            // Nodes are consumed through Functions.ReadAndMoveToContent until it returns false or
            // the Device end tag is seen. Only non-empty elements are handled, and unknown element
            // names are passed over.
            while (Functions.ReadAndMoveToContent(xmlReader))
            {
                if (xmlReader.NodeType == XmlNodeType.Element && !xmlReader.IsEmptyElement)
                {
                    switch (xmlReader.LocalName)
                    {
                        case "Name":
                            Name = xmlReader.ReadString();
                            break;
                        case "DeviceId":
                            // XmlConvert and Enum.Parse throw on malformed text, and the exception
                            // propagates. Fields read before the bad element remain set on this
                            // device.
                            DeviceId = XmlConvert.ToInt32(xmlReader.ReadString());
                            break;
                        case "Segmentation":
                            Segmentation = (BacnetSegmentation)Enum.Parse(typeof(BacnetSegmentation), xmlReader.ReadString());
                            break;
                        case "MaxApduSize":
                            MaxApduSize = XmlConvert.ToInt32(xmlReader.ReadString());
                            break;
                        case "SupportCOV":
                            SupportCOV = XmlConvert.ToBoolean(xmlReader.ReadString());
                            break;
                        case "NetworkAddress":
                            // The inner loop consumes the NetworkAddress children until their own
                            // end tag. The outer loop then resumes with the next device element.
                            while (Functions.ReadAndMoveToContent(xmlReader))
                            {
                                if (xmlReader.NodeType == XmlNodeType.Element && !xmlReader.IsEmptyElement)
                                {
                                    switch (xmlReader.LocalName)
                                    {
                                        case "Type":
                                            m_Address.AddressType = (BacnetNetAddressType) Enum.Parse(typeof (BacnetNetAddressType), xmlReader.ReadString());
                                            break;
                                        case "Network":
                                            m_Address.Network = XmlConvert.ToInt32(xmlReader.ReadString());
                                            break;
                                        case "Address":
                                            // The "Address" element maps to LonAddress, mirroring
                                            // what SaveToXml writes.
                                            m_Address.LonAddress = XmlConvert.ToInt32(xmlReader.ReadString());
                                            break;
                                        case "FullAddress":
                                            m_Address.InternalAddress = XmlConvert.ToInt64(xmlReader.ReadString());
                                            break;
                                    }
                                }
                                if (xmlReader.LocalName == "NetworkAddress" && xmlReader.NodeType == XmlNodeType.EndElement)
                                    break;
                            }
                            break;
                     }//end switch
                }//end if
                // The check runs after every node, including ones the switch ignored. Reading
                // therefore never goes past this device's closing tag.
                if (xmlReader.LocalName == "Device" && xmlReader.NodeType == XmlNodeType.EndElement)
                    break;
            }//end while
        }//end Load

        /// <summary>
        /// Saves the device's information to an xml format.
        /// </summary>
        /// <param name="xmlWritter">Instance of <see cref="XmlWriter"/></param>
        public void SaveToXml(XmlWriter xmlWritter)
        {
            // A null writer makes the method return without writing anything.
            if (xmlWritter != null)
            {
                xmlWritter.WriteElementString("Name", m_Name);
                xmlWritter.WriteElementString("DeviceId", XmlConvert.ToString(m_DeviceId));
                xmlWritter.WriteElementString("Segmentation", m_Segmentation.ToString());
                xmlWritter.WriteElementString("MaxApduSize", XmlConvert.ToString(m_MaxApduSize));
                xmlWritter.WriteElementString("SupportCOV", XmlConvert.ToString(m_SupportCOV));
                // m_Address must not be null here, since all four child values are read from it.
                xmlWritter.WriteStartElement("NetworkAddress");
                    xmlWritter.WriteElementString("Type", m_Address.AddressType.ToString());
                    xmlWritter.WriteElementString("Network", XmlConvert.ToString(m_Address.Network));
                    xmlWritter.WriteElementString("Address", XmlConvert.ToString(m_Address.LonAddress));
                    xmlWritter.WriteElementString("FullAddress", XmlConvert.ToString(m_Address.InternalAddress));
                xmlWritter.WriteEndElement();
            }
        }
        #endregion

    }//~end class
}
