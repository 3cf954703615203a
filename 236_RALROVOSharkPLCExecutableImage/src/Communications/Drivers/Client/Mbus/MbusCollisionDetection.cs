/*
 * M-Bus collision detection: receive only, or a CTS/DCD line, optionally inverted and/or waiting.
 */
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus
{
	public enum MbusCollisionDetection
	{
		OnlyReceive = 0,
		CTS,
		DCD,
		CTS_Inverted,
		DCD_Inverted,
		CTS_Wait,
		DCD_Wait,
		CTS_Inverted_Wait,
		DCD_Inverted_Wait
	}
}
