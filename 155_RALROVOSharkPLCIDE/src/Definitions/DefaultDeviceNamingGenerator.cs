/*
 * Builds a device name from the serial number, zero-padded to at least eight digits, then an
 * underscore and the type: serial 42 with "WR" gives "00000042_WR".
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    //............................................................................................................
    public class DefaultDeviceNamingGenerator : IDeviceNamingGenerator {

        public string GetDeviceName(string deviceType, uint serialNumber) {
            return string.Format("{0:D8}_{1}", serialNumber, deviceType);
        }
    }
}
