/*
 * Request to remove a device identified by its id string.
 */
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    public class RemoveDeviceRequestV3 : BaseRequestDataV3
    {
        public string DeviceId;
    }
}
