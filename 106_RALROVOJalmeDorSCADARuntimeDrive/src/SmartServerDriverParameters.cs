namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SmartServer
{
	/// <summary>
	/// Summary description for SmartServerDriverParameters.
	/// </summary>
	public class SmartServerDriverParameters : RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters
	{
		/// <summary>
		/// Milliseconds; InitializeConnection copies it into the stream's ReadTimeout, so a silent
		/// device blocks each read for this long.
		/// </summary>
		private ushort m_watchDog;

		public ushort WatchDog
		{
			get
			{
				return m_watchDog;
			}
			set
			{
				m_watchDog = value;
			}
		}

		public SmartServerDriverParameters()
		{
			m_watchDog = 3000;
		}
	}
}
