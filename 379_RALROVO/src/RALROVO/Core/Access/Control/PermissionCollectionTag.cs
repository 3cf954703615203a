/*
 * Is a serializable tag that carries a PermissionAssignmentCollection. It writes the collection as
 * a list of PermissionAssignment objects and rebuilds it on read. Merge combines two such tags by
 * folding the other tag's assignments into this one.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// This tag can be attached to any <see cref="IObjectWithPermissions"/>
    /// and stores all related permission assignments.
    /// </summary>
    [SerializationGuidAttribute("52F765D9-6FAC-4914-B4BC-5B9D47E70B72")]
    public class PermissionCollectionTag : IRalrovoSerializableTag
    {
        private const string GroupsXmlNamespace = "http://dev.vendor.example/groups";

        private PermissionAssignmentCollection m_Assignments;

        public PermissionAssignmentCollection Assignments { get { return m_Assignments; } }

        public PermissionCollectionTag()
        {
        }

        public PermissionCollectionTag(PermissionAssignmentCollection assignments)
        {
            // The collection is stored by reference, so changes made through Assignments affect
            // the caller's collection.
            m_Assignments = assignments;
        }

        public string DefaultName { get { return "permissionCollectionTag"; } }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects(GroupsXmlNamespace, "assignments", m_Assignments);
        }

        public void ReadFrom(IReader reader)
        {
            IList<PermissionAssignment> assignments = reader.ReadListOfObjects<PermissionAssignment>(GroupsXmlNamespace, "assignments");
            // A new collection is always created, so after ReadFrom, Assignments is non-null even
            // when no list was read.
            m_Assignments = new PermissionAssignmentCollection();
            if (assignments != null) m_Assignments.AddRange(assignments);
        }

        public bool Merge(ITag other)
        {
            PermissionCollectionTag otherTag = other as PermissionCollectionTag;
            // A tag of any other type is left unmerged and false is returned. Otherwise this tag's
            // assignments absorb the other tag's and true is returned.
            if (otherTag == null) return false;
            m_Assignments.Merge(otherTag.m_Assignments);
            return true;
        }
    }
}
