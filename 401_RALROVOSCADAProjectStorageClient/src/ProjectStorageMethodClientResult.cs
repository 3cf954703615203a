using RALROVO.Core.Rest.RemoteData;
using RALROVO.SCADA.ProjectStorage.Shared;

namespace RALROVO.SCADA.ProjectStorage.Client
{
  public enum RemoteMethodResultSource
  {
    /// <summary>
    /// Client results use ProjectStorageResultCode values; Comm results use raw codes such as HTTP
    /// status numbers.
    /// </summary>
    Client, //returned by the calling assembly
    Server, //returned by a remote half
    Comm, //returned by a communication interface
  }

  public class ProjectStorageMethodClientResult<TResp>
  {
    public readonly int ResultCode;
    public readonly string ResultCodeText;
    public readonly RemoteMethodResultSource ResultSource;

    public readonly ProjectStorageResultCode ProjectStorageResultCode;

    public readonly string ErrorMessage;
    public readonly TResp Response;

    /// <summary>
    /// Requires remoteResult.Result to be non-null. The raw server code is cast to the enum even if
    /// it has no defined member.
    /// </summary>
    public ProjectStorageMethodClientResult(GlobalResponse<TResp> remoteResult)
    {
      ResultCode = remoteResult.Result.Code;
      ResultCodeText = remoteResult.Result.CodeTxt;
      ProjectStorageResultCode = (ProjectStorageResultCode)remoteResult.Result.Code;
      ResultSource = RemoteMethodResultSource.Server;
      ErrorMessage = remoteResult.Result.Desc;
      Response = remoteResult.Data;
    }

    /// <summary>
    /// Used for raw codes, so the enum stays Unknown and ResultCodeText stays null.
    /// </summary>
    public ProjectStorageMethodClientResult(RemoteMethodResultSource resultSource, int resultCode, string errorMessage)
    {
      ResultSource = resultSource;
      ResultCode = resultCode;
      ProjectStorageResultCode = ProjectStorageResultCode.Unknown;
      ErrorMessage = errorMessage;
      Response = default(TResp);
    }

    public ProjectStorageMethodClientResult(RemoteMethodResultSource resultSource, ProjectStorageResultCode projectStorageResultCode, string errorMessage)
    {
      ResultSource = resultSource;
      ResultCode = (int)projectStorageResultCode;
      ResultCodeText = projectStorageResultCode.ToString();
      ProjectStorageResultCode = projectStorageResultCode;
      ErrorMessage = errorMessage;
      Response = default(TResp);
    }

    /// <summary>
    /// Carries only the error to a result of another response type. Server results keep their enum
    /// code, and so do Client results; Comm results keep their raw code; the new object's ResultSource stays the same, but
    /// ResultCodeText is rebuilt from the enum or lost.
    /// </summary>
    public ProjectStorageMethodClientResult<TResp2> ConvertError<TResp2>()
    {
      if (this.ResultSource == RemoteMethodResultSource.Server || this.ResultSource == RemoteMethodResultSource.Client)
        return new ProjectStorageMethodClientResult<TResp2>(ResultSource, ProjectStorageResultCode, ErrorMessage);
      else
        return new ProjectStorageMethodClientResult<TResp2>(ResultSource, ResultCode, ErrorMessage);
    }
  }
}
