/*
 * Quality bit flags where Unknown is 0, the empty set; no member uses 0x8.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc
{
	[Flags]
	internal enum ValueQuality
	{
		Unknown = 0x0,
		Good = 0x1,
		Bad = 0x2,
		Manual = 0x4,
		LastKnown = 0x10,
		CommError = 0x20
	}
}
