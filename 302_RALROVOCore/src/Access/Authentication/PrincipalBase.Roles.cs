using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace RALROVO.Core.Access.Authentication
{
    // The older shape of the principal classes (379), which the alarm server (253) still calls:
    // an Identity from a bare user name, roles given as names plus ids, and System.Security.Principal
    // interfaces. Roles become groups without a domain.
    public partial class Identity : IIdentity
    {
        public Identity(String userName) : this(userName, null)
        {
        }
    }

    public abstract partial class PrincipalBase : IPrincipal
    {
        private readonly List<Guid> m_GroupIds = new List<Guid>();

        public PrincipalBase(IRalrovoIdentity identity, Guid id, IEnumerable<string> roles, IEnumerable<Guid> roleIds)
            : this(identity, id, roles?.Select(r => new Group(r, null)), null)
        {
            if (roleIds != null)
                m_GroupIds.AddRange(roleIds);
        }

        IIdentity IPrincipal.Identity => Identity as IIdentity;

        public bool IsInRole(string role) => IsInGroup(role);

        public bool IsInRole(Guid roleId) => m_GroupIds.Contains(roleId);
    }

    public partial class SessionPrincipal
    {
        public SessionPrincipal(Identity identity, Guid id, IEnumerable<string> roles, IEnumerable<Guid> roleIds)
            : this(null, identity, id, roles, roleIds)
        {
        }

        public SessionPrincipal(string sessionId, Identity identity, Guid id, IEnumerable<string> roles, IEnumerable<Guid> roleIds)
            : base(identity, id, roles, roleIds)
        {
            SessionId = sessionId;
        }
    }

    public partial class SessionLessPrincipal
    {
        public SessionLessPrincipal(IRalrovoIdentity identity, Guid id, IList<string> roles, IEnumerable<Guid> roleIds)
            : base(identity, id, roles, roleIds)
        {
        }
    }
}
