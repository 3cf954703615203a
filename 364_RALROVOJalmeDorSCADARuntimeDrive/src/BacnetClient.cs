using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Implements the BAC-NET communication with the remote devices.
    /// </summary>
    public class BacnetClient
    {
        #region -- Object Properties --
        /// <summary>
        /// Selects a read access when building a property access packet.
        /// </summary>
        public const bool BcnRead = false;
        /// <summary>
        /// Selects a write access when building a property access packet.
        /// </summary>
        public const bool BcnWrite = true;
        /// <summary>
        /// Opening Tag for APDU segment and Tag 0
        /// </summary>
        public const byte BcnPDOpeningTag0 = 0x0e;
        /// <summary>
        /// Closing Tag for APDU segment and tag 0
        /// </summary>
        public const byte BcnPDClosingTag0 = 0x0f;
        /// <summary>
        /// Opening tag for APDU segment and tag 1
        /// </summary>
        public const byte BcnPDOpeningTag1 = 0x1e;
        /// <summary>
        /// Closing Tag for APDU segment and tag 1
        /// </summary>
        public const byte BcnPDClosingTag1 = 0x1f;
        /// <summary>
        /// Opening tag for APDU segment and tag 2
        /// </summary>
        public const byte BcnPDOpeningTag2 = 0x2e;
        /// <summary>
        /// Closing Tag for APDU segment and tag 2
        /// </summary>
        public const byte BcnPDClosingTag2 = 0x2f;
        /// <summary>
        /// Opening tag for APDU segment and tag 3
        /// </summary>
        public const byte BcnPDOpeningTag3 = 0x3e;
        /// <summary>
        /// Closing Tag for APDU segment and tag 3
        /// </summary>
        public const byte BcnPDClosingTag3 = 0x3f;
        /// <summary>
        /// Opening Tag for APDU segment and Tag 4
        /// </summary>
        public const byte BcnPDOpeningTag4 = 0x4e;
        /// <summary>
        /// Closing Tag for APDU segment and tag 4
        /// </summary>
        public const byte BcnPDClosingTag4 = 0x4f;
        /// <summary>
        /// Opening tag for APDU segment and tag 5
        /// </summary>
        public const byte BcnPDOpeningTag5 = 0x5e;
        /// <summary>
        /// Closing Tag for APDU segment and tag 5
        /// </summary>
        public const byte BcnPDClosingTag5 = 0x5f;
        /// <summary>
        /// Opening tag for APDU segment and tag 6
        /// </summary>
        public const byte BcnPDOpeningTag6 = 0x6e;
        /// <summary>
        /// Closing Tag for APDU segment and tag 6
        /// </summary>
        public const byte BcnPDClosingTag6 = 0x6f;
        /// <summary>
        /// Packet sent to the device for read or write.
        /// </summary>
        private byte[] m_Packet = null;
        /// <summary>
        /// Maximum packet live time. after this time packet will be removed from receive buffer.
        /// </summary>
        public TimeSpan MaxPacketLiveTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Unique Identifier for every new request.
        /// </summary>
        private byte m_InvokeId;
        /// <summary>
        /// Maximum APDU size accepted by the network
        /// </summary>
        private BacnetSegmentationMaxSize m_MaxApduReceived;
        /// <summary>
        /// Current object to be searched inside a device. Only used for devices that don't have the ObjectList
        /// property. E.g.: Metasys.
        /// </summary>
        public BacnetObject[] ObjectArray =
            { 
			BacnetObject.AnalogIn,
			BacnetObject.AnalogOut,
			BacnetObject.AnalogVal,
			BacnetObject.BinaryIn,
			BacnetObject.BinaryOut,
			BacnetObject.BinaryVal,
			BacnetObject.Calendar,
			BacnetObject.Command,
			BacnetObject.Device,
			BacnetObject.EventEnrollment,
			BacnetObject.File,
			BacnetObject.Group,
			BacnetObject.Loop,
			BacnetObject.MultistateInput,
			BacnetObject.MultistateOutput,
			BacnetObject.NotificationClass,
			BacnetObject.Program,
			BacnetObject.Schedule,
			BacnetObject.MultistateValue,
			BacnetObject.Acumulator,
			BacnetObject.SiemensHiearchy,
			BacnetObject.SiemensBlock,
			BacnetObject.SiemensDuration,
			BacnetObject.SiemensDateTime,
			BacnetObject.SiemensUserProfile
        };
        /// <summary>
        /// Last operation status completed via Read() or Write().
        /// </summary>
        private BacnetLastOperStatus m_LastStatus = BacnetLastOperStatus.Ok;
        /// <summary>
        /// Error class description if failed
        /// </summary>
        private BacnetErrorClass m_ErrorClass;
        /// <summary>
        /// Error code description if failed
        /// </summary>
        private BacnetErrorCode m_ErrorCode;
        /// <summary>
        /// Reason why the packet sent to the remote device was rejected.
        /// </summary>
        private BacnetRejectionReason m_RejectionReason;
        /// <summary>
        /// Reason why the remote device would not or could not finish processing.
        /// </summary>
        private BacnetAbortReason m_AbortReason;
        /// <summary>
        /// The Object Identifier that generated the last failure.
        /// </summary>
        private int m_FailedObjectId;
        /// <summary>
        /// The Property Identifier that generated the last failure.
        /// </summary>
        private int m_FailedPropertyId;
        /// <summary>
        /// Network layer object used for sending BacNet packets.
        /// </summary>
        private IBacnetNetworkLayer m_NetworkLayer = null;
        /// <summary>
        /// COV Notify event handler.
        /// </summary>
        private BacnetCOVNotify m_COVNotify;

        /// <summary>
        /// Write to log event handler
        /// </summary>
        private BacnetWriteToLog m_WriteToLog;

        /// <summary>
        /// Receive packet thread.
        /// </summary>
        private Thread m_ReceiveThread;
        /// <summary>
        /// Receive thread condition
        /// </summary>
        private bool m_Running = false;
        /// <summary>
        /// Bacnet packet to write
        /// </summary>
        private byte[] m_PacketWrite = new byte[65536];
        /// <summary>
        /// Number of retries if failed.
        /// </summary>
        private int m_RetryCount = 1;

        private List<BacnetPacket> m_AsyncReceivedPackets = new List<BacnetPacket>();
        private List<BacnetPacket> m_InternalQueue = new List<BacnetPacket>();
        private BacnetDevice m_DummyDevice = new BacnetDevice(null);
        private object m_ReceiveLock = new object();
        #endregion

        #region -- Constructor/Destructor --
        /// <summary>
        /// Class constructor.
        /// </summary>
        public BacnetClient()
        {
            //allocates packet to received read responses
            m_PacketWrite = new byte[65536];
        }

        /// <summary>
        /// Class destructor
        /// </summary>
        ~BacnetClient()
        {
            StopReceiveThread();
        }

        #endregion

        #region -- Public Properties --

        /// <summary>
        /// Number of retries if failed.
        /// </summary>
        public int RetryCount
        {
            get { return m_RetryCount; }
            set { m_RetryCount = value; }
        }

        /// <summary>
        /// Maximum APDU size accepted by the network
        /// </summary>
        public BacnetSegmentationMaxSize MaxApduReceived
        {
            get { return m_MaxApduReceived; }
            set { m_MaxApduReceived = value; }
        }

        /// <summary>
        /// Last operation status completed via Read() or Write().
        /// </summary>
        public BacnetLastOperStatus LastStatus
        {
            get { return m_LastStatus; }
        }

        /// <summary>
        /// Error class description if failed
        /// </summary>
        public BacnetErrorClass ErrorClass
        {
            get { return m_ErrorClass; }
        }

        /// <summary>
        /// Error code description if failed
        /// </summary>
        public BacnetErrorCode ErrorCode
        {
            get { return m_ErrorCode; }
        }

        /// <summary>
        /// Reason why the packet sent to the remote device was rejected.
        /// </summary>
        public BacnetRejectionReason RejectionReason
        {
            get { return m_RejectionReason; }
        }

        /// <summary>
        /// Reason why the remote device would not or could not finish processing.
        /// </summary>
        public BacnetAbortReason AbortReason
        {
            get { return m_AbortReason; }
        }

        /// <summary>
        /// The Object Identifier that generated the last failure.
        /// </summary>
        public int FailedObjectId
        {
            get { return m_FailedObjectId; }
        }

        /// <summary>
        /// Network layer object used for sending BacNet packets. Setting it restarts the receive thread.
        /// </summary>
        public IBacnetNetworkLayer NetworkLayer
        {
            get { return m_NetworkLayer; }
            set
            {
                StopReceiveThread();
                m_NetworkLayer = value;
                if (m_NetworkLayer != null)
                {
                    StartReceiveThread();
                }
            }
        }

        #endregion

        #region -- Receive Thread methods --

        /// <summary>
        /// Starts receive thread
        /// </summary>
        public bool StartReceiveThread()
        {
            m_Running = true;
            m_ReceiveThread = new Thread ( new ThreadStart (ReceiveThreadExecute));
            m_ReceiveThread.Name = "BacnetClass";
            m_ReceiveThread.Start();
            return true;
        }
        /// <summary>
        /// Stops receive thread
        /// </summary>
        public bool StopReceiveThread()
        {
            m_Running = false;
            if (m_ReceiveThread != null)
            {
                m_ReceiveThread.Join();
            }
            return true;
        }

        /// <summary>
        /// Process internal packet queue
        /// </summary>
        /// <param name="maxPackets">Max packets to process</param>
        public void ProcessInternalQueue(int maxPackets)
        {
            while (maxPackets-- > 0 && m_InternalQueue.Count > 0)
            {
                BacnetPacket packetToProcess = m_InternalQueue[0];
                //Parse internal queue packet
                ParseAnswer(packetToProcess.Packet, packetToProcess.Packet.Length, 0, packetToProcess.Sender, out byte[] _, out int _);
                m_InternalQueue.Remove(m_InternalQueue[0]);//Remove first packet
            }
        }
        /// <summary>
        /// Receive thread execution
        /// </summary>
        public void ReceiveThreadExecute()
        {
            byte[] value;
            int valueLength;

            byte[] myRxBuffer = new byte [65536];
            while ( m_Running )
            {
                // Executes the receive method
                // Post: out if number of read bytes, if equal to 0 call again
                BacnetNetworkAddress NetworkAddress;
                int received = 0;
                received = m_NetworkLayer.ReceiveApduResponse ( myRxBuffer, myRxBuffer.Length, out NetworkAddress );



                if (received >= 3)
                {
                    bool isCovNot = Functions.CheckReceivedPacketKind ( myRxBuffer, BacnetPDU.UnConfServiceReq,
                        BacnetUnConfService.COVNotification, 0 );
                    if (!isCovNot)
                        isCovNot = Functions.CheckReceivedPacketKind (myRxBuffer, BacnetPDU.ConfServiceReq,
                            (BacnetConfService) BacnetConfService.ConfCOVNotify, 0);
                    if (isCovNot)
                    {
                        try
                        {
                            ParseAnswer (myRxBuffer, received, 0, NetworkAddress, out value, out valueLength);
                        }
                        catch (IndexOutOfRangeException ex)
                        {
                            WriteMessageToLog("COV notification: " + ex.Message);
                        }
                        catch (ArgumentException ex)
                        {
                            WriteMessageToLog("COV notification: " + ex.Message);
                        }
                    }
                    else
                    {
                        byte[] tmpBuffer = new byte[received];
                        Array.Copy(myRxBuffer, tmpBuffer, received);
                        BacnetPacket packet = new BacnetPacket(DateTime.Now, NetworkAddress, tmpBuffer);
                        lock (m_ReceiveLock) m_AsyncReceivedPackets.Add(packet);
                    }
                }
                try
                {
                    //Check timeout packet removal
                    lock (m_ReceiveLock)
                    for (int i = 0; i < m_AsyncReceivedPackets.Count; i++)
                    {
                        BacnetPacket packet = m_AsyncReceivedPackets[i];
                        if (DateTime.Now - packet.TimeStamp > MaxPacketLiveTime)
                        {
                            m_AsyncReceivedPackets.Remove(packet);
                        }
                    }
                }
                catch
                {
                }
                Thread.Sleep(10);

            }
            lock (m_ReceiveLock) m_AsyncReceivedPackets.Clear();
        }

        /// <summary>
        /// Received Packet.
        /// </summary>
        /// <param name="packet">Buffer to hold in the received data.</param>
        /// <param name="type">PDU Type to wait for.</param>
        /// <param name="service">Service used to define what type of packet is waited for.</param>
        /// <param name="invokeId">Invoke Id to check if it was sent for this device.</param>
        /// <returns>Number of bytes received or 0 if  none.</returns>
        private int ReceivePacket(ref byte[] packet, ref BacnetNetworkAddress sender, BacnetPDU type, object service, byte invokeId)
        {
            int bytesReceived = 0;
            lock (m_ReceiveLock)
            for (int i = 0; i < m_AsyncReceivedPackets.Count; i++)
            {
                BacnetPacket recPacket = m_AsyncReceivedPackets[i];

                bool dataAvailable = Functions.CheckReceivedPacketKind (recPacket.Packet, type, service, invokeId);

                if (!dataAvailable)
                {
                    if (type == BacnetPDU.ComplexACK || type == BacnetPDU.SimpleAck)
                    {
                        dataAvailable = Functions.CheckReceivedPacketKind (recPacket.Packet, BacnetPDU.Error, null, invokeId);
                        if (!dataAvailable)
                            dataAvailable = Functions.CheckReceivedPacketKind(recPacket.Packet, BacnetPDU.Reject, null, invokeId);
                        if (!dataAvailable)
                            dataAvailable = Functions.CheckReceivedPacketKind(recPacket.Packet, BacnetPDU.Abort, null, invokeId);
                    }
                }

                if (dataAvailable)
                {
                    packet = recPacket.Packet;
                    sender = recPacket.Sender;
                    bytesReceived = packet.Length;
                    break;
                }
            }
            return bytesReceived;
        }

        /// <summary>
        /// Received Packet.
        /// </summary>
        /// <param name="packet">Buffer to hold in the received data.</param>
        /// <param name="type">PDU Type to wait for.</param>
        /// <param name="service">Service used to define what type of packet is waited for.</param>
        /// <param name="invokeId">Invoke Id to check if it was sent for this device.</param>
        /// <returns>Number of bytes received or 0 if  none.</returns>
        private int ReceivePacket(ref byte[] packet, BacnetPDU type, object service, byte invokeId)
        {
            BacnetNetworkAddress sender = null;
            TimeSpan timeout = TimeSpan.FromMilliseconds(10000);
            //Receive timeout must be in ms, 
            int numTries = (int) (timeout.TotalMilliseconds / 50);
            while (numTries-- >0)
            {
                int res = ReceivePacket(ref packet, ref sender, type, service, invokeId);
                if (res > 0)
                {
                    return res;
                }
                Thread.Sleep(50);
            }
            return 0;
        }

        /// <summary>
        /// Removes packet from queue, if exists.
        /// </summary>
        /// <param name="packet"></param>
        private void MarkPacketAsProcessed(ref byte[] packet)
        {
            lock (m_ReceiveLock)
            for (int i = 0; i < m_AsyncReceivedPackets.Count; i++)
            {
                BacnetPacket recPacket = m_AsyncReceivedPackets[i];
                if (recPacket.Packet == packet)
                {
                    m_AsyncReceivedPackets.Remove(recPacket);
                    return;
                }
            }
        }

        #endregion

        #region -- BACnet to Host conversions --

        /// <summary>
        /// Gets the value length based on the value position inside the packet one time decoded. It is necessary to
        /// count the jump over the values.
        /// </summary>
        /// <remarks>
        /// Receives the packet and its length and returns the length of one item. A value will return in this case, 1
        /// Consider the complex values as one item.
        /// Received: 0-subvalue, 2-Value, 3-Value, 8 Value, 2-value, 7-Value
        /// In this case the actual length of the value is 6 until the complex value is over when the tag 15
        /// appears again. A resume of 8, eight.
        /// </remarks>
        /// <param name="Packet">Byte[] with the Packet.</param>
        /// <param name="ValuePos">Value position with the Packet Byte[] inside the method.</param>
        /// <returns>Length of the value.</returns>
        private int GetValueLength(byte[] Packet, int ValuePos)
        {
            int valueLength = 1;

            bool isOpeningTag = Packet[ValuePos] == BcnPDOpeningTag1 || Packet[ValuePos] == BcnPDOpeningTag2 ||
                                Packet[ValuePos] == BcnPDOpeningTag3 || Packet[ValuePos] == BcnPDOpeningTag4 ||
                                Packet[ValuePos] == BcnPDOpeningTag5;
            if (!isOpeningTag)
            {
                switch ((BacnetValueType)(Packet[ValuePos] & 0xf8))
                {
                    case BacnetValueType.Null:
                        valueLength = 1;
                        break;

                    case BacnetValueType.BooleanApl:
                        valueLength = 1;
                        break;

                    case BacnetValueType.BooleanContext:
                        valueLength = 2;
                        break;

                    case BacnetValueType.UINT:
                    case BacnetValueType.SINT:
                        int valueByteLength = Packet[ValuePos] & 0x07;
                        valueLength = 1 + valueByteLength;
                        break;

                    case BacnetValueType.Real:
                        valueLength = 5;//4+1;
                        break;

                    case BacnetValueType.CharString:
                        int strLen = 0;
                        int offset = 1;
                        //Special case: Length >4
                        int lengthT5 = Packet[ValuePos] & 0x07;
                        switch (lengthT5)
                        {
                            case 0://For some reason some UTF devices send string with 0 length to indicate EMPTY STRING
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                                strLen = lengthT5 - 1;
                                offset = 1;
                                break;
                            case 5:
                                if (Packet[ValuePos+1] == 254)
                                {
                                    strLen = Packet[ValuePos + 2] << 8 | (Packet[ValuePos + 3] - 1);
                                    offset = 4;
                                }
                                else
                                {
                                    strLen = Packet[ValuePos + 1] - 1;
                                    offset = 2;
                                }
                                break;
                        }
                        valueLength = 1 + strLen + offset;

                        break;

                    case BacnetValueType.Enumerated:
                        int valueByteEnumLength = Packet[ValuePos] & 0x07;
                        valueLength = valueByteEnumLength + 1;
                        break;

                    case BacnetValueType.Date:
                        valueLength = 5;
                        break;

                    case BacnetValueType.Time:
                        valueLength = 5;
                        break;

                    case BacnetValueType.ObjId:
                        valueLength = 5;
                        break;

                    default:
                        valueLength = (Packet[ValuePos] & 0x07);
                        if (valueLength == 5)
                            valueLength = 0x01 + Packet[ValuePos + 1];
                        valueLength++;
                        break;
                }
            }
            else
            {
                //Opening tag: count until its closing tag
                int tagPos = ValuePos;
                while (Packet[ValuePos] != (Packet[tagPos] | 0x01))
                {
                    ValuePos++;
                    valueLength++;
                }
            }
            return valueLength;
        }

        #endregion

        #region -- Host to BACnet conversions --

        /// <summary>
        /// Adds the value to the buffer and returns the of position + 1 for the next value based on the
        /// value offset param + value length + numbers of tags if it is applicable.
        /// </summary>
        /// <param name="packet">Buffer with the network layer data.</param>
        /// <param name="offset">Offset to initialize the insertion into the data buffer.</param>
        /// <param name="valueType">Value type to be inserted.</param>
        /// <param name="minimalLength">Value length.</param>
        /// <param name="value">Value to be inserted.</param>
        /// <returns>Offset after inserting the value.</returns>
        public int EncodeValue(byte[] packet, int offset, BacnetValueType valueType, int minimalLength, object value)
        {
            int length = 0; int n;
            switch (valueType)
            {
                case (BacnetValueType.Null):
                    packet[offset] = (byte)(0x00);
                    length = 0;
                    break;

                case (BacnetValueType.BooleanApl):
                    bool tmpBoolean = false;
                    if (value.GetType() == typeof(bool))
                    {
                        tmpBoolean = (bool)value;
                    }
                    else if (value.GetType() == typeof(int))
                    {
                        tmpBoolean = ((int)value == 0) ? false : true;
                    }
                    else if (value.GetType() == typeof(long))
                    {
                        tmpBoolean = ((long)value == 0) ? false : true;
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }

                    if (tmpBoolean == true)
                    {
                        packet[offset] = (byte)(((byte)BacnetValueType.BooleanApl) | 0x01);
                        length = 0;
                    }
                    else
                    {
                        packet[offset] = (byte)(((byte)BacnetValueType.BooleanApl) | 0x00);
                        length = 0;
                    }
                    break;

                case (BacnetValueType.BooleanContext):
                    //Set it as a context tag, then fallback to boolean which is the same as usual..
                    bool valueBool = false;
                    if (value.GetType() == typeof(bool))
                    {
                        valueBool = (bool)value;
                    }
                    else if (value.GetType() == typeof(int))
                    {
                        valueBool = ((int)value == 0) ? false : true;
                    }
                    else if (value.GetType() == typeof(long))
                    {
                        valueBool = ((long)value == 0) ? false : true;
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }

                    packet[offset] = 0x29;
                    packet[offset + 1] = (byte)(valueBool ? 1 : 0);
                    length = 1;
                    break;

                case (BacnetValueType.Real):
                    float valueReal = 0;
                    if (value.GetType() == typeof(double))
                    {
                        valueReal = (float)((double)value);
                    }
                    else if (value.GetType() == typeof(float))
                    {
                        valueReal = (float)value;
                    }
                    else if (value.GetType() == typeof(int))
                    {
                        valueReal = (int)value;
                    }
                    else if (value.GetType() == typeof(long))
                    {
                        valueReal = (long)value;
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }
                    byte[] convArray = BitConverter.GetBytes(valueReal);
                    packet[offset] = (byte)((byte)valueType | 0x04);
                    if (BitConverter.IsLittleEndian)
                    {
                        packet[offset + 1] = convArray[3];
                        packet[offset + 2] = convArray[2];
                        packet[offset + 3] = convArray[1];
                        packet[offset + 4] = convArray[0];
                    }
                    else
                    {
                        packet[offset + 1] = convArray[0];
                        packet[offset + 2] = convArray[1];
                        packet[offset + 3] = convArray[2];
                        packet[offset + 4] = convArray[3];
                    }
                    length = 4;
                    break;

                case (BacnetValueType.CharString):
                    string valueChar = "";
                    if (value.GetType() == typeof(string))
                    {
                        valueChar = (string)value;
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }

                    int origOff = offset;
                    int strLen = valueChar.Length + 1;
                    if (strLen <= 4)
                        packet[offset++] = (byte)(0x70 | strLen);
                    else if (strLen < 254)
                    {
                        packet[offset++] = (byte)0x75;
                        packet[offset++] = (byte)strLen;
                    }
                    else 
                    {
                        packet[offset++] = 0x75;
                        packet[offset++] = 254;
                        packet[offset++] = (byte)(strLen >> 8);
                        packet[offset++] = (byte)(strLen & 0xff);
                    }

                    packet[offset++] = (byte)(0x05); // ISO-8859-1 encoded.

                    for (n = 0; n < valueChar.Length; n++)
                    {
                        packet[offset++] = (byte)valueChar[n];
                    }
                    length = offset - origOff - 1;//Don't count 1st byte: tag.
                    offset = origOff;
                    break;

                case (BacnetValueType.BitString):
                    long longValue = 0;
                    long bitString = 0;
                    if (value.GetType() == typeof(int))
                    {
                        longValue = (int)value;
                    }
                    else if (value.GetType() == typeof(long))
                    {
                        longValue = (long)value;
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }

                    //Organize the 48bits of bitstring
                    for (n = 0; n < 48; n++)
                    {
                        bitString = (bitString << 1) | ((longValue >> (n) & 0x01));
                    }
                    bitString <<= 16;
                    int used_bit_flag = 16;

                    /* skip bits set to 0 */
                    for (; (bitString & ((long)1 << used_bit_flag)) == 0 && used_bit_flag < 64; used_bit_flag++) ;
                    used_bit_flag = 64 - used_bit_flag;
                    var len = Math.Ceiling((double)(used_bit_flag) / 8);

                    packet[offset] = (byte)(0x80 | (byte)((int)(len + 1)));	// Put len
                    packet[offset + 1] = (byte)(((int)len * 8) - used_bit_flag);	// Put unused bits
                    for (int i = 0; i < len; i++)
                    {
                        packet[offset + 2 + i] = (byte)(bitString >> (56 - (8 * i)));
                    }
                    length = (int)len + 1;
                    break;

                case (BacnetValueType.Date):
                    DateTime Date = new DateTime();
                    if (value.GetType() == typeof(DateTime))
                    {
                        Date = (DateTime)value;
                    }
                    else if (value.GetType() == typeof(int))
                    {
                        TimeSpan timespan = TimeSpan.FromDays((int)value);
                        DateTime oldtime = new DateTime(1970, 1, 1);
                        Date = oldtime + timespan;
                    }
                    else if (value.GetType() == typeof(long))
                    {
                        TimeSpan timespan = TimeSpan.FromDays((long)value);
                        DateTime oldtime = new DateTime(1970, 1, 1);
                        Date = oldtime + timespan;
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }

                    length = 4;
                    packet[offset] = 0xA4;
                    packet[offset + 1] = (byte)(Date.Year - 1900);
                    packet[offset + 2] = (byte)Date.Month;
                    packet[offset + 3] = (byte)Date.Day;
                    packet[offset + 4] = (byte)((Date.DayOfWeek == DayOfWeek.Sunday) ? (DayOfWeek)7 : Date.DayOfWeek);
                    break;

                case (BacnetValueType.Time):
                    DateTime Time = DateTime.Now;
                    if (value.GetType() == typeof(DateTime))
                    {
                        Time = (DateTime)value;
                    }
                    else if (value.GetType() == typeof(TimeSpan))
                    {
                        TimeSpan timespan = (TimeSpan)value;
                        DateTime oldtime = new DateTime(1970, 1, 1);
                        Time = oldtime + timespan;
                    }
                    else if (value.GetType() == typeof(int))
                    {
                        TimeSpan timespan = TimeSpan.FromSeconds((int)value);
                        DateTime oldtime = new DateTime(1970, 1, 1);
                        Time = oldtime + timespan;
                    }
                    else if (value.GetType() == typeof(long))
                    {
                        TimeSpan timespan = TimeSpan.FromSeconds((long)value);
                        DateTime oldtime = new DateTime(1970, 1, 1);
                        Time = oldtime + timespan;
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }

                    length = 4;
                    packet[offset] = 0xb4;
                    packet[offset + 1] = (byte)Time.Hour;
                    packet[offset + 2] = (byte)Time.Minute;
                    packet[offset + 3] = (byte)Time.Second;
                    packet[offset + 4] = 0x00;
                    break;

                case (BacnetValueType.Double):
                    break;

                default:
                    //Convert the "value" to an Int32
                    int tmpInt = 0;
                    if (value.GetType() == typeof(System.Byte))
                    {
                        tmpInt = (Byte)value;
                    }
                    else if (value.GetType() == typeof(int))
                    {
                        tmpInt = (int)value;
                    }
                    else if (value.GetType() == typeof(bool))
                    {
                        tmpInt = ((bool)value) ? 1 : 0;
                    }
                    else if (value.GetType() == typeof(Boolean))
                    {
                        tmpInt = (bool)value ? 1 : 0;
                    }
                    else if (value.GetType() == typeof(long))
                    {
                        tmpInt = (int)(long)value;
                    }
                    else if (value.GetType() == typeof(TimeSpan))
                    {
                        tmpInt = (int)((TimeSpan)value).TotalSeconds;
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }

                    BacnetValueType baseValueType = valueType & (BacnetValueType)0xF8;
                    if (tmpInt != 0 || baseValueType == BacnetValueType.Enumerated || minimalLength > 0)
                    {
                        byte[] convInt = new byte[5];
                        convInt[0] = (byte)((tmpInt >> 24) & 0xFF);
                        convInt[1] = (byte)((tmpInt >> 16) & 0xFF);
                        convInt[2] = (byte)((tmpInt >> 8) & 0xFF);
                        convInt[3] = (byte)(tmpInt & 0xFF);

                        int x = 0;
                        while (x < 4 && convInt[x++] == 0) ; x--;
                        if (4 - x < minimalLength)
                            x = 4 - minimalLength;

                        for (int y = 0; y < 4 - x; y++)
                        {
                            packet[offset + 1 + y] = convInt[x + y];
                        }
                        length = (4 - x);
                        packet[offset] = (byte)((byte)(int)valueType | length);
                    }
                    else
                    {
                        length = 0;
                        packet[offset] = 0x00;
                    }



                    
                    break;
            }
            return offset + length + 1;
        }

        /// <summary>
        /// Adds the value as context tag to the buffer and returns the of position + 1 for the next value based
        /// on the value offset param + value length + numbers of tags if it is applicable.
        /// </summary>
        /// <param name="packet">Buffer with the network layer data.</param>
        /// <param name="offset">Offset to initialize the insertion into the data buffer.</param>
        /// <param name="valueType">Value type to be inserted.</param>
        /// <param name="contextTag">Tag to be set next the bit type (3 bits).</param>
        /// <param name="minimalLength">Value length.</param>
        /// <param name="value">Value to be inserted.</param>
        /// <returns>Offset after inserting the value.</returns>
        public int EncodeValueAsContextTag(byte[] packet, int offset, BacnetValueType valueType, byte contextTag, int minimalLength, object value)
        {
            int newOffset= EncodeValue(packet, offset, valueType, minimalLength, value);
            packet[offset] = (byte)((packet[offset] & 0x0f) | (contextTag << 4) | 0x08);
            return newOffset;
        }

        #endregion

        #region -- BacnetClient EventHandlers --

        /// <summary>
        /// Occured a COV event
        /// </summary>
        public event BacnetCOVNotify OnCOVNotify
        {
            [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_COVNotify += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_COVNotify -= value;
            }
        }


        /// <summary>
        /// Write Message to Log
        /// </summary>
        public event BacnetWriteToLog WriteToLog
        {
            [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_WriteToLog += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_WriteToLog -= value;
            }
        }

		/// <summary>
		/// Writes message to the log object.
		/// </summary>
	    private void WriteMessageToLog(string message)
	    {
	        if (m_WriteToLog != null)
	        {
	            m_WriteToLog(this, message);
	        }
	    }
        #endregion
        #region -- APDU Communication Methods --

        /// <summary>
        /// Builds the common APDU header for start the communication with the remote device.
        /// </summary>
        /// <param name="packet">Packet byte[] to receive the header.</param>
        /// <param name="offset">Begin offset when inserting the header.</param>
        /// <param name="invokeId">Unique invoke Id for the packet.</param>
        /// <returns>Returns the offset where the message should continue.</returns>
        int BuildAPDUCommon(byte[] Packet, int Offset, byte InvokeId)
        {
            Packet[Offset + 0] = 0x00;                      //Start APDU by sending type and flags (Confirmed message)
            Packet[Offset + 0] |= 0x02;                     //Indicate can receive segments in response
            Packet[Offset + 1] = (byte)m_MaxApduReceived;//Set maximum response from device.
            Packet[Offset + 2] = InvokeId;                  //Specify Invoke ID
            //Header is 3 octets long, so we indicate the position to continue
            Offset += 3;

            return Offset;
        }

        /// <summary>
        /// Builds the APDU confirmed request service packet.
        /// </summary>
        /// <param name="Packet">Buffer used to send the packet.</param>
        /// <param name="offset">Position to start writing the packet inside the buffer.</param>
        /// <param name="invokeId">Unique packet identifier</param>
        /// <param name="bcnAddr">Bacnet Object and Property Identifier.</param>
        /// <param name="write">If this option is true property will be set in the buffer in case of a write command.</param>
        /// <returns>Position for the next data to be sent.</returns>
        int BuildAPDUPropertyAccess(byte[] packet, int offset, byte invokeId, BacnetFullAddress bcnAddr, bool write)
        {
            offset = BuildAPDUCommon(packet, offset, invokeId);
            packet[offset++] = (byte)(write ? 0x0f : 0x0c); // confirmed service choice
            offset = EncodeValueAsContextTag(packet, offset, BacnetValueType.UINT, 0, 4, bcnAddr.ObjectId);
            offset = EncodeValueAsContextTag(packet, offset, BacnetValueType.UINT, 1, 1, (int)bcnAddr.PropertyId);
            if (bcnAddr.ArrayIndex != -1)
            {
                offset = EncodeValueAsContextTag(packet, offset, BacnetValueType.UINT, 2, 1, bcnAddr.ArrayIndex);
            }
            return offset;
        }

        /// <summary>
        /// Builds the APDU confirmed request service packet asking for multiple object properties.
        /// </summary>
        /// <param name="packet">Buffer used to send the packet.</param>
        /// <param name="offset">Position to start writing the packet inside the buffer.</param>
        /// <param name="invokeId">Unique packet identifier</param>
        /// <param name="bacnetAddresses">The desired properties to be obtained.</param>
        /// <param name="addressOffset">The offset within the properties selection.</param>
        /// <param name="addressCount">The amount of addresses that are going to be requested.</param>
        /// <param name="write">Determines if needs to write the multiple object property.</param>
        /// <returns>Position for the next data to be sent.</returns>
        int BuildAPDUPropertyMultipleAccess(byte[] packet, int offset, byte invokeId, List<BacnetFullAddress> bacnetAddresses, int addressOffset, int addressCount, bool write)
        {
            offset = BuildAPDUCommon(packet, offset, invokeId);
            packet[offset] = (byte)(write ? 0x10 : 0x0e); // confirmed service choice
            offset++;
            int i = addressOffset;
            while (i < bacnetAddresses.Count && i < addressOffset + addressCount)
            {
                offset = EncodeValueAsContextTag(packet, offset, BacnetValueType.UINT, 0, 4, bacnetAddresses[i].ObjectId);
                packet[offset++] = BcnPDOpeningTag1; // Opening tag 1
                do
                {
                    int propertyId = (int)bacnetAddresses[i].PropertyId;
                    offset = EncodeValueAsContextTag(packet, offset, BacnetValueType.UINT, 0, 1, propertyId);
                    if (bacnetAddresses[i].ArrayIndex != -1)
                    {
                        offset = EncodeValueAsContextTag(packet, offset, BacnetValueType.UINT, 1, -1, bacnetAddresses[i].ArrayIndex);
                    }
                    i++;
                }
                while (i < addressOffset + addressCount && bacnetAddresses[i-1].ObjectId == bacnetAddresses[i].ObjectId);
                packet[offset++] = BcnPDClosingTag1; //Closing tag 1
            }
            return offset;
        }

        /// <summary>
        /// Builds the APDU to Synchronize the time with the remote device.
        /// </summary>
        /// <param name="packet">Packet to send</param>
        /// <param name="offset">Position to start writing the packet inside the buffer.</param>
        /// <param name="value">Date and Time to be stored in host device.</param>
        /// <returns>Position for the next data to be sent.</returns>
        int BuildAPDUTimeSync(byte[] Packet, int Offset, DateTime Value)
        {
            Packet[Offset + 0] = 0x10;                      //Unconfirmed APDU
            Packet[Offset + 1] = 0x06;                      //This sets the UTC service for a device
            Offset = EncodeValue(Packet, Offset + 2, BacnetValueType.Date, -1, Value);
            Offset = EncodeValue(Packet, Offset, BacnetValueType.Time, -1, Value);

            return Offset;
        }

        #endregion

        #region -- APDU Response Methods --

        /// <summary>
        /// Send simple acknowledge.
        /// </summary>
        /// <param name="invokeId">InvokeId.</param>
        /// <param name="service">Service where response should be sent.</param>
        private void SendSimpleAck(BacnetNetworkAddress networkAddress, byte invokeId, BacnetConfService service)
        {
            byte[] packet = new byte[16];
            int x = 0;
            packet[x++] = (byte)((int)BacnetPDU.SimpleAck << 4);//Send simple ack
            packet[x++] = invokeId;
            packet[x++] = (byte)service;
            m_DummyDevice.NetworkAddress = networkAddress;
            m_NetworkLayer.SendApduMessage(m_DummyDevice, packet, x, BacnetNPDUPriority.Normal);
        }

        /// <summary>
        /// Sends error PDU. Besides error type information from request is requested too.
        /// </summary>
        /// <param name="invokeId">InvokeId.</param>
        /// <param name="service">Confirmed service.</param>
        /// <param name="errorClass">Class of the error.</param>
        /// <param name="errorCode">Code of the error.</param>
        private void SendErrorPDU(BacnetNetworkAddress networkAddress, byte invokeId, BacnetConfService service, BacnetErrorClass errorClass, BacnetErrorCode errorCode)
        {
            byte[] packet = new byte[16];
            int x = 0;
            packet[x++] = (byte)((int)BacnetPDU.Error << 4);//Send error PDU
            packet[x++] = invokeId;
            packet[x++] = (byte)service;
            x = EncodeValue(packet, x, BacnetValueType.Enumerated, -1, errorClass);
            x = EncodeValue(packet, x, BacnetValueType.Enumerated, -1, errorCode);
            m_DummyDevice.NetworkAddress = networkAddress;
            m_NetworkLayer.SendApduMessage(m_DummyDevice, packet, x, BacnetNPDUPriority.Normal);
        }

        /// <summary>
        /// Process Change of Value Notification called by APDU.
        /// </summary>
        /// <param name="packet">Packet byte[] with the incoming data.</param>
        /// <param name="length">Packet byte[] with incoming data length.</param>
        /// <param name="confirmed">If notification is a confirmed message.</param>
        /// <param name="sourceAddress">Source device network address, only if message is confirmed.</param>
        private bool ProcessCOVNotify(byte[] packet, int length, bool confirmed, BacnetNetworkAddress sourceAddress)
        {
            int valuePos = 0;
            valuePos += 2;
            if (confirmed == true)
            {
                valuePos += 2;
            }
            object aSubscriberID = 0;
            object aInitiatingDevID =0;
            object aMonitoredObjID = 0;
            object aTimeRemainingSec = 0;
            int addPos = valuePos;

            addPos += UpdateItem(packet, addPos, BacnetValueType.UINT, typeof(int), ref aSubscriberID);
            addPos += UpdateItem(packet, addPos, BacnetValueType.UINT, typeof(int), ref aInitiatingDevID);
            addPos += UpdateItem(packet, addPos, BacnetValueType.UINT, typeof(int), ref aMonitoredObjID);
            addPos += UpdateItem(packet, addPos, BacnetValueType.UINT, typeof(int), ref aTimeRemainingSec);

            BacnetObject tipoObj = (BacnetObject)((int)aMonitoredObjID >> 22);
            if (addPos < length && packet[addPos++] == BcnPDOpeningTag4) //Opening tag 4
            {
                ObjectProperties propertyValueList = new ObjectProperties();

                while (addPos < length && packet[addPos] != BcnPDClosingTag4)
                {
                    object aPropDesird = 0;
                    addPos += UpdateItem(packet, addPos, BacnetValueType.UINT, typeof(BacnetProperty), ref aPropDesird);
                    if (addPos < length && packet[addPos++] == BcnPDOpeningTag2) //Opening tag 2
                    {
                        try
                        {
                            object aPropValue = BuildReturnValue(packet, ref addPos, length, 2, Functions.TryGetPropertyType(tipoObj, (BacnetProperty)aPropDesird));
                            propertyValueList.Add((BacnetProperty)aPropDesird,
                                new ObjectPropertyValue(BacnetValueType.Null, aPropValue));
                        }
                        catch
                        { }
                        while (addPos < length && packet[addPos++] != BcnPDClosingTag2);   //Closing tag 2
                    }
                }
                
                bool res = false;
                //Call event before sending conf response
                if (m_COVNotify != null)
                {
                    res = m_COVNotify(this, (int)aSubscriberID, (int)aInitiatingDevID, (int)aMonitoredObjID, confirmed, (int)aTimeRemainingSec, propertyValueList);
                }
                

                if (confirmed)
                {
                    byte invokeId = packet[valuePos-2];
                    if (sourceAddress != null)
                    {
                        if (res)
                        {
                            SendSimpleAck(sourceAddress, invokeId, BacnetConfService.ConfCOVNotify);
                        }
                        else
                        {
                            SendErrorPDU(sourceAddress, invokeId, BacnetConfService.ConfCOVNotify, BacnetErrorClass.Device,
                                BacnetErrorCode.Other);
                        }
                    }
                }
                while (addPos < length && packet[addPos++] != BcnPDClosingTag4) ;  //Closing tag 4
            }
            return true;
        }

        /// <summary>
        /// Processes data sent by the server. It is always an error, abort or reject situation and the information
        /// is stored in the local properties of this object to inform the user about the failure reason.
        /// </summary>
        /// <param name="packet">Byte[] received.</param>
        /// <param name="length">Packet length.</param>
        /// <param name="Value">APDU value.</param>
        /// <param name="ValueLength">APDU value length.</param>
        /// <returns>True if the data was succefully decoded.</returns>
        bool ProcessUnconfirmedRequest(byte[] packet, int length, ref byte[] Value, ref int ValueLength)
        {
            //Header packet 2bytes:....
            int valuePos = 0;
            int i = 0;
            bool encontrado = false;
            switch ((BacnetUnConfService)packet[valuePos + 1])
            {
                case BacnetUnConfService.IAm:
                    int startPos = valuePos + 2;
                    i = 0;
                    Value = new byte[length - startPos + 2];
                    while (startPos < length)
                    {
                        Value[i++] = packet[startPos++];
                    }
                    encontrado = true;
                    ValueLength = i;
                    m_LastStatus = BacnetLastOperStatus.Ok;
                    break;
                case (BacnetUnConfService.COVNotification):
                    encontrado = ProcessCOVNotify(packet, length, false, null);
                    break;
            }
            return encontrado;
        }

        /// <summary>
        /// Gets Change of Value Notification request.
        /// </summary>
        /// <param name="packet">Packet byte[].</param>
        /// <param name="length">Packet byte[] length.</param>
        bool ProcessConfirmedRequest(byte[] packet, int length, BacnetNetworkAddress sourceAddress)
        {
            //Header packet 2bytes: ....
            int valuePos = 0;

            bool encontrado = false;

            switch ((BacnetConfService)packet[valuePos + 3])
            {
                case BacnetConfService.ConfCOVNotify:
                    encontrado = ProcessCOVNotify(packet, length, true, sourceAddress);
                    break;
            }
            return encontrado;
        }

        /// <summary>
        /// Processes data sent by the server. It is always an normal response situation and the information
        /// is stored in the local properties of this object to inform the user about the expected value.
        /// </summary>
        /// <remarks>
        /// A compiled message looks like this:
        /// 30 04 OC 03 3C C4 02 00 00 15 1F 3E 75 5 00 78 A3 D2 3F FF 3F
        /// Octets: 1-Version Type; 2-Streem; 3-\InvokeID; 4-Confirmed Service ACK; 5-Service; 6_Open Tag; etc
        /// </remarks>
        bool ProcessComplexAck(byte[] packet, int length, byte invokeId, ref byte[] Value, ref int ValueLength)
        {
            //Header packet 2bytes: 30 04(complex ack;invoke Id)
            int valuePos = 0;
            bool encontrado = false;
            int i;

            if (packet[valuePos + 1] == invokeId)
            {
                int aux_count = valuePos + 2;
                if ((packet[valuePos] & 0x08) != 0)
                {
                    aux_count += 2;
                    //Added compatibility for segmented responses. If we don't do this offset we will never be able to get
	                //each individual service by their ID, since each segment has an ACK of its own. Only longer readings
	                //will fail because of it. This causes confusion. GetData (Method revised) should also consider this.
                }
                switch ((BacnetConfService)packet[aux_count])
                {
                    case BacnetConfService.ReadProperty:
                        i = aux_count + 1;
                        //We use the same trick as with ReadPropertyCond since modifications for return length force extra offsets
                        //breaching the packet length when Read Property is sent and retuning false response.
                        while ( i < length && packet[i] != 0x3e) i += GetValueLength(packet, i);
                        //This additional offset is required since while loop will break until the offset of 0x3e opening tag. The
                        //main goal is to get the length of each individual tag as long as there's a contextual one of openning tag
                        //of property andd access request.
                        if ( packet[i] == 0x3e )
                        {
                            i++;
                            int valueLength = 0;
                            Value = new byte[length - i + 20];
                            while (i < length - 1)
                            {
                                Value[valueLength++] = packet[i++];
                            }

                            encontrado = true;
                            ValueLength = valueLength;
                            m_LastStatus = BacnetLastOperStatus.Ok;
                        }
                        break;
                    case BacnetConfService.ReadPropertyMultiple:                        
                        i = aux_count + 1;
                        int value_Length = 0;
                        Value = new byte[length - i + 20];
                        while (i < length - 1)
                        {
                            Value[value_Length++] = packet[i++];
                        }
                        encontrado = true;
                        ValueLength = value_Length;
                        m_LastStatus = BacnetLastOperStatus.Ok;
                        break;

                    case BacnetConfService.GetEventInformation:
                        i = aux_count + 1;
                        int eventValueLength = 0;
                        Value = new byte[length - i + 20];
                        while (i < length - 1)
                        {
                            Value[eventValueLength++] = packet[i++];
                        }
                        encontrado = true;
                        ValueLength = eventValueLength;
                        m_LastStatus = BacnetLastOperStatus.Ok;
                        break;
                }
            }
            else
            {
                m_LastStatus = BacnetLastOperStatus.InvalidInvokeId;
            }
            return encontrado;
        }

        /// <summary>
        /// Process received network packet, and interprets it depending on the PDU type
        /// sent by the remote device.
        /// </summary>
        /// <param name="packet">Packet byte[] sent by the remote device.</param>
        /// <param name="length">Length of the received Packet.</param>
        /// <param name="invokeId">Current invoked ID.</param>
        /// <returns>True if is possible to read the packet.</returns>
        bool ParseAnswer(byte[] packet, int length, byte invokeId, BacnetNetworkAddress sourceAddress,
            out byte[] Value, out int ValueLength)
        {
            bool found = false;
            int valuePos = 0;
            Value = new byte[1];
            ValueLength = 0;
            switch ((BacnetPDU)(packet[valuePos + 0] >> 4))
            {
                case BacnetPDU.UnConfServiceReq:
                    found = ProcessUnconfirmedRequest(packet, length, ref Value, ref ValueLength);
                    break;

                case BacnetPDU.ConfServiceReq:
                    found = ProcessConfirmedRequest(packet, length, sourceAddress);
                    break;
                case BacnetPDU.SimpleAck:
                    if (packet[valuePos + 1] == invokeId)
                    {
                        found = true;
                        m_LastStatus = BacnetLastOperStatus.Ok;
                    }
                    break;
                case BacnetPDU.ComplexACK:
                    found = ProcessComplexAck(packet, length, invokeId, ref Value, ref ValueLength);
                    break;
                case BacnetPDU.Error:
                    if (packet[valuePos + 1] == invokeId)
                    {
                        m_LastStatus = BacnetLastOperStatus.Error;
                        object errClass = null;
                        object errCode = null;
                        valuePos += 3;
                        valuePos += UpdateItem(packet, valuePos, typeof(int), ref errClass);
                        valuePos += UpdateItem(packet, valuePos, typeof(int), ref errCode);
                        m_ErrorClass = (BacnetErrorClass)errClass;
                        m_ErrorCode = (BacnetErrorCode)errCode;
                    }
                    break;
                case BacnetPDU.Reject:
                    if (packet[valuePos + 1] == invokeId)
                    {
                        m_LastStatus = BacnetLastOperStatus.Reject;
                        //Some devices report not supported error codes
                        try
                        {
                            m_RejectionReason = (BacnetRejectionReason)packet[valuePos + 2];
                        }
                        catch (Exception)
                        {
                            m_RejectionReason = BacnetRejectionReason.Other;
                        }
                    }
                    break;
                case BacnetPDU.Abort:
                    if (packet[valuePos + 1] == invokeId)
                    {
                        m_LastStatus = BacnetLastOperStatus.Abort;
                        //Some devices report not supported error codes
                        try
                        {
                            m_AbortReason = (BacnetAbortReason)packet[valuePos + 2];
                        }
                        catch (Exception)
                        {
                            m_AbortReason = BacnetAbortReason.Other;
                        }
                    }
                    break;
                default:
                    break;

            }
            return found;
        }

        #endregion

        #region -- Utility Methods --

        /// <summary>
        /// Updates a value based on information received from the remote device.
        /// </summary>
        /// <param name="packet">Packet byte[] obtained with the values.</param>
        /// <param name="valuePos">Position to start in the packet</param>
        /// <param name="type">Value type.</param>
        /// <param name="value">Returned value.</param>
        /// <returns>Value length.</returns>
        public int UpdateItem(byte[] packet, int valuePos, Type type, ref object value)
        {
            return UpdateItem(packet, valuePos, (BacnetValueType)(packet[valuePos] & 0xf8), type, ref value);
        }

        /// <summary>
        /// Updates a value based on information received from the remote device.
        /// </summary>
        /// <param name="packet">Packet byte[] obtained with the values.</param>
        /// <param name="valuePos">Position to start in the packet</param>
        /// <param name="type">Native type.</param>
        /// <param name="value">Returned value.</param>
        /// <returns>Value length.</returns>
        public int UpdateItem(byte[] packet, int valuePos, BacnetValueType handleAs, Type type, ref object value)
        {
            byte[] convValue = new byte[1];
            int length = 1;

            switch (handleAs)
            {

                case BacnetValueType.Null:
                    value = null;
                    length = 1;
                    break;

                case BacnetValueType.BooleanApl:
                    if (type == typeof(bool))
                        value = ((packet[valuePos] & 0x07) != 0x00);
                    else if (type == typeof(String))
                        value = ((packet[valuePos] & 0x07) != 0x00).ToString();
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }
                    length = 1;
                    break;

                case BacnetValueType.BooleanContext:
                    if (type == typeof(bool))
                        value = (packet[valuePos + 1] != 0x00);
                    else if (type == typeof(String))
                        value = (packet[valuePos + 1] != 0x00).ToString();
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }
                    length = 2;
                    break;

                case BacnetValueType.UINT:
                case BacnetValueType.SINT:
                    int countInt = packet[valuePos] & 0x07;
                    if (type == typeof(int) || type == typeof(long) || type == typeof(double) || type == typeof(String)
                         || type == typeof(BacnetProperty))
                    {
                        int valueInt = 0;
                        for (int i = 0; i < countInt; i++)
                            valueInt = (valueInt << (8)) + packet[valuePos + i + 1];
                        if (type == typeof(long))
                            value = (long)valueInt;
                        else if (type == typeof(int))
                            value = valueInt;
                        else if (type == typeof(double))
                            value = (double)valueInt;
                        else if (type == typeof(String))
                            value = valueInt.ToString();
                        else if (type == typeof(BacnetProperty))
                            value = (BacnetProperty)valueInt;
                        else
                            m_LastStatus = BacnetLastOperStatus.InvalidDataType;

                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }
                    length = countInt + 1;
                    break;
                case BacnetValueType.Real:
                    if (packet[valuePos] == 0x44)
                    {
                        convValue = new byte[5];
                        float valueDouble = 0;
                        if (BitConverter.IsLittleEndian)
                        {
                            convValue[0] = packet[valuePos + 4];
                            convValue[1] = packet[valuePos + 3];
                            convValue[2] = packet[valuePos + 2];
                            convValue[3] = packet[valuePos + 1];
                            valueDouble = BitConverter.ToSingle(convValue, 0);
                        }
                        else
                        {
                            convValue[0] = packet[valuePos + 1];
                            convValue[1] = packet[valuePos + 2];
                            convValue[2] = packet[valuePos + 3];
                            convValue[3] = packet[valuePos + 4];
                            valueDouble = BitConverter.ToSingle(convValue, 0);
                        }
                        if (type == typeof(double))
                            value = (double)valueDouble;
                        else if (type == typeof(float))
                            value = valueDouble;
                        else if (type == typeof(int))
                            value = (int)valueDouble;
                        else if (type == typeof(long))
                            value = (long)valueDouble;
                        else if (type == typeof(String))
                            value = valueDouble.ToString();
                        else
                        {
                            m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                        }
                    }
                    length = 5;
                    break;

                case BacnetValueType.CharString:
                    {
                        int strLen = 0;
                        int offset = 1;
                        //Special case: Length >4
                        int lengthT5 = packet[valuePos] & 0x07;
                        switch (lengthT5)
                        {
                            case 0://For some reason some UTF devices send string with 0 length to indicate EMPTY STRING
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                                strLen = lengthT5 - 1;
                                offset = 1;
                                break;
                            case 5:
                                if (packet[valuePos + 1] == 254)
                                {
                                    strLen = packet[valuePos + 2] << 8 | (packet[valuePos + 3] - 1);
                                    offset = 4;
                                }
                                else
                                {
                                    strLen = packet[valuePos + 1] - 1;
                                    offset = 2;
                                }
                                break;
                        }
                        if (type == typeof(String))
                        {

                            string strValue = "";
                            switch (packet[valuePos + offset])
                            {
                                case 0x00:
                                    strValue += Encoding.UTF8.GetString(packet, valuePos + 1 + offset, strLen);
                                    break;
                                case 0x05:
                                    strValue += Encoding.GetEncoding("ISO-8859-1").GetString(packet, valuePos + 1 + offset, strLen);
                                    break;
                                case 0x04:
                                    for (var i = 0; i < strLen; i += 2)
                                    {
                                        var lsb = packet[valuePos + 1 + offset + i + 1];
                                        var msb = packet[valuePos + 1 + offset + i];
                                        if (System.Environment.OSVersion.Platform == PlatformID.Unix)
                                        {
                                            strValue += Encoding.GetEncoding("iso_10646_ucs2").GetString(new byte[] { lsb, msb });
                                        } else
                                        {
                                            strValue += Encoding.GetEncoding("ISO-10646-UCS-2").GetString(new byte[] { lsb, msb });
                                        }
                                        
                                    }
                                    break;
                            }
                            value = strValue;
                        }
                        else
                        {
                            m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                        }
                        length = (1 + strLen + offset);
                        break;
                    }

                case BacnetValueType.BitString:
                    long bitstring = 0;
                    int bsLen = (packet[valuePos] & 0x07);
                    int bsPaddingBits = (packet[valuePos + 1]) & 0x07;

                    /* len field replaced by padded bits field */
                    for (int i = 0; i < bsLen - 1; i++)
                    {
                        byte tmp = 0x00;
                        for (int j = 0; j < 8; j++)
                        {
                            tmp = (byte)((tmp << 1) | ((packet[valuePos + 2 + i] >> j) & 0x01));
                        }
                        bitstring = (bitstring << (8)) | tmp;
                    }

                    if (type == typeof(long))
                        value = (long)bitstring;
                    else if (type == typeof(int))
                        value = (int)(bitstring & 0x00000000FFFFFFFF);
                    else if (type == typeof(double))
                        value = (double)bitstring;
                    else if (type == typeof(String))
                        value = bitstring.ToString();
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }
                    length = (1 + bsLen);
                    break;


                case BacnetValueType.Enumerated:
                    int countEnum = packet[valuePos] & 0x07;
                    if (type == typeof(int) || type == typeof(long) || type == typeof(double) || type == typeof(bool)
                        || type == typeof(Boolean) || type == typeof(String))
                    {
                        long valueInt = 0;
                        for (int i = 0; i < countEnum; i++)
                            valueInt = (valueInt << (8)) + packet[valuePos + i + 1];
                        if (type == typeof(long))
                            value = (long)valueInt;
                        else if (type == typeof(bool))
                            value = (valueInt == 0) ? false : true;
                        else if (type == typeof(Boolean))
                            value = (valueInt == 0) ? false : true;
                        else if (type == typeof(int))
                            value = (int)(valueInt & 0x00000000FFFFFFFF);
                        else if (type == typeof(double))
                            value = (double)valueInt;
                        else if (type == typeof(String))
                            value = valueInt.ToString();
                        else
                        {
                            m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                        }

                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }
                    length = (countEnum + 1);

                    break;

                case BacnetValueType.Date:
                    int valueYear = packet[valuePos + 1] + 1900;

                    valueYear = valueYear == 2155 ? 1970 : valueYear;//Unspecified date year will be 1970 instead

                    int valueMonth = packet[valuePos + 2];
                    valueMonth = valueMonth == 0xff ? 1 : valueMonth;

                    int valueDay = packet[valuePos + 3];
                    valueDay = valueDay == 0xff ? 1 : valueDay;//Fix for invalid date
                    if (type == typeof(DateTime))
                    {
                        DateTime date = new DateTime(valueYear, valueMonth, valueDay);
                        value = date;
                    }
                    else if (type == typeof(int))
                    {
                        DateTime date = new DateTime(valueYear, valueMonth, valueDay);
                        DateTime oldtime = new DateTime(1970, 1, 1);
                        TimeSpan timespan = date - oldtime;
                        value = (int)timespan.TotalDays;
                    }
                    else if (type == typeof(String))
                    {
                        try
                        {
                            DateTime date = new DateTime(valueYear, valueMonth, valueDay);
                            value = date.ToString();
                        }
                        catch
                        {
                            value = "";
                        }
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }
                    length = 5;
                    break;

                case BacnetValueType.Time:
                    int valueHour = packet[valuePos + 1] == 255 ? 0 : packet[valuePos + 1];
                    int valueMinute = packet[valuePos + 2] == 255 ? 0 : packet[valuePos + 2];
                    int valueSecond = packet[valuePos + 3] == 255 ? 0 : packet[valuePos + 3];
                    int valueHundreds = packet[valuePos + 4] == 255 ? 0 : packet[valuePos + 4];
                    if (type == typeof(DateTime))
                    {
                        DateTime time = new DateTime(1970, 1, 1, valueHour, valueMinute, valueSecond, valueHundreds);
                        value = time;
                    }
                    else if (type == typeof(TimeSpan))
                    {
                        TimeSpan time = new TimeSpan(0, valueHour, valueMinute, valueSecond, valueHundreds);
                        value = time;
                    }
                    else if (type == typeof(int))
                    {
                        int time = valueSecond + valueMinute * 60 + valueHour * 60 * 60;
                        value = time;
                    }
                    else if (type == typeof(long))
                    {
                        long time = valueSecond + valueMinute * 60 + valueHour * 60 * 60;
                        value = time;
                    }
                    else if (type == typeof(String))
                    {
                        try
                        {
                            DateTime date = new DateTime(1970, 1, 1, valueHour, valueMinute, valueSecond, valueHundreds);
                            value = date.ToString();
                        }
                        catch
                        {
                            value = "";
                        }
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }
                    length = 5;
                    break;

                case BacnetValueType.ObjId:
                    if (type == typeof(int))
                    {
                        int valueOid = 0;
                        for (int i = 0; i < 4; i++)
                            valueOid = valueOid << 8 | packet[valuePos + i + 1];
                        value = valueOid;
                    }
                    else if (type == typeof(String))
                    {
                        int valueOid = 0;
                        for (int i = 0; i < 4; i++)
                            valueOid = valueOid << 8 | packet[valuePos + i + 1];
                        value = valueOid.ToString();
                    }
                    else
                    {
                        m_LastStatus = BacnetLastOperStatus.InvalidDataType;
                    }
                    length = 5;
                    break;

                default:
                    length = packet[valuePos] & 0x07;
                    if (length == 5)
                    {
                        length = (0x01 + packet[valuePos + 1]);
                    }
                    length++;
                    if (length > 1)
                    {
                        try
                        {
                            convValue = new byte[length];
                            for (int i = 0; i < length; i++)
                            {
                                convValue[i] = packet[valuePos + i];
                            }
                        }
                        catch
                        {
                        }
                    }
                    value = convValue;
                    break;
            }
            return length;
        }

        /// <summary>
        /// Searches BACnet devices in the network.
        /// </summary>
        /// <param name="deviceList">List of receptor BACnet devices descriptor.</param>
        /// <param name="LowRange">Lower instance range to be searched.</param>
        /// <param name="HighRange">Higher instance range to be searched.</param>
        public void FindDevice(List<BacnetDevice> deviceList, int LowRange, int HighRange)
        {
            //Network support?
            BacnetNetworkAddress myPeerAddress = new BacnetNetworkAddress();
            myPeerAddress.AddressType = BacnetNetAddressType.Broadcast;
            myPeerAddress.Network = 0xFFFF;
            m_PacketWrite[0] = 0x10;
            m_PacketWrite[1] = 0x08;
            int packetPos = 2;
            if (LowRange < HighRange && HighRange != 0)
            {
                packetPos = EncodeValue(m_PacketWrite, packetPos, (BacnetValueType)0x08, 1, LowRange);   // context tag 0
                packetPos = EncodeValue(m_PacketWrite, packetPos, (BacnetValueType)0x18, -1, HighRange); // context tag 1
            }
            m_DummyDevice.NetworkAddress = myPeerAddress;
            m_NetworkLayer.SendApduMessage(m_DummyDevice, m_PacketWrite, packetPos, BacnetNPDUPriority.Normal);

            int bytesRcv = 1;
            while (bytesRcv > 0)
            {
                BacnetNetworkAddress sourceAddress = null;
                for (int i = 0; i < 4; i++)
                {
                    bytesRcv = ReceivePacket(ref m_Packet, ref sourceAddress, BacnetPDU.UnConfServiceReq, BacnetUnConfService.IAm, 0);
                    if (bytesRcv != 0)
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
                if (bytesRcv > 0)//Bytes received?            
                {
                    MarkPacketAsProcessed(ref m_Packet);

                    int valueLength = 0;
                    byte[] value = new byte[256];
                    if (ParseAnswer(m_Packet, bytesRcv, 0, sourceAddress, out value, out valueLength))//Is there an answer ID == ID sent
                    {
                        BacnetDevice myDevice = new BacnetDevice();

                        object device = null;
                        object maxAdpu = null;
                        object segm = null;
                        object vendor = null;
                        int pos = 0;
                        pos += UpdateItem(value, pos, typeof(int), ref device);
                        pos += UpdateItem(value, pos, typeof(int), ref maxAdpu);
                        pos += UpdateItem(value, pos, typeof(int), ref segm);
                        pos += UpdateItem(value, pos, typeof(int), ref vendor);

                        if (device != null)
                        {
                            myDevice.DeviceId = (int)device;

                            if (maxAdpu != null)
                                myDevice.MaxApduSize = (int)maxAdpu;
                            if (segm != null)
                                myDevice.Segmentation = (BacnetSegmentation)segm;
                            if (vendor != null)
                                myDevice.VendorId = (VendorId)(int)vendor;
                            myDevice.NetworkAddress.AddressType = BacnetNetAddressType.None;

                            if (sourceAddress != null)
                                myDevice.NetworkAddress = BacnetNetworkAddress.CloneAddress(sourceAddress);

                            bool exists = false;
                            for (int i = 0; i < deviceList.Count && !exists; i++)
                                if (deviceList[i].Compare(myDevice))
                                    exists = true;

                            if (!exists)
                                deviceList.Add(myDevice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a generic W&amp;S property value directly from a device value
        /// </summary>
        /// <param name="bacnetAddress">The desired property to be acquired.</param>
        /// <param name="Value">Variant value that is filled with the property value.</param>
        /// <param name="ValueLength">Property Value length.</param>
        /// <returns>True if the operation was successful.</returns>
        public bool ReadGenericProperty(BacnetFullAddress bacnetAddress, out byte[] Value, out int ValueLength)
        {
            bool found = false;
            Value = null;
            ValueLength = 0;
            int bytesRcv = 0;
            int tries = m_RetryCount;
            while (tries-- > 0 && !found)
            {
                int numTotalBytesSent = BuildAPDUPropertyAccess(m_PacketWrite, 0, m_InvokeId, bacnetAddress, BcnRead);
                m_NetworkLayer.SendApduMessage(bacnetAddress.Device, m_PacketWrite, numTotalBytesSent, BacnetNPDUPriority.Normal);
                bytesRcv = this.ReceivePacket(ref m_Packet, BacnetPDU.ComplexACK, BacnetConfService.ReadProperty, m_InvokeId);
                // Bytes Received? this m_Packet, is a global so we should check only byte.lentgh
                if (bytesRcv > 0)
                {
                    MarkPacketAsProcessed(ref m_Packet);
                    found = ParseAnswer(m_Packet, bytesRcv, m_InvokeId, null, out Value, out ValueLength);
                    switch (m_LastStatus)
                    {
                        case (BacnetLastOperStatus.Error):
                        case (BacnetLastOperStatus.Reject):
                        case (BacnetLastOperStatus.Abort):
                            tries = 0;
                            found = false;
                            break;
                    }
                }
                else
                {
                    m_LastStatus = BacnetLastOperStatus.Timeout;
                    ValueLength = 0;
                    Value = new byte[1];
                }
                //Increment to next valid invokeID
                m_InvokeId++;
            }
            return found;
        }

        /// <summary>
        /// Gets Property Bacnet Type.
        /// </summary>
        /// <param name="bacnetAddress">The desired property to be acquired.</param>
        /// <param name="PropertyId">The desired property to be acquired.</param>
        /// <returns>True if the operation was successful.</returns>
        public BacnetValueType GetPropertyType(BacnetFullAddress bacnetAddress, BacnetProperty PropertyId)
        {
            BacnetValueType ret = BacnetValueType.Null;
            bacnetAddress.PropertyId = PropertyId;
            if (ReadGenericProperty(bacnetAddress, out byte[] Value, out int tmpLen))
            {
                if (tmpLen > 0)
                    ret = (BacnetValueType)(Value[0] & 0xF8);
            }
            return ret;
        }

        /// <summary>
        /// Writes a generic W&amp;S property value directly from a device value
        /// </summary>
        /// <param name="bacnetAddress">The desired property to be acquired.</param>
        /// <param name="Value">Variant value that is filled with the property value.</param>
        /// <param name="ValueLength">Property Value length.</param>
        /// <returns>True if successful.</returns>
        public bool WriteGenericProperty(BacnetFullAddress bacnetAddress, byte[] Value, int ValueLength)
        {
            bool found = false;
            int numTotalBytesSent = BuildAPDUPropertyAccess(m_PacketWrite, 0, m_InvokeId, bacnetAddress, BcnWrite);
            m_PacketWrite[numTotalBytesSent++] = BcnPDOpeningTag3; // opening tag 3
            int pos;
            for (pos = 0; pos < ValueLength; pos++)
            {
                m_PacketWrite[numTotalBytesSent++] = Value[pos];
            }
            m_PacketWrite[numTotalBytesSent++] = BcnPDClosingTag3; // closing tag 3
            m_NetworkLayer.SendApduMessage(bacnetAddress.Device, m_PacketWrite, numTotalBytesSent, BacnetNPDUPriority.Normal);
            

            int bytesRcv = ReceivePacket(ref m_Packet, BacnetPDU.SimpleAck, BacnetConfService.WriteProperty, m_InvokeId);
            // Bytes Received? this m_Packet, is a global so we should check only byte.lentgh
            if (bytesRcv > 0)
            {
                found = ParseAnswer(m_Packet, bytesRcv, m_InvokeId, null, out byte[] _, out int _);
            }
            else
            {
                m_LastStatus = BacnetLastOperStatus.Timeout;
            }
            //Increment to next valid invokeID
            m_InvokeId++;

            return found;
        }

        public static BacnetValueType[] ValueArray =
        {
            BacnetValueType.Null,
            BacnetValueType.BooleanApl,
            BacnetValueType.BooleanContext,
            BacnetValueType.UINT,
            BacnetValueType.SINT,
            BacnetValueType.Real,
            BacnetValueType.Double,
            BacnetValueType.OctetString,
            BacnetValueType.CharString,
            BacnetValueType.BitString,
            BacnetValueType.Enumerated,
            BacnetValueType.Date,
            BacnetValueType.Time,
            BacnetValueType.ObjId
        };

        /// <summary>
        /// Calculates the value length. Identifying next value tag offset from the starting position.
        /// </summary>
        /// <param name="value">Packet to read from.</param>
        /// <param name="valueOffset">Offset to start reading.</param>
        /// <param name="maxLength">Maximum value to check as an index.</param>
        /// <returns>Returns the value length. In case of Read operation it calculates the offset between the
        /// starting offset and the next reading tag point.</returns>
        int CalculateValueLength(byte[] value, int valueOffset, int maxLength, byte contextTag)
        {
            int length = 0;
            // BACnet para encapsulado simple?
            if ((value[valueOffset] & 0x08) == 0)
            {
                length = GetValueLength(value, valueOffset);
            }
            // y si no voy recorriendo hasta encontrar el closing tag
            else
            {
                int lastOpenTag = 0;
                length = valueOffset;
                while (length < maxLength)
                {
                    // es una apertura o cierre de envoltorio?
                    if ((value[length] & 0x08) == 0x08)
                    {
                        if ((value[length] & 0x07) == 6)
                        {
                            lastOpenTag++;
                        }
                        else if ((value[length] & 0x07) == 7)
                        {
                            lastOpenTag--;
                        }
                        else
                        {
                            length = length + GetValueLength(value, length) - 1;
                        }
                        // si es un cierre retorno, no incremento mas el offset
                        if (value[length] == (contextTag << 4 | 15) && lastOpenTag == -1)
                        { // closing tag Not for Object Properties            
                            break;
                        }
                        else
                        {
                            length++;
                        }
                    }
                    else
                    {
                        length = length + GetValueLength(value, length);
                    }
                }
                length = length - valueOffset; // resto el desplazamiento desde donde lo he llamado
            }
            return length;
        }

        /// <summary>
        /// This is an auxiliar function used when we receive Complex Acknowledgement.
        /// </summary>
        /// <param name="value">Packet received.</param>
        /// <param name="valueOffset">Initial offset where we need to look for data.</param>
        /// <param name="valueLength">Maximum offset where we need to look for data.</param>
        /// <param name="contextTag">If tag was derived from Read Property use T:3, otherwise 4.</param>
        /// <param name="interpretAs">If not null receives property desired to apply the packet to.</param>
        /// <returns>Object value produced from packet data.</returns>
        private object BuildReturnValue(byte[] value, ref int valueOffset, int valueLength, byte contextTag, Type interpretAs)
        {
            object Temp = null;

            if (valueLength < 1)
            {
                return null;
            }

            try
            {
                Type aType = interpretAs != null ? interpretAs : Functions.ConvertBacnetTypeToNative((BacnetValueType)(value[valueOffset] & 0xF8));
                bool isComplex = typeof(IBacnetComplexValue).IsAssignableFrom(aType);
                int calculatedLength = CalculateValueLength(value, valueOffset, valueLength, contextTag);
                if (calculatedLength > 0)
                {
                    IBacnetComplexValue tmpData = null;
                    object objTmp = 0;
                    if (isComplex)
                    {
                        if (calculatedLength > 0)
                        {
                            tmpData = Activator.CreateInstance(aType) as IBacnetComplexValue;
                            try
                            {
                                valueOffset += tmpData.Decode(this, value, valueOffset, calculatedLength);
                            }
                            catch (Exception ex)
                            {
                                WriteMessageToLog("Complex value: " + ex.Message);
                            }
                            Temp = tmpData;
                        }
                    }
                    else
                    {
                        valueOffset += UpdateItem(value, valueOffset, aType, ref objTmp);
                        Temp = objTmp;
                    }
                    if (value[valueOffset] != (contextTag << 4 | 15) && valueOffset < valueLength)
                    {
                        List<object> listInsertion = new List<object>();
                        if (listInsertion != null)
                        {
                            listInsertion.Add(Temp);
                            while (valueOffset < valueLength && value[valueOffset] != (contextTag << 4 | 15))
                            {
                                aType = interpretAs != null ? interpretAs : Functions.ConvertBacnetTypeToNative((BacnetValueType)(value[valueOffset] & 0xF8));
                                isComplex = typeof(IBacnetComplexValue).IsAssignableFrom(aType);
                                if (isComplex)
                                {
                                    tmpData = Activator.CreateInstance(aType) as IBacnetComplexValue;
                                    valueOffset += tmpData.Decode(this, value, valueOffset, calculatedLength - 1);
                                    Temp = tmpData;
                                }
                                else
                                {
                                    valueOffset += UpdateItem(value, valueOffset, aType, ref objTmp);
                                    Temp = objTmp;
                                }
                                listInsertion.Add(Temp);
                            }
                            Temp = listInsertion;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return Temp;
        }

        /// <summary>
        /// Get a property value from a remote device.
        /// </summary>
        /// <param name="bacnetAddress">The desired property to be acquired.</param>
        /// <returns>A generic variant with the property value.</returns>
        public object ReadPropertyValue(BacnetFullAddress bacnetAddress)
        {
            BacnetValueType bacnetType = BacnetValueType.Null;
            return ReadPropertyValue(bacnetAddress, out bacnetType);
        }

        #endregion

        #region -- Supported BACnet properties methods--

        /// <summary>
        /// Get a property value from a remote device.
        /// </summary>
        /// <param name="bacnetAddress">The desired property to be acquired.</param>
        /// <param name="bacnetType">Property value type.</param>
        /// <returns>A generic variant with the property value.</returns>
        public object ReadPropertyValue(BacnetFullAddress bacnetAddress, out BacnetValueType bacnetType)
        {
            object value = null;
            bacnetType = BacnetValueType.Null;

            bool readSuceeded = ReadGenericProperty(bacnetAddress, out byte[] valueArray, out int returnedStringLength);
            if (readSuceeded)
            {
                bacnetType = (BacnetValueType)(valueArray[0] & 0xF8);//Get the bacnet type to return it should it be needed
                int tmpOffset = 0;
                value = BuildReturnValue(valueArray, ref tmpOffset, returnedStringLength, 3, bacnetAddress.InterpretAs);
            }
            return value;
        }

        /// <summary>
        /// Reads property multiple. Please note that if more than one object property is going to be send to
        /// be obtained always make sure the object remains the same for all requesting properties. Then repeat
        /// the loop for the other objects.
        /// </summary>
        /// <param name="addresses">The object property list to be acquired.</param>
        /// <param name="offset">Offset within the list to be acquired.</param>
        /// <param name="count">The amount of property to be read from.</param>
        /// <param name="returnedValues">Returned object properties dictionary.</param>
        /// <returns>True if successful.</returns>
        internal bool ReadPropertyMultipleValue(List<BacnetFullAddress> addresses, int offset, int count, ref ObjectsPropertiesDevice returnedValues)
        {
            bool found = false;
            if (offset + count > addresses.Count)
            {
                return false;
            }
            if (returnedValues == null)
            {
                return false;
            }
            //  No `dejar q se caiga si no hay nada q devolver
            if (addresses.Count > 0 && count > 0)
            {
                // var a 0, antes se pasaba ademas un bytesRcv sin inicializar
                int bytesRcv = 0;
                // Any packet of answer FOUND!
                // Reintentos
                int tries = m_RetryCount;
                while (tries-- > 0)
                {
                    // construyo el paquete de envio
                    int numTotalBytesSent = BuildAPDUPropertyMultipleAccess(m_PacketWrite, 0, m_InvokeId, addresses, offset, count, BcnRead);
                    int packetLength = m_NetworkLayer.SendApduMessage(addresses[0].Device, m_PacketWrite, numTotalBytesSent, BacnetNPDUPriority.Normal);
 
                    if (packetLength <= 0)
                    {
                        // Abort, posible causa de timeout?
                        if (packetLength == 0)
                        {
                            BacnetPDU abortType = (BacnetPDU)m_PacketWrite[0];
                            if (abortType == BacnetPDU.Abort)
                            {
                                m_LastStatus = BacnetLastOperStatus.Abort;
                                m_AbortReason = BacnetAbortReason.SegmentationNotSupported;
                            }
                        }
                        else
                        {
                            ParseAnswer(m_PacketWrite, -packetLength, m_InvokeId, null, out byte[] _, out int _);
                        }

                        //Increment to next valid invokeID
                        m_InvokeId++;
                        return false;
                    }
                    // espero la recepcion
                    bytesRcv = ReceivePacket(ref m_Packet, BacnetPDU.ComplexACK, BacnetConfService.ReadPropertyMultiple, m_InvokeId);
                    //Increment to next valid invokeID
                    m_InvokeId++;
                    if (bytesRcv > 0)
                        break;
                }
                // Recibo alguna respuesta?
                if (bytesRcv > 0)
                {
                    MarkPacketAsProcessed(ref m_Packet);
                    //Decodes the Packet to the free buffer                
                    found = ParseAnswer(m_Packet, bytesRcv, (byte)(m_InvokeId - 1), null, out byte[] returnedBuffer, out int returnedLength);
                    if (found)
                    {
                        m_LastStatus = BacnetLastOperStatus.Ok;
                        int valuePos;
                        bool aux_error = false;
                        for (valuePos = 0; valuePos < returnedLength; valuePos++)
                        {
                            // recibo el objeto
                            object objectIdReceived = 0;
                            int len = UpdateItem(returnedBuffer, valuePos, BacnetValueType.ObjId, typeof(int), ref objectIdReceived);
                            if (len == 5)
                            {
                                valuePos += len;
                                if (returnedBuffer[valuePos] == BcnPDOpeningTag1) //OpenTag 1 
                                {
                                    valuePos++;

                                    while (returnedBuffer[valuePos] != BcnPDClosingTag1 && valuePos < returnedLength)
                                    { // closing tag 1 DCC
                                      // recibo 1ro el identificador de la propiedad
                                        object propertyIdReceived =0;
                                        len = UpdateItem(returnedBuffer, valuePos, BacnetValueType.UINT, typeof(int), ref propertyIdReceived);
                                        if (len > 0)
                                        {
                                            valuePos += len;

                                            // recibo el indexArray si existe
                                            object arrayIndex =  -1;
                                            if ((returnedBuffer[valuePos] & 0xf8) == 0x38)
                                            {
                                                len = UpdateItem(returnedBuffer, valuePos, BacnetValueType.UINT, typeof(int), ref arrayIndex);
                                                valuePos += len;
                                            }

                                            // va a venir el array de valores
                                            if (returnedBuffer[valuePos] == BcnPDOpeningTag4)// open tag 4
                                            {
                                                valuePos++;
                                                BacnetValueType aType =
                                                	(BacnetValueType) (returnedBuffer[valuePos] & 0xF8);
                                                // vndria a continuacin un array de tuplas
                                                // { property id , value }
                                                object value = null;
                                                bool addressFound = false;
                                                for (int i = 0; i < addresses.Count && !addressFound; i++)
                                                {
                                                    if (addresses[i].ObjectId == (int)objectIdReceived && (int)addresses[i].PropertyId == (int)propertyIdReceived)
                                                    {
                                                        value = BuildReturnValue(returnedBuffer, ref valuePos, returnedLength, 4, addresses[i].InterpretAs);
                                                        addressFound = true;
                                                    }
                                                }
                                                if (!addressFound)
                                                {
                                                    if ((returnedBuffer[valuePos] & 0x08) == 0)
                                                    {
                                                        value = BuildReturnValue(returnedBuffer, ref valuePos, returnedLength, 4, null);
                                                    }
                                                    else
                                                    {
                                                        int length = CalculateValueLength(returnedBuffer,
                                                                                          valuePos, returnedLength, 4);
                                                        byte[] aux = new byte[length];
                                                        for (int i = 0; i < length; i++)
                                                        {
                                                            aux[i] = returnedBuffer[valuePos + i];
                                                        }
                                                        valuePos += length;
                                                        value = aux;
                                                    }
                                                }
                                                
                                                if (returnedValues.ContainsKey((int)objectIdReceived))
                                                {
                                                    if (returnedValues[(int)objectIdReceived].ContainsKey((BacnetProperty)propertyIdReceived))
                                                    {
                                                        returnedValues[(int)objectIdReceived][(BacnetProperty)propertyIdReceived] = new ObjectPropertyValue(aType, value);
                                                    }
                                                    else
                                                    {
                                                        returnedValues[(int)objectIdReceived].Add((BacnetProperty)propertyIdReceived, new ObjectPropertyValue(aType, value));
                                                    }
                                                }
                                                else
                                                {
                                                    ObjectProperties tempValue = new ObjectProperties();
                                                    tempValue.Add((BacnetProperty)propertyIdReceived, new ObjectPropertyValue(aType, value));
                                                    returnedValues.Add((int)objectIdReceived, tempValue);
                                                }
                                                while (returnedBuffer[valuePos] != BcnPDClosingTag4 && valuePos < returnedLength)
                                                {
                                                    valuePos++;
                                                }
                                                valuePos++; // closing tag
                                            } // fin open tag 4
                                            // recibo 2 datos
                                            if (returnedBuffer[valuePos] == BcnPDOpeningTag5) //OpenTag 5 
                                            {
                                                valuePos++;
                                                m_LastStatus = BacnetLastOperStatus.Error;
                                                object errClass = null;
                                                object errCode = null;

                                                valuePos += UpdateItem(returnedBuffer, valuePos, typeof(int), ref errClass);
                                                valuePos += UpdateItem(returnedBuffer, valuePos, typeof(int), ref errCode);
                                                if (!aux_error)
                                                {
                                                    aux_error = true;
                                                    m_ErrorClass = (BacnetErrorClass)errClass;
                                                    m_ErrorCode = (BacnetErrorCode)errCode;
                                                    m_FailedObjectId = (int)objectIdReceived;
                                                    m_FailedPropertyId = (int)propertyIdReceived;
                                                }
                                                valuePos++; // closing tag 5
                                            }
                                        }
                                    }
                                  // fin del while
                                }// open tag 1
                            }
                        }
                    }
                }
                else
                {
                    m_LastStatus = BacnetLastOperStatus.Timeout;
                }
            }
            if (m_LastStatus != BacnetLastOperStatus.Ok && m_LastStatus != BacnetLastOperStatus.Error)
            {
                return false;
            }
            for (int i = 0; i < addresses.Count; i++)
            {
                if (!returnedValues.ContainsKey(addresses[i].ObjectId))
                {
                    returnedValues.Add(addresses[i].ObjectId, new ObjectProperties());
                }
                if (!returnedValues[addresses[i].ObjectId].ContainsKey(addresses[i].PropertyId))
                {
                    returnedValues[addresses[i].ObjectId].Add(addresses[i].PropertyId,
                        new ObjectPropertyValue(BacnetValueType.Null, null));
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a value for a property and its remote object.
        /// </summary>
        /// <param name="bacnetAddress">The desired property to be wrote.</param>
        /// <param name="value">The value to be write.</param>
        /// <returns>True if successful.</returns>
        public bool WritePropertyValue(BacnetFullAddress bacnetAddress, object value)
        {
            return WritePropertyValue(bacnetAddress, -1, value, BacnetPriorityLevel.None);
        }

        /// <summary>
        /// Writes a value for a property and its remote object.
        /// </summary>
        /// <param name="bacnetAddress">The desired property to be wrote.</param>
        /// <param name="minimalLenght">Minimum lenght desired for the value</param>
        /// <param name="value">The value to be write.</param>
        /// <param name="priority">Priority that is going to be asigned to the value in the remote device.</param>
        /// <returns>True if successful.</returns>

        public bool WritePropertyValue(BacnetFullAddress bacnetAddress, int minimalLenght, object value, BacnetPriorityLevel priority)
        {
            bool found = false;
            int numTotalBytesSent = BuildAPDUPropertyAccess(m_PacketWrite, 0, m_InvokeId, bacnetAddress, BcnWrite);
            m_PacketWrite[numTotalBytesSent++] = BcnPDOpeningTag3; // opening tag 3
            bool isComplex = false;
            if (value != null)
            {
                isComplex = typeof(IBacnetComplexValue).IsAssignableFrom(value.GetType());
            }
            if (!isComplex)
            {
                if (value != null)
                {
                    numTotalBytesSent = EncodeValue(m_PacketWrite, numTotalBytesSent, bacnetAddress.PropertyType, minimalLenght, value);
                } 
                else 
                    numTotalBytesSent = EncodeValue(m_PacketWrite, numTotalBytesSent, BacnetValueType.Null, minimalLenght, value);
            }
            else
            {
                IBacnetComplexValue temp = value as IBacnetComplexValue;
                numTotalBytesSent += temp.Encode(this, m_PacketWrite, numTotalBytesSent);
            }
            m_PacketWrite[numTotalBytesSent++] = BcnPDClosingTag3; // closing tag 3

            // Should I send priority?
            if (priority != BacnetPriorityLevel.None)
            {
                numTotalBytesSent = EncodeValue(m_PacketWrite, numTotalBytesSent, (BacnetValueType)0x48, -1, (byte)priority); // context tag 4
            }

            int bytesRcv = 0;
            int tries = m_RetryCount;
            while (tries-- > 0)
            {
                m_NetworkLayer.SendApduMessage(bacnetAddress.Device, m_PacketWrite, numTotalBytesSent, BacnetNPDUPriority.Normal);
                bytesRcv = ReceivePacket(ref m_Packet, BacnetPDU.SimpleAck, BacnetConfService.WriteProperty, m_InvokeId);

                // Bytes Received? this m_Packet, is a global so we should check only byte.lentgh
                if (bytesRcv > 0)
                {

                    WriteMessageToLog("Write: received response length " + bytesRcv);
                    var sb = new StringBuilder();
                    for (int i = 0; i < bytesRcv; i++)
                    {
                        sb.Append(m_Packet[i].ToString("X2") + ", ");
                    }
                    WriteMessageToLog(sb.ToString());
                    break;
                }
            }
            if (bytesRcv > 0)
            {
                MarkPacketAsProcessed(ref m_Packet);
                found = ParseAnswer(m_Packet, bytesRcv, m_InvokeId, null, out byte[] _, out int _);
            }
            else
            {
                m_LastStatus = BacnetLastOperStatus.Timeout;
            }
            m_InvokeId++;

            return found;
        }

        /// <summary>
        /// Writes the values for a set of properties and its remote objects.
        /// </summary>
        /// <param name="addresses">The array of properties to be wrote.</param>
        /// <param name="values">The array of values to be set in each user property.</param>
        /// <returns>True if successful.</returns>
        public bool WritePropertyMultipleValue(List<BacnetFullAddress> addresses, List<object> values)
        {
            return WritePropertyMultipleValue(addresses, values, null);
        }

        /// <summary>
        /// Writes the values for a set of properties and its remote objects.
        /// </summary>
        /// <param name="addresses">The array of properties to be wrote.</param>
        /// <param name="values">The array of values to be set in each user property.</param>
        /// <param name="priorities">Priority of each value, or null to send none.</param>
        /// <returns>True if successful.</returns>
        public bool WritePropertyMultipleValue(List<BacnetFullAddress> addresses, List<object> values, List<BacnetPriorityLevel> priorities)
        {
            bool found = false;
            
            int numTotalBytesSent = BuildAPDUCommon(m_PacketWrite, 0, m_InvokeId);
            m_PacketWrite[numTotalBytesSent++] = 0x10;
            for (int i = 0; i < addresses.Count; i++)
            {
                numTotalBytesSent = EncodeValue(m_PacketWrite, numTotalBytesSent, (BacnetValueType)0x08, 4, addresses[i].ObjectId); // context tag 0
                m_PacketWrite[numTotalBytesSent++] = 0x1e; // opening tag 1
                do
                {
                    numTotalBytesSent = EncodeValue(m_PacketWrite, numTotalBytesSent, (BacnetValueType)0x08, -1, (int)addresses[i].PropertyId); // context tag 0
                    if (addresses[i].ArrayIndex != -1)
                    {
                        numTotalBytesSent = EncodeValue(m_PacketWrite, numTotalBytesSent, (BacnetValueType)0x18, -1, addresses[i].ArrayIndex); // context tag 1
                    }
                    m_PacketWrite[numTotalBytesSent++] = 0x2e; // opening tag 2

                    bool isComplex = typeof(IBacnetComplexValue).IsAssignableFrom(addresses[i].InterpretAs);
                    if (!isComplex)
                    {
                        if (values[i] != null)
                        {
                            numTotalBytesSent = EncodeValue(m_PacketWrite, numTotalBytesSent, addresses[i].PropertyType, -1, values[i]);
                        }
                        else
                            numTotalBytesSent = EncodeValue(m_PacketWrite, numTotalBytesSent, BacnetValueType.Null, -1, values[i]);
                    }
                    else
                    {
                        IBacnetComplexValue temp = values[i] as IBacnetComplexValue;
                        numTotalBytesSent += temp.Encode(this, m_PacketWrite, numTotalBytesSent);
                    }

                    // Closing Tag 2 
                    m_PacketWrite[numTotalBytesSent++] = 0x2f;
                    // Should I send priority?
                    if (priorities != null && priorities[i] != BacnetPriorityLevel.None)
                        numTotalBytesSent = EncodeValue(m_PacketWrite, numTotalBytesSent, (BacnetValueType)0x38, -1, (byte)priorities[i]); // context tag 3
                    i++;
                } while (i < addresses.Count && addresses[i - 1].ObjectId == addresses[i].ObjectId);
                i--;
                m_PacketWrite[numTotalBytesSent++] = 0x1f; // closing tag 1
            }
            int bytesRcv = 0;
            int tries = m_RetryCount;
            while (tries-- > 0)
            {
                m_NetworkLayer.SendApduMessage(addresses[0].Device, m_PacketWrite, numTotalBytesSent, BacnetNPDUPriority.Normal);
                bytesRcv = ReceivePacket(ref m_Packet, BacnetPDU.SimpleAck, BacnetConfService.WritePropertyMultiple, m_InvokeId);
                

                // Bytes Received? this m_Packet, is a global so we should check only byte.lentgh
                if (bytesRcv > 0)
                   break;
            }
            if (bytesRcv > 0)
            {
                MarkPacketAsProcessed(ref m_Packet);
                found = ParseAnswer(m_Packet, bytesRcv, m_InvokeId, null, out byte[] _, out int _);
            }
            else
            {
                m_LastStatus = BacnetLastOperStatus.Timeout;
            }
            m_InvokeId++;

            return found;
        }
        #endregion

        #region -- COV/Alarm&Events Methods --
        /// <summary>
        /// Sends a service request to a specified monitored object for subscribing to NOTIFY events.
        /// </summary>
        /// <param name="device">Device to perform service.</param>
        /// <param name="objectId">ID of object for performing service.</param>
        /// <param name="processIdentifier">Number of subscriber process to perform service. Using the same process ID
        /// for subsequent requests has the effect of canceling the previous
        /// subscription and replacing it with the new one.</param>
        /// <param name="confirmed">Indicates if message is a confirmed service request.</param>
        /// <param name="lifetime">Benign notifications are regularly sent out at the conclusion of this interval
        /// unless there has been a cancellation. If lifetime equals -1 then no lifetime shall be
        /// in effect and notification will be sent. This request will cancel a previous subscription.
        /// Upon such cancellation the monitored object can not send a notification.
        /// Otherwise, Lifetime indicates in seconds, how long the subscriber process requests to be
        /// subscribed at the time of issuing this service request. A value of 0 indicates an
        /// indefinite lifetime without refresh.</param>
        /// <returns>True if successful.</returns>
        public bool SubscribeCOV(BacnetDevice device, int objectId, int processIdentifier, bool confirmed, int lifetime)
        {
            bool res = false;
            int n = 0;
            int tries = m_RetryCount;
            while (tries-- > 0 && !res)
            {
                int length = 0;
                int offset = BuildAPDUCommon(m_PacketWrite, 0, m_InvokeId);

                m_PacketWrite[offset++] = 0x05; // confirmed service choice: SubscribeCOV
                offset = EncodeValueAsContextTag(m_PacketWrite, offset, BacnetValueType.UINT, 0, 1, processIdentifier);
                offset = EncodeValueAsContextTag(m_PacketWrite, offset, BacnetValueType.UINT, 1, 4, objectId);
                if (lifetime >= 0)
                {
                    offset = EncodeValueAsContextTag(m_PacketWrite, offset, BacnetValueType.BooleanContext, 2, 1, confirmed);
                    if (lifetime > 0)
                    {
                        offset = EncodeValueAsContextTag(m_PacketWrite, offset, BacnetValueType.UINT, 3, 1, lifetime);
                    }
                }

                length = offset;
                // Construimos el packete siguiendo la estructura de Wireshark

                m_NetworkLayer.SendApduMessage ( device, m_PacketWrite, length, BacnetNPDUPriority.Normal );

                n = this.ReceivePacket(ref m_Packet, BacnetPDU.SimpleAck, BacnetConfService.SubscribeCOV, m_InvokeId);

                // Bytes Received? this packet, is a global so we should check only byte.lentgh
                if (n > 0)
                {
                    MarkPacketAsProcessed(ref m_Packet);
                    res = ParseAnswer(m_Packet, n, m_InvokeId, null, out byte[] _, out int _);
                    if (res)
                    {
                        m_InvokeId++;
                        return true;
                    }
                }
                else
                {
                    m_LastStatus = BacnetLastOperStatus.Timeout;
                }
                //Increment to next valid invokeID
                m_InvokeId++;
            }
            return false;
        }

        /// <summary>
        /// Used to request information about event generating and unacknowledged event conditions.
        /// </summary>
        /// <param name="device">Device to perform service.</param>
        /// <returns>Si el resultado es Ok devuelve en la columna 1 la lista de eventos, cada uno es de tipo T:interfaces.componentesBacnet.EventInformation; </returns>
        public List<object> GetEventInformation(BacnetDevice device)
        {
            int offset = BuildAPDUCommon(m_PacketWrite, 0, m_InvokeId);
            m_PacketWrite[offset++] = 0x1D; // service

            bool processed = false;
            int n = 0;
            int tries = m_RetryCount;
            while (tries-- > 0 && !processed)
            {
                // Construimos el packete siguiendo la estructura de Wireshark
                m_NetworkLayer.SendApduMessage(device, m_PacketWrite, offset, BacnetNPDUPriority.Normal);

                n = ReceivePacket(ref m_Packet, BacnetPDU.ComplexACK, BacnetConfService.GetEventInformation, m_InvokeId);

                // Bytes Received? this m_Packet, is a global so we should check only byte.lentgh
                if (n > 0)
                {
                    MarkPacketAsProcessed(ref m_Packet);
                    processed = ParseAnswer(m_Packet, n, m_InvokeId, null, out byte[] aux_value, out int valueLength);
                    if (processed)
                    {
                        offset = 1;
                        object ret = BuildReturnValue(aux_value, ref offset, valueLength, 0, typeof(EventInformation));
                        m_InvokeId++;
                        if (ret != null)
                        {
                            if (ret.GetType() == typeof(EventInformation))
                            {
                                List<object> list = new List<object>();
                                list.Add(ret);
                                return list;
                            }
                            return (List<object>)ret;
                        }
                    }
                }
                else
                {
                    m_LastStatus = BacnetLastOperStatus.Timeout;
                }
                //Increment to next valid invokeID
                m_InvokeId++;
            }
            return null;
        }

        /// <summary>
        /// Get Event Information for all Alarms and Events
        /// </summary>
        /// <param name="device">Device to perform service.</param>
        public object GetAlarmSummary(BacnetDevice device)
        {
            int offset = BuildAPDUCommon(m_PacketWrite, 0, m_InvokeId);
            m_PacketWrite[offset++] = 0x03; // service

            bool processed = false;
            int answerLength = 0;
            int tries = m_RetryCount;
            while (tries-- > 0 && !processed)
            {
                // Construimos el packete siguiendo la estructura de Wireshark
                m_NetworkLayer.SendApduMessage ( device, m_PacketWrite, offset, BacnetNPDUPriority.Normal );

                answerLength = ReceivePacket(ref m_Packet, BacnetPDU.SimpleAck, BacnetConfService.SubscribeCOV, m_InvokeId);

                // Bytes Received? this m_Packet, is a global so we should check only byte.lentgh
                if (answerLength > 0)
                {
                    MarkPacketAsProcessed(ref m_Packet);
                    processed = ParseAnswer(m_Packet, answerLength, m_InvokeId, null, out byte[] _, out int _);
                    m_InvokeId++;
                    return null;
                }
                else
                {
                    m_LastStatus = BacnetLastOperStatus.Timeout;
                }
                //Increment to next valid invokeID
                m_InvokeId++;
            }
            return null;
        }

        /// <summary>
        /// Confirm the given alarms and events.
        /// </summary>
        /// <param name="device">Device to perform service.</param>
        /// <param name="processIdentifier">Process ID of event.</param>
        /// <param name="objectId">Object where the alarm is active.</param>
        /// <param name="timestamp">Timestamp of the notification.</param>
        /// <param name="eventState">State of the event to acknowledge.</param>
        /// <returns>If acknowledgement was successful the return value is true, otherwise it is false.</returns>
        public bool AcknowledgeAlarm(BacnetDevice device, int processIdentifier, int objectId, DateTime timestamp, BacnetEventState eventState)
        {
            int length = BuildAPDUCommon (m_PacketWrite, 0, m_InvokeId);

            m_PacketWrite[length++] = 0x00; // confirmed service choice
            BacnetDateTime timeStamp = new BacnetDateTime(timestamp);
            string sourceBacnet = "xyz";
            BacnetDateTime now = new BacnetDateTime(DateTime.Now);
            length = EncodeValueAsContextTag(m_PacketWrite, length, BacnetValueType.UINT, 0, 1, processIdentifier);
            length = EncodeValueAsContextTag(m_PacketWrite, length, BacnetValueType.UINT, 1, 4, objectId);
            length = EncodeValueAsContextTag(m_PacketWrite, length, BacnetValueType.UINT, 2, 1, (int)eventState);
            m_PacketWrite[length++] = 0x3E; //Opening tag 3
            m_PacketWrite[length++] = 0x2E; //Opening tag 2
            length += timeStamp.Encode(this, m_PacketWrite, length);
            m_PacketWrite[length++] = 0x2F; // Closing tag 2
            m_PacketWrite[length++] = 0x3F; // Closing tag 3
            length = EncodeValueAsContextTag (m_PacketWrite, length, BacnetValueType.CharString, 4, -1, sourceBacnet);
            m_PacketWrite[length++] = 0x5E; // Opening tag 5
            m_PacketWrite[length++] = 0x2E; // Opening tag 2
            length += now.Encode(this, m_PacketWrite, length);
            m_PacketWrite[length++] = 0x2F; // Closing tag 2
            m_PacketWrite[length++] = 0x5F; // Closing tag 5

            bool processed = false;
            int n = 0;
            int tries = m_RetryCount;

            while (tries-- > 0 && !processed)
            {
                m_NetworkLayer.SendApduMessage(device, m_PacketWrite, length, BacnetNPDUPriority.Normal);

                n = ReceivePacket(ref m_Packet, BacnetPDU.SimpleAck, BacnetConfService.GetEventInformation, m_InvokeId);

                // Bytes Received? this m_Packet, is a global so we should check only byte.lentgh
                if (n > 0)
                {
                    MarkPacketAsProcessed(ref m_Packet);
                    processed = ParseAnswer(m_Packet, n, m_InvokeId, null, out byte[] _, out int _);
                    m_InvokeId++;
                    return processed;
                }
                else
                {
                    m_LastStatus = BacnetLastOperStatus.Timeout;
                }
                //Increment to next valid invokeID
                m_InvokeId++;
            }
            return false;
        }
        #endregion
    }
}
