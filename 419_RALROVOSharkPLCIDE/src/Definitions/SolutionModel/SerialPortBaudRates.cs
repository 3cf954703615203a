/*
 * Serial baud rates backed by uint. Each member's value is the rate in bits per second, and a
 * Description attribute gives its display label.
 */
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public enum SerialPortBaudRates : uint
	{
		/// <summary>
		/// Labels divide the rate by 1000 and show one decimal, so 115200 reads 115.2 kbps. Showing
		/// them needs a DescriptionAttribute lookup through reflection.
		/// </summary>
		[Description("110 bps")]
		CBR_110	= 110,
		[Description("300 bps")]
		CBR_300	= 300,
		[Description("600 bps")]
		CBR_600	= 600,
		[Description("1.2 kbps")]
		CBR_1200 = 1200,
		[Description("2.4 kbps")]
		CBR_2400 = 2400,
		[Description("4.8 kbps")]
		CBR_4800 = 4800,
		[Description("9.6 kbps")]
		CBR_9600 = 9600,
		[Description("19.2 kbps")]
		CBR_19200 = 19200,
		[Description("38.4 kbps")]
		CBR_38400 = 38400,
		[Description("57.6 kbps")]
		CBR_57600 = 57600,
		[Description("76.8 kbps")]
		CBR_76800 = 76800,
		[Description("115.2 kbps")]
		CBR_115200 = 115200,
		[Description("128.0 kbps")]
		CBR_128000 = 128000,
		[Description("230.4 kbps")]
		CBR_230400 = 230400,
		[Description("256.0 kbps")]
		CBR_256000 = 256000,
		[Description("460.8 kbps")]
		CBR_460800 = 460800,
		[Description("500.0 kbps")]
		CBR_500000 = 500000,
		[Description("921.6 kbps")]
		CBR_921600 = 921600
	}
}
