/*
 * Outcome of a status check: connection and readiness flags, short and full error texts, and the
 * ping output.
 */
using RALROVO.Core.Rest.RemoteData;

namespace RALROVO.StructuredStorage.Shared
{
 public struct StructuredStorageCheckResult
 {
  public bool IsConnected;
  public bool IsReady;
  public string ErrorMessageShort;
  public string ErrorMessageFull;
  public PingOutput PingOutput;
 }
}
