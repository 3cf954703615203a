/*
 * Acts as the root document that lists page references, connection-profile references and a single
 * user-groups reference. Its XML_NAMESPACE constant is the namespace under which the element
 * classes here read and write their attributes and properties. ReadFrom and WriteTo handle the
 * three parts in the same order: connection profiles, pages, then the user-groups reference.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("D7E06F90-5C51-4D33-AA54-89A350D10617")]
    public class Index : IRalrovoSerializable
    {
        public List<PageReferenceBase> Pages { get; private set; }
        public List<ConnectionProfileReference> ConnectionProfileReferences { get; private set; }
        public UserGroupsReference UserGroupsReference { get; set; }

        public Index()
        {
            Pages = new List<PageReferenceBase>();
            ConnectionProfileReferences = new List<ConnectionProfileReference>();
        }

        /// <summary>
        /// Changing this value changes the namespace used by every HMI class here, for both reading
        /// and writing.
        /// </summary>
        public const string XML_NAMESPACE = "http://hmi.example/shark-hmi";

        public const string XML_ELEMENT_index = "index";

        public const string XML_PROPERTY_pages = "pages";
        public const string XML_PROPERTY_connectionProfiles = "connectionProfiles";

        #region IRalrovoSerializable Members

        public string DefaultName { get { return XML_ELEMENT_index; } }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <summary>
        /// Both lists are replaced by filtered results, so read entries that are not
        /// ConnectionProfileReference or PageReferenceBase are dropped.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            ConnectionProfileReferences = reader.ReadListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_connectionProfiles).OfType<ConnectionProfileReference>().ToList();
            Pages = reader.ReadListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_pages).OfType<PageReferenceBase>().ToList();
            // The property name is a literal here rather than a constant, and it must stay
            // identical to the one written in WriteTo.
            UserGroupsReference = reader.ReadObject<UserGroupsReference>(XML_NAMESPACE, "userGroupsReference");
        }

        public void WriteTo(IWriter writer)
        {
            // Both lists are written even when empty, unlike the element lists in HmiElement.
            writer.WriteListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_connectionProfiles, ConnectionProfileReferences);
            writer.WriteListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_pages, Pages);
            writer.WriteObject(XML_NAMESPACE, "userGroupsReference", UserGroupsReference);
        }

        #endregion
    }
}
