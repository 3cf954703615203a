/*
 * Serves one accepted client connection on its own background thread. It reads Int32 message types
 * and builds the matching request over the device's configuration, data storage or statistics.
 * Each request reads its payload and produces a response, which is written back. Only login
 * messages are accepted until a phase 1 login result reports success. Any exception ends the
 * session: streams and socket are then closed and the server removes itself from the listener,
 * with m_CloseLock keeping that cleanup and ForceStop from closing the socket twice.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.Server;

namespace RALROVO.AlvoTix.DataAccess.Server
{
    public class SocketServer
    {
        #region Private structures

        /// <summary>
        /// Notified through RemoveServer when Execute finishes.
        /// </summary>
        private IListener m_listener;
        private IAlvoTixDevice m_alvotix_device;
        private Socket m_socket;
        /// <summary>
        /// Held around each response write and its flush.
        /// </summary>
        private object m_send_lock = new object();
        /// <summary>
        /// Guards m_socket for both Execute's cleanup and ForceStop; whichever runs second finds
        /// null and skips.
        /// </summary>
        private object m_CloseLock = new object();

        #endregion

        #region Constructor

        public SocketServer(IListener listener, Socket socket, IAlvoTixDevice alvotix_device)
        {
            m_listener = listener;
            m_socket = socket;
            m_alvotix_device = alvotix_device;
            // A client silent longer than this makes a blocking read throw, which ends the message
            // loop and closes the connection.
            m_socket.ReceiveTimeout = 120000; // 120 sec
            m_socket.SendTimeout = 120000; // 120 sec

            // server thread
            Thread t = new Thread(Execute);
            // A background thread does not keep the process alive.
            t.IsBackground = true;
            t.Name = "Socket server thread.";
            t.Priority = ThreadPriority.BelowNormal;
            // The thread starts before the constructor returns, so Execute may already be running
            // when the caller gets the object.
            t.Start();
        }

        #endregion

        #region Execute

        public void Execute()
        {
            // Kept across loop iterations so the challenge generated in login phase 0 is still
            // there when the later phase arrives on the same connection.
            byte[] challenge = null;
            bool authenticated = false;
            try
            {
                using (Stream stream = new NetworkStream(m_socket))
                using (Stream bufferedStream = new BufferedStream(stream))
                {
                    // Reader and writer share one buffered stream; responses reach the socket only
                    // on Flush.
                    BinaryReader reader = new BinaryReader(bufferedStream);
                    BinaryWriter writer = new BinaryWriter(bufferedStream);
                    try
                    {
                        // message loop
                        while (true)
                        {
                            // The loop has no exit condition and ends only when a read, dispatch
                            // or write throws, for example end of stream or a timeout.
                            MessageType msgType = (MessageType)reader.ReadInt32();

                            // create correct request instance
                            IServerMessageObject request = null;
                            // Every case creates a request and unknown types throw, so request is
                            // never null after the switch. The request is built before the
                            // authentication check, so a non-login message from an unauthenticated
                            // client is rejected before its payload is read.
                            switch (msgType)
                            {
                                case MessageType.Req_Login:
                                    request = new LoginRequest(m_alvotix_device.AlvoTixDeviceConfiguration, LoginAlgorithm.Normal);
                                    break;

                                case MessageType.Req_Simplified_Login:
                                    request = new LoginRequest(m_alvotix_device.AlvoTixDeviceConfiguration, LoginAlgorithm.Simplified);
                                    break;
                                case MessageType.Req_RequestData:
                                    request = new DataRequest(m_alvotix_device.AlvoTixDataStorage);
                                    break;
                                case MessageType.Req_ListData:
                                    request = new ListDataRequest(m_alvotix_device.AlvoTixDataStorage);
                                    break;
                                case MessageType.Req_SetValues:
                                    request = new SetValuesRequest(m_alvotix_device.AlvoTixDataStorage, new RemoteVersion(0, 6, 0, 0));
                                    break;
                                case MessageType.Req_SetHwPriorityUpdate:
                                    request = new HwPriorityUpdateRequest(m_alvotix_device.AlvoTixDeviceConfiguration);
                                    break;
                                case MessageType.Req_ProgramRun:
                                    request = new ProgramRunRequest(m_alvotix_device.AlvoTixDeviceConfiguration);
                                    break;
                                case MessageType.Req_RunMode:
                                    request = new RunModeRequest(m_alvotix_device.AlvoTixDeviceConfiguration);
                                    break;
                                case MessageType.Req_GetBasicDeviceStatistics:
                                    request = new GetBasicDeviceStatisticsRequest(m_alvotix_device.AlvoTixStatistics);
                                    break;
                                case MessageType.Req_SetEverythingToAutomat:
                                    request = new SetEverythingToAutomatRequest(m_alvotix_device.AlvoTixDataStorage, RemoteVersion.DontCareRemoteVersion);
                                    break;
                                case MessageType.Req_RTCCommand:
                                    request = new RTCRequest(m_alvotix_device.AlvoTixDeviceConfiguration);
                                    break;
                                case MessageType.Req_GetLicenseInfo:
                                    request = new GetLicenseInfoRequest(m_alvotix_device.AlvoTixDeviceConfiguration);
                                    break;
                                case MessageType.Req_ProgramStop:
                                    request = new Client.ProgramStopRequest(m_alvotix_device.AlvoTixDeviceConfiguration);
                                    break;
                                case MessageType.Req_GetProjectProperties:
                                    request = new Client.ProjectPropertiesRequest(m_alvotix_device.AlvoTixDeviceConfiguration);
                                    break;
                                case MessageType.Req_GetDescriptionsByNames:
                                    request = new Client.GetDescriptionsByVariableNamesRequest(m_alvotix_device.AlvoTixDataStorage);
                                    break;
                                case MessageType.Req_FileManagerCommand:
                                    // This request also receives the reader in its constructor, in
                                    // addition to the Read call below.
                                    request = new FileManagerCommandRequest(reader, null, null, m_alvotix_device.AlvoTixDeviceConfiguration);
                                    break;
                                default:
                                    throw new ApplicationException("Unknown message for the server");
                            }

                            // check authentication
                            if (!authenticated && msgType != MessageType.Req_Login && msgType != MessageType.Req_Simplified_Login)
                                throw new ApplicationException("User not authenticated");

                            if (request != null)
                            {
                                // read request
                                request.Read(reader);

                                // generate response
                                if (msgType == MessageType.Req_Login)
                                {
                                    // Only the normal login uses a challenge: phase 0 generates a
                                    // new one and remembers it, any other phase reuses the
                                    // remembered one. On a connection that has not yet sent phase
                                    // 0, that remembered value is null.
                                    LoginRequest login_req = request as LoginRequest;
                                    if (login_req != null)
                                    {
                                        if (login_req.Phase == 0)
                                            challenge = login_req.Challenge = Authentication.GenerateChallenge();
                                        else
                                            login_req.Challenge = challenge;
                                    }
                                }

                                // A null response sends nothing and the loop waits for the next
                                // message.
                                IMessageObject response = request.GenerateResponse();
                                if (response != null)
                                {
                                    if (msgType == MessageType.Req_Login || msgType == MessageType.Req_Simplified_Login)
                                    {
                                        LoginRequest login_req = request as LoginRequest;
                                        if (login_req != null)
                                        {
                                            // Only a phase 1 result decides authentication, for
                                            // both login kinds; an unsuccessful phase 1 sets
                                            // authenticated back to false.
                                            if (login_req.Phase == 1)
                                            {

                                                // send response phase
                                                LoginResult result = response as LoginResult;
                                                if (result != null)
                                                {
                                                    authenticated = result.Success;
                                                }
                                            }
                                        }
                                    }

                                    // client has to be unlocked when fileTransferServer remoting is used.
                                    // Reason: file transfer server crashed because of writing to a stream which is already used for response transmission.
                                    //         the stream isn't lockable
                                    lock (m_send_lock)
                                    {
                                        // Whatever Send sets here is not looked at afterwards.
                                        ActionAfterSend action_after_send = ActionAfterSend.ReceiveResponseAndReturn;
                                        response.Send(writer, null, ref action_after_send);
                                        // Without the flush the response would stay in the
                                        // BufferedStream and the client would keep waiting.
                                        writer.Flush();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception that ended the loop, including the EndOfStreamException
                        // BinaryReader throws when the client disconnects, is not reported;
                        // execution continues to cleanup.
                        ex.ToString();
                    }
                    // Each close has its own try so a failure in one does not skip the others.
                    try
                    {
                        reader.Close();
                    }
                    catch { }
                    try
                    {
                        writer.Close();
                    }
                    catch { }
                    try
                    {
                        bufferedStream.Close();
                    }
                    catch { }
                }
            }
            catch (System.Exception ex)
            {
                // Only errors outside the message loop, such as creating the streams, reach this
                // handler.
                Console.Error.WriteLine(ex.Message);
            }
            // Same lock as ForceStop; m_socket is set to null after closing so the other path does
            // not close it again.
            lock (m_CloseLock)
            {
                if (m_socket != null)
                {
                    try
                    {
                        m_socket.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    try
                    {
                        m_socket.Close();
                        m_socket = null;
                    }
                    catch { }
                }
            }
            // Runs at every session end, whether the client left, an error occurred or ForceStop
            // closed the socket.
            m_listener.RemoveServer(this);
        }

        #endregion

        #region ForceStop

        /// <summary>
        /// Closing the socket makes the blocking read in Execute throw, so that thread then runs
        /// its own cleanup, finds m_socket null and goes on to RemoveServer.
        /// </summary>
        public void ForceStop()
        {
            lock (m_CloseLock)
            {
                if (m_socket != null)
                {
                    try
                    {
                        m_socket.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    m_socket.Close();
                    m_socket = null;
                }
            }
        }

        #endregion
    }
}
