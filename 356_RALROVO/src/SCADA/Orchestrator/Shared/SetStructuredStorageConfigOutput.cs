/*
 * Response returning the stored structured storage config's Id; equality is an ordinal Id
 * comparison.
 */
using System;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class SetStructuredStorageConfigOutput : IEquatable<SetStructuredStorageConfigOutput>
	{
		public string Id { get; set; }

		public bool Equals(SetStructuredStorageConfigOutput other)
		{
			return string.Equals(this.Id, other?.Id);
		}
	}
}
