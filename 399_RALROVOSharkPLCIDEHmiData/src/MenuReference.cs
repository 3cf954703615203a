/*
 * Page reference variant that differs from PageReferenceBase only in its element name and
 * serialization Guid, so readers can tell it apart.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{

	[SerializationGuid("BE906FC1-DE27-4270-A23D-87C82A7987C4")]
	public class MenuReference : PageReferenceBase
	{
		#region Public fields

		public const string XML_ELEMENT_menuReference = "menuReference";

		#endregion


		#region PageReferenceBase implementation

		public override string DefaultName => XML_ELEMENT_menuReference;

		#endregion
	}
}
