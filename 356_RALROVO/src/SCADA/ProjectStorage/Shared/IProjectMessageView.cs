/*
 * Read-only contract for one project's descriptive data as exchanged in JSON through
 * Newtonsoft.Json. Most properties are marked to be left out of the JSON when null, so a reader
 * must treat a missing field as null. Domain, Name and TimeZone carry no such mark and follow the
 * serializer's default null setting. Nested types (location, owner, rights, metadata, file
 * changes) are passed through unchanged as properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
	public interface IProjectMessageView
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		bool? Enabled { get; }
		/// <summary>
		/// ProjectId is a non-nullable Guid, so the null-ignore setting never drops it; an unset id
		/// appears as Guid.Empty.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		Guid ProjectId { get; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		string ScadaServerExecId { get; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		string ProjectStorageId { get; }
		string Domain { get; }
		string Name { get; }
		string TimeZone { get; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		DateTime? LastChange { get; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		TimeSpan? SuggestedEvalPeriod { get; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		ProjectMessageLocation Location { get; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		ProjectMessageOwner Owner { get; }
		/// <summary>
		/// Nullable enum: it is left out when null, otherwise written under
		/// ProjectMessageRunCommand's converter.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		ProjectMessageRunCommand? StartupRunCommand { get; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		IEnumerable<string> Path { get; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		IEnumerable<ProjectMessageRights> Rights { get; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		IEnumerable<ProjectMetadataItem> Metadata { get; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		GetFileChangesItemData FileChanges { get; }
	}
}
