/*
 * Maps external permission names to sets of application permissions and builds permission items
 * through a caller-supplied creator. The mapping only grows through Add, and lookups return a
 * fresh array each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Access.Authentication
{
  public class ExternalPermissionsMapping<TPerm, TPermItem>
  {
    private Dictionary<string, HashSet<TPerm>> m_Mapping;
    private Func<TPerm, bool, TPermItem> m_PermCreator;

    public ExternalPermissionsMapping(Func<TPerm, bool, TPermItem> permCreator)
    {
      m_Mapping = new Dictionary<string, HashSet<TPerm>>();
      m_PermCreator = permCreator;
    }

    public TPermItem CreatePerm(TPerm perm, bool allow)
    {
      return m_PermCreator.Invoke(perm, allow);
    }

    public void Add(string externalPermissionName, TPerm applicationPermission)
    {
      HashSet<TPerm> applicationRightsList;
      // The set is created on first use of a name, and a repeated pair is ignored by the HashSet.
      if (!m_Mapping.TryGetValue(externalPermissionName, out applicationRightsList))
      {
        applicationRightsList = new HashSet<TPerm>();
        m_Mapping.Add(externalPermissionName, applicationRightsList);
      }
      applicationRightsList.Add(applicationPermission);
    }

    public void Add(string[] externalPermissionNames, TPerm[] applicationPermissions)
    {
      // Adds every name and permission pair, e.g. 2 names and 3 permissions give 6 Add calls.
      foreach (string externalPermissionName in externalPermissionNames)
      {
        foreach (var applicationPermission in applicationPermissions)
        {
          Add(externalPermissionName, applicationPermission);
        }
      }
    }

    public TPerm[] GetApplicationPermissions(string externalPermissionName)
    {
      HashSet<TPerm> applicationRightsList;
      // An unknown name yields an empty array, and a null name makes the dictionary throw
      // ArgumentNullException.
      m_Mapping.TryGetValue(externalPermissionName, out applicationRightsList);
      if (applicationRightsList != null)
      {
        return applicationRightsList.ToArray();
      }
      return new TPerm[0];
    }
  }
}
