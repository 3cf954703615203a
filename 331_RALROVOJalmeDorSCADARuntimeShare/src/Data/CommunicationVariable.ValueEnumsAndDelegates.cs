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
		eTagRead = Read, // the client updater's (026) name
		ReadOnly = Read, // the AlvoTix native device tool's (202) name
		// The Caldelio device tools' (190) names: the runtime reads, or reads and writes, the point.
		ReadAccess = Read, WriteAccess = Write, ServerRead = Read, ServerReadWrite = ReadWrite, Full = ReadWrite, WriteMaster = ReadWrite,
		rwReadOnly = Read, // the Mastervolt device tools' (196) name
		Input = Read, // the SCADA communication properties' (137) name for a read-only variable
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
		BAD = Bad, LastKnownValue = LastKnown,
		// The AlvoTix native driver's (108) names.
		GOOD = Good, COMM_ERROR = Bad | CommError,
		// The name 027 uses for a bad value of a device that does not answer.
		Bad_NotConnected = Bad | CommError,
		// The name 103 uses for a bad value.
		Invalid = Bad,
		// the IDE's (205) name for values kept from before the device stopped
		Old = LastKnown,
		// DALI's (041) names: a read that got no answer, a write-type item after a failure.
		CommunicationFailure = Bad | CommError,
		Overflow = Bad,
		// DALI's (041) name for a value set by hand.
		SimulationSet = Manual,
		// Strike's (118) names: a value kept from before, and one not available.
		Uncertain = LastKnown,
		OutOfService = DataNA,
		// Buderus' (035) name for a value whose write failed.
		RWriteIsNotSupported = Bad,
		// The name 123 uses for values of a station that is not connected.
		NotConnected = Bad | CommError,
		// The SNMP driver's (107) names: a failed link, a value not known to be good.
		Comm_FAILURE = CommError,
		// The SSCP driver's (322) name.
		ErrorComm = CommError,
		// The OPC DA driver's (091) names.
		CommunicationError = Bad | CommError, LogicOverriden = Manual,
		// The SCADA communication properties' (137) name for a value not read yet.
		NotInitialized = DataNA, OutOfServiceLowLimitViolation = Bad, SensorFailure = Bad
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
		Default = None, Id = None, UseNone = None,
		// The AlvoTix native driver's (108) names: reads are enhanced, writes taken unscaled.
		Scaled = Direct, Raw = None,
		// Names the driver parts use for the same values.
		AsIs = None, CommunicationRawToSCADARaw = None, Inherited = None, Native = None, NoCalc = None, NoChange = None, NoTransform = None, NoTransformation = None, NoTransformationNoScaling = None, No_Transformation = None, RAW = None, RawValue = None, SCADARawToCommunicationRaw = None, SemiRaw = None, StrictRaw = None, StructureValue = None, WithoutTransformation = None, _NOT_TRANSFORMED = None, _UNSPECIFIED = None, vtRaw = None,
		ClientDirect = Direct, AddScaling1 = Direct, ApplyFactor = Direct, ApplyMultiplierAndOffset = Direct, ApplyTransformation = Direct, Convert = Direct, ConvertAndApplyValueAttributes = Direct, Converted = Direct, DriverToClient = Direct, FixBitValue = Direct, Forward = Direct, FromDevice = Direct, Full = Direct, GOT_As_Source = Direct, Input = Direct, Normal = Direct, OPCCommunicationVariableSettings = Direct, PerformTransformation = Direct, Pre = Direct, RangeLimited = Direct, RawToDisplay = Direct, RawToEngineering = Direct, Read = Direct, Scale = Direct, Signal = Direct, Standard = Direct, Standardize = Direct, ToRealUnits = Direct, TransformationAndScaling = Direct, USE_ALWAYS = Direct, UseTransformation = Direct, User = Direct, UserToRuntime = Direct, ValueTransformation_ClientAccess = Direct, ValueTransformed = Direct, vtScaled = Direct, ConfiguredByUserScaling = Direct,
		ClientToDriver = Reverse, Destandardize = Reverse, DisplayToRaw = Reverse, DriverToRaw = Reverse, EngineeringToRaw = Reverse, FromRealUnits = Reverse, FullTransformation = Reverse, Inverse = Reverse, InverseTransformation = Reverse, InvertSignAndApplyFactor = Reverse, OPCCommunicationVariableSettingsReverse = Reverse, Output = Reverse, PhysicalToInternal = Reverse, Post = Reverse, RawToDriver = Reverse, RemoveMultiplierAndOffset = Reverse, ScaleByDecimal = Reverse, ScaledValue = Reverse, TRANSFORMED = Reverse, ToDevice = Reverse, ToDriverData = Reverse, Transformation = Reverse, Transformed = Reverse, UnTransform = Reverse, Unscale = Reverse, WriteValue = Reverse, Transform = Reverse,
		// The SCADA communication properties' (137) names: a value read as it is, a set value converted for the device.
		NondestructiveConversion = None, TransformationToDestinationType = Reverse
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
		Read = Input, DeviceValue = Input, NoSelection = Input, Current = Input,
		// Names the client updater (026) and the AlvoTix engine use for Output (the value written to the device).
		Write = Output, Last = Output, EngineValue = Output, AlvoTix = Output, Desired = Output,
		// Names the driver parts use for the same values.
		Actual = Input, ActualValue = Input, AlarmingValue = Input, Cached = Input, CommunicationValue = Input, Default = Input, Device = Input, DriverValue = Input, EngineeringValue = Input, First = Input, FromDevice = Input, FromDriver = Input, InputValue = Input, InternalValue = Output, MainValue = Input, ManualIfExists = Input, Max = Input, Measured = Input, Min = Input, Most = Input, Normal = Input, OriginalValue = Input, PresentInputValue = Input, PresentValue = Input, PrimaryValue = Input, Processed = Input, QualityOnly = Input, RAW = Input, Raw = Input, RawOrCurrentValue = Input, RawValue = Input, ReadValue = Input, Real = Input, RealTimeValue = Input, RealtimeData = Input, RegisteredValue = Input, Runtime = Input, ValueData = Input, ValueOnly = Input, ValueSelection_Value = Input, VsCurrent = Input, Working = Input, _VALUE_RAW = Input,
		Control = Output, DownloadedValue = Output, ExecutionValue = Output, Ideal = Output, Login = Output, Manipulated = Output, ModifiedValue = Output, NewValue = Output, OutputValue = Output, PresentOutputValue = Output, Requested = Output, SetValue = Output, Setpoint = Output, Target = Output, UpdateValue = Output, WorkValue = Output, WriteValue = Output, Written = Output, ValueRaw = Input, VsRefresh = Output,
		// The Caldelio detection's (190) names: the value read, the value requested to be written.
		Variable = Input, WriteRequest = Output,
		// The SCADA communication properties' (137) names: the value read from the device, the value requested to be written.
		Comm = Input, Request = Output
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
