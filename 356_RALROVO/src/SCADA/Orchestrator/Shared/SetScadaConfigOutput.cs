/*
 * Response returning the Id of the stored scada config; Equals compares that Id ordinally.
 */
using System;

namespace RALROVO.SCADA.Orchestrator.Shared
{
	public class SetScadaConfigOutput : IEquatable<SetScadaConfigOutput>
	{
		public string Id { get; set; }

		#region IEquatable<SetScadaConfigOutput>

		public bool Equals(SetScadaConfigOutput other)
		{
			return string.Equals(this.Id, other?.Id);
		}
		#endregion IEquatable<SetScadaConfigOutput>
	}
}
