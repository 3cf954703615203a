/*
 * Scada server settings: ScadaConfig with its URLs and project storage ids, a ScadaConfigs list
 * type, and a plain Id-and-Url pair. Each type implements IEquatable using ordinal string
 * comparisons.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	#region ScadaConfig

	public class ScadaConfig : IEquatable<ScadaConfig>
	{
		public string Id { get; set; }

		public string WcfHostUrl { get; set; }

		public string AccessUrl { get; set; }

		public string StatServerUrl { get; set; }
		public string[] ProjectStorageIds { get; set; }

		#region IEquatable<ScadaConfig>

		public bool Equals(ScadaConfig other)
		{
			// With a null other, each string test passes only when this field is null. The id
			// array is compared through EqualsSorted, keyed on each id itself.
			return
				string.Equals(other?.Id, this.Id) &&
				string.Equals(other?.WcfHostUrl, this.WcfHostUrl) &&
				string.Equals(other?.AccessUrl, this.AccessUrl) &&
				string.Equals(other?.StatServerUrl, this.StatServerUrl) &&
				this.ProjectStorageIds.EqualsSorted(other?.ProjectStorageIds, o => o);
		}
		#endregion
	}
	#endregion

	#region ScadaConfigs

	public class ScadaConfigs : List<ScadaConfig>, IEquatable<ScadaConfigs>
	{
		#region IEquatable<ScadaConfigs>

		public bool Equals(ScadaConfigs other)
		{
			// Compares this list with the other through EqualsSorted keyed by Id. o?.Id keeps null
			// entries from throwing in the key selector.
			return this.EqualsSorted(other, o => o?.Id);
		}
		#endregion
	}
	#endregion

	#region ScadaConfigProjectStorage

	public class ScadaConfigProjectStorage : IEquatable<ScadaConfigProjectStorage>
	{
		public string Id { get; set; }

		public string Url { get; set; }

		#region IEquatable<ScadaConfigProjectStorage>

		public bool Equals(ScadaConfigProjectStorage other)
		{
			return
				string.Equals(this.Id, other?.Id) &&
				string.Equals(this.Url, other?.Url);
		}
		#endregion
	}
	#endregion ScadaConfigProjectStorage
}
