/*
 * Runs one accepted telecontrol connection on a background thread that the constructor starts.
 * Once the initialized flag is set, Execute repeats every 10 ms. On each pass it sends a pending
 * I- or U-format frame from the state machine's builder if the acknowledge window allows, and
 * sends an S-format acknowledge when AcknowledgeStorage asks for one. It then lets
 * ServerStateMachine process its task and reads incoming frames piece by piece, queuing each non-S
 * frame for the state machine. Disconnects and timeouts are raised as exceptions; any exception
 * ends the loop and is logged, after which the socket is closed and the server removes itself from
 * the listener. ForceStop and this cleanup share a lock, so the socket is closed only once.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System.Net.Sockets;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Threading;
using System.Net;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolServer
{
    class TelecontrolSocketServer
    {
        LogInfo m_LogInfo = null;
        IDataUpdateChannel m_ClientChannel;
        DateTime m_LastSocketDataFlow;
        // synchronize closure process
        object m_CloseLock = new object();
        TelecontrolListener m_listener;
        Socket m_socket;
        /// <summary>
        /// Number of bytes of the current frame already in m_TemporaryParser.Buffer; it carries
        /// partial reads across ReceiveTelegram calls.
        /// </summary>
        int m_CurrentReceivedOffset;
        TelegramReceivedState m_TelegramReceivedState;
        UpdaterItemsList m_RegisteredItems;
        TelegramBuilder m_StateMachineBuilder;
        /// <summary>
        /// Used only for S-format acknowledges, so an acknowledge never overwrites a frame in
        /// m_StateMachineBuilder that is still waiting for the window.
        /// </summary>
        TelegramBuilder m_TemporaryBuilder;
        /// <summary>
        /// Receives every incoming frame; its buffer is reused, so each complete frame is copied
        /// before it is queued.
        /// </summary>
        TelegramParser m_TemporaryParser;
        TelecontrolServerDriverParameters m_DriverParameters;
        AcknowledgeStorage m_AcknowledgeStorage;
        ServerStateMachine m_state_machine;
        List<ReadAfterWriteStorage> m_WriteQueue;

        /// <summary>
        /// Volatile because SetInitialized writes it from another thread while the Execute loop
        /// reads it.
        /// </summary>
        private volatile bool m_initialized;

        public List<ReadAfterWriteStorage> WriteQueue
        {
            get { return m_WriteQueue; }
            set { m_WriteQueue = value; }
        }

        public TelecontrolSocketServer(TelecontrolListener listener,Socket socket,IDataUpdateChannel clientChannel)
        {
            m_ClientChannel = clientChannel;
            m_LogInfo = new LogInfo(socket.RemoteEndPoint as IPEndPoint);
            m_LastSocketDataFlow = DateTime.UtcNow;
            m_listener = listener;
            m_socket = socket;
            // Each Receive blocks for at most 200 ms, so the Execute loop keeps cycling and can
            // send while no data arrives; a SendTimeout of 0 lets sends wait without limit.
            m_socket.ReceiveTimeout = 200;
            m_socket.SendTimeout = 0;
            m_TelegramReceivedState = TelegramReceivedState.HeaderInProgress;
            m_RegisteredItems = listener.RegisteredItems;
            m_DriverParameters = listener.DriverParameters;
            // The count sets only the initial capacity; the same list instance goes to the state
            // machine, so both work on one queue.
            m_WriteQueue = new List<ReadAfterWriteStorage>(m_RegisteredItems.Count);
            m_StateMachineBuilder = new TelegramBuilder(m_DriverParameters);
            m_TemporaryBuilder = new TelegramBuilder(m_DriverParameters);
            m_TemporaryParser = new TelegramParser(m_DriverParameters);
            m_AcknowledgeStorage = new AcknowledgeStorage();

            m_state_machine = new ServerStateMachine(m_StateMachineBuilder, m_RegisteredItems, m_DriverParameters, m_WriteQueue, m_LogInfo);

            ThreadStart del = new ThreadStart(Execute);
            Thread thread = new Thread(del);
            thread.IsBackground = true;
            // RunningServers.Count is read before the listener adds this server, so the first
            // connection gets number 0.
            thread.Name = "Telecontrol socket server thread.Thread no. " + listener.RunningServers.Count;
            thread.Priority = ThreadPriority.Normal;
            thread.Start();
            m_initialized = false;
        }

        public void Execute()
        {
            ChannelAction channel_action = ChannelAction.NoAction;            

            m_state_machine.CurrentTask = TelecontrolTask.Idle;

            try
            {
                while (true)
                {
                    // Until SetInitialized(true) is called, the loop only sleeps one second per
                    // pass and neither sends nor reads frames.
                    if (!m_initialized)
                    {
                        Thread.Sleep(1000);
                    }
                    else 
                    {
                        // Check if we want to send a I-frame
                        if ((channel_action & ChannelAction.Send) == ChannelAction.Send)
                        {
                            // While the K window is full, the Send bit stays set and the check
                            // repeats on the next pass.
                            if (m_AcknowledgeStorage.CheckIfSendIsInWindowLimit(m_DriverParameters.K))
                            {
                                    if (m_StateMachineBuilder.GetAPDUFormat() == APDU_Format.I_Format)
                                    {
                                        // The sequence counters are written into the control field
                                        // just before sending, so they match the frames sent and
                                        // received so far.
                                        m_StateMachineBuilder.BuildFormatIControlField(m_AcknowledgeStorage.R_Counter, m_AcknowledgeStorage.S_Counter);
                                        m_LastSocketDataFlow = DateTime.UtcNow;
                                        // The frame length on the wire is the length field plus
                                        // the two header bytes, matching ReceiveTelegram, which
                                        // reads Buffer[1] + 2 bytes.
                                        m_socket.Send(m_StateMachineBuilder.Buffer, m_StateMachineBuilder.GetLength() + 2, SocketFlags.None);
                                        m_AcknowledgeStorage.UpdateRSCountersAfterSend(APDU_Format.I_Format);
                                    }
                                    if (m_StateMachineBuilder.GetAPDUFormat() == APDU_Format.U_Format)
                                    {
                                        // A U-format send does not touch the acknowledge counters
                                        // or m_LastSocketDataFlow.
                                        m_socket.Send(m_StateMachineBuilder.Buffer, m_StateMachineBuilder.GetLength() + 2, SocketFlags.None);
                                    }
                                // XOR clears the bit, which is known to be set here; it is cleared
                                // after one pass through this block whatever the builder's format.
                                channel_action ^= ChannelAction.Send;
                            }
                        }

                        // Check if we need to send a Ack frame
                        if (m_AcknowledgeStorage.ShouldSendACK(m_DriverParameters.T2,m_DriverParameters.W))
                        {
                            m_TemporaryBuilder.BuildFormatS_APDU(m_AcknowledgeStorage.R_Counter);
                            m_LastSocketDataFlow = DateTime.UtcNow;
                            m_socket.Send(m_TemporaryBuilder.Buffer, m_TemporaryBuilder.GetLength() + 2, SocketFlags.None);
                            m_AcknowledgeStorage.UpdateRSCountersAfterSend(APDU_Format.S_Format);
                        }

                        // OR keeps any Send or Receive bit that is still pending from earlier
                        // passes.
                        channel_action |= m_state_machine.ProcessTask();

                        // Check if data should be read
                        if (ReceiveTelegram())
                        {
                            bool receive_enqueued = ReadDataToParser();
                            // The Receive bit is cleared only when the frame was queued for the
                            // state machine; an S-format frame leaves it set.
                            if ((channel_action & ChannelAction.Receive) == ChannelAction.Receive)
                            {
                                if (receive_enqueued)
                                {
                                    channel_action ^= ChannelAction.Receive;
                                }
                            }
                        }

                        if (m_LogInfo != null)
                        {
                            TimeSpan span = DateTime.UtcNow - m_LogInfo.LastLog;
                            // Status is logged at most about once every three minutes while the
                            // loop runs.
                            if (span.TotalMinutes > 3)
                            {
                                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(m_LogInfo.ToString()
                                    + "\r\n\t\t\t\t" + m_AcknowledgeStorage.ToString() + "\r\n"));
                                m_LogInfo.LastLog = DateTime.UtcNow;
                            }
                        }

                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exit from the loop comes through here, including a disconnect found by the
                // receive checks and the exception raised by using the socket after ForceStop has
                // closed it or set it to null.
                string s = string.Empty;
                if (m_LogInfo != null)
                {
                    s = m_LogInfo.ToString();
                }
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("{0}\r\n\t\t\tCounters : {1}\r\n\t\t\tMessage : {2}",s,m_AcknowledgeStorage.ToString(),ex.Message)));
            }

            // close the socket and remove itself from the server list
            // peek up lock - thread safe close of the socket
            lock (m_CloseLock)
            {
                // Null when ForceStop has already closed the socket.
                if (m_socket != null)
                {
                    // shutdown the socket before close
                    try
                    {
                        // Shutdown can throw on a socket the peer has already dropped; the
                        // exception is ignored so that Close still runs.
                        m_socket.Shutdown(SocketShutdown.Both);
                    }
                    catch
                    {
                    }
                    m_socket.Close();
                    m_socket = null;
                }
            }
            // Removal comes last, so the listener's Close sees an empty list only after this
            // socket is closed.
            m_listener.RemoveServer(this);
        }

        ///<summary>
        /// Stops the server thread.(Used only in Dispose method of TelecontrolListener class.)
        ///</summary>
        internal void ForceStop()
        {
            // peek up lock - thread safe close of the socket
            lock (m_CloseLock)
            {
                // Closing here makes the Execute thread's next socket call throw, which sends that
                // thread through its cleanup and RemoveServer.
                if (m_socket != null)
                {
                    // shutdown the socket before close
                    try
                    {
                        m_socket.Shutdown(SocketShutdown.Both);
                    }
                    catch
                    {
                    }
                    m_socket.Close();
                    m_socket = null;
                }
            }
        }

        void InitializeCommunication()
        {
            m_AcknowledgeStorage.Init();
            m_state_machine.Reset();
        }

        int ReceiveToBufferAndCheckConditions(byte[] buffer, int start, int size)
        {
            SocketError errorCode = SocketError.TimedOut;
            // This overload reports socket errors through errorCode instead of throwing them.
            int readbytes = m_socket.Receive(buffer, start, size, SocketFlags.None, out errorCode);

            if (readbytes != 0)
            {
                // don't send testframe when receiving valid data
                m_LastSocketDataFlow = DateTime.UtcNow;
            }

            // A short read or an empty read that timed out is normal; an empty read that succeeded
            // or failed with any other error means the peer closed the connection.
            if (errorCode == SocketError.Success && readbytes == 0 && size > 0)
            {
                throw new Exception("Client disconnected - Connection shutdown by client.");
            }
            else if ((errorCode == SocketError.Success || errorCode == SocketError.WouldBlock
                || errorCode == SocketError.TimedOut)
                && readbytes < size)
            {
                // A short or timed-out read ends the connection only when AcknowledgeStorage
                // reports that the T3 timeout has passed.
                if (m_AcknowledgeStorage.CheckIfNoResponseTimeoutOccured(m_DriverParameters.T3))
                {
                    throw new Exception(string.Format("Client disconnected - No response timeout {0}.",
                            m_DriverParameters.T3));
                }
            }
            else if (errorCode != SocketError.TimedOut && readbytes == 0)
            {
                throw new Exception("Client disconnected - Connection shutdown by client.");
            }

            // check for reading activity on the socket to be always active for 5*T3
            if (DateTime.UtcNow.Subtract(m_LastSocketDataFlow).TotalSeconds > 5 * m_DriverParameters.T3)
            {
                throw new Exception(string.Format("Client disconnected - Timeout - socket isn't alive, no socket read/write during {0} s.",
                        5 * m_DriverParameters.T3));
            }
            return readbytes;
        }

        bool ReceiveTelegram()
        {
            int readed_total = 0;

            // header
            if (m_TelegramReceivedState == TelegramReceivedState.HeaderInProgress)
            {
                // Requests just the missing part of the two header bytes; for example, if one byte
                // arrived earlier, the offset is 1 and one more byte is requested.
                readed_total = ReceiveToBufferAndCheckConditions(m_TemporaryParser.Buffer, m_CurrentReceivedOffset, 2 - m_CurrentReceivedOffset);
                m_CurrentReceivedOffset += readed_total;
                if (m_CurrentReceivedOffset < 2)
                {
                    return false;
                }
                // Once the header is complete, the code falls through to the body read in the same
                // call.
                m_TelegramReceivedState = TelegramReceivedState.BodyInProgress;
            }
            // Buffer[1] is the length byte, so a frame is Buffer[1] + 2 bytes long. Example: with
            // Buffer[1] = 4 and offset 2, 4 bytes are requested; if only 3 arrive, the offset
            // becomes 5 and the next call asks for 1.
            readed_total = ReceiveToBufferAndCheckConditions(m_TemporaryParser.Buffer, m_CurrentReceivedOffset, m_TemporaryParser.Buffer[1] + 2 - m_CurrentReceivedOffset);
            m_CurrentReceivedOffset += readed_total;
            if (m_CurrentReceivedOffset == m_TemporaryParser.Buffer[1] + 2)
            {
                // Resets for the next frame; the finished frame stays in the buffer until the next
                // read overwrites it.
                m_CurrentReceivedOffset = 0;
                m_TelegramReceivedState = TelegramReceivedState.HeaderInProgress;
                return true;
            }
            return false;
        }

        bool ReadDataToParser()
        {
            // S-format frames only acknowledge frames that were sent, so they update the counters
            // and are not queued.
            if (m_TemporaryParser.GetAPDUFormat() == APDU_Format.S_Format)
            {
                m_AcknowledgeStorage.UpdateRSCountersAfterRead(m_TemporaryParser);
                return false;
            }

            // A fresh copy is queued because the next ReceiveTelegram reuses m_TemporaryParser's
            // buffer.
            TelegramParser parser = new TelegramParser(m_DriverParameters);
            parser.CopyBuffer(m_TemporaryParser);
            m_state_machine.EnqueueReceivedTelegram(parser);

            // Only I-format frames update the acknowledge counters on receipt; U-format frames are
            // queued without changing them.
            if (m_TemporaryParser.GetAPDUFormat() == APDU_Format.I_Format)
            {
                m_AcknowledgeStorage.UpdateRSCountersAfterRead(m_TemporaryParser);
            }

            // True tells Execute that a frame reached the state machine.
            return true;
        }

        public bool GetInitialized()
        {
            return m_initialized;
        }

        public void SetInitialized(bool value)
        {
            m_initialized = value;
        }
    }
}
