/*
 * Holds a BACnet network number, an address type and one packed 64-bit address value that the
 * typed properties read and write as different bit fields: a 48-bit MAC or Neuron ID in the low
 * bits, a 16-bit LonTalk subnet/node pair, and a subnet byte above the 48 bits. The constructor
 * picks which of these views its second argument fills, based on the address type. Compare, Assign
 * and CloneAddress work on the raw packed value, so two addresses match only when their type,
 * network and every stored bit agree. The physical address is kept apart from the packed value and
 * is deep-copied through its own Clone.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client {
    public class BacnetNetworkAddress {
        private int m_Network;
        private long m_Address = 0;//48bit for Ethernet, 16bit for lonTalk
        private IBacnetPhysicalAddress m_PhysicalAddress;
        /// <summary>
        /// Defaults to LonTalkUnicast, so a default-constructed address reads as LonTalk unicast
        /// with network 0 and address 0 until it is set.
        /// </summary>
        private BacnetNetAddressType m_AddressType = BacnetNetAddressType.LonTalkUnicast;

        public BacnetNetworkAddress() {

        }

        /// <summary>
        /// arg1 becomes the network number. arg2 is stored through LonAddress for MasterSlave and
        /// LonTalkUnicast, so only its low 16 bits survive, or through MacAddress for Ethernet, so
        /// only its low 48 bits survive. None stores nothing, and any other type throws.
        /// </summary>
        public BacnetNetworkAddress(BacnetNetAddressType addressType, int arg1, long arg2) {
            m_AddressType = addressType;
            m_Network = arg1;
            switch (m_AddressType) {
                case BacnetNetAddressType.MasterSlave:
                case BacnetNetAddressType.LonTalkUnicast:
                    // The value is cast and then masked by LonAddress, e.g. arg2 = 0x12345 is
                    // stored as 0x2345.
                    LonAddress = (int)arg2;
                    break;
                case BacnetNetAddressType.Ethernet:
                    MacAddress = arg2;
                    break;
                default:
                    throw new NotImplementedException("BacnetNetworkAddress " + m_Address.ToString());
                case BacnetNetAddressType.None:
                    break;
            }
        }

        #region " Public Properties "
        public BacnetNetAddressType AddressType {
            get { return m_AddressType; }
            set { m_AddressType = value; }
        }
        public int Network {
            get { return m_Network; }
            set { m_Network = value; }
        }

        public IBacnetPhysicalAddress PhysicalAddress {
            get { return m_PhysicalAddress; }
            set { m_PhysicalAddress = value; }
        }
                
        /// <summary>
        /// Exposes the raw packed value with no masking; copying and comparing use it so that every
        /// field is carried over at once.
        /// </summary>
        internal long InternalAddress {
            get { return m_Address; }
            set { m_Address = value; }
        }
        
        /// <summary>
        /// Both the getter and the setter keep only the low 48 bits, and the setter replaces the
        /// whole value, so any SubnetId byte above those bits is cleared.
        /// </summary>
        public long MacAddress {
            get { return (m_Address & 0x0000ffffffffffff); }
            set { m_Address = (value & (0x0000ffffffffffff)); }
        }
        
        /// <summary>
        /// Subnet sits in bits 8-15 and node in bits 0-7, e.g. subnet 3 and node 10 give 0x030A =
        /// 778. The setter replaces the whole value, so any bits above 15 are cleared.
        /// </summary>
        public Int32 LonAddress {
            get { return (Int32)(m_Address & (0x0000ffff)); }
            set { m_Address = value & 0xffff; }
        }
        
        public byte LonSubnet {
            get { return (byte)((m_Address >> 8) & 0xff); }
            // The setter keeps the node byte and puts the subnet into bits 8 and up, which drops
            // anything stored above bit 15.
            set { m_Address = (m_Address & 0xff) | (value << 8); }
        }
        
        public byte LonNode {
            get { return (byte)((m_Address & 0xff)); }
            // The setter keeps only the subnet byte (bits 8-15) and puts the node into the low
            // byte, which clears anything above bit 15.
            set { m_Address = (m_Address & 0xff00) | value; }
        }
        
        /// <summary>
        /// SubnetId sits in bits 48-55, just above the 48-bit Neuron ID. Its setter keeps the low
        /// 48 bits and replaces everything above them.
        /// </summary>
        public byte SubnetId {
            get { return (byte)((m_Address >> (6 * 8)) & 0xff); }
            set { m_Address = (m_Address & (0x0000ffffffffffff)) | (((long)value) << (6 * 8)); }
        }
        
        /// <summary>
        /// Reads the same low 48 bits as MacAddress. The setter keeps the SubnetId byte, so
        /// SubnetId and NeuronId can be set in either order.
        /// </summary>
        public long NeuronId {
            get { return (m_Address & (0x0000ffffffffffff)); }
            set { m_Address = (m_Address & (0x00ff000000000000)) | (value & (0x0000ffffffffffff)); }
        }
        
        public string AddressString {
            get {
                return ToString();
            }
        }
        #endregion

        #region " Static Functions "
        /// <summary>
        /// Copies the type, the network and the raw address into a new instance, and copies the
        /// physical address through its Clone. The argument is dereferenced without a check, so a
        /// null argument throws.
        /// </summary>
        public static BacnetNetworkAddress CloneAddress(BacnetNetworkAddress address) {
            BacnetNetworkAddress newAddress = new BacnetNetworkAddress();
            if (newAddress != null) {
                newAddress.AddressType = address.AddressType;
                newAddress.Network = address.Network;
                newAddress.InternalAddress = address.InternalAddress;
                if (address.PhysicalAddress != null)
                    newAddress.PhysicalAddress = address.PhysicalAddress.Clone();
                else
                    newAddress.PhysicalAddress = null;
            }
            return newAddress;
        }
        #endregion
        #region " Functions "
        /// <summary>
        /// Copies the same fields as CloneAddress, but into this instance. A null argument leaves
        /// the instance unchanged.
        /// </summary>
        public void Assign(BacnetNetworkAddress address) {
            if (address != null) {
                AddressType = address.AddressType;
                Network = address.Network;
                InternalAddress = address.InternalAddress;
                if (address.PhysicalAddress != null)
                    PhysicalAddress = address.PhysicalAddress.Clone();
                else
                    PhysicalAddress = null;
            }
        }

        /// <summary>
        /// Compares only the network, the raw packed value and the type. The physical address is
        /// not compared, so addresses received from different endpoints can still be equal.
        /// </summary>
        public bool Compare(BacnetNetworkAddress address) {
            return (this.m_Network == address.Network) && (this.m_Address == address.InternalAddress) &&
            (this.m_AddressType == address.AddressType);
        }

        /// <summary>
        /// Starts from the enum name of the type and appends details only for LonTalk unicast,
        /// MasterSlave and Ethernet. Every other type gives just its name.
        /// </summary>
        public override string ToString() {
            string addressString = m_AddressType.ToString();
            string tmp;
            switch (m_AddressType) {
                case BacnetNetAddressType.LonTalkUnicast:
                    addressString = addressString + ", Net " + Network + ", Address " + LonAddress;
                    break;
                case BacnetNetAddressType.MasterSlave:
                    addressString = addressString + ", Net " + Network + ", Address " + LonAddress;
                    break;
                case BacnetNetAddressType.Ethernet:
                    // Prints the 48-bit MAC with the most significant byte first, e.g.
                    // 0xA1B2C3D4E5F6 gives "A1:B2:C3:D4:E5:F6".
                    tmp = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                        (MacAddress >> (5 * 8)) & 0xff,
                        (MacAddress >> (4 * 8)) & 0xff,
                        (MacAddress >> (3 * 8)) & 0xff,
                        (MacAddress >> (2 * 8)) & 0xff,
                        (MacAddress >> (1 * 8)) & 0xff,
                        (MacAddress >> (0 * 8)) & 0xff);
                    addressString = addressString + ", MAC " + tmp;
                    break;
                case BacnetNetAddressType.Arcnet:
                    break;
                case BacnetNetAddressType.LonTalkNeuronId:
                    break;
                case BacnetNetAddressType.Broadcast:
                    break;
            }
            return addressString;
        }
        #endregion

    }
}
