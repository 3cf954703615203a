/*
 * Status values for an API client and the contract for checking that its application settings,
 * such as the base URI, are usable.
 */
#nullable enable
using RALROVO.Service.Client.ApiCaller.Newtonsoft;

namespace RALROVO.Service.Client.ApiCaller.Newtonsoft
{
    public enum ClientStatus {
        Ok,
        InternalError,
        IncorrectConfig,
        ServiceNotAvailable,
        CannotConnectInClientWantedTime, 
        ServerError,
    }

    public interface IApiClientStatus
    {
        bool IsApplicationSettingsOk();
    }
}
