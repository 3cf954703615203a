/*
 * Write mode for the config setters. CreateOrUpdate is 0, so an omitted mode means CreateOrUpdate.
 * SetOptions equality compares only Mode.
 */
using System;
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	#region SetMode

	[Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
	public enum SetMode
	{
		CreateOrUpdate = 0,
		CreateNew = 1,
		Update = 2
	}
	#endregion

	#region SetOptions

	public class SetOptions : IEquatable<SetOptions>
	{
		public SetMode Mode { get; set; }

		#region IEquatable<SetOptions>

		public bool Equals(SetOptions other)
		{
			return this.Mode.Equals(other.Mode);
		}
		#endregion
	}
	#endregion
}
