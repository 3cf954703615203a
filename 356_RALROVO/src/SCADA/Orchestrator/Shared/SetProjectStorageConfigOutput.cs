/*
 * Response returning the Id of the stored project storage config, compared ordinally.
 */
using System;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class SetProjectStorageConfigOutput : IEquatable<SetProjectStorageConfigOutput>
	{
		public string Id { get; set; }

		public bool Equals(SetProjectStorageConfigOutput other)
		{
			return string.Equals(this.Id, other?.Id);
		}
	}
}
