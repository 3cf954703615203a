/*
 * Keeps permissions in two indexes: a dictionary by Id and a list per user, keyed by user name
 * with case ignored under invariant culture rules. Add and Remove update both, so lookups by Id
 * and by user agree as long as Id and User are not changed on a stored permission. Enumeration and
 * AllPermissions read only the Id index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// A collection of Permissions indexed by permission Id and also accessible 
    /// to their linked users for convinience.
    /// </summary>
    public class PermissionCollection: IPersistentCollection<Guid, Permission>
    {
        private Dictionary<Guid, Permission> m_Permissions;

        private Dictionary<string, List<Permission>> m_PermissionsByUser;

        public PermissionCollection()
        {
            m_Permissions = new Dictionary<Guid, Permission>();
            // Because case is ignored, "ops" and "OPS" share one permission list.
            m_PermissionsByUser = new Dictionary<string, List<Permission>>(StringComparer.InvariantCultureIgnoreCase);
        }

        public int Count { get { return m_Permissions.Count; } }

        public void Add(Permission permission)
        {
            if (permission == null)
            {
                throw new ArgumentNullException("permission");
            }

            // A duplicate id is rejected before either index changes; one user may still hold many
            // permissions.
            if (m_Permissions.ContainsKey(permission.Id))
            {
                throw new ArgumentException("Permission id already exists: " + permission.Id);
            }

            m_Permissions.Add(permission.Id, permission);

            // A user's list is created the first time that user gets a permission.
            if (!m_PermissionsByUser.ContainsKey(permission.User))
            {
                m_PermissionsByUser.Add(permission.User, new List<Permission>());
            }
            m_PermissionsByUser[permission.User].Add(permission);
        }

        /// <summary>
        /// Unknown ids and users are ignored rather than reported. A user's list stays in the index
        /// even after it becomes empty, so GetByUser then returns an empty list instead of
        /// throwing.
        /// </summary>
        public void Remove(Permission permission)
        {
            if (permission == null)
            {
                throw new ArgumentNullException("permission");
            }

            if (m_Permissions.ContainsKey(permission.Id))
            {
                m_Permissions.Remove(permission.Id);
            }

            if (m_PermissionsByUser.ContainsKey(permission.User))
            {
                List<Permission> permissions = m_PermissionsByUser[permission.User];
                // Matches on Id, not on reference, and removes only the first match.
                int idx = permissions.FindIndex((perm) => perm.Id == permission.Id);
                if (idx >= 0)
                {
                    permissions.RemoveAt(idx);
                }
            }
        }

        #region IPersistentCollection Members

        public bool Exists(Guid id)
        {
            return m_Permissions.ContainsKey(id);
        }

        /// <summary>
        /// A missing id throws ArgumentException; this method never returns null.
        /// </summary>
        public Permission GetById(Guid id)
        {
            Permission permission;
            m_Permissions.TryGetValue(id, out permission);
            if (permission == null)
            {
                throw new ArgumentException("Permission does not exist: " + id.ToString());
            }
            return permission;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes made to it alter the index. With
        /// throwException false, a user who has no list gets null.
        /// </summary>
        public IList<Permission> GetByUser(string user, bool throwException = true)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            IList<Permission> permissions = null;
            if (m_PermissionsByUser.ContainsKey(user))
            {
                permissions = m_PermissionsByUser[user];
            }
            if (permissions == null)
            {
                if (throwException)
                {
                    throw new ArgumentException("User has no permissions: " + user);
                }
            }

            return permissions;
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator<KeyValuePair<Guid, Permission>> GetEnumerator()
        {
            return m_Permissions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Permissions.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Gets the sequence of all the permissions.
        /// </summary>
        public IEnumerable<Permission> AllPermissions { get { return m_Permissions.Values; } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Permission count: {0}", m_Permissions.Count);
        }
    }
}
