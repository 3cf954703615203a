using System;
using RALROVO.Core.Collections;

namespace RALROVO.Core.Access.Authentication
{
  /// <summary>
  /// Abstract of one user's group.
  /// </summary>
  public class Group : IComparable<Group>
  {
    private DomainEntityKey m_Key;

    /// <summary>
    /// ID of group.
    /// </summary>
    public Guid Id
    {
      get => m_Key.Id;
    }

    /// <summary>
    /// Name of group.
    /// </summary>
    public string Name
    {
      get => m_Key.Name;
    }

    /// <summary>
    /// Domain name of group.
    /// </summary>
    public string Domain
    {
      get => m_Key.Domain;
    }

    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="name">
    /// jmeno skupiny
    /// </param>
    /// <param name="id">
    /// ID skupiny
    /// </param>
    /// <param name="domain">
    /// Domena, do ktere skupina patri.
    /// </param>
    /// <param name="isDefaultDomain">
    /// Zda je rolí z defaultni domeny.
    /// </param>
    [Obsolete("Parametr isDefaultDomain is ignored")]
    public Group(string name, Guid id, string domain, bool isDefaultDomain)
      : this(name, id, domain)
    {
    }

    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="name">
    /// jmeno skupiny
    /// </param>
    /// <param name="id">
    /// ID skupiny
    /// </param>
    /// <param name="domain">
    /// Domena, do ktere skupina patri.
    /// </param>
    public Group(string name, Guid id, string domain)
    {
      // The initializer runs the key setters. Group is a persistent type, so a null domain reads
      // as DefaultDomain.
      m_Key = new DomainEntityKey() { Id = id, Domain = domain, Name = name, Type = DomainEntityType.Group };
    }

    /// <summary>
    /// Orders by ToString text such as "Group:dom\name(id)". PrincipalBase sorts groups with this
    /// before hashing, so changing ToString changes PrincipalHash.
    /// </summary>
    public int CompareTo(Group other)
    {
      return ToString().CompareTo(other.ToString());
    }

    public override string ToString()
    {
      return string.Format("{0}({1})", m_Key, Id);
    }

    public override bool Equals(object obj)
    {
      if (!(obj is Group))
      {
        return false;
      }
      return Equals((Group) obj);
    }

    public bool Equals(Group other)
    {
      // Two groups are equal when they share a non-empty Id, or when both name and resolved domain
      // match.
      return m_Key.Equals(other.m_Key);
    }

    public override int GetHashCode()
    {
      return m_Key.GetHashCode();
    }
  }
}
