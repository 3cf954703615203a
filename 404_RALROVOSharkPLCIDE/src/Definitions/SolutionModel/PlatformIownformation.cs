namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{

	/// <summary>
	/// Conversion mode for denc
	/// </summary>
	public enum PlatformIOConversionMode
	{
		/// <summary>
		/// One shot mode meansconversion is started per request
		/// </summary>
		OneShot = 0x00,

		/// <summary>
		/// Continuous conversion
		/// </summary>
		Continuous = 0x01
	}

	/// <summary>
	/// Sampling rates of MCP3421 AD converter
	/// </summary>
	public enum PlatformIOMpc342xSampleRate
	{
		/// <summary>
		/// 240 samples per second with 12 bits resolution.
		/// </summary>
		Rate240_12b = 0x00,

		/// <summary>
		/// 60 samples per second with 14 bits resolution.
		/// </summary>
		Rate60_14b = 0x01,

		/// <summary>
		/// 15 samples per second with 16 bits resolution.
		/// </summary>
		Rate15_16b = 0x02,

		/// <summary>
		/// 4 samples per second with 18 bits resolution.
		/// </summary>
		Rate4_18b = 0x03
	}

	/// <summary>
	/// Data point pin functions.
	/// </summary>
	public enum PlatformIOPinFunction
	{
		/// <summary>
		/// Chip GPIO pin. Level of pin can be read or set.
		/// </summary>
		Gpio = 0x00,

		/// <summary>
		/// Chip counter pin. Rising edge of input pulse will increment counter value. Counter value can be read, set or reset.
		/// </summary>
		CounterRisingEdge = 0x01,

		/// <summary>
		/// Chip counter pin. Falling edge of input pulse will increment counter value. Counter value can be read, set or reset.
		/// </summary>
		CounterFallingEdge = 0x02,

		/// <summary>
		/// Chip counter pin. Rising or falling edge of input pulse will increment counter value. Counter value can be read, set or reset.
		/// </summary>
		CounterBothEdge = 0x03
	}	

	/// <summary>
	/// Data point pin directions
	/// </summary>
	public enum PlatformIOPinDirection
	{
		/// <summary>
		/// Pin is output
		/// </summary>
		Output = 0x00,

		/// <summary>
		/// Pin is input
		/// </summary>
		Input = 0x01
	}

	/// <summary>
	/// Data point pin IO types
	/// </summary>
	public enum PlatformIOPinIOType
	{
		/// <summary>
		/// Input only
		/// </summary>
		Floating = 0x00,

		/// <summary>
		/// Strong pull up
		/// </summary>
		PullUp = 0x01,

		/// <summary>
		/// Strong pull down
		/// </summary>
		PullDown = 0x02,

		/// <summary>
		/// Output only
		/// </summary>
		PushPull = 0x03,

		/// <summary>
		/// PWM mode (only if processor supports it)
		/// </summary>
		Pwm = 0x04,
        /// <summary>
		/// Chip counter pin. Rising edge of input pulse will increment counter value. Counter value can be read, set or reset.
		/// </summary>
        CounterRisingEdge = 0x05,

        /// <summary>
        /// Chip counter pin. Falling edge of input pulse will increment counter value. Counter value can be read, set or reset.
        /// </summary>
        CounterFallingEdge = 0x06,

        /// <summary>
        /// Chip counter pin. Rising or falling edge of input pulse will increment counter value. Counter value can be read, set or reset.
        /// </summary>
        CounterBothEdge = 0x07
    }

	/// <summary>
	/// Data point pin simple IO types
	/// MCP2300x type of chips
	/// </summary>
	public enum PlatformIOPinIOTypeSimple
	{
		/// <summary>
		/// Input only
		/// </summary>
		PullUp = 0x00,

		/// <summary>
		/// Output only
		/// </summary>
		PushPull = 0x01
	}		
}
