using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Access.Control;

namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Base class of authenticated users with roles and external permissions.
    /// </summary>
    public abstract partial class PrincipalBase : IRalrovoPrincipal
    {
        private List<Group> m_Groups;
        private List<ExternalPermission> m_ExternalPermissions;

        /// <summary>
        /// Gets the identity of the user.
        /// </summary>
        public IRalrovoIdentity Identity { get; }

        /// <summary>
        /// Unique identification for the object this principal is created for.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Hash computed from the identification and the sorted list of groups.
        /// </summary>
        public DataHash PrincipalHash { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="identity">Gets the identity of the user.</param>
        /// <param name="id">Unique identification for the object this principal is created for.</param>
        /// <param name="roles">List of roles the user is in.</param>
        /// <param name="externalPermissions">List of external permissions the user is in.</param>
        public PrincipalBase(IRalrovoIdentity identity, Guid id, IEnumerable<Group> roles, IEnumerable<ExternalPermission> externalPermissions)
        {
            Identity = identity;
            Id = id;

            // A null roles or permissions argument is treated as an empty list. The inputs are
            // copied, so later changes by the caller do not affect this principal.
            if (roles != null)
                m_Groups = new List<Group>(roles);
            else
                m_Groups = new List<Group>();

            if (externalPermissions != null)
                m_ExternalPermissions = new List<ExternalPermission>(externalPermissions);
            else
                m_ExternalPermissions = new List<ExternalPermission>();

            // The groups are sorted before hashing so that the same set of groups in any order
            // gives the same PrincipalHash.
            m_Groups.Sort((x, y) => x.CompareTo(y));

            using (var stream = new MemoryStream(100))
            using (var writer = new BinaryWriter(stream))
            {
                // The hash input is the Id bytes followed by each group's string in sorted order.
                // The identity's name is not part of it.
                writer.Write(Id.ToByteArray());
                foreach (var group in m_Groups)
                    writer.Write(group.ToString());
                writer.Flush();
                // The stream is rewound so that DataHash reads from the start of the data written
                // above.
                stream.Position = 0;
                PrincipalHash = new DataHash(stream);
            }
        }

        /// <summary>
        /// Determines whether the current principal belongs to the group without a domain.
        /// </summary>
        public bool IsInGroup(string groupName)
        {
            // A null domain means the group is looked up without a domain. The match still goes
            // through DomainsEquals.
            return IsInGroup(null, groupName);
        }

        /// <summary>
        /// Determines whether the current principal belongs to the group in the specified domain.
        /// </summary>
        public bool IsInGroup(string domainName, string groupName)
        {
            // The group name is compared exactly and case-sensitively. The domain match is left to
            // DomainsEquals for the Group type.
            return m_Groups.Exists(x => x.Name == groupName &&
                DomainEntityKey.DomainsEquals(DomainEntityType.Group, x.Domain, DomainEntityType.Group, domainName));
        }

        /// <summary>
        /// Transforms the external permissions of the principal to application permissions using the mapping.
        /// </summary>
        public Permissions TransformExternalPermissions<TPerm, TPermItem>(ExternalPermissionsMapping<TPerm, TPermItem> externalPermissionNameToAplicationPermissionNameMapping)
            where TPermItem : PermissionItem, IExternalPermissionItem
        {
            var permissions = new Permissions();
            // A null mapping gives an empty Permissions result and does not throw.
            if (externalPermissionNameToAplicationPermissionNameMapping != null)
            {
                foreach (var externalPermission in m_ExternalPermissions)
                {
                    // One external permission can expand into several application permissions.
                    // Each one becomes its own item carrying the source's type and domain.
                    foreach (var applicationPermission in externalPermissionNameToAplicationPermissionNameMapping.GetApplicationPermissions(externalPermission.Name))
                    {
                        TPermItem item = externalPermissionNameToAplicationPermissionNameMapping.CreatePerm(applicationPermission, externalPermission.Enabled);
                        item.ExternalPermissionInfo = new ExternalPermissionInfo()
                        {
                            PermissionType = externalPermission.PermissionType,
                            Domain = externalPermission.Domain
                        };
                        permissions.Add(item);
                    }
                }
            }
            return permissions;
        }

        /// <summary>
        /// Returns domains in which the domain external permission with the given name has the given state.
        /// </summary>
        public HashSet<string> GetDomainsWithSpecificDomainExternalPermission(string permissionName, bool allowed)
        {
            var domains = new HashSet<string>();
            foreach (var externalPermission in m_ExternalPermissions)
            {
                // Only permissions of the Domain type count here. The result set removes duplicate
                // domains.
                if (externalPermission.Enabled == allowed && externalPermission.PermissionType == ExternalPermissionType.Domain && externalPermission.Name == permissionName)
                    domains.Add(externalPermission.Domain);
            }
            return domains;
        }

        public override string ToString()
        {
            return this.Identity.Name;
        }
    }
}
