using System;
using System.Security.Principal;

namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Represents a security group. Each group can belong to particular domain, otherwise it is considered as application defined (local to application).
    /// </summary>
    public class Group : IComparable<Group>
    {
        private DomainEntityKey m_Key;

        /// <summary>
        /// Name of the security group.
        /// </summary>
        public string Name
        {
            get { return m_Key.Name; }
        }
        /// <summary>
        /// Security domain which the group is on. Can be empty or null. If empty, the old system is used.
        /// </summary>
        public string Domain
        {
            get { return m_Key.Domain; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the group.</param>
        /// <param name="domain">Domain of the group. Can be empty or null for old behavior.</param>
        public Group(string name, string domain)
        {
            m_Key = new DomainEntityKey()
            {
                Domain = domain,
                Name = name,
                Type = DomainEntityType.Group
            };
        }

        /// <summary>
        /// Compares this grup with other group. Only for sorting. 
        /// </summary>
        public int CompareTo(Group other)
        {
            // Ordering goes by the key's string form, so two groups with the same name in
            // different domains sort apart. This is only for ordering and does not define
            // equality.
            return this.ToString().CompareTo(other.ToString());
        }

        /// <summary>
        /// Conversion to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return m_Key.ToString();            
        }

        /// <summary>
        /// Equalitiy implementation.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Group))
                return false;
            // The cast is safe because of the type check above. Any non-Group argument, including
            // null, returns false.
            return Equals((Group)obj);
        }

        /// <summary>
        /// Equality implementation.
        /// </summary>
        public bool Equals(Group other)
        {
            // Equality is delegated to the key, which also carries the entity type. A Group
            // therefore never equals an Identity, even when the name and domain match.
            return m_Key.Equals(other.m_Key);
        }

        /// <summary>
        /// Generates hash key based on domain and group name.
        /// </summary>
        public override int GetHashCode()
        {
            return m_Key.GetHashCode();
        }
    }

    /// <summary>
    /// Represents identity of the logged user.
    /// </summary>
    public partial class Identity : IRalrovoIdentity
    {
        private DomainEntityKey m_Key;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="userName">Username of the authenticated user.</param>
        /// <param name="domain">Security domain of the username or null for the old system.</param>
        public Identity(String userName, String domain)
        {
            m_Key = new DomainEntityKey()
            {
                Domain = domain,
                Name = userName,
                Type = DomainEntityType.LoggedUser
            };
        }

        /// <summary>
        /// Username of the authenticated user.
        /// </summary>
        public string Name
        {
            get { return m_Key.Name; }
        }
        /// <summary>
        /// Security domain of the username. Can be empty or null for the old system.
        /// </summary>
        public string Domain
        {
            get { return m_Key.Domain; }
        }
        /// <summary>
        /// Fullname of the user.
        /// </summary>
        public string Fullname
        {
            get { return m_Key.FullName; }
        }
        /// <summary>
        /// Constant "JalmeDorUserDomain".
        /// </summary>
        public string AuthenticationType
        {
            // This returns a fixed value and does not depend on how the user actually signed in.
            get { return "JalmeDorUserDomain"; }
        }
        /// <summary>
        /// Constant true.
        /// </summary>
        public bool IsAuthenticated
        {
            // This is always true, because an Identity is only built for a user who has already
            // logged in.
            get { return true; }
        }

        /// <summary>
        /// Conversion to string.
        /// </summary>
        public override string ToString()
        {            
            // This uses the "T" format of the key, while Group.ToString uses the default format.
            // Keep the two formats distinct if callers parse them.
            return m_Key.ToString("T");
        }

        /// <summary>
        /// Equalitiy implementation.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Identity))
                return false;
            // Any object that is not an Identity, including null, returns false before the typed
            // overload is reached.
            return Equals((Identity)obj);            
        }

        /// <summary>
        /// Equalitiy implementation.
        /// </summary>
        public bool Equals(Identity other)
        {
            return m_Key.Equals(other.m_Key);
        }

        /// <summary>
        /// Generates hash key based on username and domain.
        /// </summary>
        public override int GetHashCode()
        {
            return m_Key.GetHashCode();
        }
    }
}
