using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="UserGroupsReference" />.
	/// </summary>
	[SerializationGuid( "0457D444-BB50-4BFC-9BBA-778F04487C47" )]
	public class UserGroupsReference : IRalrovoSerializable
	{
		/// <summary>
		/// Defines the XML_NAMESPACE.
		/// </summary>
		public const string XML_NAMESPACE = "http://dev.vendor.example/shark-hmi";

		/// <summary>
		/// Defines the XML_ELEMENT_userGroupsReference.
		/// </summary>
		public const string XML_ELEMENT_userGroupsReference = "userGroupsReference";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_id.
		/// </summary>
		public const string XML_ATTRIBUTE_id = "id";

		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public string DefaultName => XML_ELEMENT_userGroupsReference;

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
			// A missing id attribute yields Guid.Empty.
			Id = reader.ReadValueAsAttribute<Guid>( XML_NAMESPACE, XML_ATTRIBUTE_id, Guid.Empty );
		}

		/// <summary>
		/// The WriteTo.
		/// </summary>
		/// <param name="writer">The writer<see cref="IWriter"/>.</param>
		public void WriteTo( IWriter writer )
		{
			// The Guid is always written, even when it is Guid.Empty.
			writer.WriteValueAsAttribute<Guid>( XML_NAMESPACE, XML_ATTRIBUTE_id, Id );
		}

		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		public Guid Id { get; set; }
	}
}
