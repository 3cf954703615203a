/*
 * Maps external permission names to an application's enum permission values and wraps a factory
 * that builds a permission item from an enum value and an allow flag. Add keeps the first mapping
 * for each name, and a lookup reports whether the name was found.
 */
using System;
using System.Collections.Generic;
namespace RALROVO.Core.Nt.Access.Authentication;

public class ApplicationPermissionsMapping<TPerm, TPermItem>
    where TPerm : Enum
{
    private Dictionary<string, TPerm> m_Mapping;
    private readonly Func<TPerm, bool, TPermItem> m_PermCreator;

    public ApplicationPermissionsMapping(Func<TPerm, bool, TPermItem> permCreator)
    {
        this.m_Mapping = new Dictionary<string, TPerm>();
        m_PermCreator = permCreator;
    }

    public TPermItem CreatePerm(TPerm perm, bool allow)
    {
        return m_PermCreator.Invoke(perm, allow);
    }

    public void Add(string externalPermissionName, TPerm applicationPermission)
    {
        // A duplicate name is ignored silently, so the first registered mapping wins.
        if (!m_Mapping.ContainsKey(externalPermissionName))
        {
            m_Mapping.Add(externalPermissionName, applicationPermission);
        }
    }

    public (TPerm apName, bool itemFound) GetApplicationPermission(string externalPermissionName)
    {
        bool found = false;
        // On a miss, permType is default(TPerm), the enum's zero value, so callers must check
        // itemFound.
        if (m_Mapping.TryGetValue(externalPermissionName, out var permType))
        {
            found = true;
        }
    
        return (permType, found);
    }
}
