/*
 * Decrement action fixed to Double values; beyond DecrementValueAction<Double> it defines only its
 * element name and serialization Guid, which set it apart from other variants.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("DA2B06AC-D715-495F-B920-E4687B364756")]
	public class LrealDecrementValueAction : DecrementValueAction<Double>
	{
		#region Public fields

		public const string XML_ELEMENT_lRealDecrementValueAction = "lRealDecrementValueAction";

		#endregion


		#region DecrementValueAction implementation

		public override string DefaultName => XML_ELEMENT_lRealDecrementValueAction;

		#endregion
	}
}
