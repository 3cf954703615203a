/*
 * Kinds of entity a DomainEntityKey names; DomainsEquals takes one kind per side.
 */
namespace RALROVO.Core.Access.Authentication
{
    public enum DomainEntityType
    {
        Unknown = 0,

        PersistentUser = 1,
        Group = 2,
        Permission = 3,
        
        LoggedUser = 4
    }
}
