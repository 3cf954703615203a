/*
 * Helpers that read raw BACnet buffers and map protocol codes to .NET types. GetPacketAPDUPos,
 * GetPacketDestPos and GetPacketSourcePos each walk the same NPDU header from offset 0: a version
 * byte, a control byte, then optional destination and source address blocks. GetAddressFromPacket
 * decodes the block that one of these position helpers finds. CheckReceivedPacketKind tests an
 * APDU against an expected PDU type, service and invoke ID. BacnetPacket keeps a received buffer
 * with its sender and time, and describes it for logs.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.VendorExtension;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// included methods
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// Find real type of property
        /// </summary>
        public static Type TryGetPropertyType(BacnetObject objectType, BacnetProperty property)
        {
            // Only the three analog object types get a property-specific type. (AnalogOut,
            // PresentValue) gives Double, while (BinaryIn, PresentValue) falls through to int.
            switch (objectType)
            {
                case BacnetObject.AnalogIn:
                case BacnetObject.AnalogOut:
                case BacnetObject.AnalogVal:
                    switch (property)
                    {
                        case BacnetProperty.PresentValue:
                            return typeof(Double);
                    }
                    break;
            }
            // This check runs after the switch, so StatusFlags maps to the StatusFlags type for
            // every object type, analog ones included.
            if (property == BacnetProperty.StatusFlags)
            {
                return typeof(StatusFlags);
            }
            return typeof(int);
        }

        /// <summary>
        /// Gets the type of the native.
        /// </summary>
        /// <returns></returns>
        public static Type ConvertBacnetTypeToNative(BacnetValueType valueType)
        {
            // Null maps to int. Every tag without a case, such as OctetString, BitString or the
            // opening and closing markers, falls to string.
            switch (valueType)
            {
                case BacnetValueType.Null:
                    return typeof(int);
                case BacnetValueType.BooleanApl:
                case BacnetValueType.BooleanContext:
                    return typeof(Boolean);
                case BacnetValueType.UINT:
                case BacnetValueType.SINT:
                case BacnetValueType.Enumerated:
                case BacnetValueType.ObjId:
                    return typeof(int);
                case BacnetValueType.CharString:
                    return typeof(String);
                case BacnetValueType.Date:
                    return typeof(BacnetDate);
                case BacnetValueType.Time:
                    return typeof(BacnetTime);
                case BacnetValueType.Real:
                case BacnetValueType.Double:
                    return typeof(Double);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Reads the and move to content.
        /// </summary>
        internal static bool ReadAndMoveToContent(XmlReader reader)
        {
            // The return value reports only whether Read advanced; it is still true when
            // MoveToContent then stops at end of input.
            if (reader.Read())
            {
                // Adjust position, in order to move to the content.
                reader.MoveToContent();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified data has an APDU (Application Protocol Data Unit).
        /// </summary>
        /// <returns>
        /// -1 .. package is not BVLC 
        /// </returns>
        public static int GetPacketAPDUPos(byte[] packet)
        {
            int pos = 0;

            // Only a buffer of at least two bytes whose first byte is version 1 is walked;
            // anything else yields -1.
            if (packet.Length > 1 && packet[pos] == Constants.Version)
            {
                int startPos = pos; // start point
                pos += 2; // version + control octet + NCI src/dest & SLEN/DLEN

                // In this walk a set network-message flag adds one byte here, before any address
                // block is skipped.
                if ((packet[startPos + 1] & (1 << Constants.ControlNLM)) != 0) // 1 == network layer message
                    pos++;
                if ((packet[startPos + 1] & (1 << Constants.ControlDest)) != 0)
                {
                    // An address block is 2 network bytes, 1 length byte and that many address
                    // bytes. The guard ensures the length byte at pos+2 exists before it is read.
                    if (pos + 2 >= packet.Length)
                        return -1;
                    // Example: control 0x20 with length byte 0 moves pos from 2 to 5, and the
                    // extra destination byte below brings it to 6.
                    pos += 3 + packet[pos + 2];
                }
                if ((packet[startPos + 1] & (1 << Constants.ControlSrc)) != 0)
                {
                    if (pos + 2 >= packet.Length)
                        return -1;
                    pos += 3 + packet[pos + 2];
                }
                // When a destination is present, one more byte is counted after both address
                // blocks.
                if ((packet[startPos + 1] & (1 << Constants.ControlDest)) != 0)
                    pos++;
                // Only the final position is compared with the length. A position equal to the
                // length is returned, meaning the header fills the packet and the APDU is empty.
                if (pos > packet.Length)
                    return -1;
                return pos;
            }
            else
                return -1;
        }

        internal static bool CheckReceivedPacketKind(byte[] packet, object type, object service, int invokeId)
        {
            return CheckReceivedPacketKind(packet, 0, type, service, invokeId);
        }

        /// <summary>
        /// Null type, null service and invokeId -1 each mean "don't care". The PDU type is the high
        /// nibble of the first byte, so 0x30 gives ComplexACK.
        /// </summary>
        internal static bool CheckReceivedPacketKind(byte[] packet, int offset, object type, object service, int invokeId)
        {
            bool result = false;

            int pktOffset = offset;
            // An offset outside the buffer fails the match instead of throwing.
            if (offset < 0 || offset >= packet.Length)
                return false;

            // Mask off just type
            BacnetPDU packetType = (BacnetPDU)(packet[pktOffset] >> 4);
            if (type != null)
            {
                result = (packetType == (BacnetPDU)type);
            }
            else
            {
                result = true;
            }

            if (result)
            {
                // SimpleAck and SegmentACK have no case, so for them only the PDU type is
                // compared.
                switch (packetType)
                {
                    case BacnetPDU.Error:
                        // The invoke ID is byte 1 of an Error, Reject or Abort PDU. A byte never
                        // equals -1, so the wildcard cannot collide with a real ID.
                        if (invokeId != -1)
                            result &= (pktOffset + 1 < packet.Length && packet[pktOffset + 1] == invokeId);
                        break;
                    case BacnetPDU.Reject:
                    case BacnetPDU.Abort:
                        if (invokeId != -1)
                            result &= (pktOffset + 1 < packet.Length && packet[pktOffset + 1] == invokeId);
                        break;
                    case BacnetPDU.ConfServiceReq:
                        // For a confirmed request the service byte is read at offset+3, and
                        // service is unboxed as BacnetConfService.
                        if (service != null)
                            result &= (pktOffset + 3 < packet.Length && packet[pktOffset + 3] == (int)(BacnetConfService)service);
                        break;
                    case BacnetPDU.UnConfServiceReq:
                        if (service != null)
                            result &= (pktOffset + 1 < packet.Length && packet[pktOffset + 1] == (int)(BacnetUnConfService)service);
                        break;
                    case BacnetPDU.ComplexACK:
                        // The service byte sits at offset+2, or at offset+4 when bit 0x08 of the
                        // first byte marks a segmented ACK; 0x38, for example, puts it at
                        // offset+4.
                        int pos = pktOffset + 2;
                        if ((packet[pktOffset] & 0x08) > 0)
                            pos += 2;
                        if (invokeId != -1)
                            result &= (pktOffset + 1 < packet.Length && packet[pktOffset + 1] == invokeId);
                        if (service != null)
                            result &= (pos < packet.Length && packet[pos] == (int)(BacnetConfService)service);
                        break;

                }
            }

            return result;
        }

        /// <summary>
        /// When the destination flag is set, returns the index of the destination block: 2, or 3
        /// when the network-message flag is set. Otherwise returns -1.
        /// </summary>
        public static int GetPacketDestPos(byte[] packet)
        {
            // start point
            int result = -1;

            int pos = 0;

            if (packet.Length > 1 && packet[pos] == Constants.Version)
            {
                int startPos = pos;
                pos += 2; // version + control octet + NCI src/dest & SLEN/DLEN

                if ((packet[startPos + 1] & (1 << Constants.ControlNLM)) != 0) // 1 == network layer message
                    pos++;

                if ((packet[startPos + 1] & (1 << Constants.ControlDest)) != 0)
                    result = pos;
            }

            return result;
        }

        /// <summary>
        /// Skips the destination block, if present, and returns the source block's index when the
        /// source flag is set, else -1. Example: control 0x28 with destination length 6 gives 2 + 3
        /// + 6 = 11.
        /// </summary>
        public static int GetPacketSourcePos(byte[] packet)
        {
            // start point
            int result = -1;

            int pos = 0;

            if (packet.Length > 1 && packet[pos] == Constants.Version)
            {
                int startPos = pos;
                pos += 2; // version + control octet + NCI src/dest & SLEN/DLEN

                if ((packet[startPos + 1] & (1 << Constants.ControlNLM)) != 0) // 1 == network layer message
                    pos++;

                if ((packet[startPos + 1] & (1 << Constants.ControlDest)) != 0)
                {
                    if (pos + 2 >= packet.Length)
                        return -1;
                    pos += 3 + packet[pos + 2];
                }

                if ((packet[startPos + 1] & (1 << Constants.ControlSrc)) != 0)
                    result = pos;
            }

            return result;
        }

        /// <summary>
        /// Decodes the chosen address block into bacnetAddress. Returns false and sets it to null
        /// when the block is absent or shorter than its length byte requires.
        /// </summary>
        public static bool GetAddressFromPacket(byte[] packet, bool sourceAddress, out BacnetNetworkAddress bacnetAddress)
        {
            int pos = -1;

            if (sourceAddress)
                pos = GetPacketSourcePos(packet);
            else
                pos = GetPacketDestPos(packet);

            bacnetAddress = new BacnetNetworkAddress();
            // pos > 0 rejects the -1 from the position helpers, and pos+2 must index the length
            // byte.
            if (pos > 0 && pos + 2 < packet.Length)
            {
                bool complete = true;
                // The network number is big-endian: bytes 0x01 0x02 give 258.
                bacnetAddress.Network = (packet[pos] << 8 | packet[pos + 1]);
                // A length byte other than 0, 1, 2, 6 or 7 matches no case and leaves complete
                // true, so the method returns true with only Network set.
                switch (packet[pos + 2])
                {
                    case 0:
                        bacnetAddress.AddressType = BacnetNetAddressType.Broadcast;
                        break;
                    case 1: // MSTP Ethernet
                        complete = pos + 3 < packet.Length;
                        if (!complete)
                            break;
                        bacnetAddress.AddressType = BacnetNetAddressType.MasterSlave;
                        bacnetAddress.MacAddress = packet[pos + 3];
                        break;
                    case 2: // LonTalk
                        complete = pos + 4 < packet.Length;
                        if (!complete)
                            break;
                        if (packet[pos + 3] == 0)
                        {
                            bacnetAddress.AddressType = BacnetNetAddressType.LonTalkDomainBroadcast;
                            bacnetAddress.LonSubnet = packet[pos + 4];
                        }
                        if (packet[pos + 3] == 255)
                        {
                            bacnetAddress.AddressType = BacnetNetAddressType.LonTalkMulticast;
                            bacnetAddress.LonSubnet = packet[pos + 4];
                        }
                        // For values from 1 to 254 the first byte is the subnet and the second the
                        // node. 0 and 255 instead mark domain broadcast and multicast, with the
                        // second byte as the subnet.
                        if (packet[pos + 3] > 0 && packet[pos + 3] < 255)
                        {
                            bacnetAddress.AddressType = BacnetNetAddressType.LonTalkUnicast;
                            bacnetAddress.LonSubnet = packet[pos + 3];
                            bacnetAddress.LonNode = packet[pos + 4];
                        }
                        break;
                    case 6: // Ethernet
                        complete = pos + 8 < packet.Length;
                        if (!complete)
                            break;
                        bacnetAddress.AddressType = BacnetNetAddressType.Ethernet;
                        // The six MAC bytes are shifted in first byte most significant, so 00 11
                        // 22 33 44 55 yields 0x001122334455.
                        for (int i = 0; i < 6; i++)
                        {
                            bacnetAddress.MacAddress <<= 8;
                            bacnetAddress.MacAddress |= packet[pos + 3 + i];
                        }
                        break;
                    case 7: // LonTalk neuron
                        complete = pos + 9 < packet.Length;
                        if (!complete)
                            break;
                        bacnetAddress.AddressType = BacnetNetAddressType.LonTalkNeuronId;
                        bacnetAddress.SubnetId = packet[pos + 3];
                        // The bytes are read from pos+9 down to pos+4, so the last byte in the
                        // packet becomes the most significant.
                        for (int i = 0; i < 6; i++)
                        {
                            bacnetAddress.NeuronId <<= 8;
                            bacnetAddress.NeuronId |= packet[pos + 9 - i];
                        }
                        break;
                }
                if (complete)
                    return true;
            }
            bacnetAddress = null;
            return false;
        }
    }

    /// <summary>
    /// bacnet packet for sending
    /// </summary>
    class BacnetPacket
    {
        // no optimization for memory or fast access
        public byte[] Packet;
        public BacnetNetworkAddress Sender;
        public DateTime TimeStamp;

        /// <summary>
        /// Keeps the array reference as given, so later changes the caller makes to it show through
        /// here.
        /// </summary>
        public BacnetPacket(DateTime timeStamp, BacnetNetworkAddress sender, byte[] packet)
        {
            Packet = packet;
            Sender = sender;
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Builds a one-line log text: the PDU type name from the high nibble of byte 0, then any
        /// invoke ID and service details. Each detail is added only when its bytes exist, and a
        /// null or empty packet gives an empty string.
        /// </summary>
        public override string ToString()
        {
            int pos = 0;
            if (Packet == null || Packet.Length <= pos)
                return string.Empty;
            BacnetPDU pduType = (BacnetPDU)(Packet[pos] >> 4);
            string result = pduType.ToString();
            // Reject and Abort have no case and print only the type name. A byte that matches no
            // enum member prints as its number.
            switch (pduType)
            {
                case BacnetPDU.Error:
                    if (pos + 1 < Packet.Length)
                        result += " / IID: " + Packet[pos + 1].ToString();
                    break;
                case BacnetPDU.ConfServiceReq:
                case BacnetPDU.UnConfServiceReq:
                    if (pos + 1 < Packet.Length)
                        result += " / " + ((BacnetUnConfService)Packet[pos + 1]).ToString();
                    break;
                case BacnetPDU.ComplexACK:
                    int valuePos = pos + 2;
                    // This is the same segmented-ACK adjustment as in CheckReceivedPacketKind: bit
                    // 0x08 moves the service byte from index 2 to index 4.
                    if ((Packet[pos] & 0x08) > 0)
                        valuePos += 2;
                    if (valuePos < Packet.Length)
                        result += " / IID: " + Packet[pos + 1].ToString() + " / " + ((BacnetConfService)Packet[valuePos]).ToString() + ", Length " + Packet.Length.ToString();
                    break;
                case BacnetPDU.SegmentACK:
                    if (pos + 3 < Packet.Length)
                        result += " / IID: " + Packet[pos + 1].ToString() + " / SeqNum " + Packet[pos + 2] + " / PropWind " + Packet[pos + 3];
                    break;
                case BacnetPDU.SimpleAck:
                    if (pos + 2 < Packet.Length)
                        result += " / IID: " + Packet[pos + 1].ToString() + " / Service: " + ((BacnetConfService)Packet[pos + 2]).ToString();
                    break;
            }
            return result;
        }
    }
}
