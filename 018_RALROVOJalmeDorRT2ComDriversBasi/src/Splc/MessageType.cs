/*
 * Message type codes fall in three numbered ranges. Requests run from 0 in declaration order,
 * Req_ListData 0 to Req_SetHwPriorityUpdate 17. Res_ members named after value types run from 5000
 * to 5007. The remaining Res_ members run from 6000 to 6007.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc
{
	internal enum MessageType
	{
		Req_ListData,
		Req_RequestData,
		Req_SetValues,
		Req_SubscribeData,
		Req_CancelDataSubscription,
		Req_GetProjectProperties,
		Req_ProgramRun,
		Req_ProgramStop,
		Req_RunMode,
		Req_GetBasicDeviceStatistics,
		Req_FileManagerCommand,
		Req_Login,
		Req_Simplified_Login,
		Req_SetEverythingToAutomat,
		Req_RTCCommand,
		Req_GetLicenseInfo,
		Req_GetDescriptionsByNames,
		Req_SetHwPriorityUpdate,
		Res_Boolean = 5000,
		Res_Int32,
		Res_Double,
		Res_String,
		Res_DateTime,
		Res_Guid,
		Res_ByteArray,
		Res_Login,
		Res_ListData = 6000,
		Res_RequestData,
		Res_SubscribedData,
		Res_FileManagerCommand,
		Res_ProjectProperties,
		Res_BasicDeviceStatistics,
		Res_RunStartErrors,
		Res_LicenseInfo
	}
}
