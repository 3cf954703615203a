/*
 * Wraps a serial-port client channel as a server channel. SetupChannel reads port settings from an
 * XML "setup" node into open parameters, Start opens the port with them and starts a background
 * thread, and that thread repeatedly hands this object to the associated parser, which reads and
 * writes through WriteData, ReadData, WaitForData and ClearInput. Parameters must be set, by
 * SetupChannel or the property, before Start, which passes them to the port. Stopping takes two
 * calls: SetStopRequest clears the running flag and signals the parser, then WaitForStop waits on
 * the parser and joins the thread, which closes the port as it exits.
 */
using System;
using RALROVO.AlvoTix.CommServer.Shared.ServerChannel;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;
using System.Xml;
using RALROVO.AlvoTix.CommServer.Shared.Parser;
using System.Threading;
using System.IO.Ports;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.CommServer.SerialChannel
{
    public class SerialServerChannel : IServerChannel
    {
        private SerialClientUpdateChannel mSerialChannel;
        private SerialClientOpenChannelParameters mSerialChannelOpenParameters;
        private ICommunicationParser mAssociatedParser;
        private Thread mServerThread;
        /// <summary>
        /// Volatile so the worker loop sees the false written by SetStopRequest from another
        /// thread.
        /// </summary>
        private volatile bool mRunning;
        private static readonly Guid mSerialChannelGuid = new Guid("C6E87C88-34F3-42cf-A07B-F04E33C1E1C0");

        private int m_ChannelIndex;

        public SerialServerChannel()
        {
            mSerialChannel = new SerialClientUpdateChannel();
        }

        #region IServerChannel Members

        public int ChannelIndex
        {
            get
            {
                return m_ChannelIndex;
            }
            set
            {
                m_ChannelIndex = value;
            }
        }

        public SerialClientOpenChannelParameters SerialChannelOpenParameters
        {
            get { return mSerialChannelOpenParameters; }
            set { mSerialChannelOpenParameters = value; }
        }

        public bool SetupChannel(XmlNode channelData)
        {
            // Only the first child named "setup" is used, because the method returns right after
            // handling it; with no such child the parameters stay unchanged and false is returned.
            foreach (XmlNode child in channelData.ChildNodes)
            {
                if(child.LocalName == "setup")
                {
                    // get the setup data for the serial channels
                    String port = "1";
                    // Each default stands whenever its element is absent, so an empty setup node
                    // still yields port "1", 9600 baud, 8 data bits, no parity, one stop bit and
                    // no handshake.
                    Int32 baudRate = 9600;
                    Int32 dataBits = 8;
                    Parity parity = Parity.None;
                    StopBits stopBits = StopBits.One;
                    Handshake handshake = Handshake.None;

                    // The settings variables are shared across all "serialChannelSetup" nodes, so
                    // a later node's values overwrite an earlier one's.
                    foreach (XmlNode setupChild in child.ChildNodes)
                    {
                        if (setupChild.LocalName == "serialChannelSetup")
                        {
                            foreach (XmlNode chanInfo in setupChild.ChildNodes)
                            {
                                switch (chanInfo.LocalName)
                                {
                                    case "port":
                                        port = chanInfo.InnerText;
                                        break;
                                    case "baudRate":
                                        // Non-integer text is swallowed and the baud rate keeps
                                        // its previous value, normally 9600.
                                        try
                                        {
                                            baudRate = XmlConvert.ToInt32(chanInfo.InnerText);
                                        }
                                        catch {}
                                        break;
                                    case "dataBits":
                                        // Unlike the other settings this has no try block, so
                                        // non-integer text throws out of SetupChannel and no
                                        // parameters are stored.
                                        dataBits = XmlConvert.ToInt32(chanInfo.InnerText);
                                        break;
                                    case "parity":
                                        try
                                        {
                                            // Any parse failure falls back to Parity.None.
                                            parity = (Parity)Auxiliary.EnumParse(typeof(Parity),chanInfo.InnerText);
                                        }
                                        catch
                                        {
                                            parity = Parity.None;
                                        }
                                        break;
                                    case "stopBits":
                                        try
                                        {
                                            // the stop bit parse doesn't seem to like "none"... 
                                            if (chanInfo.InnerText.ToLower() == "none")
                                            {
                                                // The text is lowercased first, so "None", "NONE"
                                                // and "none" all map to one stop bit.
                                                stopBits = StopBits.One;
                                            }
                                            else
                                            {
                                                // The break here leaves the switch at once, which
                                                // skips the same break that would follow the try
                                                // block anyway.
                                                stopBits = (StopBits)Auxiliary.EnumParse(typeof(StopBits), chanInfo.InnerText);
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            stopBits = StopBits.One;
                                        }
                                        break;
                                    case "handshake":
                                        try
                                        {
                                            handshake = (Handshake)Auxiliary.EnumParse(typeof(Handshake), chanInfo.InnerText);
                                        }
                                        catch
                                        {
                                            handshake = Handshake.None;
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    // The same port text fills both of the first two arguments.
                    mSerialChannelOpenParameters =
                        new SerialClientOpenChannelParameters(port, port,
                                                              handshake, parity, stopBits,
                                                              baudRate, dataBits);

                    return true;
                }
            }

            return false;
        }

        public string GetParameterString()
        {
            if (mSerialChannelOpenParameters != null)
            {
                // The port name is prefixed with "COM", so the default setup reads "COM1 opened on
                // 9600 bauds, 8 data bits, None parity, One stop bits, None handshake."
                return String.Format("COM{0} opened on {1} bauds, {2} data bits, {3} parity, {4} stop bits, {5} handshake.", 
                    mSerialChannelOpenParameters.PortName, 
                    mSerialChannelOpenParameters.BaudRate, 
                    mSerialChannelOpenParameters.DataBits, 
                    mSerialChannelOpenParameters.ParityProp, 
                    mSerialChannelOpenParameters.StopBitsProp,
                    mSerialChannelOpenParameters.HandshakeProp);
            }
            else
            {
                return "No parameters set.";
            }
        }

        /// <summary>
        /// The parser is waited on first and then the thread is joined, each with the full timeout,
        /// so the call can take up to twice the timeout; it returns true when no thread was ever
        /// started.
        /// </summary>
        public bool WaitForStop(TimeSpan timeout)
        {
            if (mAssociatedParser != null)
            {
                mAssociatedParser.WaitForStop(timeout);
            }
            if (mServerThread == null)
            {
                return true;
            }
            return mServerThread.Join(timeout);
        }

        public void AssociateParser(ICommunicationParser parser)
        {
            mAssociatedParser = parser;
        }

        #endregion

        #region IServerType Members

        public Guid TypeGuid
        {
            get
            {
                return mSerialChannelGuid;
            }
        }

        /// <summary>
        /// Returns false without starting a second thread if the port is already open, or if
        /// opening it leaves it closed.
        /// </summary>
        public bool Start()
        {
            if (!mSerialChannel.Opened)
            {
                // start the serial channel
                mSerialChannel.OpenParameters =
                    mSerialChannelOpenParameters;
                mSerialChannel.Open();
                
                if (mSerialChannel.Opened)
                {
                    // technically it should not be open; one should test the alive
                    // bit instead. For now, I'll assume that the server is alive
                    // when the port opens.

                    if (mAssociatedParser != null)
                    {
                        // The parser starts refreshing before the thread exists, so it is active
                        // by the time Execute first calls it.
                        mAssociatedParser.StartRefreshing();
                    }
                    
                    // Set before the thread starts; otherwise the loop could test a false flag and
                    // exit at once.
                    mRunning = true;
                    mServerThread = new Thread(new ThreadStart(Execute));
                    mServerThread.Name = "Serial server thread.";
                    mServerThread.Start();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does not wait: the loop ends only after the parser's current Execute call returns, so
        /// callers follow this with WaitForStop.
        /// </summary>
        public bool SetStopRequest()
        {
            if (mAssociatedParser != null)
            {
                mAssociatedParser.SetStopRequest();
            }
            mRunning = false;
            return true;
        }

        #endregion

        /// <summary>
        /// Returns true whether or not a write was issued.
        /// </summary>
        public bool WriteData(Byte[] data, int offset, int len)
        {
            if (mSerialChannel != null)
            {
                mSerialChannel.Write(data, offset, len);
            }
            return true;
        }

        public int ReadData(Byte[] data, int offset, int len, TimeSpan timeout)
        {
            if (mSerialChannel != null)
            {
                // The channel's result is passed straight back; -1 comes only from the branch
                // below, when there is no channel.
                return mSerialChannel.ReadBlock(data, offset, len, timeout);
            }
            return -1;
        }

        public bool WaitForData(TimeSpan timeout)
        {
            if (mSerialChannel != null)
            {
                return mSerialChannel.WaitForData(timeout);
            }
            return false;
        }

        public void ClearInput()
        {
            if (mSerialChannel != null)
            {
                mSerialChannel.ClearInput();
            }

        }

        /// <summary>
        /// Caled in a separate thread; monitor the serial port
        /// </summary>
        private void Execute()
        {
            // Each pass gives the parser control of this channel; with no parser the thread sleeps
            // one second, so a stop request then takes up to about a second to be noticed.
            while (mRunning)
            {
                if (mAssociatedParser != null)
                {
                    mAssociatedParser.Execute(this);
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
            // The port is closed on the worker thread after the loop ends, so once WaitForStop's
            // join succeeds the port has been closed.
            mSerialChannel.Close();
        }
    }
}
