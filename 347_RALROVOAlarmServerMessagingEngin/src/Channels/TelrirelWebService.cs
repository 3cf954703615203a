/*
 * Turns a message into an incident report for a web service. Initialize creates the WsIncident
 * proxy pointed at Host. Send reads the subject, description and locality code from "$name$:
 * value" lines in the message text, submits them with AccessCode through AddIncidentEC, and sets
 * Info.IsOk from the result.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    using System;
    using System.Diagnostics;
    using System.Text.RegularExpressions;

    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

    using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
    using RALROVO.AlarmServer.Messaging.EngineV2.com.zaldera.support;

    [SerializationGuid("69855249-F329-4BDB-AD66-6F1091BF887B")]
    public class TelrirelWebService : ChannelBase
    {
        #region variables ...................................................................................
        /// <summary>
        /// Created in Initialize, so a Send before Initialize fails and ends in the catch block.
        /// </summary>
        private WsIncident m_TelrirelWenService = null;
        private string m_Host = null;
        private string m_AccessCode = null;
        #endregion

        #region properties ...................................................................................
        public string Host
        {
            get { return m_Host; }
            set { m_Host = value; }
        }

        public string AccessCode
        {
            get { return m_AccessCode; }
            set { m_AccessCode = value; }
        }
        #endregion

        #region construcors .................................................................................

        private object m_Lock = new object();
        public TelrirelWebService()
            : base()
        {
            LogCatType = "TELRIREL_WS_CHANNEL";
        }

        #endregion

        #region interface implementation ....................................................................

        /// <summary>
        /// Runs under m_Lock, so concurrent initializations don't interleave while creating the
        /// proxy. base.Initialize then logs the start and runs Check.
        /// </summary>
        internal override void Initialize()
        {
            lock (m_Lock)
            {
                try
                {
                    m_TelrirelWenService = new WsIncident();
                    m_TelrirelWenService.Url = m_Host;
                    Info.IsOk = true;
                }
                catch (Exception e)
                {
                    Info.IsOk = false;
                    Trace.LogError(MessagingTraces.Channels, "An exception has occured during initialization of TELRIREL channel", e);
                }
            }
            base.Initialize();
        }

        /// <summary>
        /// Multiline lets ^ and $ match at each line, so every line of the form $param$:value is
        /// one match. For example, "$Subject$: Pump stopped" gives param Subject and value " Pump
        /// stopped". No space is allowed between the closing $ and the colon.
        /// </summary>
        static private Regex m_TeplateParser = new Regex("^\\$(?<param>\\w+)\\$:(?<value>.*)$", RegexOptions.Multiline);
        internal override void Send(MessageDefinition msg)
        {
            Trace.LogTransition(MessagingTraces.Channels, msg.Originator, this);
            try
            {
                // Fields missing from the text are sent as empty strings.
                string s = string.Empty, t = string.Empty, lc = string.Empty;
                foreach (var o in m_TeplateParser.Matches(msg.Text))
                {
                    var m = o as Match;
                    if (m != null && m.Success)
                    {
                        // Group 0 plus the two named groups makes three.
                        if (m.Groups.Count > 2)
                        {
                            var g1 = m.Groups["param"];
                            var g2 = m.Groups["value"];
                            if (g1 != null && g1.Value != null 
                                && g2 != null && g2.Value != null)
                            {
                                var par = g1.Value;
                                // Trim drops the space after the colon, and Replace removes
                                // carriage returns left by CRLF line ends.
                                var val = g2.Value.Trim().Replace("\r", "");
                                // Names are matched case-insensitively; unknown names are ignored,
                                // and a repeated name keeps its last value. For "$Subject$: Leak"
                                // followed by "$LocalityCode$: 42", this yields subject Leak,
                                // locality code 42 and an empty description.
                                switch (par.ToLower())
                                {
                                case "subject":
                                    {
                                        s = val;
                                    }
                                    break;
                                case "description":
                                    {
                                        t = val;
                                    }
                                    break;
                                case "localitycode":
                                    {
                                        lc = val;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }

                var inc = new ImpIncident();
                inc.Subject = s;
                inc.Description = t;
                inc.LocalityCode = lc;

                string[] results;
                // A return value of 0 counts as success and marks the channel usable; any other
                // value marks it unusable.
                if (m_TelrirelWenService.AddIncidentEC(m_AccessCode, inc, out results) == 0)
                {
                    Trace.LogMessageSent(MessagingTraces.Channels, this, msg);
                    Info.IsOk = true;
                }
                else
                {
                    Trace.LogError(MessagingTraces.Channels, "Error code returned from the Web Service");
                    Info.IsOk = false;
                }

                // Status lines returned by the service are logged whatever the return code.
                if (results != null)
                    foreach(var v in results)
                        Trace.LogInformation(MessagingTraces.Channels, "WS status: {0}", v);
            }
            catch(Exception e)
            {
                // Any exception, whether from parsing or from the service call, also marks the
                // channel unusable.
                Info.IsOk = false;
                Trace.LogError(MessagingTraces.Channels,
                    String.Format("Failed to sens incident report on channel {0}" ,m_Host), e);
            }
        }

        #endregion
    }
}
