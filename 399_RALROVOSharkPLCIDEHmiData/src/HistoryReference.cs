/*
 * Page reference variant that differs from PageReferenceBase only in its element name and
 * serialization Guid, so readers can tell it apart.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{

	[SerializationGuid("8281DA4F-C50E-4C0E-873C-B7E631187C93")]
	public class HistoryReference : PageReferenceBase
	{
		#region Public fields

		public const string XML_ELEMENT_historyReference = "historyReference";

		#endregion


		#region PageReferenceBase implementation

		public override string DefaultName => XML_ELEMENT_historyReference;

		#endregion
	}
}
