/*
 * Declares a REST-style WCF contract that moves client data and system configuration as raw
 * streams: WebGet maps each download to HTTP GET and WebInvoke maps each upload to POST on the
 * same URI template.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace RALROVO.AlarmServer.RemoteAccess
{
	[ServiceContract(
		Namespace = "http://alarms.example/server/alarms-events-service",
		SessionMode = SessionMode.NotAllowed)]
	public interface IAlarmServerDataTransferAccess
	{
		#region Konfigurace a dáta

		[OperationContract]
		[WebGet(UriTemplate = "/clients")]
		Stream DownloadClientData();

		/// <summary>
		/// The upload also returns a Stream, which becomes the response body sent to the caller.
		/// </summary>
		[OperationContract]
		[WebInvoke(
			 Method = "POST",
			 UriTemplate = "/clients")]
		Stream UploadClientData(Stream data);




		[OperationContract]
		[WebGet(UriTemplate = "/sys/cfg")]
		Stream DownloadConfiguration();

		[OperationContract]
		[WebInvoke(
			Method = "POST",
			UriTemplate = "/sys/cfg")]
		Stream UploadConfiguration(Stream data);

		#endregion
	}

}
