/*
 * Answers Modbus requests framed with a trailing CRC over an IServerChannel. Execute reads one
 * request, checks its length and CRC, and finds the target ModbusDevice by server address and
 * channel. It then serves reads and writes of coils, discrete inputs and registers from that
 * device's address areas. SetupParser builds the devices from XML, and a background thread started
 * by StartRefreshing copies runtime variable values into the areas every second until stop
 * requests balance the start calls. One pair of fixed buffers is reused for every request, and
 * CloneParser returns this same instance.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

using RALROVO.AlvoTix.CommServer.Shared.ServerChannel;

namespace RALROVO.AlvoTix.CommServer.ModbusParser
{
    /// <summary>
    /// The class of the Modbus parser.
    /// </summary>
    public class ModbusParser : Shared.Parser.ICommunicationParser
    {
        #region Private members
        /// <summary>
        /// Fixed identifier exposed through TypeGuid.
        /// </summary>
        private static readonly Guid mModbusParserGuid = new Guid("73342BF3-175B-4963-9EB6-CD22A31FD7A7");

        /// <summary>
        /// Key is serverAddress + channel * 256, so channel 2 with server 17 gives 529. Execute
        /// rebuilds the same key from the channel's ChannelIndex.
        /// </summary>
        private Dictionary<Int32, ModbusDevice> m_Devices;

        /// <summary>
        /// Reused for every request and response. 1024 bytes exceeds the longest frame handled
        /// here, a multiple-write request of at most 7 + 255 + 2 bytes.
        /// </summary>
        private byte[] mInBuffer;
        private byte[] mOutBuffer;
        private byte[] mCrc; //CRC has 2 bytes
        
        private TimeSpan mLineTimeout;

        private ConnectionsManager mConnectionsManager;
        /// <summary>
        /// Number of StartRefreshing calls not yet balanced by SetStopRequest; the refresher thread
        /// runs while it is above zero.
        /// </summary>
        private int mRunningCounter;
        private object mRunningManipulationLock = new object();

        /// <summary>
        /// Created by the StartRefreshing call that raises the counter to 1, and joined by
        /// WaitForStop.
        /// </summary>
        private Thread mAlvoTixRefreshThread;        
        #endregion

        #region Public properties

        /// <summary>
        /// The configured devices, keyed by server address and channel.
        /// </summary>
        public Dictionary<Int32, ModbusDevice> Devices
        {
            get
            {
                return m_Devices;
            }
        }
        #endregion
        #region Constructor

        /// <summary>
        /// The class constructor.
        /// </summary>
        public ModbusParser()
        {
            mRunningCounter = 0;

            mInBuffer = new byte[1024];
            mOutBuffer = new byte[1024];
            mCrc = new byte[2];
            
            // Each ReadData call in Execute waits at most one second.
            mLineTimeout = TimeSpan.FromSeconds(1);

            m_Devices = new Dictionary<Int32, ModbusDevice>();
        }
        #endregion
        #region ICommunicationParser

        /// <summary>
        /// Setup configuration of the MODBUS Parser object. 
        /// </summary>
        public void SetupParser(XmlNode parserData, ConnectionsManager connectionsManager)
        {
            // Only children named modbusParser, then devices, are descended; every child of
            // devices is read as a device entry with channel and serverAddress attributes. Entries
            // that repeat a channel and address pair add their mappings to the same device. The
            // connectionsManager argument, not AlvoTixConnectionsManager, is handed to each
            // mapping.
            foreach (XmlNode xndSetupMain in parserData.ChildNodes)
            {
                if (xndSetupMain.LocalName == "modbusParser")
                {
                    foreach (XmlNode xndMainSubNode in xndSetupMain)
                    {
                        if (xndMainSubNode.LocalName == "devices")
                        {
                            foreach (XmlNode xndDeviceData in xndMainSubNode)
                            {

                                // Missing or non-numeric attribute text makes XmlConvert throw out
                                // of SetupParser.
                                int channel = XmlConvert.ToInt32(Auxiliary.StringFromXMLAttribute(xndDeviceData.Attributes["channel"]));
                                int serverAddress = XmlConvert.ToInt32(Auxiliary.StringFromXMLAttribute(xndDeviceData.Attributes["serverAddress"]));

                                ModbusDevice currentDevice;

                                if (!m_Devices.TryGetValue(serverAddress + channel * 256, out currentDevice))
                                {
                                    currentDevice = new ModbusDevice(channel, serverAddress);
                                    m_Devices.Add(serverAddress + channel * 256, currentDevice);
                                }

                                //create the corresponding mapping block here
                                foreach (XmlNode variableMappingNode in xndDeviceData.ChildNodes)
                                {
                                    if (variableMappingNode.LocalName == "variableMapping")
                                    {
                                        currentDevice.AddMappingBlock(variableMappingNode, connectionsManager);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts counts 1..maxCount inclusive. On failure it writes the exception function code
        /// and code 3 into bytes 1 and 2 of the response, leaving the caller's bufferLen of 3 as
        /// the frame length.
        /// </summary>
        bool CheckCountAndCreateExceptionIfAppropriate(byte functionCode, int elementsCount, int maxCount)
        {
            if(elementsCount < 1 || elementsCount > maxCount)
            {
                mOutBuffer[1] = (byte)(functionCode | 0x80);
                mOutBuffer[2] = 03; //Illegal data value
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rejects negative starts and ranges whose end, startAddress + elementsCount, exceeds
        /// 2047, with exception code 2. Example: start 2000 with 47 elements passes, with 48 it
        /// fails.
        /// </summary>
        bool CheckAddressAndCreateExceptionIfAppropriate(byte functionCode, int startAddress, int elementsCount)
        {
            if (startAddress < 0 || startAddress + elementsCount > 2047)
            {
                mOutBuffer[1] = (byte)(functionCode | 0x80);
                mOutBuffer[2] = 02; //Illegal data address
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends the two CRC bytes that CRC.CalculateCRC places in mCrc after bufferLen bytes of
        /// response, so bufferLen + 2 bytes go out; an exception response is 5 bytes in all.
        /// </summary>
        void CreateAndSendFrame(IServerChannel serverChannel, int bufferLen)
        {
            CRC.CalculateCRC(mOutBuffer,bufferLen + 2, mCrc);
            mOutBuffer[bufferLen++] = mCrc[0];
            mOutBuffer[bufferLen++] = mCrc[1];
            //Remove unnecessary data received in the meanwhile
            serverChannel.ClearInput();
            serverChannel.WriteData(mOutBuffer, 0, bufferLen);            
        }

        /// <summary>
        /// Serves both holding and input register reads from the single Registers area, so the two
        /// function codes return the same values. The limit of 125 registers keeps the byte count,
        /// 2 * count, at most 250 so it fits in byte 2.
        /// </summary>
        void RespondReadRegisters(ModbusDevice device, byte functionCode, int startAddress, int elementsCount, IServerChannel serverChannel)
        {            
            int bufferLen = 3;//Start this way because of potential exceptions
            mOutBuffer[0] = (byte)device.ServerAddress;

            if (CheckCountAndCreateExceptionIfAppropriate(functionCode, elementsCount, 0x7D) &&
                CheckAddressAndCreateExceptionIfAppropriate(functionCode, startAddress, elementsCount))
            {
                mOutBuffer[1] = functionCode;
                mOutBuffer[2] = (byte)(2 * elementsCount);

                for (int i = 0; i < elementsCount; ++i)
                {
                    short value = device.Registers.GetShortValue(startAddress + i);
                    // Big-endian per register: -2 (0xFFFE) goes out as 0xFF then 0xFE.
                    mOutBuffer[bufferLen] = (byte)(value >> 8);
                    mOutBuffer[bufferLen + 1] = (byte)(value & 0xFF);
                    bufferLen += 2;
                }
            }

            CreateAndSendFrame(serverChannel, bufferLen);
        }

        /// <summary>
        /// After storing the value, the reply echoes the request's address and value.
        /// </summary>
        void RespondWriteRegister(ModbusDevice device, byte functionCode, int address, short val, IServerChannel serverChannel)
        {
            int bufferLen = 3;
            mOutBuffer[0] = (byte)device.ServerAddress;

            if (CheckAddressAndCreateExceptionIfAppropriate(functionCode, address, 1))
            {
                mOutBuffer[1] = functionCode;

                mOutBuffer[2] = (byte)(address >> 8);
                mOutBuffer[3] = (byte)(address & 0xFF);
                
                mOutBuffer[4] = (byte)(val >> 8);
                mOutBuffer[5] = (byte)(val & 0xFF);

                // Stores the value and, if it changed, forwards it to the mapped runtime variable
                // before the reply is sent.
                device.Registers.SetShortValue(address, val);

                bufferLen = 6;
            }

            CreateAndSendFrame(serverChannel, bufferLen);
        }

        /// <summary>
        /// Any non-zero value turns the coil on and stores 1, while 0 stores 0. The reply echoes
        /// the request's raw value bytes whatever they were.
        /// </summary>
        void RespondWriteCoil(ModbusDevice device, byte functionCode, int address, short val, IServerChannel serverChannel)
        {
            int bufferLen = 3;
            mOutBuffer[0] = (byte)device.ServerAddress;

            if (CheckAddressAndCreateExceptionIfAppropriate(functionCode, address, 1))
            {
                mOutBuffer[1] = functionCode;

                mOutBuffer[2] = (byte)(address >> 8);
                mOutBuffer[3] = (byte)(address & 0xFF);

                mOutBuffer[4] = (byte)(val >> 8);
                mOutBuffer[5] = (byte)(val & 0xFF);

                device.InputsAndCoils.SetShortValue(address, (short)((val == 0) ? 0 : 1));

                bufferLen = 6;
            }

            CreateAndSendFrame(serverChannel, bufferLen);
        }

        void RespondWriteCoils(ModbusDevice device, byte functionCode, int address, int indexInInArray, int elementsCount, IServerChannel serverChannel)
        {
            int bufferLen = 3;
            mOutBuffer[0] = (byte)device.ServerAddress;

            //The byte count precedes the coil values in the request
            int byteCount = mInBuffer[indexInInArray - 1];

            // The count may not exceed the bits the request actually carries: a byte count of 2
            // allows up to 16 coils. A count of 0 fails as well.
            if (CheckCountAndCreateExceptionIfAppropriate(functionCode, elementsCount, byteCount * 8) &&
                CheckAddressAndCreateExceptionIfAppropriate(functionCode, address, elementsCount))
            {
                mOutBuffer[1] = functionCode;
                mOutBuffer[2] = (byte)(address >> 8);
                mOutBuffer[3] = (byte)(address & 0xFF);

                mOutBuffer[4] = (byte)(elementsCount >> 8);
                mOutBuffer[5] = (byte)(elementsCount & 0xFF);

                for (int i = 0; i < elementsCount; ++i)
                {
                    // Coils are packed least significant bit first, starting at the byte after the
                    // byte count; coil i comes from byte 7 + i/8, bit i%8, so i = 10 reads bit 2
                    // of byte 8.
                    int indexInBuffer = indexInInArray + i / 8;
                    device.InputsAndCoils.SetShortValue(address + i, (short)(((mInBuffer[indexInBuffer] & (1 << (i % 8))) == 0) ? 0 : 1));
                }

                // The reply echoes only the address and count, with no data.
                bufferLen = 6;
            }

            CreateAndSendFrame(serverChannel, bufferLen);
        }

        void RespondWriteRegisters(ModbusDevice device, byte functionCode, int address, int indexInInArray, int elementsCount, IServerChannel serverChannel)
        {
            int bufferLen = 3;
            mOutBuffer[0] = (byte)device.ServerAddress;

            //The byte count precedes the register values in the request
            int byteCount = mInBuffer[indexInInArray - 1];

            // Two bytes per register, so a byte count of 6 allows at most 3 registers.
            if (CheckCountAndCreateExceptionIfAppropriate(functionCode, elementsCount, byteCount / 2) &&
                CheckAddressAndCreateExceptionIfAppropriate(functionCode, address, elementsCount))
            {
                mOutBuffer[1] = functionCode;
                mOutBuffer[2] = (byte)(address >> 8);
                mOutBuffer[3] = (byte)(address & 0xFF);

                mOutBuffer[4] = (byte)(elementsCount >> 8);
                mOutBuffer[5] = (byte)(elementsCount & 0xFF);

                for (int i = 0; i < elementsCount; ++i)
                {                    
                    // Each register is big-endian, so 0xFF 0xFE becomes -2. Each store may push to
                    // its runtime variable separately, so the registers of one request reach their
                    // variables one at a time rather than together.
                    short val = (short)((mInBuffer[indexInInArray] << 8) | mInBuffer[indexInInArray + 1]);
                    indexInInArray += 2;

                    device.Registers.SetShortValue(address + i, val);
                }

                bufferLen = 6;
            }

            CreateAndSendFrame(serverChannel, bufferLen);
        }

        /// <summary>
        /// Serves both coil and discrete input reads from the single InputsAndCoils area, up to
        /// 2000 elements.
        /// </summary>
        void RespondReadDiscretes(ModbusDevice device, byte functionCode, int startAddress, int elementsCount, IServerChannel serverChannel)
        {            
            int bufferLen = 3;//Start this way because of potential exceptions
            mOutBuffer[0] = (byte)device.ServerAddress;

            if (CheckCountAndCreateExceptionIfAppropriate(functionCode, elementsCount, 2000) &&
                CheckAddressAndCreateExceptionIfAppropriate(functionCode, startAddress, elementsCount))
            {
                mOutBuffer[1] = functionCode;
                // Byte count is the element count divided by 8 and rounded up: 10 elements need 2
                // bytes.
                mOutBuffer[2] = (byte)(elementsCount / 8);

                if (elementsCount % 8 != 0)
                {
                    ++mOutBuffer[2];
                }

                byte data = 0;

                for (int i = 0; i < elementsCount; ++i)
                {
                    short val = device.InputsAndCoils.GetShortValue(startAddress + i);
                    // Bits fill least significant bit first; only positive slot values count as
                    // on, so a slot holding a negative value reads as off.
                    data |= (byte)((((val > 0) ? 1 : 0)) << (i % 8));

                    //Store the byte when it is full or when the last object has been added
                    if (i == elementsCount - 1 || i % 8 == 7)
                    {
                        mOutBuffer[bufferLen++] = data;
                        data = 0;
                    }
                }
            }

            CreateAndSendFrame(serverChannel, bufferLen);
        }
        /// <summary>
        /// Executes the parser code within single command.
        /// </summary>
        /// <param name="serverChannel">Serves for sending-recieving data.</param>
        public void Execute(IServerChannel serverChannel)
        {
               
            // Read the telegram header
            int bytesRead = serverChannel.ReadData(mInBuffer, 0, 2, mLineTimeout);

            // Stays Nothing unless a full two-byte header of server address and function code
            // arrives; the final branch uses that to clear the input.
            TelegramTypes telegramType = TelegramTypes.Nothing;
            int serverAddress = -1;

            if (bytesRead == 2)
            {
                telegramType = (TelegramTypes)mInBuffer[1];
                serverAddress = mInBuffer[0];
                
                // Function codes outside the handled cases get no response and leave the input as
                // it is.
                switch(telegramType)
                {
                    case TelegramTypes.ReadCoils:
                    case TelegramTypes.ReadDiscreteInputs:
                    case TelegramTypes.ReadHoldingRegisters:
                    case TelegramTypes.ReadInputRegisters:
                    {
                        // Fixed-length request: start address, count or value, and CRC, 6 bytes,
                        // making an 8-byte frame that is passed whole to CRC.CheckCrc.
                        bytesRead = serverChannel.ReadData(mInBuffer, 2, 6, mLineTimeout);

                        ModbusDevice device = GetDevice(serverAddress + serverChannel.ChannelIndex * 256);

                        // A short read, an unknown device or a CRC mismatch sends nothing back.
                        if(bytesRead == 6 && device != null && CRC.CheckCrc(mInBuffer, 8))
                        {
                            // Both fields are big-endian 16-bit values, from bytes 2-3 and 4-5.
                            int startAddress = (mInBuffer[2] << 8) | mInBuffer[3];
                            int elementsCount = (mInBuffer[4] << 8) | mInBuffer[5];

                            if (telegramType == TelegramTypes.ReadHoldingRegisters || telegramType == TelegramTypes.ReadInputRegisters)
                            {
                                RespondReadRegisters(device, (byte)telegramType, startAddress, elementsCount, serverChannel);
                            }
                            else
                            {
                                RespondReadDiscretes(device, (byte)telegramType, startAddress, elementsCount, serverChannel);
                            }
                        }                        
                        break;
                    }
                    case TelegramTypes.WriteSingleCoil:
                    case TelegramTypes.WriteSingleRegister:
                    {
                        bytesRead = serverChannel.ReadData(mInBuffer, 2, 6, mLineTimeout);

                        ModbusDevice device = GetDevice(serverAddress + serverChannel.ChannelIndex * 256);

                        if(bytesRead == 6 && device != null && CRC.CheckCrc(mInBuffer, 8))
                        {
                            int address = (mInBuffer[2] << 8) | mInBuffer[3];
                            // Read as signed 16 bits, so 0xFF00 becomes -256; RespondWriteCoil
                            // still treats it as on because it is non-zero.
                            short val = (short)((mInBuffer[4] << 8) | mInBuffer[5]);

                            if(telegramType == TelegramTypes.WriteSingleRegister)
                            {
                                RespondWriteRegister(device, (byte)telegramType, address, val, serverChannel);
                            }
                            else
                            {
                                RespondWriteCoil(device, (byte)telegramType, address, val, serverChannel);

                            }
                        }

                        break;
                    }
                    case TelegramTypes.WriteMultipleCoils:
                    case TelegramTypes.WriteMultipleRegisters:
                    {
                        // Reads address, count and the byte count in byte 6 first, since the byte
                        // count decides how much more to read.
                        bytesRead = serverChannel.ReadData(mInBuffer, 2, 5, mLineTimeout);

                        if (bytesRead == 5)
                        {
                            int address = (mInBuffer[2] << 8) | mInBuffer[3];
                            int elementsCount = (mInBuffer[4] << 8) | mInBuffer[5];
                            // Data bytes plus 2 for the CRC. Writing 3 registers sends a byte
                            // count of 6, so 8 more bytes are read from position 7, giving a
                            // 15-byte frame.
                            int totalBytesRemain = mInBuffer[6] + 2;

                            bytesRead = serverChannel.ReadData(mInBuffer, 7, totalBytesRemain, mLineTimeout);

                            ModbusDevice device = GetDevice(serverAddress + serverChannel.ChannelIndex * 256);

                            // The device is looked up only after the full frame is read, so a
                            // request for an unknown device is consumed entirely before being
                            // ignored.
                            if (bytesRead == totalBytesRemain && device != null && CRC.CheckCrc(mInBuffer, 7 + totalBytesRemain))
                            {
                                if (telegramType == TelegramTypes.WriteMultipleCoils)
                                {
                                    // Data starts at index 7, right after the byte count.
                                    RespondWriteCoils(device, (byte)telegramType, address, 7, elementsCount, serverChannel);
                                }
                                else
                                {
                                    RespondWriteRegisters(device, (byte)telegramType, address, 7, elementsCount, serverChannel);
                                }
                            }
                        }


                        break;
                    }                    
                }

            }

            // A read that returned nothing, at any stage, leads to the pause and input discard
            // below. A partial header with at least one byte leads to the discard alone.
            if (bytesRead <= 0)
            {
                // Wait as long as isn't necessary, but wait some time
                Thread.Sleep(10);
                serverChannel.ClearInput();
            }
            else if (telegramType == TelegramTypes.Nothing)
            {
                // Clear the input if there is no data sent
                serverChannel.ClearInput();
            }
        }
        /// <summary>
        /// Returns null for a key with no configured device by catching the dictionary's
        /// KeyNotFoundException.
        /// </summary>
        ModbusDevice GetDevice(int serverAddress)
        {
            try
            {
                return m_Devices[serverAddress];
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Reference-counted: only the call that raises the counter from 0 to 1 primes every area
        /// once and starts the refresher thread, while later calls only count. Priming uses
        /// AlvoTixConnectionsManager, and a null manager leaves the areas untouched.
        /// </summary>
        public void StartRefreshing()
        {
            lock (mRunningManipulationLock)
            {
                mRunningCounter++;

                if (1 == mRunningCounter)
                {
                    foreach (KeyValuePair<Int32, ModbusDevice> MDKeyValuePair in m_Devices)
                    {                        
                        MDKeyValuePair.Value.InputsAndCoils.RefreshAddressBuffers(mConnectionsManager);
                        MDKeyValuePair.Value.Registers.RefreshAddressBuffers(mConnectionsManager);
                    }

                    mAlvoTixRefreshThread = new Thread(new ThreadStart(ExecuteRefresh));
                    mAlvoTixRefreshThread.Name = "AlvoTix refresher thread.";
                    mAlvoTixRefreshThread.Start();
                }
            }
        }

        /// <summary>
        /// Runs on the refresher thread. It checks the counter under the lock once per cycle and
        /// exits after SetStopRequest calls bring it to 0, so stopping can take up to one sleep
        /// interval plus a refresh pass.
        /// </summary>
        void ExecuteRefresh()
        {
            //Loop while the object is not stopped           
            while (true)
            {
                lock (mRunningManipulationLock)
                {
                    if (0 == mRunningCounter)
                    {
                        break;
                    }
                }

                // The manager is read without the lock, so assigning AlvoTixConnectionsManager
                // takes effect on the next cycle.
                if (mConnectionsManager != null)
                {
                    // Each area takes only its own lock during its pass, so a Modbus request
                    // served in between may see one area refreshed and another not yet.
                    foreach (KeyValuePair<Int32, ModbusDevice> MDKeyValuePair in m_Devices)
                    {
                        MDKeyValuePair.Value.InputsAndCoils.RefreshAddressBuffers(mConnectionsManager);
                        MDKeyValuePair.Value.Registers.RefreshAddressBuffers(mConnectionsManager);
                    }
                }

                Thread.Sleep(1000); //Keep this loop alive and not consume the maximum of the processor
            }
        }

        /// <summary>
        /// Decrements without going below 0; the thread stops only when every start has been
        /// balanced.
        /// </summary>
        public void SetStopRequest()
        {
            lock (mRunningManipulationLock)
            {
                if (mRunningCounter > 0)
                {
                    --mRunningCounter;
                }
            }
        }

        /// <summary>
        /// Blocks up to timeout for the refresher thread to exit and reports whether it did; call
        /// it after SetStopRequest has brought the counter to 0.
        /// </summary>
        public bool WaitForStop(TimeSpan timeout)
        {
            return mAlvoTixRefreshThread.Join(timeout);
        }

        public Guid TypeGuid
        {
            get { return mModbusParserGuid; }
        }

        /// <summary>
        /// Used by StartRefreshing and the refresher thread. SetupParser takes its manager as an
        /// argument instead, so the two may differ.
        /// </summary>
        public RALROVO.AlvoTix.GeneralRuntimeAccessor.ConnectionsManager AlvoTixConnectionsManager
        {
            get
            {
                return mConnectionsManager;
            }
            set
            {
                mConnectionsManager = value;
            }
        }

        /// <summary>
        /// Returns this instance, so every holder of a clone shares the devices, buffers and
        /// refresh counter.
        /// </summary>
        public RALROVO.AlvoTix.CommServer.Shared.Parser.ICommunicationParser CloneParser()
        {
            return this;
        }
        #endregion  
      }
}
