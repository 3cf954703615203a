/*
 * Integer tag codes in two ranges, a few low codes and a set of codes based at 0x8000, with two
 * names that reuse existing values.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public enum KnownPMTags : int
	{
		Overflow = 0x0001,
		Free = 0x0002,
		SendRawData = 0x8001,
		ReceiveRawData = 0x8002,
		PortInit = 0x8003,
		PortFailed = 0x8004,
		Timeout = 0x8005,
		WrongTelegram = 0x8006,
		PortIoCtl = 0x8007,
		FailedToConnect = 0x8008,
		GroupRead = 0x8009,
		GroupWrite = 0x800A,
		WriteFailed = 0x800B,
		SendTruncated = 0x800C,
		ReceiveTruncated = 0x800D,
		/// <summary>
		/// RelativeTime and AbsoluteTime share values with PortIoCtl and FailedToConnect, so a raw
		/// value cannot tell them apart and ToString may return either name.
		/// </summary>
		RelativeTime = PortIoCtl,           // 0x8007
		AbsoluteTime = FailedToConnect,     // 0x8008
		DriverSpecific = 0x8080,
		EncodedSendRawData = 0x8100,
		DecodedReceiveRawData = 0x8101,
	}
}
