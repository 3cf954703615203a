/*
 * Sends and receives SMS through one or more GSM modems on serial ports, with all modem work done
 * under m_Lock. InitializeModems builds the modem list lazily from the comma-separated port
 * numbers in ModemPorts, or from PortName when that is empty, and opens each port at BaudRate.
 * Check runs at most once per 10 seconds, calls SimpleInitialize on each modem and records the
 * outcome in Info.IsOk. On failure it closes and drops the list, so the next access reopens the
 * ports. Send rotates across the modems, Receive scans numbered storage slots and returns at most
 * one message per call, and Finish closes all modems.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    using System;
    using System.IO.Ports;
    using System.Text;
    using System.Globalization;
    using System.Collections.Generic;
    using System.Diagnostics;

    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

    using RALROVO.GSMSMS;
    using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;

    [SerializationGuid("6BB1D168-B76D-4e44-8C68-17719DC83A8A")]
    public class GsmChannel : ChannelBase
    {
        #region instance variables .............................................................................

        private GSMModemKind m_ModemType = GSMModemKind.Ts_27;
        private int m_Pin = 0;
        /// <summary>
        /// Parsed with int.Parse when used, so it must be a bare port number such as "3", not a
        /// device name.
        /// </summary>
        private string m_PortName = "1";
        private int m_BaudRate = 9600;
        private int m_DataBits = 8;
        private Handshake m_HandShake = Handshake.None;
        private Parity m_Parity = Parity.None;
        private StopBits m_StopBits = StopBits.One;
        private int m_PortMode = 1;
        /// <summary>
        /// Comma-separated port numbers, one modem each. For example, "1, 4" gives modems on ports
        /// 1 and 4; spaces around entries are trimmed.
        /// </summary>
        private string m_ModemPorts = "1";

        #endregion

        #region properties .............................................................................

        /// <summary>
        /// the type of a GSM modem/terminal to be used as a coordinated communication resource
        /// </summary>
        public GSMModemKind ModemType
        {
            set { m_ModemType = value; }
            get { return m_ModemType; }
        }

        /// <summary>
        /// Passed to each modem as text when the modem is created, so a change affects only modems
        /// built afterwards.
        /// </summary>
        public int Pin
        {
            get { return m_Pin; }
            set { m_Pin = value; }
        }

        /// <summary>
        /// name of the port to be used for the communication with the modem/terminal
        /// </summary>
        public string PortName
        {
            get { return m_PortName; }
            set { m_PortName = value; }
        }

        public Handshake HandShake
        {
            get { return m_HandShake; }
            set { m_HandShake = value; }
        }

        public Parity Parity
        {
            get { return m_Parity; }
            set { m_Parity = value; }
        }

        public StopBits StopBits
        {
            get { return m_StopBits; }
            set { m_StopBits = value; }
        }

        public int BaudRate
        {
            get { return m_BaudRate; }
            set { m_BaudRate = value; }
        }

        public int DataBits
        {
            get { return m_DataBits; }
            set { m_DataBits = value; }
        }

        public int PortMode
        {
            get { return m_PortMode; }
            set { m_PortMode = value; }
        }

        public string ModemPorts
        {
            get { return m_ModemPorts; }
            set { m_ModemPorts = value; }
        }
        #endregion

        #region constructors ................................................................................

        /// <summary>
        /// This lock is separate from the base class's private lock. It guards the modem list, the
        /// slot counter and the check time across Send, Receive, Check and Finish. Monitor locks
        /// are reentrant, so Send calling Check, or Check calling CloseModem, while holding it
        /// doesn't deadlock.
        /// </summary>
        private object m_Lock = new object();
        private object Lock
        {
            get { return m_Lock; }
        }

        public GsmChannel()
            : base()
        {
            LogCatType = "GSM_CHANNEL";
        }
        #endregion

        #region interface implementation ....................................................................

        private GSMModem m_Modem_Original = null;
        private GSMModem Modem_Original
        {
            get { 
                if (m_Modem_Original == null)
                {
                    var m = new GSMModem(Pin.ToString(),
                                             ModemType,
                                             TimeSpan.FromSeconds(.1),
                                             MessagingSettings.DefaultGsmPinTimeout,
                                             MessagingSettings.DefaultGsmGenericTimeout,
                                             MessagingSettings.DefaultGsmCleanupTimeout,
                                             MessagingSettings.DefaultGsmSendTimeout,
                                             MessagingSettings.DefaultGsmReadTimeout,
                                             MessagingSettings.DefaultGsmDeleteTimeout,
                                             MessagingSettings.DefaultGsmInitTimeout,
                                             MessagingSettings.DefaultGsmPortReadTimeout,
                                             MessagingSettings.DefaultGsmPortWriteTimeout);
                    m.Open(int.Parse(this.PortName), BaudRate);
                    m_Modem_Original = m;
                }
                return m_Modem_Original; 
            }
        }

        /// <summary>
        /// Marks the channel unusable before closing, so callers see IsOk false even if a Close
        /// throws. The exception is only logged, and the list is dropped regardless, so
        /// InitializeModems builds fresh modems next time.
        /// </summary>
        private void CloseModem() 
        {
            lock (m_Lock)
            {
                Info.IsOk = false;
                try
                {
                    foreach (GSMModem m in GetAllModems())
                        m.Close();
                }
                catch (Exception e)
                {
                    Trace.LogError(MessagingTraces.Channels, "An exception has occured during closing the modem", e);
                }
                ClearModems();
            }
        }

        /// <summary>
        /// FormD splits accented letters into a base letter plus combining marks, and the loop
        /// drops the non-spacing marks, so "Příliš" becomes "Prilis". Letters without a
        /// decomposition, such as "ł", pass through unchanged. A null argument throws.
        /// </summary>
        public static string RemoveDiacritics(string s)
        {
            string normalizedString = s.Normalize(NormalizationForm.FormD);
            StringBuilder stringBuilder = new StringBuilder();

            for (int i=0;i<normalizedString.Length;i++)
            {
                char c = normalizedString[i];
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Refuses to send unless an earlier Initialize or Check left IsOk true. It then re-runs
        /// the throttled Check, so a modem that has failed since is caught. The number is
        /// TelephoneNumber1 unless that is null, in which case TelephoneNumber2 is used; an empty
        /// first number is not replaced and ends in the warning branch. Exceptions are logged and
        /// swallowed, so a failed send never reaches the caller as an exception.
        /// </summary>
        internal override void Send(MessageDefinition msg)
        {
            lock (m_Lock)
            {
                try
                {
                    Trace.LogTransition(MessagingTraces.Channels, msg.Originator, this);

                    Trace.LogInformation(MessagingTraces.Channels, "Trying to send SMS [0]: {0} {1}", msg.TargetUser, msg.Text);

                    if(!Info.IsOk)
                    {
                        Trace.LogError(MessagingTraces.Channels, "error during sending a message: the GSM channel is not initialized");
                        return;
                    }

                    Check();

                    Trace.LogInformation(MessagingTraces.Channels, "Trying to send SMS, Info: {0}", Info.IsOk);

                    if (Info.IsOk)
                    {
                        var pn = msg.TargetUser.TelephoneNumber1 == null ? msg.TargetUser.TelephoneNumber2 : msg.TargetUser.TelephoneNumber1;
                        if (pn!=null && pn != string.Empty)
                        {
                            // Logs the modem index as it stands before GetCurrentModem advances
                            // it.
                            Trace.LogInformation(MessagingTraces.Channels, "Trying to send SMS [1]: {0} {1} using modem: {2}", pn, msg.Text, m_CurrentModemIndex);

                            // Overwrites the message text itself, so the sent-message trace below
                            // shows the stripped text.
                            msg.Text = RemoveDiacritics(msg.Text);

                            // Passing true moves to the next modem before returning it, so sends
                            // go round-robin. With two modems and the index at 0, this send uses
                            // modem 1 and the next one uses modem 0.
                            GetCurrentModem(true)?.SendSMS(pn, msg.Text);
                            Trace.LogMessageSent(MessagingTraces.Channels, this, msg);
                        }
                        else
                        {
                            Trace.LogEvent(MessagingTraces.Channels, TraceEventType.Warning, LogCat, "user {0} has set neither a first nor a second phone number contact filled in its description", msg.TargetUser);
                        }
                    }
                    else
                    {
                        Trace.LogError(MessagingTraces.Channels, "error during sending a message: the GSM channel couldn't be initialized");
                    }
                }
                catch(Exception e)
                {
                    Trace.LogError(MessagingTraces.Channels, "An exception has occured during sending a sms", e);
                }
            }
        }

        /// <summary>
        /// Reads at most one message per call. Slots are tried in the order kept by m_ActiveSlot,
        /// which all modems share, so the next modem continues the count where the previous one
        /// stopped. Each modem gets up to m_SlotsCount reads unless ReadSMS sets mustBreak.
        /// </summary>
        internal override void Receive(out string message, out UserInfo user)
        {
            base.Receive(out message, out user);
            // Unlike in Send, this early test runs outside the lock and without a Check, so a
            // channel that never passed a check simply returns no message.
            if (!Info.IsOk)
                return;
            lock (m_Lock)
            {
                try
                {
                    Check();
                    if (Info.IsOk)
                    {
                        string from = null, msg = null;
                        bool gotMessage = false;

                        foreach (GSMModem m in GetAllModems())
                        {
                            if (gotMessage)
                                break;
                            bool mustBreak = false;
                            for (int i = 0; i < m_SlotsCount; i++)
                            {
                                // Slot numbers run from 1 to 10; with m_ActiveSlot at 13 the read
                                // targets slot 4.
                                if (m.ReadSMS(m_ActiveSlot % m_SlotsCount + 1, out from, out msg, out mustBreak, SmsEncodingType.Default))
                                {
                                    // Deleted right after reading, so a later poll doesn't return
                                    // the same message.
                                    m.DeleteSMS(m_ActiveSlot % m_SlotsCount + 1);
                                    user = new UserInfo();
                                    // Both numbers get the sender's number, so a reply through
                                    // Send reaches the sender whichever field it picks.
                                    user.TelephoneNumber1 = from;
                                    user.TelephoneNumber2 = from;
                                    message = msg;
                                    gotMessage = true;
                                    // Advanced past the hit, so the next call starts at the
                                    // following slot.
                                    m_ActiveSlot++;
                                    Trace.LogInformation(MessagingTraces.Channels, "\ngot MESSAGE\n\t\"{0}\"\nFROM\n\t{1}\n", msg.Replace(Environment.NewLine, "\n\t"), from);
                                    // This break stops the current modem; the remaining modems
                                    // are not read in this poll once a message has been found.
                                    break;
                                }

                                // mustBreak ends this modem's scan early, and the slot counter is
                                // not advanced for that read.
                                if (mustBreak)
                                    break;
                                m_ActiveSlot++;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.LogError(MessagingTraces.Channels, "An exception has occured during sending a sms", e);
                }
            }
        }

        /// <summary>
        /// base.Finish sets Finished first; then all modems are closed and the list is dropped.
        /// </summary>
        internal override void Finish()
        {
            base.Finish();
            CloseModem();
        }

        #endregion

        #region implementation ..............................................................................
        
        /// <summary>
        /// Index into m_Modems of the modem that took the last send. ClearModems does not reset it.
        /// </summary>
        private volatile int m_CurrentModemIndex = 0;

        private List<GSMModem> m_Modems = null;

        /// <summary>
        /// MinValue makes the first Check run at once. Afterwards it holds the UTC time of the last
        /// check that ran.
        /// </summary>
        private DateTime m_LastCheckTime = DateTime.MinValue;
        private TimeSpan m_MinCheckTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Returns without touching IsOk if the last run was less than 10 seconds ago: after a run
        /// at t=0s, a call at t=7s returns at once and a call at t=10s runs again. The modems are
        /// opened inside the try through GetAllModems, so a port that can't be opened counts as a
        /// failure, just like a false SimpleInitialize. A modem returning false doesn't stop the
        /// others from being tried. The time is stamped even on failure, so a broken modem is
        /// retried at most once per 10 seconds.
        /// </summary>
        internal override void Check()
        {
            lock (m_Lock)
            {
                if (DateTime.UtcNow - m_LastCheckTime < m_MinCheckTime)
                    return;

                bool ok = true;
                try
                {
                    int index = 0;
                    foreach (GSMModem m in GetAllModems())
                    {
                        Trace.LogInformation(MessagingTraces.Channels, "initializing modem: {0} {1}\n", index++, m != null ? m.ModemKind.ToString() : "null");
                        if (!m.SimpleInitialize())
                        {
                            ok = false;
                            Trace.LogError(MessagingTraces.Channels, string.Format("Modem {0} check returned false.", m_Modems.IndexOf(m)), null);
                        }
                    }
                }
                catch (Exception e)
                {
                    ok = false;
                    Trace.LogError(MessagingTraces.Channels, "an exception occured during checking of a modem", e);
                }
                Info.IsOk = ok;
                if (!Info.IsOk)
                    CloseModem();

                m_LastCheckTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// The index wraps to 0 at the end of the list. With sendingSms false, the index is left
        /// unchanged.
        /// </summary>
        private GSMModem GetCurrentModem(bool sendingSms)
        {
            // ensure that communication with all modems has been established
            InitializeModems(); 
            if(sendingSms)
            {
                m_CurrentModemIndex++;
                if (m_CurrentModemIndex >= m_Modems.Count)
                    m_CurrentModemIndex = 0;
            }
            return m_Modems[m_CurrentModemIndex];
        }

        private GSMModem[] GetAllModems()
        {
            // ensure that communication with all modems has been established
            InitializeModems();
            return m_Modems.ToArray();
        }

        private void InitializeModems()
        {
            // Rebuilt only when the list is missing or empty, so after ClearModems the next call
            // reopens all ports.
            if (m_Modems == null || m_Modems.Count==0)
            {
                Trace.LogInformation(MessagingTraces.Channels, "initialize modems creating modems list");

                m_Modems = new List<GSMModem>();
                // An empty ModemPorts falls back to the single PortName.
                var portStrings = m_ModemPorts.Length > 0 ? m_ModemPorts.Split(',') : new string[] { m_PortName };
                foreach (string portName in portStrings)
                {
                    GSMModem m = new GSMModem(Pin.ToString(),
                                             ModemType,
                                             TimeSpan.FromSeconds(.1),
                                             MessagingSettings.DefaultGsmPinTimeout,
                                             MessagingSettings.DefaultGsmGenericTimeout,
                                             MessagingSettings.DefaultGsmCleanupTimeout,
                                             MessagingSettings.DefaultGsmSendTimeout,
                                             MessagingSettings.DefaultGsmReadTimeout,
                                             MessagingSettings.DefaultGsmDeleteTimeout,
                                             MessagingSettings.DefaultGsmInitTimeout,
                                             MessagingSettings.DefaultGsmPortReadTimeout,
                                             MessagingSettings.DefaultGsmPortWriteTimeout);
                    // Each entry is trimmed and parsed as an integer port number. Text that isn't
                    // a number throws a FormatException to the caller.
                    m.Open(int.Parse(portName.Trim()), BaudRate);
                    m_Modems.Add(m);
                    Trace.LogInformation(MessagingTraces.Channels, "initialize modems added modem on port: {0}", portName);
                }
            }
        }

        private void ClearModems()
        {
            if(m_Modems!=null)
            {
                m_Modems.Clear();
                m_Modems = null;
            }
        }
        #endregion

        #region state .......................................................................................

        /// <summary>
        /// Running slot counter used by Receive. Taken modulo m_SlotsCount it picks a slot, and it
        /// keeps growing across calls.
        /// </summary>
        private int m_ActiveSlot = 0;
        /// <summary>
        /// Number of slots read per modem in one Receive call, numbered 1 to 10.
        /// </summary>
        private const int m_SlotsCount = 10;
        #endregion
    }
}
