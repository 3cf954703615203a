/*
 * Is the base for one named permission with an Allow flag, serialized as two attributes.
 * Subclasses define item identity through EqualsButOmittingAllowFlag, which Permissions uses to
 * find the matching item whose flag then decides a check.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Control
{
    public abstract class PermissionItem : IRalrovoSerializable
    {
        private bool m_Allow;
        private string m_Name;

        public bool Allow { get { return m_Allow; } set { m_Allow = value; } }

        public string Name { get { return m_Name; } set { m_Name = value; } }

        public PermissionItem()
        {
        }

        public PermissionItem(string name, bool allow)
        {
            m_Name = name;
            m_Allow = allow;
        }

        // --- public methods -------------------

        public virtual void ReadFrom(IReader reader)
        {
            m_Name = reader.ReadValueAsAttribute<string>(Permissions.PermissionsXmlNamespace, "name", "");
            // Missing attributes read as an empty name and a denied item.
            m_Allow = reader.ReadValueAsAttribute<bool>(Permissions.PermissionsXmlNamespace, "allow", false);
        }

        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Permissions.PermissionsXmlNamespace, "name", m_Name);
            writer.WriteValueAsAttribute(Permissions.PermissionsXmlNamespace, "allow", m_Allow);
        }

        /// <summary>
        /// Allows further equality checking.
        /// </summary>
        public abstract bool EqualsButOmittingAllowFlag(PermissionItem anotherItem);

        /// <summary>
        /// Permissions.MergePermissions uses this when cloneNewItems is true, so appended items are
        /// not shared with the source collection.
        /// </summary>
        public abstract PermissionItem DeepClone();

        // --- public abstract properties

        public abstract Guid TypeId { get; }

        public abstract string DefaultName { get; }
    }
}
