/*
 * Decrement action fixed to SByte values; beyond DecrementValueAction<SByte> it defines only its
 * element name and serialization Guid, which set it apart from other variants.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("D1A75C0C-CEFD-454B-A961-785BEBD7018F")]
	public class SintDecrementValueAction : DecrementValueAction<SByte>
	{
		#region Public fields

		public const string XML_ELEMENT_sIntDecrementValueAction = "sIntDecrementValueAction";

		#endregion


		#region DecrementValueAction implementation

		public override string DefaultName => XML_ELEMENT_sIntDecrementValueAction;

		#endregion
	}
}
