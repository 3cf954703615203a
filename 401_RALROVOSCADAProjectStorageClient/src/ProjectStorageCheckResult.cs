/*
 * Holds a storage check's connection and readiness flags, short and full error texts, and ping
 * output.
 */
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.SCADA.ProjectStorage.Client
{
  public struct ProjectStorageCheckResult
  {
    public bool IsConnected;
    public bool IsReady;
    public string ErrorMessageShort;
    public string ErrorMessageFull;
 
    public PingOutput PingOutput;
  }
}
