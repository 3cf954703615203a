/*
 * Bit flags that select when history is recorded. The last two members combine bits; for example,
 * HysteresisActive is 0x02|0x04|0x08 = 0x0E.
 */
using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	[Flags]
	[Obsolete("Use RALROVO.Data.HistoryProperties.*")]
	public enum HistoryMode
	{
		None,
		Sampling = 0x01,
		AnyChange = 0x02,
		AbsoluteChange = 0x04,
		PercentualChange = 0x08,
		SpedifiedByValProp = 0x80,

		HysteresisWithReference = AbsoluteChange | PercentualChange,
		HysteresisActive = AnyChange | AbsoluteChange | PercentualChange
	}
}
