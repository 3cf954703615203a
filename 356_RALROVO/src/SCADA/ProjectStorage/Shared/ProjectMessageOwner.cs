/*
 * An owner type that fixes the entity type to PersistentUser. The identity constructor copies the
 * identity's domain and name, and leaves both null when the identity is null.
 */
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class ProjectMessageOwner : ProjectMessageOwner_Persistent
    {
        protected override DomainEntityType GetUserEntityType() => DomainEntityType.PersistentUser;

        public ProjectMessageOwner() { }
        public ProjectMessageOwner(DomainEntityKey domainEntityKey) : base(domainEntityKey) { }
        public ProjectMessageOwner(IRalrovoIdentity identity) : base(new DomainEntityKey { Domain = identity?.Domain, Name = identity?.Name, Type = DomainEntityType.PersistentUser }) { } 
    }

}
