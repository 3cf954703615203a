/*
 * Holds one API call's metrics: method name, request and response lengths, duration and failure
 * flag.
 */
using System;

namespace RALROVO.SCADA.ProjectStorage.Client
{
  public struct ProjectStorageRateData
  {
    public string ApiMethodName;
    public long? RequestMessageLength;
    public long? ResponseMessageLength;
    public TimeSpan? MessageDuration;
    public bool Failed;
  }
}
