/*
 * Pairs one PermissionOwner with its Permissions and persists the pair through IReader and
 * IWriter. The owner is written as an object and the items as a list of abstract objects, and each
 * item is read back as a PermissionItem. Merge lets a collection fold another assignment for an
 * equal owner into this one, adding only the items not already present. The parameterless
 * constructor leaves both fields null for ReadFrom to fill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Assignment of <see cref="Permissions"/> to certain <see cref="PermissionOwner"/>.
    /// </summary>
    [SerializationGuidAttribute("AF063CAE-E2A0-4dcf-AC57-2D46711C6FF6")]
    public class PermissionAssignment : IRalrovoSerializable
    {
        // --- private members --------------------------

        private PermissionOwner m_PermissionOwner;

        private Permissions m_Permissions;

        // --- public properties -----------------------

        public PermissionOwner PermissionOwner { get { return m_PermissionOwner; } }

        public Permissions Permissions { get { return m_Permissions; } }

        // --- public contructors ----------------------

        public PermissionAssignment()
        {
        }

        public PermissionAssignment(PermissionOwner permissionOwner, Permissions permissions)
        {
            // Both arguments are required here, unlike the empty constructor that deserialization
            // uses.
            if (permissionOwner == null) throw new ArgumentNullException("permissionOwner");
            if (permissions == null) throw new ArgumentNullException("permissions");
            m_PermissionOwner = permissionOwner;
            m_Permissions = permissions;
        }

        // --- public properties ---------

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        public string DefaultName { get { return "permissionAssignment"; } }


        // --- public methods --------

        public void ReadFrom(IReader reader)
        {
            m_PermissionOwner = reader.ReadObject<PermissionOwner>(Permissions.PermissionsXmlNamespace, "owner");
            // Items are stored as an abstract list, so each element keeps its own concrete
            // PermissionItem type.
            IList<IRalrovoSerializable> list = reader.ReadListOfAbstractObjects(Permissions.PermissionsXmlNamespace, "items", "i");
            // If no list was read, m_Permissions keeps its previous value, which is null after the
            // empty constructor.
            if (list != null)
            {
                m_Permissions = new Permissions();
                // The foreach casts each read element to PermissionItem, so an element of any
                // other type throws InvalidCastException.
                foreach (PermissionItem permissionItem in list)
                {
                    m_Permissions.Add(permissionItem);
                }
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteObject<PermissionOwner>(Permissions.PermissionsXmlNamespace, "owner", m_PermissionOwner);
            // When Permissions is null, no items element is written at all, rather than an empty
            // list.
            if (m_Permissions != null)
            {
                writer.WriteListOfAbstractObjects(Permissions.PermissionsXmlNamespace, "items", "i", m_Permissions);
            }
        }

        internal bool Merge(PermissionAssignment other)
        {
            // Owners are compared with Equals. On a match, only the items absent here are added
            // through Permissions.Merge, and existing items keep their Allow flag. Returning true
            // tells the caller that the other assignment was absorbed.
            if (m_PermissionOwner.Equals(other.m_PermissionOwner))
            {
                m_Permissions.Merge(other.m_Permissions);
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            // Shows the owner's text, or "Owner: null" when no owner is set.
            return m_PermissionOwner != null ? m_PermissionOwner.ToString() : string.Format(CultureInfo.InvariantCulture, "Owner: null");
        }
    }
}
