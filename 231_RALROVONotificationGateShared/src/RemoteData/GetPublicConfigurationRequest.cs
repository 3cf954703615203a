namespace RALROVO.NotificationGate.Shared.RemoteData
{
    public class GetPublicConfigurationRequest
    {
    }
}
