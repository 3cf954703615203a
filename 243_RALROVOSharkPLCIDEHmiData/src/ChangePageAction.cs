using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="ChangePageAction" />.
	/// </summary>
	[SerializationGuid( "AEE77571-1A23-4E43-B602-06B40AFF41B5" )]
	public class ChangePageAction : OnEventAction
	{
		/// <summary>
		/// Defines the XML_ELEMENT_changePageStateAction.
		/// </summary>
		public const string XML_ELEMENT_changePageStateAction = "changePageAction";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_pageId.
		/// </summary>
		public const string XML_ATTRIBUTE_pageId = "pageId";

		/// <summary>
		/// Gets or sets the PageId.
		/// </summary>
		public Guid PageId { get; set; }

		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public override string DefaultName => XML_ELEMENT_changePageStateAction;

		/// <summary>
		/// The ReadFrom.
		/// </summary>
		/// <param name="reader">The reader<see cref="IReader"/>.</param>
		public override void ReadFrom( IReader reader )
		{
			// The event attribute is read by the base class first; PageId is added after it.
			base.ReadFrom( reader );
			// A missing pageId yields Guid.Empty, which matches no real page id.
			PageId = reader.ReadValueAsAttribute<Guid>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_pageId, default );
		}

		/// <summary>
		/// The WriteTo.
		/// </summary>
		/// <param name="writer">The writer<see cref="IWriter"/>.</param>
		public override void WriteTo( IWriter writer )
		{
			base.WriteTo( writer );
			// PageId is always written, even when it is Guid.Empty.
			writer.WriteValueAsAttribute<Guid>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_pageId, PageId );
		}
	}
}
