/*
 * Returns alarm operation results keyed by GUID, each a success flag and an exception.
 */
using RALROVO.Core2.Rest.RemoteData;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class ExecuteAlarmOperationsResponseV3 : BaseResponseDataV3
  {
    public Dictionary<Guid, Tuple<bool, Exception>> AlarmOperationResults { get; set; }
  }
}
