/*
 * Decrement action fixed to Single values; beyond DecrementValueAction<Single> it defines only its
 * element name and serialization Guid, which set it apart from other variants.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("66150B7E-DF3D-477A-B9FE-12EE5138E1D7")]
	public class RealDecrementValueAction : DecrementValueAction<Single>
	{
		#region Public fields

		public const string XML_ELEMENT_realDecrementValueAction = "realDecrementValueAction";

		#endregion


		#region DecrementValueAction implementation

		public override string DefaultName => XML_ELEMENT_realDecrementValueAction;

		#endregion
	}
}
