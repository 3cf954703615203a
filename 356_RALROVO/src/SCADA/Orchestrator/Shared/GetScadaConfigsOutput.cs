/*
 * Response wrapping a ScadaConfigs list. Equals delegates to the EqualsPair extension and passes
 * null when other is null.
 */
using System;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class GetScadaConfigsOutput : IEquatable<GetScadaConfigsOutput>
	{
		public ScadaConfigs Configs { get; set; }

		#region IEquatable<GetScadaConfigsOutput>

		public bool Equals(GetScadaConfigsOutput other)
		{
			return this.Configs.EqualsPair(other?.Configs);
		}
		#endregion IEquatable<GetScadaConfigsOutput>
	}
}
