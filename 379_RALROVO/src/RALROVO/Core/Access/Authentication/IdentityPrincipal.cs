/*
 * Declares the entity kinds used by DomainEntityKey and the identity and principal contracts.
 * Their role checks accept a role by name, by Guid or as a Group, optionally scoped to a domain.
 */
using System;
using System.Security.Principal;

namespace RALROVO.Core.Access.Authentication
{
    public enum DomainEntityType
    {
        /// <summary>
        /// FixEntityType falls back to this zero value for any unparsable or undefined type.
        /// </summary>
        Unknown = 0,
        User = 1,
        Group = 2
    }

    public interface IRalrovoIdentity
    {
        string Name { get; }

        string Domain { get; }
        bool IsDefaultDomain { get; }

        string AuthenticationType { get; }
        bool IsAuthenticated { get; }
    }

    public interface IRalrovoPrincipal
    {
        IRalrovoIdentity Identity { get; }

        bool IsInRole(string role);
        bool IsInRole(string domain, string role);

        bool IsInRole(Guid role);
        bool IsInRole(string domain, Guid role);
        bool IsInRole(Group role);
    }
}
