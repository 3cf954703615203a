using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net.Sockets;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolClient
{
    class ClientStateMachineThread
    {
        enum I_States
        {
            IDLE,
            GENERAL_INTERROGATE_ACT,
            GENERAL_INTERROGATE_ACT_ACK,
            GENERAL_INTERROGATE_IDLE,
            COMMAND_ACT_ACK
        }

        enum U_States
        {
            START_DT_ACT,
            START_DT_CON,
            TEST_FRAME_CON,
            IDLE
        }

        U_States m_Current_U_State;
        DateTime m_LastSentTestFrameStamp;
        DateTime m_U_SendFrameStamp;

        I_States m_Current_I_State;
        DateTime m_I_SendFrameStamp;

        volatile bool m_Running;
        int m_ReadOffset;
        Thread m_CommunicationThread;
        TelegramBuilder m_TelegramBuilder;
        TelegramParser m_TelegramParser;
        AcknowledgeStorage m_AcknowledgeStorage;
        CommandQueue m_CommandQueue;
        IClientDataUpdateChannel m_ClientChannel;
        TelecontrolClientDriverParameters m_DriverParams;
        List<UpdaterItem> m_CommandList;
        DateTime m_LastPeriodeWrite;


        /// <summary>
        /// True while a STARTDT or test frame confirmation is pending.
        /// </summary>
        bool Awaiting_U_Response()
        {
            if (m_Current_U_State == U_States.START_DT_CON ||
                m_Current_U_State == U_States.TEST_FRAME_CON)
                return true;
            return false;
        }

        void Process_U_Frame()
        {
            FormatU flags = m_TelegramParser.ParseFormatUControlField();
            Boolean responseFound = false;
            switch (m_Current_U_State)
            {

                // The confirmation must carry both the confirm flag and VALIDITY; anything else
                // falls through to the unexpected-frame report.
                case U_States.START_DT_CON:
                    if (((flags & FormatU.START_DT_Con) == FormatU.START_DT_Con) &&
                        ((flags & FormatU.VALIDITY) == FormatU.VALIDITY))
                    {
                        responseFound = true;
                        m_Current_U_State = U_States.IDLE;
                    }
                    break;

                case U_States.TEST_FRAME_CON:
                    if (((flags & FormatU.TEST_FR_Con) == FormatU.TEST_FR_Con) &&
                        ((flags & FormatU.VALIDITY) == FormatU.VALIDITY))
                    {
                        // A confirmed test frame restarts the T3 idle period.
                        m_LastSentTestFrameStamp = DateTime.UtcNow;
                        responseFound = true;
                        m_Current_U_State = U_States.IDLE;
                    }
                    break;

                // In IDLE only the peer's test-frame activation is expected; it is answered by
                // SendUConfirmation, which ignores flags without TEST_FR_Act.
                case U_States.IDLE:
                    if ((flags & FormatU.TEST_FR_Act) == FormatU.TEST_FR_Act)
                    {
                        responseFound = true;
                    }
                    SendUConfirmation(flags);

                    break;

            }

            // Unexpected U frames still get a test-frame confirmation if they ask for one, and are
            // reported.
            if (!responseFound)
            {
                SendUConfirmation(flags);
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Unexpected U frame received : " + m_TelegramParser.ToString()));
            }
        }

        void Handle_U_Requests()
        {
            switch (m_Current_U_State)
            {
                case U_States.START_DT_ACT:
                    SendFormatU(FormatU.START_DT_Act);
                    m_Current_U_State = U_States.START_DT_CON;
                    break;

                case U_States.IDLE:
                    // T3 is in seconds. No traffic for T3 sends a test frame and waits for its
                    // confirmation.
                    if ((DateTime.UtcNow - m_LastSentTestFrameStamp).TotalSeconds >= m_DriverParams.T3)
                    {
                        SendFormatU(FormatU.TEST_FR_Act | FormatU.TEST_FR_Con);
                        m_Current_U_State = U_States.TEST_FRAME_CON;
                    }
                    break;


            }
        }

        /// <summary>
        /// Answers a test-frame activation with the same flags minus TEST_FR_Act plus VALIDITY;
        /// other flag sets send nothing.
        /// </summary>
        void SendUConfirmation(FormatU flags)
        {
            if ((flags & FormatU.TEST_FR_Act) == FormatU.TEST_FR_Act)
            {
                flags &= ~FormatU.TEST_FR_Act;
                SendFormatU(flags | FormatU.VALIDITY);
            }
        }

        void SendFormatU(FormatU flags)
        {
            m_TelegramBuilder.BuildFormatU_APDU(flags);
            // The buffer holds two header bytes ahead of the length-counted part, hence
            // GetLength() + 2.
            m_ClientChannel.Write(m_TelegramBuilder.Buffer, 0, m_TelegramBuilder.GetLength() + 2);
            m_TelegramParser.CopyBuffer(m_TelegramBuilder);
            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(m_TelegramParser.ToString()));
            // Only test-frame sends restart the U stamp used by the T1 check in CheckConditions.
            if ((flags & FormatU.TEST_FR_Act) == FormatU.TEST_FR_Act)
                m_U_SendFrameStamp = DateTime.UtcNow;
        }

        void ResetT3()
        {
            m_LastSentTestFrameStamp = DateTime.UtcNow;
        }

        public void Handle_S_Requests()
        {
            if (m_AcknowledgeStorage.ShouldSendACK(m_DriverParams.T2, m_DriverParams.W))
            {
                m_TelegramBuilder.BuildFormatS_APDU(m_AcknowledgeStorage.R_Counter);
                m_ClientChannel.Write(m_TelegramBuilder.Buffer, 0, m_TelegramBuilder.GetLength() + 2);
                m_TelegramParser.CopyBuffer(m_TelegramBuilder);
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("TX :" + m_TelegramParser));
                m_AcknowledgeStorage.UpdateRSCountersAfterSend(APDU_Format.S);
            }
        }

        /// <summary>
        /// True while a reply to a sent general interrogation or command is outstanding.
        /// </summary>
        bool Awaiting_I_Response()
        {
            if (m_Current_I_State == I_States.GENERAL_INTERROGATE_ACT_ACK ||
                m_Current_I_State == I_States.GENERAL_INTERROGATE_IDLE ||
                m_Current_I_State == I_States.COMMAND_ACT_ACK)
                return true;
            return false;
        }

        public void Process_I_Frame()
        {
            Boolean responseFound = false;

            ASDU_Transmission_Causes transmissionCause = m_TelegramParser.GetTransmissonCause();
            ASDU_Types type = m_TelegramParser.GetASDUType();

            switch (m_Current_I_State)
            {
                case I_States.IDLE:
                    if (transmissionCause == ASDU_Transmission_Causes.SPONTANEOUS)
                    {
                        if (m_TelegramParser.ContainsSupportedMonitorASDUType())
                            ParseInformationObjectArray();
                        else
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("RX : Spontanoues frame - Unsupported ASDU Type."));
                        responseFound = true;
                    }
                    break;

                case I_States.GENERAL_INTERROGATE_ACT_ACK:
                    if (type == ASDU_Types.C_IC_NA_1 && transmissionCause == ASDU_Transmission_Causes.ACTIVATION_CON)
                    {
                        m_Current_I_State = I_States.GENERAL_INTERROGATE_IDLE;
                        responseFound = true;
                    }
                    break;

                // After confirmation the station sends interrogated values until it ends with
                // ACTIVATION_TERMINATION, which returns to IDLE.
                case I_States.GENERAL_INTERROGATE_IDLE:
                    if (type == ASDU_Types.C_IC_NA_1 && transmissionCause == ASDU_Transmission_Causes.ACTIVATION_TERMINATION)
                    {
                        m_Current_I_State = I_States.IDLE;
                        responseFound = true;
                    }

                    if (transmissionCause == ASDU_Transmission_Causes.INTERROGATED_BY_STATION)
                    {
                        m_Current_I_State = I_States.GENERAL_INTERROGATE_IDLE;
                        responseFound = true;
                        if (m_TelegramParser.ContainsSupportedMonitorASDUType())
                            ParseInformationObjectArray();
                        else
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("RX : Answer to general interrogate - Unsupported ASDU Type."));
                    }
                    break;

                case I_States.COMMAND_ACT_ACK:
                    // A confirmation counts only if its object address and ASDU type match the
                    // command just sent; otherwise the state stays COMMAND_ACT_ACK until T1 runs
                    // out.
                    if (m_TelegramParser.GetTransmissonCause() == ASDU_Transmission_Causes.ACTIVATION_CON)
                    {
                        CommandStorage currentProcessedCommand = m_CommandQueue.GetLastProcessedCommandInQueue();
                        if (currentProcessedCommand != null)
                        {
                            TelecontrolClientHWAddress currentProcessedCommand_HWAddress = currentProcessedCommand.CommVar.CommunicationParameters as TelecontrolClientHWAddress;

                            int currentOffset = m_TelegramParser.GetStartOffsetOfInformationObjectArray();
                            if (m_TelegramParser.GetInformationObjectAddress(currentOffset) == currentProcessedCommand_HWAddress.InformationObjectAddress &&
                               m_TelegramParser.GetASDUType() == currentProcessedCommand_HWAddress.DataType)
                            {
                                m_Current_I_State = I_States.IDLE;
                                m_CommandQueue.SetExecutedStateOnLastProcessedCommand();
                                responseFound = true;
                            }
                        }
                    }
                    break;


            }

            // Frames not matching the current state are still used: spontaneous values are
            // applied, and activations from the peer are mirrored back as confirmations.
            if (!responseFound)
            {
                HandleUnexpected_I_Frame(transmissionCause);
            }
        }

        public void Handle_I_Requests()
        {
            if (!m_AcknowledgeStorage.CheckIfSendIsInWindowLimit(m_DriverParams.K))
                return;


            switch (m_Current_I_State)
            {
                case I_States.IDLE:
                    // A WritePeriode of 0 turns periodic writes off; otherwise all command items
                    // are queued again each period, in seconds.
                    if (m_DriverParams.WritePeriode != 0)
                    {
                        if(DateTime.UtcNow.Subtract(m_LastPeriodeWrite).TotalSeconds > m_DriverParams.WritePeriode)
                        {
                            foreach (UpdaterItem uvi in m_CommandList)
                                m_CommandQueue.EnqueueCommand(uvi);
                            m_LastPeriodeWrite = DateTime.UtcNow;
                        }
                    }

                    CommandStorage currentCommandToProcess;
                    if (m_CommandQueue.NextCommandToProcess())
                    {
                        currentCommandToProcess = m_CommandQueue.GetFirstUnprocessedCommandInQueue();
                        if (currentCommandToProcess != null)
                        {
                            CommunicationVariable commVar = currentCommandToProcess.CommVar;
                            TelecontrolClientHWAddress HW = commVar.CommunicationParameters as TelecontrolClientHWAddress;
                            // The value is stored before the frame is built, so the frame carries
                            // the value current at send time.
                            currentCommandToProcess.StoreVariableValue();
                            m_TelegramBuilder.BuildCommandAPDU(HW.DataType, currentCommandToProcess.WrittenValue, ASDU_Transmission_Causes.ACTIVATION, HW.InformationObjectAddress);
                            m_TelegramBuilder.BuildFormatIControlField(m_AcknowledgeStorage.R_Counter, m_AcknowledgeStorage.S_Counter);
                            m_ClientChannel.Write(m_TelegramBuilder.Buffer, 0, m_TelegramBuilder.GetLength() + 2);
                            m_TelegramParser.CopyBuffer(m_TelegramBuilder);
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("TX :" + m_TelegramParser));
                            m_AcknowledgeStorage.UpdateRSCountersAfterSend(APDU_Format.I);
                            m_I_SendFrameStamp = DateTime.UtcNow;
                            m_Current_I_State = I_States.COMMAND_ACT_ACK;
                        }
                    }
                    break;
                case I_States.GENERAL_INTERROGATE_ACT:
                    m_TelegramBuilder.BuildFormatIControlField(m_AcknowledgeStorage.R_Counter, m_AcknowledgeStorage.S_Counter);
                    // Interrogation of the configured common address; the state then waits for its
                    // confirmation.
                    m_TelegramBuilder.Build_C_IC_Selection(ASDU_Transmission_Causes.ACTIVATION, 0, m_DriverParams.CommonAddress);
                    m_ClientChannel.Write(m_TelegramBuilder.Buffer, 0, m_TelegramBuilder.GetLength() + 2);
                    m_TelegramParser.CopyBuffer(m_TelegramBuilder);
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("TX :" + m_TelegramParser));
                    m_AcknowledgeStorage.UpdateRSCountersAfterSend(APDU_Format.I);
                    m_I_SendFrameStamp = DateTime.UtcNow;
                    m_Current_I_State = I_States.GENERAL_INTERROGATE_ACT_ACK;
                    break;



            }


        }

        void HandleUnexpected_I_Frame(ASDU_Transmission_Causes parsedTransmissionCause)
        {
            if (m_TelegramParser.ContainsSupportedMonitorASDUType() && parsedTransmissionCause == ASDU_Transmission_Causes.SPONTANEOUS)
            {

                ParseInformationObjectArray();
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("RX : #(I) Unexpected spontaneous frame (waiting for command ACK)"));

            }
            else if ((parsedTransmissionCause == ASDU_Transmission_Causes.ACTIVATION ||
                parsedTransmissionCause == ASDU_Transmission_Causes.DEACTIVATION))
            {
                // The received frame is sent back with only the cause changed to the matching
                // confirmation and new sequence numbers.
                m_TelegramBuilder.CopyBuffer(m_TelegramParser);
                if (parsedTransmissionCause == ASDU_Transmission_Causes.ACTIVATION)
                    m_TelegramBuilder.SetTransmissionCause(ASDU_Transmission_Causes.ACTIVATION_CON);
                if (parsedTransmissionCause == ASDU_Transmission_Causes.DEACTIVATION)
                    m_TelegramBuilder.SetTransmissionCause(ASDU_Transmission_Causes.DEACTIVATION_CON);
                m_TelegramBuilder.BuildFormatIControlField(m_AcknowledgeStorage.R_Counter, m_AcknowledgeStorage.S_Counter);
                m_ClientChannel.Write(m_TelegramBuilder.Buffer, 0, m_TelegramBuilder.GetLength() + 2);
                m_TelegramParser.CopyBuffer(m_TelegramBuilder);
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("TX :" + m_TelegramParser));
                m_AcknowledgeStorage.UpdateRSCountersAfterSend(APDU_Format.I);
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("RX : #(I) Unknown or unexpected command frame (ACK is sent)."));

            }
            else
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("RX : #(I) Unexpected frame - server or connection fault ?"));
        }

        /// <summary>
        /// Walks the information objects of the received ASDU; objects whose address is not a
        /// registered monitor item are skipped by their fixed length for this type.
        /// </summary>
        public void ParseInformationObjectArray()
        {
            CommunicationVariable cv = null;
            ASDU_Types type = m_TelegramParser.GetASDUType();
            int offset = m_TelegramParser.GetStartOffsetOfInformationObjectArray();
            // The loop ends at the end of the frame, length plus the two header bytes.
            while (offset < m_TelegramParser.GetLength() + 2)
            {
                int informationObjectAdress = m_TelegramParser.GetInformationObjectAddress(offset);
                if (m_MonitorItemsDictionary.TryGetValue(informationObjectAdress, out cv))
                    m_TelegramParser.ParseMonitorInformationObject(type, cv, offset);
                offset += m_TelegramParser.GetInformationObjectLength(type);
            }

        }

        /// <summary>
        /// Keyed by information object address; Add throws if two registered items share an
        /// address.
        /// </summary>
        Dictionary<int, CommunicationVariable> m_MonitorItemsDictionary = new Dictionary<int, CommunicationVariable>();

        public ClientStateMachineThread(IClientDataUpdateChannel clientChannel, UpdaterItemsList registeredItems, TelecontrolClientDriverParameters driverParams, CommandQueue commandQueue)
        {
            m_LastPeriodeWrite = DateTime.UtcNow;
            m_ClientChannel = clientChannel;
            m_DriverParams = driverParams;
            m_CommandQueue = commandQueue;
            m_TelegramParser = new TelegramParser(driverParams);
            m_TelegramBuilder = new TelegramBuilder(driverParams);
            m_AcknowledgeStorage = new AcknowledgeStorage();
            //enumerate all registered items
            PrepareMonitorDictionary(registeredItems);
            PrepareCommandList(registeredItems);

            Reset();
        }

        public void Start()
        {
            // All protocol work runs on this one thread, so the state fields need no locking; only
            // m_Running is shared and is volatile.
            m_CommunicationThread = new Thread(new ThreadStart(Execute));
            m_Running = true;
            m_CommunicationThread.Start();
        }

        public void Stop()
        {
            m_Running = false;
            // Blocks until the current pass ends, at most about one read wait plus timeouts.
            m_CommunicationThread.Join();
        }

        public void Execute()
        {
            while (m_Running)
            {
                try
                {
                    if(!m_ClientChannel.Opened)
                    {
                        TcpClientOpenParameters TCPparams = m_ClientChannel.OpenParameters as TcpClientOpenParameters;
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Estabilishing connection to server {0}:{1} common address = {2}", TCPparams.Host, TCPparams.Port, m_DriverParams.CommonAddress)));
                        m_ClientChannel.Open();
                        Reset();
                    }

                    Handle_S_Requests();
                    
                    if (!Awaiting_U_Response() && !Awaiting_I_Response())
                    {

                        Handle_U_Requests();

                        if (!Awaiting_U_Response())
                            Handle_I_Requests();
                    }

                    if (TryToReadIncomingFrameFromSocket())
                    {
                        // Any received frame counts as traffic, so the idle test-frame timer (T3)
                        // restarts from now.
                        ResetT3();
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("RX :" + m_TelegramParser.ToString()));
                        APDU_Format format = m_TelegramParser.GetAPDUFormat();
                        // The sequence check runs before the counters are updated from this frame,
                        // since the update would otherwise hide the mismatch.
                        if (format == APDU_Format.I && m_AcknowledgeStorage.CheckFrameLost(m_TelegramParser))
                            throw new TelecontrolClientException(string.Format("Control field of I frame indicates the frame lost - N(r) > R # ACT : {0}", m_AcknowledgeStorage.ToString()));
                        if (format == APDU_Format.S || format == APDU_Format.I)
                            m_AcknowledgeStorage.UpdateRSCountersAfterRead(m_TelegramParser);

                        if (format == APDU_Format.I)
                            Process_I_Frame();
                        if (format == APDU_Format.U)
                            Process_U_Frame();

                    }
                    // Checked every pass, even when nothing was read, so a silent peer still trips
                    // the T1 timeouts.
                    CheckConditions();
                }
                catch (ClientDataUpdateChannelException cx)
                {
                    SetCommErrorsToAllMonitoredVariables();
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(cx.Message));
                    m_ClientChannel.Close();
                    // Every fault path ends in Reset so the next pass reopens the link and starts
                    // again from STARTDT and a general interrogation.
                    Reset();
                }
                catch (SocketException sx)
                {
                    SetCommErrorsToAllMonitoredVariables();
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Socket exception - server closed connection !!!"));
                    m_ClientChannel.Close();
                    Reset();
                }
                catch (TelecontrolClientException tcx)
                {
                    SetCommErrorsToAllMonitoredVariables();
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(tcx.Message));
                    // A zero-length read before closing; it moves no data.
                    m_ClientChannel.Read(m_TelegramBuilder.Buffer, 0, 0);
                    m_ClientChannel.Close();
                    Reset();
                }
                catch (Exception e)
                {
                    SetCommErrorsToAllMonitoredVariables();
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Unhandled exception : " + e.Message));
                    m_ClientChannel.Close();
                    Reset();
                }

            }

        }

        /// <summary>
        /// Every monitored value is marked NotConnected with the current UTC time on any fault.
        /// </summary>
        public void SetCommErrorsToAllMonitoredVariables()
        {
            foreach (CommunicationVariable commVar in m_MonitorItemsDictionary.Values)
                commVar.SetValueData(ValueSelection.ValueData, new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.NotConnected));
        }

        /// <summary>
        /// Returns both state machines to their start: STARTDT first, then a general interrogation
        /// once data transfer is confirmed. Stamps set to MaxValue give a negative elapsed time, so
        /// no T1 timeout fires before a frame is sent.
        /// </summary>
        public void Reset()
        {
            // Drops any partly read frame so bytes from a closed connection are never joined to a
            // new one.
            m_ReadOffset = 0;
            m_AcknowledgeStorage.Init();
            m_Current_U_State = U_States.START_DT_ACT;
            m_LastSentTestFrameStamp = DateTime.UtcNow;
            m_U_SendFrameStamp = DateTime.MaxValue;
            m_Current_I_State = I_States.GENERAL_INTERROGATE_ACT;
            m_I_SendFrameStamp = DateTime.MaxValue;
            m_CommandQueue.Reset();
        }

        public void CheckConditions()
        {

            if (!m_AcknowledgeStorage.CheckIfSendIsInWindowLimit(1))
            {
                TimeSpan ackSpanSinceSend = DateTime.UtcNow - m_AcknowledgeStorage.S_ACK_Timestamp;
                if (ackSpanSinceSend.TotalSeconds > m_DriverParams.T1)
                    throw new TelecontrolClientException(string.Format("T1 Timeout : No S format ACK # ACT : {0}", m_AcknowledgeStorage.ToString()));
            }


            if (Awaiting_U_Response())
            {
                TimeSpan spanSinceRespond = DateTime.UtcNow - m_U_SendFrameStamp;
                if (spanSinceRespond.TotalSeconds > m_DriverParams.T1)
                    throw new TelecontrolClientException(string.Format("T1 Timeout : No U con frame # {0} U format ACT time : {1} # ACT : {2}",m_Current_U_State.ToString(), m_U_SendFrameStamp.ToString(), m_AcknowledgeStorage.ToString()));
            }

            if(Awaiting_I_Response())
            {
                TimeSpan spanSinceInterrogatePolling = DateTime.UtcNow - m_I_SendFrameStamp;
                if (spanSinceInterrogatePolling.TotalSeconds > m_DriverParams.T1)
                    throw new TelecontrolClientException(string.Format("T1 Timeout : No I ACT_ACK frame # {0}", m_Current_I_State.ToString()));
            }
        }

        /// <summary>
        /// Only items with a telecontrol address and a supported command type are written
        /// periodically.
        /// </summary>
        public void PrepareCommandList(UpdaterItemsList registeredItems)
        {
            m_CommandList = new List<UpdaterItem>();

            foreach (UpdaterItem uvi in registeredItems)
            {
                //convert runtime driver dependent addres paramaters to exemplar related telecontrol
                TelecontrolClientHWAddress currentHW = uvi.CommVariable.CommunicationParameters as TelecontrolClientHWAddress;
                //add to enumerated map, ignore items not to be polled
                if (currentHW != null && TelegramBase.IsSupportedCommandType(currentHW.DataType))
                    m_CommandList.Add(uvi);
            }
        }

        public void PrepareMonitorDictionary(UpdaterItemsList registeredItems)
        {
            foreach (UpdaterItem uvi in registeredItems)
            {
                //convert runtime driver dependent addres paramaters to exemplar related telecontrol
                TelecontrolClientHWAddress currentHW = uvi.CommVariable.CommunicationParameters as TelecontrolClientHWAddress;
                //add to enumerated map, ignore items not to be polled
                if (currentHW != null && TelegramBase.IsSupportedMonitorType(currentHW.DataType))
                    m_MonitorItemsDictionary.Add(currentHW.InformationObjectAddress, uvi.CommVariable);
            }
        }


        bool TryToReadIncomingFrameFromSocket()
        {
            //check if the data are awaited
            Boolean waitSuccess = m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(100));
            if (!waitSuccess)
                return false;

            Int32 readBytes = 0;
            //read two bytes of apdu header if they are not received in the previous step
            if (m_ReadOffset < 2)
            {
                //load fixed APDU header size - startFlag + length = 2
                readBytes += m_ClientChannel.ReadBlock(m_TelegramParser.Buffer, m_ReadOffset, 2 - m_ReadOffset, TimeSpan.FromMilliseconds(10));
                //if the APDU header is loaded successfully, read all remaining bytes
                if (readBytes == 2)
                    readBytes += m_ClientChannel.ReadBlock(m_TelegramParser.Buffer, 2, m_TelegramParser.GetLength(), TimeSpan.FromMilliseconds(10));

            }
            else
                readBytes = m_ClientChannel.ReadBlock(m_TelegramParser.Buffer, m_ReadOffset, m_TelegramParser.GetLength() - m_ReadOffset + 2, TimeSpan.FromMilliseconds(10));

            m_ReadOffset += readBytes;

            if (readBytes == 0 || m_ReadOffset < 2)//nothing received
                return false;

            // A frame is complete when everything after the two header bytes equals the length
            // field; only then is the offset reset for the next frame.
            if (m_ReadOffset - 2 == m_TelegramParser.GetLength())
            {
                m_ReadOffset = 0;
                return true;
            }

            return false;
        }
    }
}
