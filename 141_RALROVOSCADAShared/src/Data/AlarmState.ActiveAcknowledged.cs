using System;

namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Alarm state.
	/// </summary>
	[Flags]
	public enum AlarmState
	{
 		/// <summary>
 		/// A combinable flag set; zero means no alarm bit is set.
 		/// </summary>
 		Ok			= 0x00,

		/// <summary>
		/// Active
		/// </summary>
        Active			= 0x01,
		/// <summary>
		/// Acknowledged
		/// </summary>
        Acknowledged	= 0x02,
		/// <summary>
		/// Memory
		/// </summary>
        Memory			= 0x04,
	}
}
