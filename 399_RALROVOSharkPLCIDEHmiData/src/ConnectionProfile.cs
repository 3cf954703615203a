/*
 * Named group of connections identified by a Guid, serialized as an id attribute followed by a
 * nested connections list in the shared HMI namespace.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("0DE01782-BD77-41A2-BC5B-93BFE24796BB")]
	public class ConnectionProfile : IRalrovoSerializable
	{
		#region Public fields

		public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
		public const string XML_ELEMENT_connectionProfile = "connectionProfile";
		public const string XML_ATTRIBUTE_id = "id";
		public const string XML_PROPERTY_connections = "connections";

		#endregion

		#region Public properties

		public System.Guid Id { get; set; }
		public List<Connection> Connections { get; private set; }

		#endregion

		#region Constructors

		public ConnectionProfile()
		{
			// Starts with an empty list so a new profile can be filled or written without null
			// checks.
			Connections = new List<Connection>();
		}

		#endregion


		#region IRalrovoSerializable implementation

		public string DefaultName => XML_ELEMENT_connectionProfile;

		public void ReadFrom(IReader reader)
		{
			// A missing id yields Guid.Empty.
			Id = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, System.Guid.Empty);
			// OfType drops items that are not Connection instances, and the property receives a
			// new list.
			Connections = reader.ReadListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_connections).OfType<Connection>().ToList();
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, Id);
			writer.WriteListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_connections, Connections);
		}

		/// <summary>
		/// Taken from the SerializationGuid attribute on the runtime type.
		/// </summary>
		public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		#endregion
	}
}
