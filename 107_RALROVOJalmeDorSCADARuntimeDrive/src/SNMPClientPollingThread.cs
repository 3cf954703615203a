/*
 * Polls SNMP agents for variable values over one UDP socket on a background thread. The
 * constructor groups the registered items by endpoint into a chunk map. The thread loop walks that
 * map, and for each endpoint it repeatedly fills the shared packet with the OIDs that are due,
 * sends a Get request and waits for the matching response. Decoded values are written back to the
 * items by position. The request batch and the packet are shared between these steps, so the
 * prepare, send, receive and update steps must run in that order on the polling thread. When a
 * response does not arrive within ReceiveTimeout, the error delegate is called, and GetFaultyItems
 * then reports the batch that was sent.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Net.Sockets;
using System.Net;
using SnmpSharpNet;
using OPCQuality = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality;
using VariableCommunicationBlock = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationBlockStatus;
using System.Threading;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SNMPClient
{
    // COMMUNICATION ERROR PASSING
    public delegate void CommErrorPassingDelegate();

    internal class SNMPClientPollingThread
    {
        //**************
        // Fields
        //**************

        const Int32 PoolingTimeoutInMicrosSeconds = 1000000;
        /// <summary>
        /// Created once in the constructor, so Start can be called only once, because a Thread
        /// cannot be started twice.
        /// </summary>
        Thread m_PoolingThread;

        Socket m_UdpPoolingSocket;
     
        //flag showing that the thread is running
        volatile bool m_Running;
        //flag showing the first run of polling thread
        bool m_FirstRunningCycle;

        /// <summary>
        /// Receives one datagram per ReceiveFrom call. The decoder reads only the bytes that were
        /// actually received.
        /// </summary>
        byte[] m_ReadBuffer = new byte[16536];

        /// <summary>
        /// Pre-incremented before each request. GetResponse accepts only a response that carries
        /// the current value.
        /// </summary>
        Int32 m_RequestIdCounter = 0;

        /// <summary>
        /// One array of items per agent endpoint. Execute walks each array in batches.
        /// </summary>
        Dictionary<IPEndPoint, UpdaterItem[]> m_ChunkMap;
        /// <summary>
        /// Holds the items of the batch in flight, in the same order as their OIDs in the request
        /// PDU. Entries after the batch count are null.
        /// </summary>
        UpdaterItem[] m_TempChunkArray;

        SNMPClientDriverParameters m_DriverParameters;
        CommErrorPassingDelegate OnCommunicationError;
        private IDataUpdateChannel m_CommunicationChannel;

        /// <summary>
        /// One packet object is reused both for building requests and for decoding responses. Each
        /// use resets its PDU first.
        /// </summary>
        SnmpPacket m_SnmpPacket;
        //**************
        // Methods
        //**************
        public SNMPClientPollingThread(UpdaterItemsList registeredItems, SNMPClientDriverParameters driverParameters,
                             CommErrorPassingDelegate errorDelegate, IDataUpdateChannel commChannel)
        {

            m_ChunkMap = SNMPClientAuxiliary.CreateChunkMap(registeredItems);
            m_CommunicationChannel = commChannel;
            m_DriverParameters = driverParameters;
            OnCommunicationError = errorDelegate;
            // PrepareNextChunk never puts more than MaxOIDCountInRequest items in a batch, so this
            // size bounds every batch.
            m_TempChunkArray = new UpdaterItem[m_DriverParameters.MaxOIDCountInRequest];
            m_SnmpPacket = SNMPClientAuxiliary.InitializeSNMPPacket(driverParameters.SnmpVersion, driverParameters.CommunityString,false);
            m_UdpPoolingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_PoolingThread = new System.Threading.Thread(Execute);
        }

        public void Start()
        {
            m_Running = true;
            m_FirstRunningCycle = true;
            m_PoolingThread.Start();
        }
        public void Stop()
        {
            // The thread sees this flag only at the top of its loop and before each request. Join
            // can therefore block until the current response wait, which can last up to
            // ReceiveTimeout, and the pause after it have finished.
            m_Running = false;
            //wait for completion
            m_PoolingThread.Join();
        }

        /// <summary>
        /// Invokes during communication error event. Returns all the items (OID's) which
        /// were unsuccessfully read during previous polling cycle
        /// </summary>
        /// <returns>items sent to the remote device during previous cycle</returns>
        public UpdaterItem[] GetFaultyItems()
        {
            List<UpdaterItem> items = new List<UpdaterItem>();
            // Collects the non-null entries in order. Because PrepareNextChunk nulls the tail, the
            // result is exactly the last prepared batch.
            for (int i = 0; i < m_TempChunkArray.Length; i++)
            {
                if (m_TempChunkArray[i] != null)
                {
                    items.Add(m_TempChunkArray[i]);
                }
            }
            return items.ToArray();
        }
         
        bool GetResponse(IPEndPoint receiveEndPoint)
        {
            // Waits at most one second (1,000,000 µs). If nothing arrives, control falls through
            // to the timeout message, and Execute keeps calling this method until ReceiveTimeout
            // has elapsed.
            if (m_UdpPoolingSocket.Poll(PoolingTimeoutInMicrosSeconds, SelectMode.SelectRead))
            {
                //response received
                EndPoint ep = receiveEndPoint;
                Int32 read_length = m_UdpPoolingSocket.ReceiveFrom(m_ReadBuffer, ref ep);
                // Check if the address of the receive endpoint matches the
                // address we are expecting response from   
                if (!receiveEndPoint.Address.Equals(((IPEndPoint) ep).Address) || receiveEndPoint.Port != ((IPEndPoint) ep).Port)
                {
                    if (m_CommunicationChannel.PortMonitorActive)
                    {
                        m_CommunicationChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription(String.Format("Unknown response source. Expected {0}. Received from {1}.", receiveEndPoint.ToString(), (ep as IPEndPoint).ToString())));
                    }
                    return false;
                }

                // Clears the varbinds of the outgoing request so that decoding leaves only the
                // response values in the PDU.
                m_SnmpPacket.Pdu.Reset();
                try
                {
                    m_SnmpPacket.decode(m_ReadBuffer, read_length);
                }
                catch(Exception e)
                {
                    if (m_CommunicationChannel.PortMonitorActive)
                    {
                        m_CommunicationChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription("Packet decoding error:" + e.Message));
                    }
                    return false;
                }
                // Check for response validity
                if (m_SnmpPacket.Pdu.Type == PduType.Response)
                {
                    // A late reply to an earlier request carries an older id and is rejected here.
                    // Its values are therefore never mapped onto the current batch.
                    if (m_SnmpPacket.Pdu.RequestId != m_RequestIdCounter)
                    {
                        if (m_CommunicationChannel.PortMonitorActive)
                        {
                            m_CommunicationChannel.LaunchDataTransmissionEvent(
                                new TransmittedDataDescription(
                                    String.Format("SnmpPacket Request Id mismatch. Expected Id = {0} Received Id = {1}.", m_RequestIdCounter, m_SnmpPacket.Pdu.RequestId)));
                        }
                        return false;
                    }

                    UpdateVariables();
                    return true;
                }
            }
            // Unlike the other messages, this one is sent whether or not the port monitor is
            // active.
            m_CommunicationChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Response timeout.")));
            return false;
        }

         Int32 PrepareNextChunk(UpdaterItem[] chunk, ref Int32 lastIndex)
        {
            // Empties the varbind list so the packet carries only the OIDs of this batch.
            m_SnmpPacket.Pdu.Reset();
            Int32 oidCount = 0;
            // lastIndex persists across calls. For example, with 25 items that are all due and a
            // limit of 10, successive calls take indices 0–9, 10–19 and 20–24 and return 10, 10
            // and 5. The next call then returns 0, which ends that endpoint's loop.
            while (lastIndex < chunk.Length && oidCount < m_DriverParameters.MaxOIDCountInRequest)
            {
                //OIDs which aren't responding won't be requested until the specified time expire
                if ((chunk[lastIndex].CommVariable.CommunicationBlock & VariableCommunicationBlock.READ) !=
                    VariableCommunicationBlock.READ
                    && chunk[lastIndex].PenaltyRestart < DateTime.UtcNow)
                {
                    //get attributes for this item (quality and timestamp are imortant here)
                    RuntimeValueAttributes attrs =
                        chunk[lastIndex].CommVariable.GetValueData(ValueSelection.RAW);
                    //only non polled or badly communicated values are updated (i.e. re-read from the remote source)
                    if (m_FirstRunningCycle || (attrs.Quality&OPCQuality.GOOD) != OPCQuality.GOOD
                        || (attrs.Time + chunk[lastIndex].CommVariable.UpdatePeriod) < DateTime.UtcNow)
                    {
                        SNMPClientAddress servAddress = chunk[lastIndex].CommVariable.CommunicationParameters as SNMPClientAddress;
                        // The array index and the varbind position stay equal, and UpdateVariables
                        // relies on that pairing.
                        m_TempChunkArray[oidCount++] = chunk[lastIndex];
                        m_SnmpPacket.Pdu.VbList.Add(servAddress.OID);
                    }
                }
                lastIndex++;
            }
            //clear remaining
            for (int i = oidCount; i < m_TempChunkArray.Length; i++)
            {
                m_TempChunkArray[i] = null;
            }
            // Zero means that no further item of this endpoint needs reading in this pass.
            return oidCount;
        }

        void UpdateVariables()
        {
            // Parse response packet
            for (int i = 0; i < m_SnmpPacket.Pdu.VbCount; i++)
            {
                // Varbind i is matched to m_TempChunkArray[i], so this depends on the agent
                // returning the varbinds in request order.
                if (!SNMPClientAuxiliary.ParseVariable(m_SnmpPacket.Pdu[i], m_TempChunkArray[i]))
                {
                    //The type of the variable is not supported
                    if (m_CommunicationChannel.PortMonitorActive)
                    {
                        m_CommunicationChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription(String.Format("Update variables: {0}. Unsupported variable type: {1}.",
                            m_TempChunkArray[i].CommVariable.Name, SnmpConstants.GetTypeName(m_SnmpPacket.Pdu[i].Value.Type))));
                    }
                    // Marks the item bad with the current time. Because its quality is then not
                    // GOOD, the next pass requests it again.
                    m_TempChunkArray[i].CommVariable.SetValueData(ValueSelection.RAW, RuntimeValueAttributes.NowAndBad);
                }
            }
        }

       
        /// <summary>
        /// Polling thread
        /// </summary>
        void Execute()
        {

            while (m_Running)
            {
                // A 50 ms pause starts every pass over all endpoints, even when nothing was due.
                System.Threading.Thread.Sleep(50);
                try
                {
                    //loop over all the corresponding systems
                    foreach (KeyValuePair<IPEndPoint, UpdaterItem[]> endPointChunk in m_ChunkMap)
                    {
                        IPEndPoint receiveEndPoint = endPointChunk.Key;
                        UpdaterItem[] chunk = endPointChunk.Value;
                        Int32 lastIndex = 0;
                        // Sends batches until this endpoint has no remaining due items for this
                        // pass.
                        while (PrepareNextChunk(chunk, ref lastIndex) > 0)
                        {
                            if (m_Running == false)
                            {
                                // Leaves the thread at once, without finishing the pass or
                                // clearing the first-cycle flag.
                                return;
                            }
                            try
                            {
                                // Prepare outgoing packet
                                m_SnmpPacket.Pdu.Type = PduType.Get;
                                // GetResponse compares the reply's id with this incremented value.
                                m_SnmpPacket.Pdu.RequestId = ++m_RequestIdCounter;
                                m_CommunicationChannel.LaunchDataTransmissionEvent(
                                    new TransmittedDataDescription(String.Format("Sending request to {0} with OID's:", receiveEndPoint.ToString())));
                                m_SnmpPacket.Pdu.VbList.OidArray();

                                // Encode and send SnmpPacket
                                Byte[] encoded_request = m_SnmpPacket.encode();
                                m_UdpPoolingSocket.SendTo(encoded_request, receiveEndPoint);

                                // Start of the wait measured against ReceiveTimeout, which is in
                                // milliseconds.
                                DateTime startTime = DateTime.UtcNow;

                                //until response or timeout
                                while (!GetResponse(receiveEndPoint))
                                {
                                    //if timeout triggered then the received flag is off 
                                    //and all variables are set to bad

                                    if (DateTime.UtcNow.Subtract(startTime).TotalMilliseconds >
                                        m_DriverParameters.ReceiveTimeout)
                                    {
                                        // On timeout the batch values are left untouched, and the
                                        // error handler can read the batch through GetFaultyItems.
                                        if (OnCommunicationError != null)
                                        {
                                            //notify for communication error
                                            OnCommunicationError();
                                        }
                                        // Gives up on this batch. After the pause, the loop moves
                                        // on to the next batch of the same endpoint.
                                        break;
                                    }
                                }

                                //sleep certain amount of time between two requests
                                System.Threading.Thread.Sleep(m_DriverParameters.PauseBetweenRequests);

                            }
                            catch (Exception e)
                            {
                               //flag error in communication
                                if (m_CommunicationChannel.PortMonitorActive)
                                {
                                    // A failure while sending or receiving one batch is reported
                                    // here, and the loop carries on with the next batch.
                                    m_CommunicationChannel.LaunchDataTransmissionEvent(
                                        new TransmittedDataDescription("Exception in comm. thread: " + e.Message));
                                }
                                OnCommunicationError();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    //flag error in communication
                    m_CommunicationChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription("Exception in communication thread: " + e.Message));
                }

                // From the second pass on, only items that are bad, stale or due by their update
                // period are requested.
                m_FirstRunningCycle = false;
            }
        }

    }

}
