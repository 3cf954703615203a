/*
 * Decrement action fixed to UInt16 values; beyond DecrementValueAction<UInt16> it defines only its
 * element name and serialization Guid, which set it apart from other variants.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("B26B6FB4-0A77-48E2-973F-B148EF2B057C")]
	public class UintDecrementValueAction : DecrementValueAction<UInt16>
	{
		#region Public fields

		public const string XML_ELEMENT_uIntDecrementValueAction = "uIntDecrementValueAction";

		#endregion


		#region DecrementValueAction implementation

		public override string DefaultName => XML_ELEMENT_uIntDecrementValueAction;

		#endregion
	}
}
