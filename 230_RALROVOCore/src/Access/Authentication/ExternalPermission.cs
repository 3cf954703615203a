/*
 * Pairs a Permission-type DomainEntityKey with an enabled flag and a Domain or System kind.
 * Ordering uses the ToString text, and equality needs equal keys plus equal Id, Enabled and kind.
 */
using System;
using RALROVO.Core.Collections;

namespace RALROVO.Core.Access.Authentication
{
  public class ExternalPermission : IComparable<ExternalPermission>
  {
    private DomainEntityKey m_Key;

    public bool Enabled
    {
      get;
      private set;
    }

    public ExternalPermissionType PermissionType
    {
      get;
      private set;
    }

    public Guid Id
    {
      get => m_Key.Id;
    }

    public string Name
    {
      get => m_Key.Name;
    }

    public string Domain
    {
      get => m_Key.Domain;
    }

    public ExternalPermission(string name, Guid id, string domain, bool enabled, ExternalPermissionType permissionType)
    {
      Enabled = enabled;
      PermissionType = permissionType;
      // The key's setters trim name and domain and store blank as null, and a null domain reads
      // back as DefaultDomain.
      m_Key = new DomainEntityKey() { Id = id, Domain = domain, Name = name, Type = DomainEntityType.Permission };
    }

    public int CompareTo(ExternalPermission other)
    {
      // Culture-sensitive comparison of the text built from key, Id, flag and kind.
      return ToString().CompareTo(other.ToString());
    }

    public override string ToString()
    {
      return string.Format("{0}({1}/{2}/{3})", m_Key, this.Id, this.Enabled, this.PermissionType);
    }

    public override bool Equals(object obj)
    {
      if (!(obj is ExternalPermission))
      {
        return false;
      }
      return Equals((ExternalPermission) obj);
    }

    public bool Equals(ExternalPermission other)
    {
      // The Id check is stricter than the key test: same name and domain with different Ids stay
      // unequal.
      return m_Key.Equals(other.m_Key)
        && Id == other.Id
        && Enabled == other.Enabled
        && PermissionType == other.PermissionType;
    }

    public override int GetHashCode()
    {
      return HashUtils.CombineHashCodes(m_Key.GetHashCode(), Id.GetHashCode(), Enabled.GetHashCode(), PermissionType.GetHashCode());
    }

  }
}
