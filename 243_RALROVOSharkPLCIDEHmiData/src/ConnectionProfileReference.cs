using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="ConnectionProfileReference" />.
	/// </summary>
	[SerializationGuid( "F1704F55-2981-4CE0-BCB1-FF403660FAA3" )]
	public class ConnectionProfileReference : IRalrovoSerializable
	{
		/// <summary>
		/// Defines the XML_NAMESPACE.
		/// </summary>
		public const string XML_NAMESPACE = "http://dev.vendor.example/shark-hmi";

		/// <summary>
		/// Defines the XML_ELEMENT_connectionProfileReference.
		/// </summary>
		public const string XML_ELEMENT_connectionProfileReference = "connectionProfileReference";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_id.
		/// </summary>
		public const string XML_ATTRIBUTE_id = "id";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_name.
		/// </summary>
		public const string XML_ATTRIBUTE_name = "name";

		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the Name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public string DefaultName => XML_ELEMENT_connectionProfileReference;

		/// <summary>
		/// Gets the TypeId.
		/// </summary>
		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid( GetType() );

		/// <summary>
		/// The ReadFrom.
		/// </summary>
		/// <param name="reader">The reader<see cref="IReader"/>.</param>
		public void ReadFrom( IReader reader )
		{
			// A missing id reads as Guid.Empty and a missing name as an empty string, so neither
			// property comes back null after reading.
			this.Id = reader.ReadValueAsAttribute<Guid>( XML_NAMESPACE, XML_ATTRIBUTE_id, Guid.Empty );
			this.Name = reader.ReadValueAsAttribute<string>( XML_NAMESPACE, XML_ATTRIBUTE_name, string.Empty );
		}

		/// <summary>
		/// The WriteTo.
		/// </summary>
		/// <param name="writer">The writer<see cref="IWriter"/>.</param>
		public void WriteTo( IWriter writer )
		{
			// Id is always written, including Guid.Empty when no profile has been assigned.
			writer.WriteValueAsAttribute( XML_NAMESPACE, XML_ATTRIBUTE_id, Id );
			writer.WriteValueAsAttribute( XML_NAMESPACE, XML_ATTRIBUTE_name, Name );
		}
	}
}
