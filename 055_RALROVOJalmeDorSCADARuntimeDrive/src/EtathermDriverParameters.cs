using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Etatherm
{
	/// <summary>
	/// Both values are in milliseconds and fit in a ushort, so each is at most 65535 ms.
	/// </summary>
	public class EtathermDriverParameters : IDriverParameters
    {
		private ushort m_ResponseTimeout;
		private ushort m_PauseBetweenRequests;

		public ushort ResponseTimeout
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

		public ushort PauseBetweenRequests
		{
			get
			{
				return m_PauseBetweenRequests;
			}
			set
			{
				m_PauseBetweenRequests= value;
			}
		}

		/// <summary>
		/// Defaults: wait 2000 ms for a response, and pause 50 ms after each read cycle.
		/// </summary>
		public EtathermDriverParameters()
		{			
			m_ResponseTimeout = 2000;
			m_PauseBetweenRequests = 50;
		}
	}
}
