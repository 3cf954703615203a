/*
 * Response to setting a device; it adds no fields to its base.
 */
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
    public class SetDeviceResponseV3 : BaseResponseDataV3
    {
    }
}
