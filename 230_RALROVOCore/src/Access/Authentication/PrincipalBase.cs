/*
 * Holds an identity with its groups and external permissions and answers role and permission
 * queries against them. The constructor copies and sorts the groups, then hashes the Id and group
 * texts into PrincipalHash, so the hash reflects the Id and group membership but not external
 * permissions. Role checks resolve domains through DomainEntityKey, so a missing domain means the
 * default domain. External permission queries return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.Core.Access.Control;

namespace RALROVO.Core.Access.Authentication
{
  /// <summary>
  /// Identita, kterou se proklada aplikace do WCF modulu.
  /// Access server zkontroluje via WCF nad touto tridou opravneni a poskytne zpatky data.
  /// </summary>
  public abstract class PrincipalBase : IRalrovoPrincipal
  {
    #region << Konstruktory / Destruktory >>

    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="id">ID identity.</param>
    /// <param name="roles">Seznam skupin, uživatel je součástí.</param>
    /// <param name="externalPermissions">Seznam externích opravnění, které uživatel má.</param>
    public PrincipalBase(IRalrovoIdentity identity, Guid id, IEnumerable<Group> roles, IEnumerable<ExternalPermission> externalPermissions)
    {
      Identity = identity;
      Id = id;
      // Inputs are copied into new lists, so later changes to the caller's collections do not
      // reach this principal, and null becomes an empty list.
      if (roles != null)
      {
        m_Groups = new List<Group>(roles);
      }
      else
      {
        m_Groups = new List<Group>();
      }

      if (externalPermissions != null)
      {
        m_ExternalPermissions = new List<ExternalPermission>(externalPermissions);
      }
      else
      {
        m_ExternalPermissions = new List<ExternalPermission>();
      }

      // Sorting by ToString text makes the hash independent of the order in which groups were
      // supplied.
      m_Groups.Sort(
        delegate (Group x, Group y)
        {
          return x.CompareTo(y);
        });

      using (MemoryStream stream = new MemoryStream(100))
      {
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
          // The stream holds the 16 Id bytes followed by each group string with BinaryWriter's
          // length prefix, such as Group:corp\admins followed by the Id in parentheses.
          writer.Write(Id.ToByteArray());
          for (int i = 0; i < m_Groups.Count; i++)
          {
            writer.Write(m_Groups[i].ToString());
          }

          writer.Flush();

          // Rewinding is required because hashing reads from the current position; left at the
          // end, it would hash no bytes.
          stream.Position = 0;

          // Hashed inside the using blocks, before disposing the writer closes the stream.
          PrincipalHash = new DataHash(stream);
        }
      }
    }

    #endregion

    #region << Vlastnosti >>

    /// <summary>
    /// Identita.
    /// </summary>
    public IRalrovoIdentity Identity { get; }

    /// <summary>
    /// ID identity.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Hash datove struktury.
    /// </summary>
    public DataHash PrincipalHash { get; }

    #endregion

    #region Role

    public bool IsInRole(string role)
    {
      // A null domain resolves to DefaultDomain for groups, so with default corp a group
      // corp\admins matches IsInRole("admins") but remote\admins does not.
      return IsInRole(null, role);
    }

    public bool IsInRole(string domain, string role)
    {
      // Names are compared ordinally and case-sensitively, and both sides resolve a null domain to
      // DefaultDomain.
      return m_Groups.Exists((x) => { return x.Name == role && DomainEntityKey.DomainsEquals(DomainEntityType.Group, x.Domain, DomainEntityType.Group, domain); });
    }

    public bool IsInRole(Guid role)
    {
      return IsInRole(null, role);
    }

    public bool IsInRole(string domain, Guid role)
    {
      return m_Groups.Exists((x) => { return x.Id == role && DomainEntityKey.DomainsEquals(DomainEntityType.Group, x.Domain, DomainEntityType.Group, domain); });
    }

    public bool IsInRole(Group role)
    {
      // A non-empty Id is preferred over the name, and the role's own domain is used when it has
      // one.
      if (!string.IsNullOrEmpty(role.Domain))
      {
        if (role.Id != Guid.Empty)
        {
          return IsInRole(role.Domain, role.Id);
        }
        return IsInRole(role.Domain, role.Name);
      }

      if (role.Id != Guid.Empty)
      {
        return IsInRole(role.Id);
      }
      return IsInRole(role.Name);
    }

    #endregion

    #region External Permissions

    /// <summary>
    /// Metoda dotaze, zda ma principal dany externi opravneni v dane domene.
    /// </summary>
    public bool? HasExternalDomainPermission(string permissionName, string domain)
    {
      // The first match wins. x.Domain already resolves a null stored domain to DefaultDomain,
      // while the argument is compared as passed. No match gives null, otherwise the Enabled flag.
      ExternalPermission externalPermission = m_ExternalPermissions.FirstOrDefault(x => x.PermissionType == ExternalPermissionType.Domain && x.Name == permissionName && x.Domain == domain);
      return externalPermission?.Enabled;
    }


    public bool? HasExternalDomainPermission(Guid permissionId, string domain)
    {
      ExternalPermission externalPermission = m_ExternalPermissions.FirstOrDefault(x => x.PermissionType == ExternalPermissionType.Domain && x.Id == permissionId && x.Domain == domain);
      return externalPermission?.Enabled;
    }

    public bool? HasExternalSystemPermission(string permissionName)
    {
      ExternalPermission externalPermission = m_ExternalPermissions.FirstOrDefault(x => x.PermissionType == ExternalPermissionType.System && x.Name == permissionName);
      // System permissions are matched without any domain.
      return externalPermission?.Enabled;
    }

    public bool? HasExternalSystemPermission(Guid permissionId)
    {
      ExternalPermission externalPermission = m_ExternalPermissions.FirstOrDefault(x => x.PermissionType == ExternalPermissionType.System && x.Id == permissionId);
      return externalPermission?.Enabled;
    }

    /// <summary>
    /// Metoda prevezme seznam externich opravneni, reprezentovanych svym jmenem a transformuje je na
    /// opravneni aplikacni.
    /// </summary>
    public Permissions TransformExternalPermissions<TPerm, TPermItem>(ExternalPermissionsMapping<TPerm, TPermItem> externalPermissionNameToAplicationPermissionNameMapping)
       where TPermItem : PermissionItem, IExternalPermissionItem
    {
      var result = new Permissions();

      // Without a mapping the result is empty. Each external permission, domain or system alike,
      // expands to one item per mapped application permission. Each item is created with the
      // permission's Enabled flag and tagged with its kind and domain.
      if (externalPermissionNameToAplicationPermissionNameMapping != null)
      {
        foreach (var externalPermission in m_ExternalPermissions)
        {
          var permissions = externalPermissionNameToAplicationPermissionNameMapping.GetApplicationPermissions(externalPermission.Name);
          foreach (var permission in permissions)
          {
            var permissionItem = externalPermissionNameToAplicationPermissionNameMapping.CreatePerm(permission, externalPermission.Enabled);
            permissionItem.ExternalPermissionInfo = new ExternalPermissionInfo()
            {
              PermissionType = externalPermission.PermissionType,
              Domain = externalPermission.Domain
            };
            result.Add(permissionItem);
          }
        }
      }

      return result;
    }

    public HashSet<string> GetDomainsWithSpecificDomainExternalPermission(string permissionName, bool allowed)
    {
      HashSet<string> result = new HashSet<string>();

      foreach (ExternalPermission externalPermission in m_ExternalPermissions)
      {
        // Collects the domains of matching domain permissions with the requested Enabled value,
        // and one stored without a domain contributes DefaultDomain.
        if (externalPermission.Enabled == allowed && externalPermission.PermissionType == ExternalPermissionType.Domain && externalPermission.Name == permissionName)
        {
          result.Add(externalPermission.Domain);
        }
      }

      return result;
    }

    #endregion

    #region Public Methods

    public override string ToString()
    {
      return Identity.Name;
    }

    #endregion

    #region Private Members

    private readonly List<Group> m_Groups;
    private readonly List<ExternalPermission> m_ExternalPermissions;

    #endregion
  }
}
