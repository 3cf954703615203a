/*
 * Distinct power-of-two bits for reset and startup causes, so several can combine in one value.
 */
namespace RALROVO.Drivers.SscpParser
{
	public enum StartupFlags
	{
		PowerOnReset = 1,
		BrownOutReset = 2,
		ExtPinReset = 4,
		SwReset = 8,
		IndependentWDT = 0x10,
		WindowWDT = 0x20,
		LowPowerReset = 0x40,
		HardFault = 0x80,
		StackOverflow = 0x100,
		SwWdt = 0x200,
		Assertion = 0x400,
		FirstRunAfterPowerOn = 0x20000000,
		OnlineChanges = 0x40000000,
		/// <summary>
		/// The enum is int-based, so bit 31 is written as int.MinValue.
		/// </summary>
		ColdStart = -2147483648 // 0x80000000
	}
}
