/*
 * Action that targets a page by Guid; it serializes whatever its base writes, then adds a pageId
 * attribute in the shared HMI namespace, under its own serialization Guid.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("AEE77571-1A23-4E43-B602-06B40AFF41B5")]
	public class ChangePageAction : OnEventAction
	{
		#region Public fields

		public const string XML_ELEMENT_changePageStateAction = "changePageAction";
		public const string XML_ATTRIBUTE_pageId = "pageId";

		#endregion

		#region Public properties

		public Guid PageId { get; set; }

		#endregion


		#region OnEventAction implementation

		public override string DefaultName => XML_ELEMENT_changePageStateAction;

		#endregion


		#region IRalrovoSerializable implementation

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			// Reading follows the same order as WriteTo; default(Guid), that is Guid.Empty, is
			// passed as the fallback for an absent pageId.
			PageId = reader.ReadValueAsAttribute(Connection.XML_NAMESPACE, XML_ATTRIBUTE_pageId, default(System.Guid));
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute(Connection.XML_NAMESPACE, XML_ATTRIBUTE_pageId, PageId);
		}

		#endregion
	}
}
