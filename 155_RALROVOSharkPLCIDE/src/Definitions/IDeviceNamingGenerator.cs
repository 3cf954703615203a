/*
 * Builds a device name from a device type string and a serial number.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	public interface IDeviceNamingGenerator
	{
		string GetDeviceName(string deviceType, uint serialNumber);
	}
}
