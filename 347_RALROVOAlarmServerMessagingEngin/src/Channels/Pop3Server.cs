/*
 * Holds the settings for a POP3 mailbox channel: host, port, user, password and the
 * secure-connection options, all plain get/set values. Send does nothing and Receive returns only
 * the base nulls, so the channel never delivers or yields a message. Initialize keeps the base
 * behaviour, whose Check sets Info.IsOk to true.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

    using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;

    [SerializationGuid("DE1D507C-6296-49a1-917A-8003D9849E4E")]
    public class Pop3Server : ChannelBase
    {
        #region instance variables .............................................................................

        private string m_Host;
        private int m_Port;
        private string m_User;
        private string m_Password;
        /// <summary>
        /// The setter is private and nothing in this class assigns it, so Valid always reads false.
        /// </summary>
        private bool m_Valid;

        /// <summary>
        /// Kept as text rather than a flag; nothing in this class interprets its value.
        /// </summary>
        private string m_SecureConnection;
        private bool m_SecureAuthentication;
        #endregion

        #region properties .............................................................................

        public string Host
        {
            set { m_Host = value; }
            get { return m_Host; }
        }

        public int Port
        {
            set { m_Port = value; }
            get { return m_Port; }
        }

        public string User
        {
            set { m_User = value; }
            get { return m_User; }
        }

        public string Password
        {
            set { m_Password = value; }
            get { return m_Password; }
        }

        public string SecureConnection
        {
            set { m_SecureConnection = value; }
            get { return m_SecureConnection; }
        }

        public bool SecureAuthentication
        {
            set { m_SecureAuthentication = value; }
            get { return m_SecureAuthentication; }
        }

        /// <summary>
        /// signals, whether we could connect to the remote Pop3 server before, so it's configured
        /// properly to be used as a communcation resource
        /// </summary>
        public bool Valid
        {
            get { return m_Valid; }
            private set { m_Valid = value; }
        }

        #endregion

        #region constructors ................................................................................

        public Pop3Server()
            : base()
        {
            // Used in LogCat as the prefix before the Id in parentheses.
            LogCatType = "POP3_CHANNEL";
        }
        #endregion

        #region interface implementation ....................................................................

        internal override void Send(MessageDefinition msg)
        {
            // not implemented
        }

        /// <summary>
        /// Calls only the base, so both outputs are always null.
        /// </summary>
        internal override void Receive(out string message, out UserInfo user)
        {
            base.Receive(out message, out user);
        }
        #endregion
    }
}
