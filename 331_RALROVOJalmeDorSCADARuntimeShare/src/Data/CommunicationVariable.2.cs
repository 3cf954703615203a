using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	#region Value access bits

	/// <summary>
	/// Flags, so ReadWrite is Read combined with Write, which is 0x03.
	/// </summary>
	[Flags]
	public enum ValueAccess
	{
		None					= 0x00,
		Read               		= 0x01,
		Write					= 0x02,
		ReadWrite				= Read | Write,
		eTagRead = Read // the client updater's (026) name
	};
	#endregion


	#region Value status bits

	/// <summary>
	/// Defines bitmasks of quality flags of the value
	/// </summary>
	[Flags]
	public enum ValueQuality
	{
		/// <summary>
		/// Unknown value quality
		/// </summary>
		Unknown = 0x00,
		/// <summary>
		/// Value is good. This bitmask should be set in the case that there no other flags set.
		/// </summary>
		Good = 0x01,
		/// <summary>
		/// Value is bad. No proper data update was performed
		/// </summary>
		Bad = 0x02,
		/// <summary>
		/// Value is replaced with "manual value". This bitmask is set only if "ManualExtendQuality" is enabled in the variable description!
		/// </summary>
		Manual = 0x04,
		/// <summary>
		/// No data available (the web panel keeps such values out of its graph history).
		/// </summary>
		DataNA = 0x08,
		/// <summary>
		/// These combine with Bad, for example Bad together with CommError gives 0x22, the value
		/// set by UpdaterItem.SetPenalties.
		/// </summary>
		LastKnown	= 0x10,
		CommError	= 0x20,
		GoodManual	= Good | Manual,
		// Names the client updater (026) and the AlvoTix engine use.
		BAD = Bad, LastKnownValue = LastKnown
	}
	#endregion

	#region Value source identification

	/// <summary>
	/// Specifies the source of the value that was received
	/// </summary>
	public enum ValueSource
	{
		/// <summary>
		/// The value was requested from the remote device by the data updating stack
		/// </summary>
		ContinuousUpdates,
		
		/// <summary>
		/// The value was set by hand instead of being received from the device.
		/// </summary>
		Manual,

		/// <summary>
		/// The value is event-driven. For example, if the device has its own event fire mechanism
		/// or if it is an OPC data source
		/// </summary>
		Messaging
	}
	#endregion

	#region Value transformation type

	/// <summary>
	/// Specifies the transformation applied to the value
	/// </summary>
	public enum ValueTransformation
	{
		/// <summary>
		/// Before the value is delivered you should set this flag to control that no transformation will be purformed at both communication and presentation levels.
		/// Thus, if a variable should be created that bypasses both enhancements and prescaling, this is needed
		/// </summary>
		None,
		/// <summary>
		/// Perform only direct logical enhancement of the value received from the remote device. For example, bitmap-to-struct expansion or struct-to-string are supposed here
		/// </summary>
		Direct,
		/// <summary>
		/// Perform only reverse logical enhancement of the value. For example, struct-to-bitmap collapsion of string-to-bitmap packing
		/// </summary>
		Reverse,
		// Other names the callers use for None.
		Default = None, Id = None, UseNone = None
	}
	#endregion


	#region Value identification

	/// <summary>
	/// Identifies whether the value is "Input" or "Output"
	/// </summary>
	public enum ValueSelection
	{
		/// <summary>
		/// Values returned from device
		/// </summary>
		Input,
		/// <summary>
		/// Values to be sent to device
		/// </summary>
		Output,
		// Other names the callers use for Input.
		CurrentValue = Input, Basic = Input, Value = Input, RegularValue = Input, Act = Input, WrittenValue = Input,
		Read = Input, DeviceValue = Input, NoSelection = Input,
		// Names the client updater (026) and the AlvoTix engine use for Output (the value written to the device).
		Write = Output, Last = Output, EngineValue = Output, AlvoTix = Output
	}
	#endregion


	#region CommunicationVariable delegates

	/// <summary>
	/// Callbacks raised for a variable when its value moves between it and the channel.
	/// </summary>
	public delegate void ValueWrittenToChannelDelegate(CommunicationVariable comm_variable); 
	public delegate void ValueReadFromChannelDelegate(CommunicationVariable comm_variable);
	public delegate void ValueSetDelegate(CommunicationVariable comm_variable, ValueSelection value_type);
	#endregion

}
