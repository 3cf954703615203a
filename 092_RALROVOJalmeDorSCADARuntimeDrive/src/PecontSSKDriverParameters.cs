using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.PecontSSK
{
    /// <summary>
    /// Timing for the driver, in milliseconds: the reply timeout per attempt and a pause before
    /// each item read.
    /// </summary>
    public class PecontSSKDriverParameters:IDriverParameters
    {
        private UInt16 m_ResponseTimeout;
        private UInt16 m_PauseBetweenRequests;

        public UInt16 ResponseTimeout
        {
            get
            {
                return m_ResponseTimeout;
            }
            set
            {
                m_ResponseTimeout = value;
            }
        }

        public UInt16 PauseBetweenRequests
        {
            get
            {
                return m_PauseBetweenRequests;
            }
            set
            {
                m_PauseBetweenRequests = value;
            }
        }

        public PecontSSKDriverParameters()
        {
            // Defaults used when XML omits or garbles a value: a 500 ms reply timeout and a 50 ms
            // pause.
            m_ResponseTimeout = 500;
            m_PauseBetweenRequests = 50;
        }

    }
}
