/*
 * Describes the outcome of one orchestrator call: the server's result envelope, or a failure
 * raised in the client or during communication, tagged with its source. ConvertError carries a
 * failure over to another response type.
 */
namespace RALROVO.SCADA.Orchestrator.Client
{
    using RALROVO.Core.Rest.RemoteData;

    using RALROVO.SCADA.Orchestrator.Shared;

    /// <summary>
    /// Server marks results taken from a parsed reply, Comm marks transport or HTTP-level failures,
    /// and Client marks local failures.
    /// </summary>
    public enum RemoteMethodResultSource
    {
        Client,
        Server,
        Comm
    }

    public class OrchestratorMethodClientResult<TResp>
    {
        public readonly int ResultCode;
        public readonly string ResultCodeText;
        public readonly RemoteMethodResultSource ResultSource;
        public readonly OrchestratorResultCode OrchestratorResultCode;
        public readonly string ErrorMessage;
        public readonly TResp Response;


        /// <summary>
        /// Copies the code, text, description and data from the envelope, and casts the raw code to
        /// OrchestratorResultCode. The caller must ensure Result is not null.
        /// </summary>
        public OrchestratorMethodClientResult(GlobalResponse<TResp> remoteResult)
        {
            ResultCode = remoteResult.Result.Code;
            ResultCodeText = remoteResult.Result.CodeTxt;
            ResultSource = RemoteMethodResultSource.Server;
            this.OrchestratorResultCode = (OrchestratorResultCode)remoteResult.Result.Code;
            ErrorMessage = remoteResult.Result.Desc;
            Response = remoteResult.Data;
        }

        /// <summary>
        /// For raw codes such as HTTP or socket statuses: OrchestratorResultCode is always
        /// UnexpectedError and ResultCodeText is left unset.
        /// </summary>
        public OrchestratorMethodClientResult(RemoteMethodResultSource resultSource, int resultCode, string errorMessage)
        {
            ResultSource = resultSource;
            ResultCode = resultCode;
            OrchestratorResultCode = OrchestratorResultCode.UnexpectedError;
            ErrorMessage = errorMessage;
            Response = default(TResp);
        }

        public OrchestratorMethodClientResult(RemoteMethodResultSource resultSource, OrchestratorResultCode orchestratorResultCode, string errorMessage)
        {
            ResultSource = resultSource;
            ResultCode = (int)orchestratorResultCode;
            ResultCodeText = orchestratorResultCode.ToString();
            OrchestratorResultCode = orchestratorResultCode;
            ErrorMessage = errorMessage;
            Response = default(TResp);
        }


        /// <summary>
        /// Response is always dropped. Server results keep their OrchestratorResultCode, but their
        /// text becomes the enum name. Other results keep their raw code, and their
        /// OrchestratorResultCode becomes UnexpectedError.
        /// </summary>
        public OrchestratorMethodClientResult<TResp2> ConvertError<TResp2>()
        {
            if (ResultSource == RemoteMethodResultSource.Server)
            {
                return new OrchestratorMethodClientResult<TResp2>(ResultSource, OrchestratorResultCode, ErrorMessage);
            }
            else
            {
                return new OrchestratorMethodClientResult<TResp2>(ResultSource, ResultCode, ErrorMessage);
            }
        }
    }
}
