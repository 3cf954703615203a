/*
 * Request and response signaling messages for the UseChannelId function; both report the same
 * fixed function id, which is kept out of JSON.
 */
using System.Text.Json.Serialization;

namespace RALROVO.DataSpy.Server.Shared;

public class UseChannelIdRequest : ISignalingData {
   [JsonPropertyName("identification")] public ChannelIdAndCredentials ChannelAndCredentials { get; set; }

   [JsonIgnore] public SignalingFunction RequestId => SignalingFunction.UseChannelId;
}

public class UseChannelIdResponse : ISignalingData {
   /// <summary>
   /// Declared nullable, so a response can carry no authentication result.
   /// </summary>
   [JsonPropertyName("authenticationResult")] public AuthenticationResult? AuthenticationResult { get; set; }

   [JsonIgnore] public SignalingFunction RequestId => SignalingFunction.UseChannelId;
}
