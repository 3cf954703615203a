/*
 * Request carrying a device's id, platform and name to be set.
 */
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    public class SetDeviceRequestV3 : BaseRequestDataV3
    {
        public string DeviceId;
        public string Platform;
        public string DeviceName;
    }
}
