/*
 * Sends a batch of alarm operations, reports the batch's project ID and rejects a missing or empty
 * batch.
 */
using RALROVO.Core2;
using RALROVO.Core2.Rest.RemoteData;
using RALROVO.SCADA.Shared.Data;
using System;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class ExecuteAlarmOperationsRequestV3 : ProjectIdIncludedRequest, ISimpleValidatable
  {
    public AlarmOperations AlarmOperations;

    public override Guid GetProjectId()
    { 
      { 
        return AlarmOperations.ProjectId;
      }
    }

    public void SimpleValidate(string path, SimpleValidator validator)
    { 
      { 
        // Stops here so the next check never reads a null object.
        if (AlarmOperations == null)
        { 
          validator.Add("Alarm operations cannot be null");
          return;
        }
        // A null Operations list makes the comparison false, so it fails the same way as a count
        // of 0.
        if (!(AlarmOperations.Operations?.Count > 0))
        { 
          validator.Add("Alarm operations array cannot be empty");
        }
      }
    }

    
  }
}
