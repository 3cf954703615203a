/*
 * Service contract without sessions for a debug channel: Read returns a message and its channel
 * id, Write sends a message for a user to a channel.
 */
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    [System.ServiceModel.ServiceContractAttribute(SessionMode = System.ServiceModel.SessionMode.NotAllowed, Namespace = "http://dev.messaging.example/messaging-service-debug-channel")]
    public interface IReadWriteChannel
    {
        [System.ServiceModel.OperationContractAttribute()]
        string Read(out string channelId);

        [System.ServiceModel.OperationContractAttribute()]
        void Write(UserInfo ui, string msg, string channelId);
    }
}
