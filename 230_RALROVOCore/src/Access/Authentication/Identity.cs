/*
 * Wraps a LoggedUser DomainEntityKey, so its domain is never replaced by the default domain, and
 * the key's setters trim name and domain. It always reports itself authenticated. Equality and
 * hashing come from the key, which also treats it as equal to a PersistentUser key with the same
 * non-empty Id.
 */
using System;
using RALROVO.Core.Collections;

namespace RALROVO.Core.Access.Authentication
{
  /// <summary>
  /// Standard identity implementation.
  /// </summary>
  public class Identity : IRalrovoIdentity
  {
    #region << Konstruktory / Destruktory >>

    public Identity(string userName, string domain, Guid id)
    {
      m_Key = new DomainEntityKey() { Id = id, Domain= domain, Name = userName, Type = DomainEntityType.LoggedUser };
    }

    #endregion

    #region << Vlastnosti >>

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

    public string Fullname
    {
      get => m_Key.FullName;
    }

    public string AuthenticationType
    {
      get { return "JalmeDorUserDomain"; }
    }

    public bool IsAuthenticated
    {
      // Pokud dosla do teto tridy nejaka identita, pak je vzdy ok.
      get { return true; }
    }

    #endregion

    #region Public Methods

    public override string ToString()
    {
      // The T format omits the type prefix, e.g. user alice in domain corp gives corp\alice.
      return m_Key.ToString("T");
    }

    public override bool Equals(object obj)
    {
      if (!(obj is Identity))
      {
        return false;
      }
      return Equals((Identity) obj);
    }

    public bool Equals(Identity other)
    {
      return m_Key.Equals(other.m_Key);
    }

    public override int GetHashCode()
    {
      return m_Key.GetHashCode();
    }

    #endregion

    private DomainEntityKey m_Key;
  }
}
