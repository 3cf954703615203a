using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
	public enum ModbusDeviceInitTarget
	{
		Coil,
		Register,
		CoilMultiple,
		RegisterMultiple
	}

	public enum ModbusDeviceInitActivation
	{
		EveryStart,
		AfterDeploy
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
