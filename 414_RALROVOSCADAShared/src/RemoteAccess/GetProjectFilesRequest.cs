/*
 * Asks for a project's file list, optionally with history, and requires a project ID.
 */
using RALROVO.Core2.Rest.RemoteData;
using Newtonsoft.Json;
using System;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class GetProjectFilesRequest : BaseRequestDataV3, ISimpleValidatable
  {
    public Guid ProjectId { get; set; }
    public bool HistoryMode { get; set; } = false;

    public void SimpleValidate(string path, SimpleValidator validator)
    { 
      { 
        // An unset Guid defaults to Guid.Empty, so this catches a missing ID.
        if (this.ProjectId == Guid.Empty)
        { 
          validator.Add("ProjectId cannot be empty.");
        }
      }
    }

    
  }
}
