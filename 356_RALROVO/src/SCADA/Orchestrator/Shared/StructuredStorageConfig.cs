/*
 * Structured storage settings: an Id, an IsCentral flag and four URLs.
 */
using System;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class StructuredStorageConfig : IEquatable<StructuredStorageConfig>
	{
		public string Id { get; set; }

		public bool IsCentral { get; set; }

		public string HostUrl { get; set; }

		public string AccessUrl { get; set; }

		public string StorageUrl { get; set; }

		public string StatServerUrl { get; set; }

		public bool Equals(StructuredStorageConfig other)
		{
			// A null other makes other?.IsCentral null, and null never equals a bool, so the
			// result is false.
			return string.Equals(this.Id, other?.Id)
				&& other?.IsCentral == this.IsCentral
				&& string.Equals(this.HostUrl, other?.HostUrl)
				&& string.Equals(this.AccessUrl, other?.AccessUrl)
				&& string.Equals(this.StorageUrl, other?.StorageUrl)
				&& string.Equals(this.StatServerUrl, other?.StatServerUrl);
		}
	}
}
