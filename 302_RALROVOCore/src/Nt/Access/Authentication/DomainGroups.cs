/*
 * Holds a domain name and the group names added to it.
 */
namespace RALROVO.Core.Nt.Access.Authentication;

using System.Collections.Generic;

public struct DomainGroups
{
    public readonly string Domain;
    /// <summary>
    /// Struct copies share this one list.
    /// </summary>
    public readonly List<string> Groups;

    public DomainGroups(string domain)
    {
        Domain = domain;
        Groups = new List<string>();
    }

    public void AddGroup(string group)
    {
        Groups.Add(group);
    }
}
