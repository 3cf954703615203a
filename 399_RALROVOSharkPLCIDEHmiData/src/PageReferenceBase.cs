/*
 * Shared base for page-like index entries. It serializes an id Guid, a title and an optional user
 * group number, while each subclass supplies only its element name.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	public abstract class PageReferenceBase : IRalrovoSerializable
	{
		#region Public fields

		public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
		public const string XML_ATTRIBUTE_id = "id";
		public const string XML_ATTRIBUTE_title = "title";
		public const string XML_ATTRIBUTE_userGroup = "userGroup";

		#endregion


		#region Public properties
		public Guid Id { get; set; }
		public string Title { get; set; }
		/// <summary>
		/// Null means no user group; in that case WriteTo omits the attribute.
		/// </summary>
		public int? UserGroup { get; set; }
		#endregion

		#region IRalrovoSerializable implementation

		public abstract string DefaultName { get; }

		public virtual void ReadFrom(IReader reader)
		{
			Id = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, Guid.Empty);
			Title = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_title, string.Empty);
		    // Reads the attribute as int with a null fallback, so an absent userGroup round-trips
		    // as null rather than 0.
		    UserGroup = reader.ReadValueAsAttribute<int>(XML_NAMESPACE, XML_ATTRIBUTE_userGroup, default(int?));

		}

		public virtual void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, Id);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_title, Title);

			if (UserGroup.HasValue)
				writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_userGroup, UserGroup.Value);
		}

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		#endregion

	}

}
