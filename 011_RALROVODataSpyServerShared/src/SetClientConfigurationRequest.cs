/*
 * Carries a client engine configuration under JSON key "configuration"; its fixed function id is
 * never serialized.
 */
using System.Text.Json.Serialization;

namespace RALROVO.DataSpy.Server.Shared;

public class SetClientConfigurationRequest : ISignalingData {
   [JsonPropertyName("configuration")] public ClientEngineConfiguration Configuration { get; set; }
   [JsonIgnore] public SignalingFunction RequestId => SignalingFunction.SetClientConfiguration;
}
