/*
 * Builds and parses the BACnet network layer (NPDU) over a physical layer, and handles
 * segmentation of large outgoing requests and reassembly of segmented replies. A background thread
 * started by StartReceiveThread polls the physical layer every 50 ms and appends each frame it
 * receives to a bounded queue. ReceivePacket later takes frames out of that queue by PDU type and
 * invoke id, polling every 10 ms until its timeout runs out. SendApduMessage and
 * ReceiveApduResponse serialize on one lock and share fixed send, receive and segment buffers, so
 * only one exchange runs at a time. The receive thread must be running for any receive call to see
 * data.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client {
    public class EthernetLayer : IBacnetNetworkLayer {
        /// <summary>
        /// 64 KB scratch buffer in which each outgoing NPDU header and APDU are assembled; it is
        /// reused under m_RWLock.
        /// </summary>
        private byte[] m_PacketSend = new byte[1024 * 64];
        /// <summary>
        /// Destination for the reassembled reply before its APDU part is copied out to the caller.
        /// </summary>
        private byte[] m_PacketRecv = new byte[1024 * 64];
        /// <summary>
        /// Never allocated here: ReceivePacket points it at the queued frame it removes.
        /// </summary>
        private byte[] m_SegmentedPacket;
        /// <summary>
        /// Holds one outgoing segment or SegmentACK APDU at a time; its 1500 bytes bound the size
        /// of a single frame.
        /// </summary>
        private byte[] m_SegmentedPacketWrite = new byte[1500];
        private byte m_InvokeId;
        private List<byte[]> m_PacketQueue = new List<byte[]>();
        /// <summary>
        /// Once the queue holds more frames than this, the oldest frame is dropped, so an unread
        /// reply can be lost when traffic is heavy.
        /// </summary>
        private int m_MaxPacketQueueLength = 50;
        /// <summary>
        /// Written into every NPDU that carries a destination address.
        /// </summary>
        private byte m_HopCount = 255;
        /// <summary>
        /// Guards the shared buffers. SendSegmentAck calls SendApduMessage while
        /// ReceiveApduResponse already holds this lock on the same thread; this works because
        /// Monitor locks are reentrant.
        /// </summary>
        private object m_RWLock = new object();
        /// <summary>
        /// Carrier whose NetworkAddress is overwritten before each SegmentACK is sent, because
        /// SendApduMessage takes a device rather than an address.
        /// </summary>
        private BacnetDevice m_DummyDevice = new BacnetDevice(null);
        #region Public Members
        private IBacnetPhysicalLayer m_PhysicalLayer;
        private object m_BusyLock = new object();
        private bool m_Busy;
        private Thread m_ReceiveThread;
        private bool m_Running;
        private int m_PacketCounter;

        public IBacnetPhysicalLayer PhysicalLayer {
            get { return m_PhysicalLayer; }
            set { m_PhysicalLayer = value; }
        }

        public bool ProcessingPackets {
            get {
                bool busy = false;
                lock (m_BusyLock) {
                    busy = m_Busy;
                }
                return busy;
            }
        }

        public int ApduAvailable {
            get { return 0; }
        }

        #endregion

        #region " Send "
        public int SendNetworkLayerMsg(BacnetNetworkAddress address, BacnetMessageType msgType, byte[] message, int messageLength) {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Drains pending input, writes the NPDU header, appends the APDU and sends, segmenting
        /// when needed. It returns 1 on success. It returns 0 when there was no acknowledgement or
        /// the request was refused as too large; in that case the first two bytes of the send
        /// buffer are copied to apdu[0..1], and for the size refusal these are 7 and 4. It returns
        /// a negative value when the peer aborted: the abort APDU is copied to the front of apdu
        /// and the result is minus its length.
        /// </summary>
        public int SendApduMessage(BacnetDevice device, byte[] apdu, int packetLength, BacnetNPDUPriority messagePriority) {
            int modipackLen, i;
            int packSize;
            lock (m_RWLock) {
                m_PhysicalLayer.ClearInput();
                modipackLen = BuildNPDU(m_PacketSend, 0, device.NetworkAddress, messagePriority);
                for (i = 0; i < packetLength; i++) {
                    m_PacketSend[modipackLen + i] = apdu[i];
                }
                modipackLen += packetLength;
                packSize = SendApduMessageSegmented(m_PacketSend, modipackLen, device);
                if (packSize <= 0) {
                    if (packSize < 0) {
                        int packetApduPos = Functions.GetPacketAPDUPos(m_PacketSend);
                        for (i = packetApduPos; i < -packSize; i++) {
                            /* omitting NPDU bytes */
                            apdu[i - packetApduPos] = m_PacketSend[i];
                        }
                        // Removes the NPDU length from the negative size. For example, a 9-byte
                        // abort frame with its APDU at position 2 copies bytes 2..8 into
                        // apdu[0..6] and returns -7.
                        packSize = -((-packSize) - packetApduPos);
                    } else {
                        apdu[0] = m_PacketSend[0];
                        apdu[1] = m_PacketSend[1];
                    }
                }
            }
            return packSize;
        }

        /// <summary>
        /// Sends the packet in one frame when the whole NPDU plus APDU fits MaxApduSize. Otherwise,
        /// if the device can receive segments, it splits the APDU body into chunks, each sent with
        /// a 6-byte segmented header. It waits for a SegmentACK after the first segment, after each
        /// full window and after the last segment.
        /// </summary>
        private int SendApduMessageSegmented(byte[] Buffer, int Length, BacnetDevice device) {
            BacnetNetworkAddress address = device.NetworkAddress;
            if (Length > device.MaxApduSize) {
                if ((device.Segmentation == BacnetSegmentation.NoSegmentation) || (device.Segmentation == BacnetSegmentation.Transmit)) {
                    /* the service request is too large to fit in a single APDU. */
                    Buffer[0] = 7;
                    Buffer[1] = 4;
                    return 0;
                } else {
                    //send a segmented packet 
                    int packetApduPosition = Functions.GetPacketAPDUPos(Buffer);
                    // The original four APDU header bytes are rebuilt into a 6-byte segmented
                    // header for each chunk, so the segment data starts 4 bytes past the APDU
                    // position.
                    int apduOffset = packetApduPosition + 4;//segmental offset
                    int apduLength = Length - apduOffset;
                    int[] segmentOffset = new int[256];
                    byte segments = 0;
                    byte segmentCount = 0;
                    byte localWindowSize = 4;
                    if (packetApduPosition > 0) {
                        while (apduLength > 0) {
                            int sendLength = apduLength;// length of message segment
                            // For example, a MaxApduSize of 480 gives 430, which is rounded down
                            // to 424 bytes per full segment; the last segment carries the
                            // remainder.
                            if (apduLength > device.MaxApduSize) {
                                sendLength = device.MaxApduSize - 50;
                                sendLength &= ~7; // segmentation must be done on a 8 byte boundary
                            }

                            bool moreFollows = (apduLength - sendLength) > 0;
                            //we want an acknowledgement
                            for (int i = 0; i < packetApduPosition; i++) {
                                m_SegmentedPacketWrite[i] = Buffer[i];
                            }
                            // Every chunk gets the segmented bit, and every chunk except the last
                            // also gets the more-follows bit.
                            m_SegmentedPacketWrite[packetApduPosition] = (byte)(Buffer[packetApduPosition] | 8);//segmented message
                            if (moreFollows) {
                                m_SegmentedPacketWrite[packetApduPosition] |= 4;//more follows
                            }
                            m_SegmentedPacketWrite[packetApduPosition + 1] = Buffer[packetApduPosition + 1];//invoke id
                            m_SegmentedPacketWrite[packetApduPosition + 2] = Buffer[packetApduPosition + 2];//service
                            // The sequence number is a byte counter, so it wraps after 255;
                            // segmentOffset has 256 entries so that this index always fits.
                            m_SegmentedPacketWrite[packetApduPosition + 3] = segments;//sequence number 
                            m_SegmentedPacketWrite[packetApduPosition + 4] = localWindowSize;//proposed window number 
                            m_SegmentedPacketWrite[packetApduPosition + 5] = Buffer[packetApduPosition + 3];//service
                            for (int i = 0; i < sendLength; i++) {
                                m_SegmentedPacketWrite[packetApduPosition + 6 + i] = Buffer[apduOffset + i];
                            }

                            SendPacket(m_SegmentedPacketWrite, sendLength + packetApduPosition + 6, address);
                            // Counts segments within the current window, leaving out the first
                            // segment. With a window of 4, acknowledgements are awaited after
                            // segments 0, 4, 8 and so on, and after the last.
                            if (segments != 0)
                                segmentCount = (byte)((segmentCount + 1) % localWindowSize);
                            if (segmentCount == 0 || segments == 0 || !moreFollows) {
                                //if this times out -> return an error and try again
                                BacnetNetworkAddress receiveAddress = null;
                                byte receiveInvokeId = m_SegmentedPacketWrite[packetApduPosition + 2];
                                // Waits up to 10 s for a SegmentACK, or an Abort, whose invoke id
                                // matches the byte read above.
                                int receivePacketLen = ReceivePacket(ref m_SegmentedPacket, ref receiveAddress, BacnetPDU.SegmentACK, null, receiveInvokeId, 10000);
                                if (receivePacketLen > 0) {
                                    int rxPoffs = Functions.GetPacketAPDUPos(m_SegmentedPacket);
                                    if (rxPoffs > 0 && rxPoffs < receivePacketLen) {
                                        BacnetPDU pdu = (BacnetPDU)(m_SegmentedPacket[rxPoffs] >> 4);
                                        // Only a reply whose type reads as ComplexACK updates the
                                        // window size from its fourth byte. An Abort copies the
                                        // whole frame into Buffer and returns minus its length.
                                        // Any other reply is ignored and sending continues.
                                        if (pdu != BacnetPDU.ComplexACK) {
                                            if (pdu == BacnetPDU.Abort) {
                                                apduLength = 0;
                                                for (int i = 0; i < receivePacketLen; i++) {
                                                    Buffer[i] = m_SegmentedPacket[i];
                                                }
                                                return -(receivePacketLen);
                                            }
                                        } else if (rxPoffs + 3 < receivePacketLen) {
                                            localWindowSize = m_SegmentedPacket[rxPoffs + 3];//proposed window size
                                        }
                                    }
                                } else {
                                    // A missed acknowledgement ends the whole send with 0.
                                    return 0;
                                }
                            }
                            segmentOffset[segments] = apduOffset;
                            apduLength -= sendLength;
                            apduOffset += sendLength;
                            segments++;
                        }
                    }
                }
            } else {
                SendPacket(Buffer, Length, address);
            }
            return 1;// success;
        }
        #endregion

        #region " Receive "
        public int ReceiveApduResponse(byte[] apdu, int maxSize) {
            BacnetNetworkAddress bacnetAddress = null;
            return ReceiveApduResponse(apdu, maxSize, out bacnetAddress);
        }

        /// <summary>
        /// Under the shared lock, reassembles one reply into m_PacketRecv. If the reply starts with
        /// NPDU version 1, everything after the NPDU header is copied into apdu, truncated to
        /// apdu.Length. The sender comes from the NPDU source fields, with type None when there are
        /// none, and receives a clone of the physical layer's originator address. The method
        /// returns the APDU length, or 0.
        /// </summary>
        public int ReceiveApduResponse(byte[] apdu, int maxSize, out BacnetNetworkAddress bacnetAddress) {
            int apduLen = 0;
            int packetSize, packetApduPos, i;
            lock (m_RWLock) {
                bacnetAddress = null;
                packetSize = ReceiveApduResponseSegmented(m_PacketRecv, 0, maxSize);
                if ((packetSize > 0) && (m_PacketRecv[0] == 0x01)) {
                    packetApduPos = Functions.GetPacketAPDUPos(m_PacketRecv);
                    if (packetApduPos > 0) {
                        Functions.GetAddressFromPacket(m_PacketRecv, true, out bacnetAddress);
                        if (bacnetAddress == null) {
                            bacnetAddress = new BacnetNetworkAddress();
                            bacnetAddress.AddressType = BacnetNetAddressType.None;
                        }

                        if (m_PhysicalLayer != null && m_PhysicalLayer.OriginatorAddress != null) {
                            bacnetAddress.PhysicalAddress = m_PhysicalLayer.OriginatorAddress.Clone();
                        }

                        int count = Math.Min(packetSize - packetApduPos, apdu.Length);
                        for (i = 0; i < count; i++) {
                            // move APDU to front of buffer
                            apdu[i] = m_PacketRecv[i + packetApduPos];
                        }
                        apduLen = count;

                    }
                }
            }
            return apduLen;
        }

        /// <param name="Buffer">[out] The Packet</param>
        /// <param name="Offset">The offset in the buffer</param>
        /// <param name="MaxLength">The maximum length in the buffer</param>
        private int ReceiveApduResponseSegmented(byte[] Buffer, int Offset, int MaxLength) {
            // Limits how many bytes may be written into Buffer, so copying never goes past
            // Buffer.Length.
            int remaining = Math.Min(Offset + MaxLength, Buffer.Length);
            BacnetNetworkAddress sender = null;
            // Takes the first queued frame, waiting at most about 50 ms (5 polls of 10 ms).
            int packetSize = ReceivePacket(ref m_SegmentedPacket, ref sender, null, null, -1, 50);
            if (packetSize > 0) {
                int packetApduPos = Functions.GetPacketAPDUPos(m_SegmentedPacket);
                if (packetApduPos > 0 && packetApduPos < packetSize) {
                    bool multiSegment = false;
                    // When the segmented bit is set, the NPDU header is copied once. Then each
                    // segment's data is appended, segments are acknowledged, and the next segment
                    // is fetched from the queue until the last one arrives or a wait fails.
                    if ((m_SegmentedPacket[packetApduPos] & 8) > 0) {
                        int packetApduLength = Offset;
                        packetApduLength = 0;
                        while (packetApduLength < packetApduPos && packetApduLength < remaining) {
                            Buffer[packetApduLength] = m_SegmentedPacket[packetApduLength];
                            packetApduLength++;
                        }

                        // The first window size comes from the first frame's byte at APDU+3, or 0
                        // when the frame is too short.
                        int localWindowSize = (packetApduPos + 3 < packetSize) ? m_SegmentedPacket[packetApduPos + 3] : 0;
                        int segmentCount = 0;
                        byte sequenceNumber = 0;
                        int readSize = packetSize;
                        // From here on packetSize counts output bytes: it starts at the NPDU
                        // header length and grows by the data copied from each segment.
                        packetSize = packetApduPos;//skip the npdu if has following segments
                        do {
                            packetApduPos = Functions.GetPacketAPDUPos(m_SegmentedPacket);
                            if (packetApduPos <= 0 || packetApduPos + 3 >= readSize) {
                                break;
                            }
                            // Only the first pass keeps its APDU header in the output. Later
                            // passes have segmentCount of at least 1 and skip their 5 segment
                            // header bytes.
                            int dataPos = (segmentCount == 0 ? packetApduPos : packetApduPos + 5);
                            sequenceNumber = m_SegmentedPacket[packetApduPos + 2];
                            int copySize = readSize - dataPos;
                            if (copySize < 0) {
                                copySize = 0;
                            }
                            if (copySize > remaining - packetApduLength) {
                                copySize = remaining - packetApduLength;
                            }

                            for (int i = 0; i < copySize; i++, packetApduLength++) {
                                Buffer[packetApduLength] = m_SegmentedPacket[dataPos + i];
                            }

                            int lastSequenceNum = sequenceNumber;

                            byte pduType = m_SegmentedPacket[packetApduPos];
                            //if this isn't the last packet or if this is the first packet or if this is the packet that would have requested an ack
                            if (localWindowSize == 0 || segmentCount == 0 || (pduType & 4) == 0) {
                                localWindowSize = m_SegmentedPacket[packetApduPos + 3];
                                SendSegmentAck(m_SegmentedPacket, lastSequenceNum);
                            }
                            localWindowSize--;
                            segmentCount = lastSequenceNum + 1;
                            // While more segments follow, waits up to 10 s for the next frame with
                            // type ComplexACK and the same invoke id. The last segment ends the
                            // loop and marks the reassembly complete.
                            if ((pduType & 4) > 0) {
                                byte invokeId = m_SegmentedPacket[packetApduPos + 1];
                                readSize = ReceivePacket(ref m_SegmentedPacket, ref sender, BacnetPDU.ComplexACK, null, invokeId, 10000);
                            } else {
                                readSize = 0;
                                multiSegment = true;
                            }
                            if (readSize > 0) {
                                packetApduPos = Functions.GetPacketAPDUPos(m_SegmentedPacket);
                                if (packetApduPos > 0) {
                                    BacnetPDU pdu = (BacnetPDU)(m_SegmentedPacket[packetApduPos] >> 4);
                                    // An Error, Reject or Abort ends the loop before its frame is
                                    // copied. The reassembly is then not marked complete, so the
                                    // method returns 0.
                                    switch (pdu) {
                                        case BacnetPDU.ComplexACK:
                                            break;
                                        case BacnetPDU.Error:
                                        case BacnetPDU.Reject:
                                        case BacnetPDU.Abort:
                                            readSize = 0;
                                            break;
                                    }
                                }
                            }
                            packetSize += copySize;
                        }
                        while (readSize > 0);
                    } else {
                        // An unsegmented frame is copied whole, NPDU included, which is why the
                        // caller still looks for the APDU position.
                        int i;
                        for (i = 0; i < packetSize; i++) {
                            //slap the whole lot into the buffer
                            Buffer[i] = m_SegmentedPacket[i];
                        }
                        multiSegment = true;
                    }
                    // A segmented sequence that ends by timeout, error or a malformed frame
                    // returns 0 and discards the partial data.
                    if (!multiSegment) {
                        packetSize = 0;
                    }
                }
            }
            return packetSize;
        }

        /// <summary>
        /// Builds a 4-byte APDU: type byte 0x40, the invoke id, the last good sequence number, and
        /// the window size copied from the segment. It is sent to the segment's NPDU source through
        /// the dummy device. Because this goes through SendApduMessage, it also drains the physical
        /// layer's pending input.
        /// </summary>
        private int SendSegmentAck(byte[] Packet, int LastGood) {
            BacnetNetworkAddress sender;
            int packetApduPos = Functions.GetPacketAPDUPos(Packet);
            Functions.GetAddressFromPacket(Packet, true, out sender);
            if (sender == null) {
                sender = new BacnetNetworkAddress();
                sender.AddressType = BacnetNetAddressType.None;
            }
            int replySize = 0;
            m_SegmentedPacketWrite[replySize++] = 0x40;
            m_SegmentedPacketWrite[replySize++] = Packet[packetApduPos + 1];//invoke id;
            m_SegmentedPacketWrite[replySize++] = (byte)(LastGood);//sequence number;
            m_SegmentedPacketWrite[replySize++] = Packet[packetApduPos + 3];//our proposed window size;
            m_DummyDevice.NetworkAddress = sender;
            SendApduMessage(m_DummyDevice, m_SegmentedPacketWrite, replySize, BacnetNPDUPriority.Normal);
            return 0;
        }

        /// <summary>
        /// Writes version byte 1 and a control byte carrying the priority and the expecting-reply
        /// bit. For a destination whose type is not None, it sets bit 32 and adds the 2-byte
        /// network, a length byte, that many address bytes and the hop count. Returns the offset
        /// just past the header: for example, LonTalk unicast gives 2 + 3 + 2 + 1 = 8, and no
        /// address gives offset + 2.
        /// </summary>
        private int BuildNPDU(byte[] packet, int offset, BacnetNetworkAddress address, BacnetNPDUPriority messagePriority) {
            packet[offset] = 1;
            packet[offset + 1] = (byte)((byte)messagePriority | 4); // the priority, expecting a reply
            int addrSize = 0;
            if (address != null && address.AddressType != BacnetNetAddressType.None) {
                packet[offset + 1] |= 32;
                packet[offset + 2] = (byte)((address.Network >> 8) & 0xff);  //target network hi
                packet[offset + 3] = (byte)(address.Network & 0xff);		//target network low
                switch (address.AddressType) {
                    case BacnetNetAddressType.MasterSlave:
                        packet[offset + 4] = 1;						        // target adr length
                        packet[offset + 5] = (byte)(address.MacAddress & 0xff); //always master
                        break;
                    case BacnetNetAddressType.LonTalkDomainBroadcast:
                        packet[offset + 4] = 2;						        // target adr length
                        packet[offset + 5] = 0;						        // broadcast for domain
                        packet[offset + 6] = address.LonSubnet;   			// subnet target
                        break;
                    case BacnetNetAddressType.LonTalkMulticast:
                        packet[offset + 4] = 2;						        // target adr length
                        packet[offset + 5] = 255;						    // multicast MAC adr
                        packet[offset + 6] = address.LonSubnet;   			// subnet target
                        break;
                    case BacnetNetAddressType.LonTalkUnicast:
                        packet[offset + 4] = 2;						        // target adr length
                        packet[offset + 5] = address.LonSubnet;   			// subnet target
                        packet[offset + 6] = address.LonNode;   			// node target
                        break;
                    case BacnetNetAddressType.LonTalkNeuronId:
                        packet[offset + 4] = 1 + 6;						    // target adr length
                        packet[offset + 5] = address.SubnetId;     			// subnet target
                        for (int i = 0; i < 6; i++) {
                            // The Neuron ID is written least significant byte first, the opposite
                            // of the Ethernet case below.
                            packet[offset + 6 + i] = (byte)((address.NeuronId >> (i * 8)) & 0xff);
                        }
                        break;
                    case BacnetNetAddressType.Ethernet:
                        packet[offset + 4] = 6;						        // target adr length
                        for (int i = 0; i < 6; i++) {
                            // The MAC is written most significant byte first: its top byte lands
                            // at offset+5 and its low byte at offset+10.
                            packet[offset + 10 - i] = (byte)((address.MacAddress >> (i * 8)) & 0xff);
                        }
                        break;
                    case BacnetNetAddressType.Broadcast:
                        packet[offset + 4] = 0;						        // target adr length
                        break;
                }
                // The hop count follows the 2 header bytes, 2 network bytes, 1 length byte and the
                // address bytes, i.e. at offset + 5 + length.
                packet[offset + 1 + 2 + 1 + packet[offset + 4] + 1] = (byte)m_HopCount;		// hop count
                addrSize = 3 + packet[offset + 4] + 1;
            }
            return offset + addrSize + 2;
        }
        #endregion

        #region " MaxPacketQueue "
        /// <summary>
        /// A new limit takes effect the next time a frame is added to the queue.
        /// </summary>
        public int MaxPacketQueueLength {
            get { return m_MaxPacketQueueLength; }
            set { m_MaxPacketQueueLength = value; }
        }
        #endregion

        #region " ReceiveThread "
        /// <summary>
        /// Thread is created as a foreground thread, so the process keeps running until
        /// StopReceiveThread ends the loop.
        /// </summary>
        public bool StartReceiveThread() {
            m_Running = true;
            m_ReceiveThread = new Thread(new ThreadStart(this.ReceiveThreadExecute));
            m_ReceiveThread.Name = "EthernetLayer";
            m_ReceiveThread.Start();
            return true;
        }

        /// <summary>
        /// Clears the flag and waits for the current iteration, at most one receive plus a 50 ms
        /// sleep. The thread then empties the queue on its way out.
        /// </summary>
        public bool StopReceiveThread() {
            m_Running = false;
            if (m_ReceiveThread != null) {
                m_ReceiveThread.Join();
            }
            return true;
        }

        /// <summary>
        /// Each pass reads at most one frame, so the intake is roughly one frame per 50 ms. Frames
        /// are copied because the read buffer is reused, and exceptions are swallowed so the loop
        /// keeps running.
        /// </summary>
        public void ReceiveThreadExecute() {
            byte[] packet = new byte[1500];
            while (m_Running) {
                try {
                    int pduLen = this.RecvPacket(packet, 0, packet.Length);
                    if (pduLen > 0) {
                        m_PacketCounter++;
                        byte[] copy = new byte[pduLen];
                        Array.Copy(packet, copy, pduLen);

                        lock (m_PacketQueue) {
                        m_PacketQueue.Add(copy);
                        try {
                            // Drops the oldest frame once the count goes over the limit.
                            if (m_PacketQueue.Count > m_MaxPacketQueueLength) {
                                m_PacketQueue.RemoveAt(0);
                            }
                        }
                        catch {

                        }
                        }
                    }
                }
                catch (Exception) {
                }
                Thread.Sleep(50);
            }
            lock (m_PacketQueue) { m_PacketQueue.Clear(); }
        }

        /// <summary>
        /// Scans the queue timeout/10 times with 10 ms pauses, e.g. 10000 gives 1000 passes and a
        /// negative timeout gives none. The first frame that passes the filter is removed from the
        /// queue and returned through packet with its length. On timeout the method returns 0 and
        /// packet is unchanged.
        /// </summary>
        private int ReceivePacket(ref byte[] packet, ref BacnetNetworkAddress sender, object type, object service, int invokeId, int timeout) {
            TimeSpan ts = TimeSpan.FromMilliseconds(timeout);
            int loops = (int)((ts.TotalMilliseconds / 10));
            while (loops-- > 0) {
                //try till timeout
                lock (m_PacketQueue) {
                for (int i = 0; i < m_PacketQueue.Count; i++) {
                    if (m_PacketQueue[i] != null) {
                        int packetApduPos = Functions.GetPacketAPDUPos(m_PacketQueue[i]);
                        if (packetApduPos >= 0) {
                            bool packetKind = Functions.CheckReceivedPacketKind(m_PacketQueue[i], packetApduPos, type, service, invokeId);
                            if (!packetKind && type != null) {

                                // While waiting for an ACK, a matching Error, Abort or Reject also
                                // ends the wait, so callers have to check the PDU type of what
                                // they get.
                                if (((BacnetPDU)type == BacnetPDU.ComplexACK) || ((BacnetPDU)type == BacnetPDU.SimpleAck)) {
                                    /* error messages are implicitly invoked by invokes - they have to pass the filter too */
                                    packetKind = Functions.CheckReceivedPacketKind(m_PacketQueue[i], packetApduPos, BacnetPDU.Error, service, invokeId);
                                    if (!packetKind) {

                                        packetKind = Functions.CheckReceivedPacketKind(m_PacketQueue[i], packetApduPos, BacnetPDU.Abort, service, invokeId);
                                    }
                                    if (!packetKind) {
                                        packetKind = Functions.CheckReceivedPacketKind(m_PacketQueue[i], packetApduPos, BacnetPDU.Reject, service, invokeId);
                                    }
                                }
                                if ((BacnetPDU)type == BacnetPDU.SegmentACK) {
                                    /* an abort has to pass the filter too */
                                    packetKind = Functions.CheckReceivedPacketKind(m_PacketQueue[i], packetApduPos, BacnetPDU.Abort, service, invokeId);
                                }
                            }
                            if (packetKind) {
                                packet = m_PacketQueue[i];
                                m_PacketQueue.Remove(packet);
                                return packet.Length;
                            }
                        }
                    }
                }
                }
                Thread.Sleep(10);
            }
            return 0;
        }

        #endregion

        #region " Local Packet Handling "
        /// <summary>
        /// Exceptions from the physical layer become 0 bytes sent; the callers in this class ignore
        /// the count.
        /// </summary>
        private int SendPacket(byte[] Buffer, int Length, BacnetNetworkAddress bacnetAddress) {
            int bytes = 0;
            try {
                bytes = m_PhysicalLayer.SendTo(Buffer, 0, Length, bacnetAddress);
            }
            catch {

            }
            return bytes;
        }

        /// <summary>
        /// A failed read returns 0, which the receive thread treats as no frame.
        /// </summary>
        private int RecvPacket(byte[] Buffer, int Offset, int MaxLength) {
            int iBytes = 0;
            try {
                iBytes = m_PhysicalLayer.ReceiveFrom(Buffer, 0, MaxLength);
                return iBytes;
            }
            catch (Exception) {
            }
            return 0;
        }
        #endregion
    }
}
