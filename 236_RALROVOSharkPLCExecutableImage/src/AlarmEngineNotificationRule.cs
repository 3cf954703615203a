/*
 * Holds one notification rule as four settable values: a channel, a recipient, a message template
 * and a one-byte transition mask, with no behaviour of its own.
 */
namespace RALROVO.SharkPLC.ExecutableImage
{
    public class AlarmEngineNotificationRule
    {
        #region Attributes

        private string m_AssignedChannel;
        private string m_Recipient;
        private string m_MessageTemplate;
        private byte m_TransitionMask;

        #endregion Attributes

        #region Properties

        public string AssignedChannel
        {
            get { return m_AssignedChannel; }
            set { m_AssignedChannel = value; }
        }

        public string Recipient
        {
            get { return m_Recipient; }
            set { m_Recipient = value; }
        }

        public string MessageTemplate
        {
            get { return m_MessageTemplate; }
            set { m_MessageTemplate = value; }
        }

        public byte TransitionMask
        {
            get { return m_TransitionMask; }
            set { m_TransitionMask = value; }
        }

        #endregion Properties

        #region C'tor

        /// <summary>
        /// Copies each argument into its field as given. Null strings and a zero mask are kept
        /// unchanged, because neither the constructor nor the setters check their input.
        /// </summary>
        public AlarmEngineNotificationRule(string assignedChannel, string recipient, string messageTemplate,
          byte transitionMask)
        {
            m_AssignedChannel = assignedChannel;
            m_Recipient = recipient;
            m_MessageTemplate = messageTemplate;
            m_TransitionMask = transitionMask;
        }

        #endregion C'tor
    }
}
