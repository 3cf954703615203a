/*
 * Reference to a set of user groups by Guid alone, written as a single id attribute; Index holds
 * one of these.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("0457D444-BB50-4BFC-9BBA-778F04487C47")]
	public class UserGroupsReference : IRalrovoSerializable
	{
		#region Public fields

		public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
		public const string XML_ELEMENT_userGroupsReference = "userGroupsReference";
		public const string XML_ATTRIBUTE_id = "id";

		#endregion

		#region Public properties

		public System.Guid Id { get; set; }

		#endregion


		#region IRalrovoSerializable implementation

		public string DefaultName => XML_ELEMENT_userGroupsReference;

		public void ReadFrom(IReader reader)
		{
			// An absent id reads as Guid.Empty.
			Id = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, System.Guid.Empty);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, Id);
		}

		/// <summary>
		/// Taken from the SerializationGuid attribute on the runtime type, not from DefaultName.
		/// </summary>
		public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());


		#endregion
	}

}
