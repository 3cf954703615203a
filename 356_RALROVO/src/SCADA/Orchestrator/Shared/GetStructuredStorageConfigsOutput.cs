/*
 * Response listing structured storage configs. Equals hands both lists to EqualsSorted keyed by
 * Id, and o?.Id lets a null element yield a null key instead of throwing.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class GetStructuredStorageConfigsOutput : IEquatable<GetStructuredStorageConfigsOutput>
	{
		public List<StructuredStorageConfig> Configs { get; set; }

		public bool Equals(GetStructuredStorageConfigsOutput other)
		{
			return this.Configs.EqualsSorted(other?.Configs, o => o?.Id);
		}
	}
}
