/*
 * Header bit flags; each member is a distinct power of two so they combine.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
	[Flags]
	public enum HeaderFlags
	{
		RC_Compress = 0x1,
		ADV_Compress = 0x2,
		First = 0x4,
		Process = 0x8,
		Last = 0x10
	}
}
