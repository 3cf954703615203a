/*
 * Gives each Splc message kind an int code. Requests use 0 to 17 and responses start at 5000, so
 * the code alone tells a request from a response.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc
{
    /// <summary>
    /// types of messages defined in scada basic runtime non-native interface Splc
    /// </summary>
    internal enum MessageType : int
    {
        /// <summary>
        /// Request codes run without gaps from 0 to 17.
        /// </summary>
        Req_ListData = 0,
        Req_RequestData = 1,
        Req_SetValues = 2,
        Req_SubscribeData = 3,
        Req_CancelDataSubscription = 4,
        Req_GetProjectProperties = 5,
        Req_ProgramRun = 6,
        Req_ProgramStop = 7,
        Req_RunMode = 8,
        Req_GetBasicDeviceStatistics = 9,
        Req_FileManagerCommand = 10,
        Req_Login = 11,
        Req_Simplified_Login = 12,
        Req_SetEverythingToAutomat = 13,
        Req_RTCCommand = 14,
        Req_GetLicenseInfo = 15,
        Req_GetDescriptionsByNames = 16,
        Req_SetHwPriorityUpdate = 17,

        /// <summary>
        /// Responses that carry one plain typed value use 5000 to 5007.
        /// </summary>
        Res_Boolean = 5000,
        Res_Int32 = 5001,
        Res_Double = 5002,
        Res_String = 5003,
        Res_DateTime = 5004,
        Res_Guid = 5005,
        Res_ByteArray = 5006,
        Res_Login = 5007,
        /// <summary>
        /// Responses with structured payloads use a separate block starting at 6000.
        /// </summary>
        Res_ListData = 6000,
        Res_RequestData = 6001,
        Res_SubscribedData = 6002,
        Res_FileManagerCommand = 6003,
        Res_ProjectProperties = 6004,
        Res_BasicDeviceStatistics = 6005,
        Res_RunStartErrors = 6006,
        Res_LicenseInfo = 6007
    }
}
