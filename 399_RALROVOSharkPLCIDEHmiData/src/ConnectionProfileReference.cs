/*
 * Lightweight pointer to a connection profile that holds only its Guid and a display name, so
 * Index can list profiles without their connections.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("F1704F55-2981-4CE0-BCB1-FF403660FAA3")]
	public class ConnectionProfileReference : IRalrovoSerializable
	{
		#region Public fields

		public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
		public const string XML_ELEMENT_connectionProfileReference = "connectionProfileReference";
		public const string XML_ATTRIBUTE_id = "id";
		public const string XML_ATTRIBUTE_name = "name";

		#endregion


		#region Public properties
		public System.Guid Id { get; set; }
        public string Name { get; set; }
		#endregion

		#region IRalrovoSerializable implementation

		public string DefaultName => XML_ELEMENT_connectionProfileReference;

		public void ReadFrom(IReader reader)
		{
			// Absent attributes fall back to Guid.Empty and an empty string; WriteTo emits the
			// same two attributes.
			Id = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, System.Guid.Empty);
			Name = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_name, string.Empty);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, Id);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_name, Name);
		}

		/// <summary>
		/// Taken from the SerializationGuid attribute on GetType().
		/// </summary>
		public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		#endregion

	}

}
