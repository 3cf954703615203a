/*
 * Decrement action fixed to UInt32 values; beyond DecrementValueAction<UInt32> it defines only its
 * element name and serialization Guid, which set it apart from other variants.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("6F73F58E-63C6-43BB-8DD0-330F255F300E")]
	public class UdintDecrementValueAction : DecrementValueAction<UInt32>
	{
		#region Public fields

		public const string XML_ELEMENT_uDintDecrementValueAction = "uDintDecrementValueAction";

		#endregion


		#region DecrementValueAction implementation

		public override string DefaultName => XML_ELEMENT_uDintDecrementValueAction;

		#endregion
	}
}
