/*
 * Root index that lists connection profile references, page references of any PageReferenceBase
 * subtype, and a single user groups reference. ReadFrom and WriteTo handle the three in the same
 * order: profiles, then pages, then user groups.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

	[SerializationGuid("D7E06F90-5C51-4D33-AA54-89A350D10617")]
	public class Index : IRalrovoSerializable
	{
		#region Public fields

		public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
		public const string XML_ELEMENT_index = "index";
		public const string XML_PROPERTY_pages = "pages";
		public const string XML_PROPERTY_connectionProfiles = "connectionProfiles";

		#endregion

		#region Public properties

		/// <summary>
		/// Typed as the base class so that PageReference, MenuReference and HistoryReference items
		/// can share one list.
		/// </summary>
		public List<PageReferenceBase> Pages { get; private set; }
		public List<ConnectionProfileReference> ConnectionProfileReferences { get; private set; }
		public UserGroupsReference UserGroupsReference { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// The lists start empty; UserGroupsReference is not created here and stays null until it
		/// is set or read.
		/// </summary>
		public Index()
		{
			Pages = new List<PageReferenceBase>();
			ConnectionProfileReferences = new List<ConnectionProfileReference>();
		}

		#endregion


		#region IRalrovoSerializable implementation

		public string DefaultName => XML_ELEMENT_index;

		public void ReadFrom(IReader reader)
		{
			ConnectionProfileReferences =
				reader.ReadListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_connectionProfiles).OfType<ConnectionProfileReference>().ToList();
			// OfType discards items that are not PageReferenceBase instances.
			Pages = reader.ReadListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_pages).OfType<PageReferenceBase>().ToList();
			// Here UserGroupsReference binds to the class, not the property, so this is the
			// class's constant element name.
			UserGroupsReference = reader.ReadObject<UserGroupsReference>(XML_NAMESPACE, UserGroupsReference.XML_ELEMENT_userGroupsReference);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_connectionProfiles, ConnectionProfileReferences);

			writer.WriteListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_pages, Pages);
			writer.WriteObject(XML_NAMESPACE, UserGroupsReference.XML_ELEMENT_userGroupsReference, UserGroupsReference);
		}

		public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid( GetType() );


		#endregion
	}
}
