using System;

namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Signal reading quality.
	/// </summary>
	[Flags]
	public enum ValuePropertyQuality
	{
		/// <summary>
		/// Unknown.
		/// </summary>
		Unknown		= 0x00,

		/// <summary>
		/// Signal reading quality - good.
		/// </summary>
		Good		= 0x01,

		/// <summary>
		/// Signal reading quality - bad.
		/// </summary>
        Bad			= 0x02,

		/// <summary>
		/// Communication error.
		/// </summary>
        CommError	= 0x04
	}
}
