using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="OnEventAction" />.
	/// </summary>
	public abstract class OnEventAction : ActionBase, IOnEventAction
	{
		/// <summary>
		/// Defines the XML_ATTRIBUTE_event.
		/// </summary>
		public const string XML_ATTRIBUTE_event = "event";

		/// <summary>
		/// Gets or sets the Event.
		/// </summary>
		public string Event { get; set; }

		/// <summary>
		/// The ReadFrom.
		/// </summary>
		/// <param name="reader">The reader<see cref="IReader"/>.</param>
		public override void ReadFrom( IReader reader )
		{
			// The base attributes are read before the event name; WriteTo keeps the same order.
			base.ReadFrom( reader );
			// A missing event attribute leaves Event null.
			Event = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_event, null );
		}

		/// <summary>
		/// The WriteTo.
		/// </summary>
		/// <param name="writer">The writer<see cref="IWriter"/>.</param>
		public override void WriteTo( IWriter writer )
		{
			base.WriteTo( writer );
			writer.WriteValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_event, Event );
		}
	}
}
