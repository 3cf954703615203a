/*
 * Decrement action fixed to Int64 values; beyond DecrementValueAction<Int64> it defines only its
 * element name and serialization Guid, which set it apart from other variants.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("C0D5AE2E-4301-438B-B0F5-35FF8557609D")]
	public class LintDecrementValueAction : DecrementValueAction<Int64>
	{
		#region Public fields

		public const string XML_ELEMENT_lIntDecrementValueAction = "lIntDecrementValueAction";

		#endregion


		#region DecrementValueAction implementation

		public override string DefaultName => XML_ELEMENT_lIntDecrementValueAction;

		#endregion
	}
}
