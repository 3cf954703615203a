/*
 * Decrement action fixed to 32-bit int values; it supplies only its element name and serialization
 * Guid, and all behaviour comes from DecrementValueAction<int>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("7E3E7BB4-8F6B-48DC-9988-28008592382F")]
	public class DintDecrementValueAction : DecrementValueAction<int>
	{
		#region Public fields

		public const string XML_ELEMENT_dIntDecrementValueAction = "dIntDecrementValueAction";

		#endregion


		#region DecrementValueAction implementation

		public override string DefaultName => XML_ELEMENT_dIntDecrementValueAction;

		#endregion
	}
}
