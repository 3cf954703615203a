/*
 * Drives a GSM modem over a serial port with AT commands: it opens the port, runs the start-up
 * sequence (echo off, new-message notices off, SIM PIN, text mode, SIM storage, per-kind extras),
 * and then sends, reads, lists and deletes SMS messages and queries signal strength, USSD replies,
 * the operator and the modem identity. Every command goes through WriteAndReadResponse, which
 * discards pending input, writes the ASCII bytes and hands over to ReadResponse. ReadResponse
 * polls the port, builds up the reply text and sorts it with regular expressions into GSMResponse
 * flags, stopping at the first recognised reply or at the timeout. All calls share one port, one
 * command buffer and the last-used encoding with no locking, so commands must be issued one at a
 * time. Open must come first, and SimpleInitialize (or InitBeforePin, WritePin and InitAfterPin in
 * that order) must run before the message operations.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO.Ports;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace RALROVO.GSMSMS
{
    ///////////////////////////////////////////////

    public enum MessageStore
    {
        MobileEquipment = 0, // ME
        MobileTerminal = 1, // MT
        Sim = 2, // SM
        StatusReports = 3, // SR
        Broadcast = 4, // BM
        /// <summary>
        /// Names no store: SetMessageStore stops its parameter list at the first DontChange, and
        /// MessageStoreToString turns it into an empty string.
        /// </summary>
        DontChange = 5
    }

    ///////////////////////////////////////////////

    public enum MessageFormat
    {
        /// <summary>
        /// SetMessageFormat writes the integer value straight into at+cmgf, so the numbers must
        /// stay 0 and 1.
        /// </summary>
        Pdu = 0, // AT+CMGF=0
        Text = 1, // AT+CMGF=1
    }

    ///////////////////////////////////////////////

    public enum SmsMessageStatus
    {
        /// <summary>
        /// MessageStatusFromString maps "rec read" to Read and every other status text to Unread.
        /// </summary>
        Read = 0,
        Unread = 1,
    }

    ///////////////////////////////////////////////

    public enum SmsEncodingType
    {
        /// <summary>
        /// For the two modem kinds that CheckSetSmsEncoding handles, Default selects the GSM
        /// character set with data coding 0 and Utf16Be selects UCS2 with data coding 8; other
        /// kinds send nothing.
        /// </summary>
        Default = 0,
        Utf16Be = 1,
    }

    ///////////////////////////////////////////////

    public struct SmsMessage
    {
        /// <summary>
        /// MessageNumber is the storage index from the listing reply, the same number that ReadSMS
        /// and DeleteSMS take as slot.
        /// </summary>
        public int MessageNumber;
        public SmsMessageStatus Status;
        public string PhoneNumber;
        /// <summary>
        /// TimeStamp falls back to the local DateTime.Now when the time stamp text is shorter than
        /// 20 characters.
        /// </summary>
        public DateTime TimeStamp;
        public string Text;
    }

    ///////////////////////////////////////////////

    [Flags]
    internal enum GSMResponse
    {
        /// <summary>
        /// ReadResponse ORs together every pattern it finds, so a value can hold several flags;
        /// callers that compare with == accept only that single flag. Nothing also stands for no
        /// reply before the timeout.
        /// </summary>
        Nothing = 0,
        OK = 1,
        Error = 2,
        PINReady = 4,
        PINRequest = 8,
        SMSCame = 16,
        SMSRead = 32,
        SendMessageCursor = 64,
        SMSSent = 128
    }

    ///////////////////////////////////////////////

    public enum SimPinStatus
    {
        /// <summary>
        /// Error is also returned when no port is open or the reply matched neither PIN pattern.
        /// </summary>
        Error = 0,
        Ready = 1,
        Required = 2,
    }

    ///////////////////////////////////////////////

    public enum GSMModemKind
    {
        /// <summary>
        /// Several members below are aliases that share a value with another member, so a switch
        /// case on a named kind also catches its aliases.
        /// </summary>
        Wavecom = 0,
        SiemensTC35i = 1,
        Siemens = SiemensTC35i, // the prototype's (173) reaction settings default
        General = 2,
        SierraAirLinkFXT0009 = 3,
        SiemensES75 = 4,
        GemaltoCinterionBGS5 = 5,
        SAGEM_MC75 = General, // the alarms repository's (166) default modem
        FastModem = Wavecom, // the alarm messaging definitions (407) and engine (347): Wavecom's Fastrack modems
        Ts_27 = General // the same: plain 3GPP TS 27.005 AT commands
    }

    ///////////////////////////////////////////////

    public enum OperatorFormat
    {
        /// <summary>
        /// The value is sent as the second parameter of AT+COPS=3,{0}; the alias shares 2.
        /// </summary>
        Alphanumeric = 0,
        GsmLocalAreaId = 2,
        MobileCountryCodeAndMobileNetworkCode = GsmLocalAreaId // the numeric operator code, 166's name
    }

    ///////////////////////////////////////////////

    public class GSMModem
    {

        #region Constants

        /// <summary>
        /// Static, so all instances share it; command traffic is traced at Verbose, failed or
        /// unrecognised replies at Error.
        /// </summary>
        private static TraceSource m_Trace = new TraceSource("RALROVO.GSMSMS.GSMModem");
        
        /// <summary>
        /// Command templates filled in with string.Format; most end in CR LF, but SEND_SMS_1 ends
        /// only in CR, after which the modem answers with the "&gt; " text prompt.
        /// </summary>
        private string INIT_SIM_PIN     = "AT+CPIN?\r\n";
        private string SET_SIM_PIN      = "AT+CPIN={0}\r\n";
        private string SEND_SMS_1       = "AT+CMGS=\"{0}\"\r";
        /// <summary>
        /// Ctrl-Z (0x1A) ends text entry after AT+CMGS in text mode.
        /// </summary>
        private string SEND_SMS_2       = "{0}\x1A\r\n";
        private string READ_MESSAGE     = "AT+CMGR={0}\r\n";
        private string DELETE_MESSAGE   = "AT+CMGD={0}\r\n";
        private string READ_CSQ         = "AT+CSQ\r\n";
        private string CUSD_SERVICE     = "AT+CUSD=1,\"{0}\"\r\n";
        private string COPS_SET_FMT     = "AT+COPS=3,{0}\r\n";

        #endregion

        #region Timeouts
        
        /// <summary>
        /// Each bounds one ReadResponse wait loop; m_InitTimeout is used for the PIN status query.
        /// </summary>
        private TimeSpan m_InitTimeout  = TimeSpan.FromSeconds(20);
        private TimeSpan m_DeleteSmsTimeout = TimeSpan.FromSeconds(1);
        private TimeSpan m_ReadSmsTimeout = TimeSpan.FromSeconds(1);
        private TimeSpan m_SendSmsTimeout = TimeSpan.FromSeconds(20);
        private TimeSpan m_CleanupTimeout = TimeSpan.FromSeconds(5);
        private TimeSpan m_GenericAtTimeout = TimeSpan.FromSeconds(20);
        private TimeSpan m_SetPinTimeout = TimeSpan.FromSeconds(20);
        
        /// <summary>
        /// Applied to the SerialPort only inside Open, so new values take effect on the next Open.
        /// </summary>
        private TimeSpan m_PortReadTimeout = TimeSpan.FromSeconds(1);
        private TimeSpan m_PortWriteTimeout = TimeSpan.FromSeconds(10);


        /// <summary>
        /// Wait for the network's +CUSD reply after the command itself was acknowledged; the long
        /// constructor leaves it at 20 seconds.
        /// </summary>
        private TimeSpan m_CUSDTimeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// ReadResponse sleeps this long between polls, so a timeout can be overrun by up to one
        /// step.
        /// </summary>
        private TimeSpan m_TimeoutStep = TimeSpan.FromMilliseconds(100);

        #endregion

        #region Variables

        /// <summary>
        /// Matched against the whole reply gathered so far in ReadResponse; m_regex_sms_read is run
        /// again in ReadSMS and m_regex_csq in GetSignalQuality to pull out groups.
        /// </summary>
        private Regex m_regex_ok = null;
        private Regex m_regex_error = null;
        private Regex m_regex_sms_read = null;
        private Regex m_regex_pin_ready = null;
        private Regex m_regex_pin_require = null;
        private Regex m_regex_sms_came = null;
        private Regex m_regex_send_message_cursor = null;
        private Regex m_regex_message_sent = null;
        private Regex m_regex_cusd_resp = null;
        private Regex m_regex_csq = null;

        /// <summary>
        /// Sent by SimpleInitialize only when the SIM reports that it needs a PIN.
        /// </summary>
        private string m_pin;

        private SerialPort mPort;
        /// <summary>
        /// Encoding for which CheckSetSmsEncoding last sent commands; it starts as Default and lets
        /// repeated calls skip resending.
        /// </summary>
        private SmsEncodingType m_SmsLastUsedEncoding;
        
        private GSMModemKind mModemKind;

        /// <summary>
        /// Both hold 256 bytes: m_read_buffer receives raw port reads and m_command_buffer is
        /// ReadResponse's target, so a single read asks for at most 255 bytes.
        /// </summary>
        private byte[] m_read_buffer;
        private byte[] m_command_buffer;

        /// <summary>
        /// Saved by Open so that Reopen can open the same port again after a failed write.
        /// </summary>
        private int m_PortNumber;
        private int m_BaudRate;

        #endregion

        #region Property
        
        /// <summary>
        /// A new kind takes effect on the next InitAfterPin or send; setup already sent for the old
        /// kind is not undone.
        /// </summary>
        public GSMModemKind ModemKind
        {
            get
            {
                return mModemKind;
            }
            set
            {
                mModemKind = value;
            }
        }

        public string Pin
        {
            get
            {
                return m_pin;
            }
            set
            {
                m_pin = value;
            }
        }

        /// <summary>
        /// Read-only; it changes only when CheckSetSmsEncoding actually sends commands.
        /// </summary>
        public SmsEncodingType SmsLastUsedEncoding
        {
            get
            {
                return m_SmsLastUsedEncoding;
            }
        }

        public static TraceSource Trace
        {
            get
            {
                return GSMModem.m_Trace;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Uses the General kind, for which no kind-specific commands are sent.
        /// </summary>
        public GSMModem(string pin)
            : this(pin, GSMModemKind.General)
        {
        }

        /// <summary>
        /// The port stays closed here; Open must be called before any command.
        /// </summary>
        public GSMModem(string pin, GSMModemKind modemKind)
        {
            m_pin = pin;
            mPort = null;

            m_read_buffer = new byte[256];
            m_command_buffer = new byte[256];

            mModemKind = modemKind;

            // Compiled because every poll matches all patterns again; IgnoreCase goes with
            // CultureInvariant so case folding does not depend on the current culture.
            RegexOptions rgxopt = RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
            // The OK pattern is unanchored, so any reply that contains OK counts. The others start
            // with ^ and need the reply to begin with CR LF, which holds only once echo is off and
            // no echoed command comes first.
            this.m_regex_ok = new Regex("\\r\\nOK\\r\\n", rgxopt);
            this.m_regex_error = new Regex("^\\r\\nERROR\\r\\n", rgxopt);
            this.m_regex_pin_ready = new Regex("^\\r\\n\\+CPIN: READY\\r\\n", rgxopt);
            this.m_regex_pin_require = new Regex("^\\r\\n\\+CPIN: SIM PIN\\r\\n", rgxopt);
            // Example: "\r\n+CMGR: \"REC READ\",\"+123\",,\"stamp\"\r\nHello\r\n\r\nOK\r\n" gives
            // number "+123" and text "Hello"; "." does not cross line ends, so the text must be a
            // single line.
            this.m_regex_sms_read = new Regex("^\\r\\n\\+CMGR: \"(?<status>[^,\"]*)\",\"(?<number>[^,\"]*)\",.*\"\\r\\n(?<text>.*)\\r\\n\\r\\nOK\\r\\n", rgxopt);
            this.m_regex_sms_came = new Regex("^\\r\\n\\+CMTI: \"(?<status>.*)\",(?<number>.*)\\r\\n", rgxopt);
            this.m_regex_send_message_cursor = new Regex("^\\r\\n> ", rgxopt);
            // Anchored at the end, so it fires only once the final OK has arrived after the +CMGS
            // reference.
            this.m_regex_message_sent = new Regex("\\r\\n\\+CMGS: (?<number>.*)\\r\\n\\r\\nOK\\r\\n$", rgxopt);

            this.m_regex_cusd_resp = new Regex(@"^\r\n+CUSD:(.*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // Captures the two numbers of the +CSQ reply; only the first is used.
            this.m_regex_csq = new Regex(@"^\r\n\+CSQ: ([0-9]*),([0-9]*)\r\n", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Its parameters come in a different order from the field list; m_CUSDTimeout is not among
        /// them.
        /// </summary>
        public GSMModem(string pin, GSMModemKind modemKind, TimeSpan tStep, TimeSpan tPin, TimeSpan tGeneric, TimeSpan tCleanup, TimeSpan tSend, TimeSpan tRead, TimeSpan tDelete, TimeSpan tInit, TimeSpan tPortRead, TimeSpan tPortWrite)
            : this(pin, modemKind)
        {
            m_TimeoutStep = tStep;
            m_CleanupTimeout = tCleanup;
            m_GenericAtTimeout = tGeneric;
            m_DeleteSmsTimeout = tDelete;
            m_SendSmsTimeout = tSend;
            m_ReadSmsTimeout = tRead;
            m_SetPinTimeout = tPin;
            m_InitTimeout = tInit;
            m_PortReadTimeout = tPortRead;
            m_PortWriteTimeout = tPortWrite;
        }

        #endregion

        #region Port functions

        /// <summary>
        /// Saves port and baud rate before trying, closes any open port first, and returns false on
        /// any exception instead of throwing.
        /// </summary>
        public bool Open(int port, int baudrate)
        {
            try
            {
                m_PortNumber = port;
                m_BaudRate = baudrate;

                if (mPort != null)
                {
                    mPort.Close();
                    mPort = null;
                }

                // Example: port 1 becomes "COM1" off Unix and "/dev/ttyS0" on Unix;
                // XmlConvert.ToString writes the digits without regard to culture.
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                {
                    mPort = new SerialPort("COM" + XmlConvert.ToString(port), baudrate, Parity.None, 8, StopBits.One);
                }
                else
                {
                    mPort = new SerialPort("/dev/ttyS" + XmlConvert.ToString(port - 1), baudrate, Parity.None, 8, StopBits.One);
                }

                // RTS/CTS hardware flow control, so the modem must be wired for it.
                mPort.Handshake = Handshake.RequestToSend;
                mPort.ReadTimeout = (int)m_PortReadTimeout.TotalMilliseconds;
                mPort.WriteTimeout = (int)m_PortWriteTimeout.TotalMilliseconds;

                mPort.Open();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Needs mPort to be non-null (it dereferences it) and reopens only a closed port; Open's
        /// result is ignored.
        /// </summary>
        public void Reopen()
        {
            if (!mPort.IsOpen)
            {
                Open(m_PortNumber, m_BaudRate);
            }
        }

        /// <summary>
        /// Always returns true; after it, Write and Read do nothing until the next Open.
        /// </summary>
        public bool Close()
        {
            if (mPort != null && mPort.IsOpen)
                mPort.Close();

            mPort = null;
            return true;
        }


        /// <summary>
        /// Returns false when no port exists or when both the first write and one retry after
        /// Reopen fail.
        /// </summary>
        public bool Write(byte[] buffer, int length)
        {
            if (mPort != null)
            {
                try
                {
                    // Drops bytes still waiting, such as late replies or unsolicited lines, so the
                    // next reply read belongs to this command.
                    mPort.DiscardInBuffer();
                    mPort.Write(buffer, 0, length);
                    return true;
                }
                catch
                {
                    Reopen();
                    try
                    {
                        mPort.DiscardInBuffer();
                        mPort.Write(buffer, 0, length);
                        return true;
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Never blocks: returns 0 when no port exists or nothing is waiting, -1 on any exception,
        /// otherwise the number of bytes received.
        /// </summary>
        public int Read(byte[] buffer, int offset, int length)
        {
            //reading data from serial buffer
            if (mPort != null)
            {
                try
                {
                    if (mPort.BytesToRead > 0)
                    {
                        // Reads into m_read_buffer, so length must not exceed its 256 bytes.
                        int readed = mPort.Read(m_read_buffer, 0, length);

                        // The copy never reaches buffer's last element; example: a 256-byte buffer
                        // with offset 10 and 250 bytes received copies indices 10 to 254, that is
                        // 245 bytes, while still returning 250.
                        int count = Math.Min(buffer.Length - 1, offset + readed);
                        for (int i = offset; i < count; i++)
                        {
                            buffer[i] = m_read_buffer[i - offset];
                        }

                        return readed;
                    }
                }
                catch
                {
                    return -1;
                }
            }
            return 0;
        }

        #endregion

        #region Command functions

        /// <summary>
        /// Polls Read until a known pattern appears or the timeout passes, returning the flags
        /// found and the raw text, or only the extracted part for +CUSD and +COPS replies.
        /// </summary>
        private GSMResponse ReadResponse(TimeSpan timeout, out string response, TimeSpan subsequent_bytes_sleep, bool indicate_send_cursor)
        {
            response = "";
            GSMResponse resp = GSMResponse.Nothing;
            DateTime tsStart = DateTime.UtcNow;
            DateTime tsTimeoutLimit = tsStart + timeout;
            int errorCount = 0;
            int allBytesReaded = 0;

            while (DateTime.UtcNow < tsTimeoutLimit)
            {
                // Offset 0 and 255 bytes keep the received bytes within the 256-byte buffers.
                int bufferSize = this.Read(this.m_command_buffer, 0, 255);

                if (bufferSize > 0)
                    allBytesReaded += bufferSize;

                // The fourth failing read (errorCount goes 0, 1, 2, 3) ends the loop with Nothing;
                // fewer failures just append nothing and poll again.
                if (bufferSize < 0)
                {
                    if (errorCount++ == 3)
                    {
                        resp = GSMResponse.Nothing;
                        break;
                    }
                }

                // Bytes above 127 decode as '?' under ASCII, so non-ASCII reply text is not kept.
                response += Encoding.ASCII.GetString(this.m_command_buffer, 0, Math.Max(bufferSize, 0));
                Trace.TraceEvent(TraceEventType.Verbose, 0, "ReadResponse: bufferSize={0}; response={1}: OK", bufferSize, response.Replace("\r", "\\r").Replace("\n", "\\n"));

                // With echo still on, the reply to ATE0 starts with the echoed command, which the
                // anchored patterns would miss; this exact text lets InitBeforePin succeed.
                if (response == "ATE0\r\r\nOK\r\n")
                {
                    resp = GSMResponse.OK;
                    break;
                }

                // Only SendSMS asks for the prompt check, so a stray "> " cannot end other
                // commands.
                if (indicate_send_cursor && this.m_regex_send_message_cursor.Match(response).Success)
                    resp |= GSMResponse.SendMessageCursor;

                if (this.m_regex_message_sent.Match(response).Success)
                    resp |= GSMResponse.SMSSent;

                if (this.m_regex_pin_require.Match(response).Success)
                    resp |= GSMResponse.PINRequest;

                if (this.m_regex_pin_ready.Match(response).Success)
                    resp |= GSMResponse.PINReady;

                if (this.m_regex_sms_came.Match(response).Success)
                    resp |= GSMResponse.SMSCame;

                if (this.m_regex_sms_read.Match(response).Success)
                    resp |= GSMResponse.SMSRead;

                if (this.m_regex_ok.Match(response).Success)
                    resp |= GSMResponse.OK;

                if (this.m_regex_error.Match(response).Success)
                    resp |= GSMResponse.Error;

                // Example: "\r\n+CUSD: 2,\"Balance 5\",15\r\n" turns response into "Balance 5"
                // with OK; only result code 2 is handled, and an empty quoted text (dex 0) is not
                // taken.
                if (response.IndexOf("\r\n+CUSD: 2,\"") == 0 && response.LastIndexOf("\r\n") == response.Length - 2)
                {
                    string data = response.Substring("\r\n+CUSD: 2,\"".Length);
                    int dex = data.IndexOf('"');
                    if (dex > 0)
                    {
                        response = data.Substring(0, dex);
                        resp |= GSMResponse.OK;
                    }
                }

                // Example: "\r\n+COPS: 0,2,\"ABC\",7\r\n" splits on commas and response becomes
                // "\"ABC\"", quotes kept; with only three fields the trailing CR LF stays as well.
                if (response.IndexOf("\r\n+COPS: ") == 0 && response.LastIndexOf("\r\n") == response.Length - 2)
                {
                    string[] parts = response.Substring("\r\n+COPS: ".Length).Split(',');
                    if (parts.Length >= 3)
                    {
                        response = parts[2];
                        resp |= GSMResponse.OK;
                    }
                }

                // A storage reply counts as OK only when it ends with OK.
                if (response.IndexOf("\r\n+CPMS") == 0 && response.LastIndexOf("\r\nOK\r\n") == response.Length - 6)
                {
                    resp |= GSMResponse.OK;
                }
                
                // Partial replies match nothing and the loop keeps polling, so a reply that never
                // matches runs until the timeout.
                if (resp != GSMResponse.Nothing)
                    break;

                Thread.Sleep((int)subsequent_bytes_sleep.TotalMilliseconds);
            }

            // Logged as an error unless OK or the prompt was seen, even for replies such as
            // SMSSent or PINReady.
            Trace.TraceEvent((resp.HasFlag(GSMResponse.OK) || resp.HasFlag(GSMResponse.SendMessageCursor)) ? TraceEventType.Verbose : TraceEventType.Error, 0, "ReadCommand result: {0}, time: {1}ms", resp, (DateTime.UtcNow - tsStart).TotalMilliseconds);
            // Data that matched nothing becomes Error, so Nothing is left to mean that no byte
            // arrived at all.
            if (response != "" && resp == GSMResponse.Nothing)
                resp = GSMResponse.Error;
            return resp;
        }

        /// <summary>
        /// Returns Nothing without reading when the write fails, which callers report as a timeout
        /// just like silence.
        /// </summary>
        private GSMResponse WriteAndReadResponse(string command, out string response, TimeSpan total_timeout, TimeSpan subsequent_bytes_sleep, bool indicate_send_cursor)
        {
            response = string.Empty;
            byte[] buffer = Encoding.ASCII.GetBytes(command);

            if (this.Write(buffer, buffer.Length))
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "WriteCommand {0}: OK", command.Replace("\r", "\\r").Replace("\n", "\\n"));
                return this.ReadResponse(total_timeout, out response, subsequent_bytes_sleep, indicate_send_cursor);
            }

            Trace.TraceEvent(TraceEventType.Error, 0, "WriteCommand {0}: signal timeout", command.Replace("\r", "\\r").Replace("\n", "\\n"));
            return GSMResponse.Nothing;
        }

        #endregion

        #region Modem Initialization

        public bool SendGenericATCommand(string at_command)
        {
            bool x;
            // Drops the timeout indication.
            return SendGenericATCommand(at_command, out x);
        }

        /// <summary>
        /// True only when the reply was exactly OK; timeout is true only when nothing came back or
        /// the write failed.
        /// </summary>
        public bool SendGenericATCommand(string at_command, out bool timeout)
        {
            string response;
            GSMResponse result = WriteAndReadResponse(at_command, out response, m_GenericAtTimeout, this.m_TimeoutStep, false);
            timeout = (result == GSMResponse.Nothing);
            return result == GSMResponse.OK;
        }

        /// <summary>
        /// Sequence: echo and notices off, PIN if the SIM is not ready, then up to six InitAfterPin
        /// attempts. Returns false at the first stage that fails.
        /// </summary>
        public bool SimpleInitialize()
        {
            bool val = InitBeforePin();
            if (val)
            {
                // WritePin asks for the status again and sends the PIN only if it is Required, so
                // an Error status here makes initialisation fail.
                if (this.IsPinRequired() != SimPinStatus.Ready)
                {
                    val = this.WritePin(this.m_pin);
                }

                if (val)
                {
                    // Gives the SIM time after PIN entry; the worst case adds 2.5 s plus six
                    // attempts, each followed by a 2 s pause, since the last failure also sleeps.
                    Thread.Sleep(2500);
                    int count = 6;
                    val = false;
                    while (count-- > 0 && !val)
                    {
                        val = InitAfterPin();
                        if (!val)
                        {
                            Thread.Sleep(2000);
                        }
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Fails only on silence: an ERROR reply to either command still counts as success.
        /// </summary>
        public bool InitBeforePin()
        {
            string response;
            // Echo off is needed before the anchored reply patterns can match.
            GSMResponse returnStatus = WriteAndReadResponse("ATE0\r\n", out response, m_CleanupTimeout, this.m_TimeoutStep, false);
            if (returnStatus == GSMResponse.Nothing)
                return false;
            Thread.Sleep(50);

            bool failureIndicator = false;

            // All-zero new-message settings, so the modem does not push +CMTI notices that would
            // mix into later command replies.
            this.SendGenericATCommand("AT+CNMI=0,0,0,0,0\r\n", out failureIndicator);
            Thread.Sleep(50);
            if (failureIndicator)
                return false;

            return true;
        }

        /// <summary>
        /// Needs the SIM to be ready, which is why SimpleInitialize retries it.
        /// </summary>
        public bool InitAfterPin()
        {
            bool val = true;
            bool failureIndicator = false;

            // Text mode is needed by the text-based SEND_SMS and READ_MESSAGE commands and the
            // listing parser; SIM storage is set for reading and deleting and for writing and
            // sending.
            val = this.SetMessageFormat(MessageFormat.Text);
            val = val && this.SetMessageStore(MessageStore.Sim, MessageStore.Sim, MessageStore.DontChange);

            if (val)
            {
                // Kinds without a case here get no extra commands.
                switch (mModemKind)
                {
                    case GSMModemKind.SiemensTC35i:
                        // Only a timeout fails this step; an ERROR reply is accepted.
                        this.SendGenericATCommand("AT^SSMSS=1\r\n", out failureIndicator);
                        if (failureIndicator)
                            val = false;
                        break;
                    case GSMModemKind.SiemensES75:
                    case GSMModemKind.GemaltoCinterionBGS5:
                        {
                            // Forces the charset and submit parameters for the current encoding;
                            // its result is ignored, so a failure here does not fail
                            // initialisation.
                            CheckSetSmsEncoding(m_SmsLastUsedEncoding, true, true);
                        }
                        break;
                }
            }
            return val;
        }

        /// <summary>
        /// Returns Error when no port exists, on timeout, or when the reply shows neither PIN
        /// state.
        /// </summary>
        public SimPinStatus IsPinRequired()
        {
            if (this.mPort != null)
            {
                string response;
                GSMResponse r = this.WriteAndReadResponse(INIT_SIM_PIN, out response, m_InitTimeout, this.m_TimeoutStep, false);
                // Tested as bits, so the result holds even if other flags came with it.
                if ((r & GSMResponse.PINReady) > 0)
                    return SimPinStatus.Ready;
                if ((r & GSMResponse.PINRequest) > 0)
                    return SimPinStatus.Required;
            }
            return SimPinStatus.Error;
        }

        /// <summary>
        /// Returns false when the SIM is already Ready, so callers must check the status first, as
        /// SimpleInitialize does.
        /// </summary>
        public bool WritePin(string pin)
        {
            if (this.mPort != null && this.IsPinRequired() == SimPinStatus.Required)
            {
                string response;
                GSMResponse r = this.WriteAndReadResponse(string.Format(this.SET_SIM_PIN, pin), out response, m_SetPinTimeout, this.m_TimeoutStep, false);
                if ((r & GSMResponse.OK) > 0)
                    return true;
            }
            return false;
        }
        #endregion

        #region Message sending / receiving

        /// <summary>
        /// Gives the two-letter store names used by AT+CPMS; DontChange gives "".
        /// </summary>
        string MessageStoreToString(MessageStore store)
        {
            switch (store)
            {
                case MessageStore.MobileEquipment:
                    return "ME";
                case MessageStore.MobileTerminal:
                    return "MT";
                case MessageStore.Sim:
                    return "SM";
                case MessageStore.StatusReports:
                    return "SR";
                case MessageStore.Broadcast:
                    return "BM";
            }
            return "";
        }

        /// <summary>
        /// Example: (Sim, Sim, DontChange) sends at+cpms="SM","SM" followed by CR LF. A third store
        /// is added only after a second one, and a first store of DontChange returns false without
        /// sending anything.
        /// </summary>
        public bool SetMessageStore(MessageStore memListReadDel, MessageStore memWriteSend, MessageStore memThree)
        {
            if (memListReadDel != MessageStore.DontChange)
            {
                string command = "at+cpms=\"" + MessageStoreToString(memListReadDel) + "\"";

                if (memWriteSend != MessageStore.DontChange)
                {
                    command += ",\"" + MessageStoreToString(memWriteSend) + "\"";
                    if (memThree != MessageStore.DontChange)
                        command += ",\"" + MessageStoreToString(memThree) + "\"";
                }

                command += "\r\n";

                string response;
                GSMResponse r = this.WriteAndReadResponse(command, out response, m_GenericAtTimeout, m_TimeoutStep, false);
                Thread.Sleep(50);

                // The reply lists usage counts before OK, so the OK flag is tested as a bit.
                if ((r & GSMResponse.OK) > 0)
                    return true;
            }
            return false;
        }

        public int GetMessageStoreSize(MessageStore store)
        {
            return 10;
        }

        /// <summary>
        /// Example: Text sends "at+cmgf=1\r\n"; success needs the OK bit.
        /// </summary>
        public bool SetMessageFormat(MessageFormat format)
        {
            string command = "at+cmgf=" + ((int)format).ToString() + "\r\n";
            string response;
            GSMResponse r = this.WriteAndReadResponse(command, out response, m_GenericAtTimeout, m_TimeoutStep, false);
            Thread.Sleep(50);
            return (r & GSMResponse.OK) > 0;
        }

        public bool SendSMS(string number, string text)
        {
            // Uses the 160-character limit.
            return SendSMS(number, text, 160);
        }

        public bool SendSMS(string number, string text, int maxMessageLength)
        {
            bool x;
            bool val = SendSMS(number, text, out x, maxMessageLength);
            if (x)
            {
                // The warning is logged only when the send timed out.
                Trace.TraceEvent(TraceEventType.Warning, 0, "SendSMS result={0}, timeout={1}", val, x);
            }
            return val;
        }

        /// <summary>
        /// Two steps: AT+CMGS with the number, which must answer with only the prompt, then the
        /// text closed by Ctrl-Z. Success needs the +CMGS reference followed by OK.
        /// </summary>
        public bool SendSMS(string number, string text, out bool timeout, int maxMessageLength)
        {
            timeout = false;

            // Counts .NET characters, e.g. a 200-character text with limit 160 keeps the first
            // 160.
            if (text.Length > maxMessageLength)
                text = text.Substring(0, maxMessageLength);

            string response;
            // Uses the cleanup timeout and turns on prompt detection, which only this step needs.
            GSMResponse resp = WriteAndReadResponse(string.Format(SEND_SMS_1, number), out response, m_CleanupTimeout, this.m_TimeoutStep, true);

            // Exact equality: a reply that also carries OK or ERROR skips the text step.
            if (resp == GSMResponse.SendMessageCursor)
            {
                // The text gets a further Ctrl-Z for the GemaltoCinterionBGS5 kind, or CR LF for
                // the others, before the template adds its own Ctrl-Z and CR LF.
                resp = this.WriteAndReadResponse(string.Format(SEND_SMS_2, string.Format("{0}{1}", text, (mModemKind == GSMModemKind.GemaltoCinterionBGS5)? "\x1A" : "\r\n")), out response, m_SendSmsTimeout, this.m_TimeoutStep, false);
                timeout = (resp == GSMResponse.Nothing);
                return (resp & GSMResponse.SMSSent) > 0;
            }

            timeout = (resp == GSMResponse.Nothing);
            return false;
        }

        /// <summary>
        /// Limits text to 160 characters, raised for Utf16Be to 320 or 280 on the two kinds listed;
        /// the encoding commands are sent only when the encoding changes.
        /// </summary>
        public bool SendSMS(string number, string text, SmsEncodingType encoding)
        {
            int maxLength = 160;

            switch (mModemKind)
            {
                case GSMModemKind.SiemensES75:
                    {
                        if (encoding == SmsEncodingType.Utf16Be)
                            maxLength = 320;
                        else
                            maxLength = 160;
                    }
                    break;
                case GSMModemKind.GemaltoCinterionBGS5:
                    {
                        if (encoding == SmsEncodingType.Utf16Be)
                            maxLength = 280;
                        else
                            maxLength = 160;
                    }
                    break;
            }

            CheckSetSmsEncoding(encoding, true, false);

            return SendSMS(number, text, maxLength);
        }

        public bool ReadSMS(int slot, out string number, out string text, SmsEncodingType encoding = SmsEncodingType.Default)
        {
            bool x = false;
            // The default encoding may send charset commands when the last encoding differed.
            return ReadSMS(slot, out number, out text, out x, encoding);
        }

        /// <summary>
        /// Reads one stored message into number and text. Returns false when the reply holds no
        /// message, and sets timeout only on silence.
        /// </summary>
        public bool ReadSMS(int slot, out string number, out string text, out bool timeout, SmsEncodingType encoding)
        {
            // setWriteFormat false sends only the charset command, leaving the submit parameters
            // as they are.
            CheckSetSmsEncoding(encoding, false, false);

            number = "";
            text = "";
            timeout = false;

            string response;
            GSMResponse resp = this.WriteAndReadResponse(string.Format(READ_MESSAGE, slot), out response, m_ReadSmsTimeout, m_TimeoutStep, false);
            Thread.Sleep(50);

            // The SMSRead flag means the pattern already matched, so the match is run again only
            // to extract its groups.
            if ((resp & GSMResponse.SMSRead) == GSMResponse.SMSRead)
            {
                Match mtch = m_regex_sms_read.Match(response);
                number = mtch.Groups["number"].Value;
                text = mtch.Groups["text"].Value;
                return true;
            }

            timeout = (resp == GSMResponse.Nothing);
            return false;
        }

        /// <summary>
        /// Returns true only when it sent commands, which happens just for the two kinds with cases
        /// below; for every other kind the last-used encoding never changes.
        /// </summary>
        private bool CheckSetSmsEncoding(SmsEncodingType encoding, bool setWriteFormat, bool enforceCommand)
        {

            // enforceCommand resends even for an unchanged encoding, as InitAfterPin needs after a
            // restart.
            if (m_SmsLastUsedEncoding != encoding || enforceCommand)
            {
                List<string> changeCommands = new List<string>();

                switch (mModemKind)
                {
                    case GSMModemKind.SiemensES75:
                        {
                            if (encoding == SmsEncodingType.Utf16Be)
                            {
                                // This kind takes the charset name unquoted; the kind below takes
                                // it quoted. The last CSMP value is the data coding scheme: 8 for
                                // UCS2, 0 for the default alphabet.
                                changeCommands.Add("AT+CSCS=UCS2\r\n");
                                if (setWriteFormat)
                                    changeCommands.Add("AT+CSMP=17,167,0,8\r\n");
                            }
                            else
                            {
                                changeCommands.Add("AT+CSCS=GSM\r\n");
                                if (setWriteFormat)
                                    changeCommands.Add("AT+CSMP=17,167,0,0\r\n");
                            }
                        }
                        break;
                    case GSMModemKind.GemaltoCinterionBGS5:
                        {
                            if (encoding == SmsEncodingType.Utf16Be)
                            {
                                changeCommands.Add("AT+CSCS=\"UCS2\"\r\n");
                                if (setWriteFormat)
                                    changeCommands.Add("AT+CSMP=17,167,0,8\r\n");
                            }
                            else
                            {
                                changeCommands.Add("AT+CSCS=\"GSM\"\r\n");
                                if (setWriteFormat)
                                    changeCommands.Add("AT+CSMP=17,167,0,0\r\n");
                            }
                        }
                        break;
                }

                if (changeCommands.Count > 0)
                {
                    string response;

                    foreach (string command in changeCommands)
                    {
                        // Replies are not checked.
                        this.WriteAndReadResponse(command, out response, m_GenericAtTimeout, m_TimeoutStep, false);
                    }
                    // Recorded even if the modem rejected the commands, so later calls skip them
                    // until the encoding changes or a resend is forced.
                    m_SmsLastUsedEncoding = encoding;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ToLower makes the match case-insensitive; unknown texts such as stored-message states
        /// read as Unread.
        /// </summary>
        SmsMessageStatus MessageStatusFromString(string status)
        {
            switch (status.ToLower())
            {
                case "rec read":
                    return SmsMessageStatus.Read;
                case "rec unread":
                    return SmsMessageStatus.Unread;
            }

            return SmsMessageStatus.Unread;
        }

        /// <summary>
        /// Reads the fixed positions of "yy/MM/dd,hh:mm:ss+zz". Non-digit fields make XmlConvert
        /// throw, and out-of-range values make the DateTime constructor throw; neither is caught
        /// here.
        /// </summary>
        DateTime DateTimeFromGSMString(string dt)
        {
            // 11/10/12,13:49:29+04

            DateTime ret = DateTime.Now;

            // to simplify things
            // it's my homeland date/time format, watch out for other formats

            if (dt.Length >= 20)
            {
                int year = XmlConvert.ToInt32(dt.Substring(0, 2));
                // Example: "11" becomes 2011 and "95" becomes 1995.
                if (year > 90)
                    year += 1900;
                else
                    year += 2000;

                ret = new DateTime(year,
                                         XmlConvert.ToInt32(dt.Substring(3, 2)),
                                         XmlConvert.ToInt32(dt.Substring(6, 2)),
                                         XmlConvert.ToInt32(dt.Substring(9, 2)),
                                         XmlConvert.ToInt32(dt.Substring(12, 2)),
                                         XmlConvert.ToInt32(dt.Substring(15, 2)),
                                         XmlConvert.ToInt32(dt.Substring(18, 2)));
            }

            return ret;
        }

        /// <summary>
        /// Lists messages with at+cmgl and the filter placed inside quotes, for example "ALL" or
        /// "REC UNREAD" in text mode. Returns null unless the reply was exactly OK, and an empty
        /// array when nothing matched.
        /// </summary>
        public SmsMessage[] ReadSms(string filter)
        {
            string response;
            if (this.WriteAndReadResponse("at+cmgl=\"" + filter + "\"\r\n",
                                                 out response,
                                                 m_GenericAtTimeout,
                                                 m_TimeoutStep, false) == GSMResponse.OK)
            {
                ArrayList ret = new ArrayList();
                // Multiline lets ^ match each "+CMGL:" header line: index, status, number, an
                // unquoted field and the time stamp, then the next line up to CR as text, so only
                // the first line of a multi-line text is kept.
                Regex r = new Regex(@"^[+]cmgl: (?<msgnum>[0-9]*),[""](?<stat>[^""]*)[""],[""](?<oada>[^""]*)[""],(?<alpha>[^,]*),[""](?<scts>[^""]*)[""][^\n]*[\n](?<text>[^\r]*)[\r\n]*", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                MatchCollection mc = r.Matches(response);

                for (int i = 0; i < mc.Count; i++)
                {
                    Match m = mc[i];

                    SmsMessage sms;

                    sms.MessageNumber = XmlConvert.ToInt32(m.Groups["msgnum"].Value);
                    sms.Status = MessageStatusFromString(m.Groups["stat"].Value);
                    sms.PhoneNumber = m.Groups["oada"].Value;
                    sms.TimeStamp = DateTimeFromGSMString(m.Groups["scts"].Value);
                    sms.Text = m.Groups["text"].Value;

                    ret.Add(sms);
                }

                // The ArrayList holds boxed structs, which ToArray with the element type turns
                // back into a typed array.
                return (SmsMessage[])ret.ToArray(typeof(SmsMessage));
            }

            return null;
        }

        public bool DeleteSMS(int slot)
        {
            bool r = false;
            // Drops the timeout indication.
            return DeleteSMS(slot, out r);
        }

        /// <summary>
        /// True only for an exact OK reply; timeout is true only on silence.
        /// </summary>
        public bool DeleteSMS(int slot, out bool timeout)
        {
            string response;
            GSMResponse resp = WriteAndReadResponse(string.Format(DELETE_MESSAGE, slot), out response, m_DeleteSmsTimeout, this.m_TimeoutStep, false);

            timeout = (resp == GSMResponse.Nothing);
            return resp == GSMResponse.OK;
        }

        #endregion

        #region Signal & Modem info

        /// <summary>
        /// Returns dBm derived from the first +CSQ value: 0 gives -113, 1 gives -111, 2 to 30 are
        /// scaled linearly, 31 gives -51. Any other value, no match or a parse error gives -200.
        /// </summary>
        public int GetSignalQuality()
        {
            int ret = -200;
            string response;

            // The flags are ignored; the reply text is matched directly.
            this.WriteAndReadResponse("at+csq\r\n", out response, m_GenericAtTimeout, m_TimeoutStep, false);

            Match mtch;
            if ((mtch = m_regex_csq.Match(response)).Success)
            {
                string rssi = mtch.Groups[1].Value;

                try
                {
                    int val = XmlConvert.ToInt32(rssi);

                    if (val == 0)
                        ret = -113;
                    else
                        if (val == 1)
                            ret = -111;
                        else
                            if (val >= 2 && val <= 30)
                                ret = (int)(-109 + val * 1.0 * (-53.0 + 109.0) / (30.0 - 2.0));
                            else
                                if (val == 31)
                                    ret = -51;
                                else
                                    ret = -200;

                }
                catch
                {
                }
            }

            return ret;
        }

        /// <summary>
        /// Drops the timeout indication.
        /// </summary>
        public string SuplementaryService(string networkString)
        {
            bool x;
            return SuplementaryService(networkString, out x);
        }

        /// <summary>
        /// Sends a USSD code and waits for the network's answer. Returns "" unless the command got
        /// exactly OK, and the extracted text when the answer has result code 2.
        /// </summary>
        public string SuplementaryService(string networkString, out bool timeout)
        {
            string response = "";
            GSMResponse r = this.WriteAndReadResponse(string.Format(CUSD_SERVICE, networkString), out response, m_GenericAtTimeout, m_TimeoutStep, false);
            // Cleared so that the acknowledgement text is never returned as the answer.
            response = "";
            if (r == GSMResponse.OK)
                r = this.ReadResponse(m_CUSDTimeout, out response, m_TimeoutStep, false);

            timeout = (r == GSMResponse.Nothing);
            return response;
        }

        /// <summary>
        /// Drops the timeout indication.
        /// </summary>
        public string GetCurrentOperator(OperatorFormat format)
        {
            bool x;
            return GetCurrentOperator(format, out x);
        }

        /// <summary>
        /// Sets the operator name format, then queries; response holds the third +COPS field as
        /// extracted by ReadResponse, or "" if setting the format was not answered with exactly OK.
        /// </summary>
        public string GetCurrentOperator(OperatorFormat format, out bool timeout)
        {
            string response = "";
            GSMResponse r = this.WriteAndReadResponse(string.Format(COPS_SET_FMT, (int)format), out response, m_GenericAtTimeout, m_TimeoutStep, false);
            response = "";
            if (r == GSMResponse.OK)
                r = this.WriteAndReadResponse("at+cops?\r\n", out response, m_GenericAtTimeout, m_TimeoutStep, false);

            timeout = (r == GSMResponse.Nothing);
            return response;
        }

        /// <summary>
        /// Returns the raw ATI reply text whatever the flags; it is empty when nothing arrived.
        /// </summary>
        public string GetModemInformation()
        {
            string response = "";
            this.WriteAndReadResponse("ati\r\n", out response, m_GenericAtTimeout, m_TimeoutStep, false);
            return response;
        }
        #endregion
    }
}
