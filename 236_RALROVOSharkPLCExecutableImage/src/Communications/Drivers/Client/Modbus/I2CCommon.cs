using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
	public enum ModbusDeviceInitTarget
	{
		Coil,
		Register,
		CoilMultiple,
		RegisterMultiple,
		// The name 269's internal-bus Modbus deploy gives a single 16-bit register write
		SingleRegister16 = Register
	}

	public enum ModbusDeviceInitActivation
	{
		EveryStart,
		AfterDeploy,
		// A write done outside the real-time cycle (269's module settings before the bus runs); a new value
		OutOfRealTime
	}

	/// <summary>
	/// Bits of the Modbus driver flags word.
	/// </summary>
	internal enum ModbusDriverFlag
	{
		IntegrationMode =			0x00000001,
		ZeroAddressIsBroadcast =	0x00000002,
	};
}
