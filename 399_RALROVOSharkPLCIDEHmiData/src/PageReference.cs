/*
 * Page reference variant that differs from PageReferenceBase only in its element name and
 * serialization Guid, so readers can tell it apart.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{

	[SerializationGuid("D47B96AC-2C15-40C6-92B3-5AE8E37CB8A8")]
	public class PageReference : PageReferenceBase
	{
		#region Public fields

		public const string XML_ELEMENT_pageReference = "pageReference";

		#endregion


		#region PageReferenceBase implementation

		public override string DefaultName => XML_ELEMENT_pageReference;

		#endregion
	}
}
