/*
 * Decrement action fixed to Int16 values; beyond DecrementValueAction<Int16> it defines only its
 * element name and serialization Guid, which set it apart from other variants.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("FA853D72-B43F-4087-BED7-3DC13F91422A")]
	public class IntDecrementValueAction : DecrementValueAction<Int16>
	{
		#region Public fields

		public const string XML_ELEMENT_intDecrementValueAction = "intDecrementValueAction";

		#endregion


		#region DecrementValueAction implementation

		public override string DefaultName => XML_ELEMENT_intDecrementValueAction;

		#endregion
	}
}
