using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.HMP64M
{
	/// <summary>
	/// Параметры драйвера
	/// </summary>
    public class HMP64MDriverParameters : IDriverParameters
    {
        /// <summary>
        /// A ushort limits both values to 65535 ms, about 65.5 s.
        /// </summary>
        private ushort m_ResponseTimeout;
        private ushort m_PauseBetweenRequests;

        /// <summary>
        /// Таймаут ответа по умолчанию (задается в миллисекундах)
        /// </summary>
        public ushort ResponseTimeout
        {
            get { return m_ResponseTimeout; }
            set { m_ResponseTimeout = value; }
        }

        /// <summary>
        /// Пауза между запросами (в миллисекундах)
        /// </summary>
        public ushort PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }

        /// <summary>
        /// Both values are in milliseconds; with these defaults a request waits up to 500 ms for a
        /// reply, and requests are kept at least 50 ms apart.
        /// </summary>
        public HMP64MDriverParameters()
        {
            m_ResponseTimeout = 500;
            m_PauseBetweenRequests = 50;
        }
    }
}
