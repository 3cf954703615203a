/*
 * Registers a device with its id, platform and name, on top of the RequestBase data.
 */
using System.Runtime.Serialization;

using RALROVO.SCADA.Shared.RemoteAccess;

using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications.Shared.RemoteData
{
  [DataContract(Name = "setDeviceRequest")]
  public class SetDeviceRequest : RequestBase
  {
    /// <summary>
    /// Both DataMember and JsonProperty give the same wire names, so the two serializer styles
    /// agree.
    /// </summary>
    [DataMember(Name = "deviceId")]
    [JsonProperty(PropertyName = "deviceId")]
    public string DeviceId;

    [DataMember(Name = "platform")]
    [JsonProperty(PropertyName = "platform")]
    public string Platform;

    [DataMember(Name = "deviceName")]
    [JsonProperty(PropertyName = "deviceName")]
    public string DeviceName;


  }
}
