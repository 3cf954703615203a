using RALROVO.Core.Rest.RemoteData;
using RALROVO.Audit.Shared;


namespace RALROVO.Audit.Client
{
	public enum RemoteMethodResultSource
	{
		Client,
		Server,
		Comm
	}


	/// <summary>
	/// Carries the outcome of one audit API call together with where that outcome came from, so
	/// callers can tell local, transport and server failures apart.
	/// </summary>
	public class AuditMethodClientResult<TResp>
	{
		public readonly int ResultCode;
		public readonly string ResultCodeText;
		public readonly RemoteMethodResultSource ResultSource; // Client = local result without remote call, Server = data came from remote server, Comm = data came from communication failure (wrong request, server error or server unavailable, ...)
		public readonly AuditResultCode AuditResultCode;
		public readonly string ErrorMessage;
		public readonly TResp Response;


		public AuditMethodClientResult(GlobalResponse<TResp> remoteResult)
		{
			ResultCode = remoteResult.Result.Code;
			ResultCodeText = remoteResult.Result.CodeTxt;
			AuditResultCode = (AuditResultCode)remoteResult.Result.Code;
			ResultSource = RemoteMethodResultSource.Server;
			ErrorMessage = remoteResult.Result.Desc;
			Response = remoteResult.Data;
		}


		/// <summary>
		/// Used for local and transport failures, where the code is a plain number such as an HTTP
		/// status or 2; the audit code is always ErrorCommunication and ResultCodeText stays null.
		/// </summary>
		public AuditMethodClientResult(RemoteMethodResultSource resultSource, int resultCode, string errorMessage)
		{
			ResultSource = resultSource;
			ResultCode = resultCode;
			AuditResultCode = AuditResultCode.ErrorCommunication;
			ErrorMessage = errorMessage;
			Response = default(TResp);
		}


		public AuditMethodClientResult(RemoteMethodResultSource resultSource, AuditResultCode auditResultCode, string errorMessage)
		{
			ResultSource = resultSource;
			ResultCode = (int)auditResultCode;
			ResultCodeText = auditResultCode.ToString();
			AuditResultCode = auditResultCode;
			ErrorMessage = errorMessage;
			Response = default(TResp);
		}


		/// <summary>
		/// Keeps the error but drops the payload so it can be passed on as a result of another
		/// response type; server results and results built from an audit code keep their audit
		/// code, others keep their raw number.
		/// </summary>
		public AuditMethodClientResult<TResp2> ConvertError<TResp2>()
		{
			if (ResultSource == RemoteMethodResultSource.Server || ResultCodeText != null)
				return new AuditMethodClientResult<TResp2>(ResultSource, AuditResultCode, ErrorMessage);
			else
				return new AuditMethodClientResult<TResp2>(ResultSource, ResultCode, ErrorMessage);
		}
	}
}
