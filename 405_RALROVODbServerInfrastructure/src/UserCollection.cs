/*
 * Indexes users both by Id and by exact name, so lookups and logins can go through either key. Add
 * keeps both dictionaries in step, Remove clears whichever entries exist, and AuthenticateUser
 * combines the name lookup with User.CheckPassword. Enumeration and AllUsers go through the Id
 * index and hand out the stored User objects themselves.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Authentication;

namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// Persistent collection of <see cref="User"/> objects.
    /// Note: This class is NOT thread safe.
    /// </summary>
    public class UserCollection: IPersistentCollection<Guid, User>
    {
        private Dictionary<Guid, User> m_Users;

        /// <summary>
        /// Uses the default string comparer, so names are matched case-sensitively, unlike the user
        /// index in PermissionCollection. Each entry is keyed by the name the user had when it was
        /// added.
        /// </summary>
        private Dictionary<string, User> m_UsersByUserName;

        public UserCollection()
        {
            m_Users = new Dictionary<Guid, User>();
            m_UsersByUserName = new Dictionary<string, User>();
        }

        //
        // Properties
        //
        public int Count { get { return m_Users.Count; } }

        //
        // Member functions
        //
        public void Add(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            // Both checks run before any insert, so a rejected user leaves both dictionaries
            // unchanged.
            if (m_UsersByUserName.ContainsKey(user.Name))
            {
                throw new ArgumentException("User name already used: " + user.Name);
            }

            if (m_Users.ContainsKey(user.Id))
            {
                throw new ArgumentException("User id already exists: " + user.Id);
            }

            m_Users.Add(user.Id, user);
            m_UsersByUserName.Add(user.Name, user);
        }

        /// <summary>
        /// Missing entries are skipped without error; the name entry is looked up by the user's
        /// current Name.
        /// </summary>
        public void Remove(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            if (m_Users.ContainsKey(user.Id))
            {
                m_Users.Remove(user.Id);
            }

            if (m_UsersByUserName.ContainsKey(user.Name))
            {
                m_UsersByUserName.Remove(user.Name);
            }
        }

        /// <summary>
        /// Gets the first object with the given name, or throws an exception if name does not exist
        /// and throwException is true. If no exception is thrown then this method will return null if
        /// name does not exist.
        /// </summary>
        public User Get(string name, bool throwException = true)
        {
            // Null is rejected even when throwException is false.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            User user;
            m_UsersByUserName.TryGetValue(name, out user);
            if (user == null)
            {
                if (throwException)
                {
                    throw new ArgumentException("User does not exist: " + name);
                }
            }

            return user;
        }

        public bool Exists(Guid id)
        {
            return m_Users.ContainsKey(id);
        }
        
        /// <summary>
        /// Gets the first object with the given name, or throws an exception if Guid id does not exist.
        /// </summary>
        public User Get(Guid id)
        {
            // Unlike the name overload, this one offers no way to return null.
            User user;
            m_Users.TryGetValue(id, out user);
            if (user == null)
            {
                throw new ArgumentException("User does not exist: " + id.ToString());
            }

            return user;
        }
        
        /// <summary>
        /// An unknown name and a wrong password end the same way, so the caller cannot tell which
        /// one failed. A null name throws from the dictionary lookup, and an empty password throws
        /// from CheckPassword when the name exists.
        /// </summary>
        public User AuthenticateUser(string name, string password, bool throwException = true)
        {
            User user;
            bool found = m_UsersByUserName.TryGetValue(name, out user);
            if (found && user.CheckPassword(password))
            {
                return user;
            }

            if (throwException)
            {
                throw new InvalidCredentialException("User '" + name + "'");
            }
            else
            {
                return null;
            }
        }

        //
        // Iterators
        //

        public IEnumerator<KeyValuePair<Guid, User>> GetEnumerator()
        {
            // Not for general consumption, due to reference copies
            return m_Users.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Users.GetEnumerator();
        }

        /// <summary>
        /// A live view of the stored users, not clones.
        /// </summary>
        public IEnumerable<User> AllUsers { get { return m_Users.Values; } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "User count: {0}", m_Users.Count);
        }
    }
}
