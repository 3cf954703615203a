using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// The serialization GUID identifies this type in stored data; its fields are read and written
	/// by PageReferenceBase.
	/// </summary>
	[SerializationGuid( "D47B96AC-2C15-40C6-92B3-5AE8E37CB8A8" )]
	public class PageReference : PageReferenceBase
	{
		public const string XML_ELEMENT_pageReference = "pageReference";

		public override string DefaultName => XML_ELEMENT_pageReference;
	}
}
