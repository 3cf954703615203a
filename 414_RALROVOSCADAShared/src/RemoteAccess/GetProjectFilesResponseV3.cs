/*
 * Returns a project's files along with the author, comment and time of its latest file change.
 */
using RALROVO.Core2.Rest.RemoteData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class GetProjectFilesResponseV3 : BaseResponseDataV3
  {
    /// <summary>
    /// Represents the most recent modification of any file in the project
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? LastFileChangeAt { get; set; }
    /// <summary>
    /// Like the other properties here, a null value is left out of the JSON output rather than
    /// written as null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string LastFileChangeAuthor { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string LastFileChangeComment { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public List<ProjectFileInfo> Files { get; set; }

  }
}
