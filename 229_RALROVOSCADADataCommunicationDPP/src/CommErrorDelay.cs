using System;
using RALROVO.Core.Time;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
	/// <summary>
	/// Zajisteni, aby komis error musel trva delay, aby bylo s nim nalozeno.
	/// </summary>
	public class CommErrorDelay
	{
		private TimeSpan m_Delay;
		/// <summary>
		/// Casove zpozdeni majici charakter filtru.
		/// </summary>
		public TimeSpan Delay{ get { return m_Delay; }}

		private DateTime m_CommErrorLimitTime = DateTimeHelper.UtcMax;

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public CommErrorDelay(TimeSpan delay)
		{
			m_Delay = delay;
		}

		/// <summary>
		/// Vraci, zda je dostatecne dlouho bylo CommError.
		/// </summary>
		public bool GetCommError(DateTime utcNow, bool commError)
		{
			if (commError)
			{
				// UtcMax marks "no error in progress". Only the first report of a run sets the
				// deadline, so later calls do not extend it.
				if (m_CommErrorLimitTime==DateTimeHelper.UtcMax)
				{
					// Example: delay 5 s and the first error at 10:00:00 means true is returned
					// from 10:00:05 onward while the error lasts.
					m_CommErrorLimitTime = utcNow+m_Delay;
				}

				// Uz CommError trval tak dlouho, ze ho zobrazujeme.
				return utcNow>=m_CommErrorLimitTime;
			} 
			else
			{
				// One call without an error resets the filter, and the next error starts a full
				// new delay.
				m_CommErrorLimitTime = DateTimeHelper.UtcMax;
				return false;
			}

		}
	}
}
