namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    using System;

    // The other half of SkypeChannel (its Skype property) did not come: the one Skype client
    // object, made on first use and shared by every instance.
    public partial class SkypeChannel
    {
        private static SKYPE4COMLib.Skype Skype
        {
            get
            {
                if (m_Skype == null)
                {
                    lock (m_Lock)
                    {
                        if (m_Skype == null)
                            m_Skype = new SKYPE4COMLib.Skype();
                    }
                }
                return m_Skype;
            }
        }
    }
}
