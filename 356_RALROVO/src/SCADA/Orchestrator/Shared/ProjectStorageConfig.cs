/*
 * Connection settings for one project storage: an Id and four URLs, compared field by field.
 */
using System;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class ProjectStorageConfig : IEquatable<ProjectStorageConfig>
	{
		public string Id { get; set; }

		public string HostUrl { get; set; }

		public string AccessUrl { get; set; }

		public string StorageUrl { get; set; }

		public string StatServerUrl { get; set; }

		public bool Equals(ProjectStorageConfig other)
		{
			// Ordinal comparison of all five fields. With a null other, the result is true only
			// when all five fields here are null.
			return string.Equals(this.Id, other?.Id)
				&& string.Equals(this.HostUrl, other?.HostUrl)
				&& string.Equals(this.AccessUrl, other?.AccessUrl)
				&& string.Equals(this.StorageUrl, other?.StorageUrl)
				&& string.Equals(this.StatServerUrl, other?.StatServerUrl);
		}
	}
}
