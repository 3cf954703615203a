/*
 * Read-only view of one project record as carried in project storage JSON messages. Most
 * properties are marked with Newtonsoft.Json's NullValueHandling.Ignore, so a null value is left
 * out of the JSON instead of being written as null. Readers must therefore treat a missing field
 * as null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
 public interface IProjectMessageView
 {
  /// <summary>
  /// ProjectId is a non-nullable Guid, so the ignore setting can never drop it; an empty Guid is
  /// still written.
  /// </summary>
  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  Guid ProjectId { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  string ScadaServerExecId { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  string ProjectStorageId { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  Guid? DomainId { get; }

  /// <summary>
  /// Name and TimeZone carry no null-handling attribute, so under default serializer settings a
  /// null is written as an explicit null.
  /// </summary>
  string Name { get; }
  string TimeZone { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  bool? Enabled { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  DateTime? LastChange { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  TimeSpan? SuggestedEvalPeriod { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  ProjectMessageLocation Location { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  ProjectMessageOwner Owner { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  ProjectMessageRunCommand? StartupRunCommand { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  IEnumerable<string> Path { get; }

  [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
  IEnumerable<ProjectMessageRights> Rights { get; }

 }
}
