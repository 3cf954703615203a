using System;
using System.Globalization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Authentication
{
  /// <summary>
  /// Trida reprezentuje vlastnika objektu/polozky opravneni.
  /// </summary>
  [SerializationGuid("DB1C4781-7211-43c4-A001-679CC7FF262E")]
  public class PermissionOwner : IRalrovoSerializable
  {
    /// <summary>
    /// Typ vlastnika.
    /// </summary>
    public PermissionOwnerType Type
    {
      get;
      private set;
    }

    /// <summary>
    /// Jmeno vlastnika, podle ktereho se jej da identifikovat.
    /// </summary>
    public string Name
    {
      get;
      private set;
    }

    /// <summary>
    /// Holds only an explicitly set domain. Reading through Domain also applies the implicit
    /// function.
    /// </summary>
    public string m_Domain;

    private Func<string> m_GetImplicitDomain;

    public string Domain
    {
      // An explicit domain wins. When it is null, the implicit function supplies one. With
      // neither, the result is null.
      get { return m_Domain == null && m_GetImplicitDomain != null ? m_GetImplicitDomain() : m_Domain; }
      private set { m_Domain = value; }
    }

    #region << Konstruktory / Destruktory >>

    /// <summary>
    /// Needed so that ReadFrom can fill an empty instance.
    /// </summary>
    public PermissionOwner() { }

    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="type">Typ vlastnika.</param>
    /// <param name="name">Jmeno vlastnika, podle ktereho se jej da identifikovat.</param>
    public PermissionOwner(PermissionOwnerType type, string name)
      : this(type, name, null)
    { }


    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="type">Typ vlastnika.</param>
    /// <param name="name">Jmeno vlastnika, podle ktereho se jej da identifikovat.</param>
    /// <param name="domain">Doména, ve které vlastník vystupuje.</param>
    public PermissionOwner(PermissionOwnerType type, string name, string domain)
    {
      Type = type;
      Name = name;
      Domain = domain;
    }

    #endregion

    /// <summary>
    /// Tato metoda je nutná, protože PermissionOwner na straně serveru nemá žádnou implicitní doménu.
    /// A tady je doména <c>null</c>, takže to tehdy k takové doméně neopravňuje. Je tedy nutné každou 
    /// doménu, která je <c>null</c> nastavit na tu, do se přihlašuje aplikace.
    /// </summary>
    public void SetImplicitDomainFunc(Func<string> getImplicitDomain)
    {
      m_GetImplicitDomain = getImplicitDomain;
    }

    /// <summary>
    /// Urci, zda je vlastnik opravnen na zaklade principala, ktery je reprezentuje v dobe komunikace.
    /// </summary>
    /// <param name="principal">Identita, k niz se vlastnik vztahuje.</param>
    /// <returns>
    /// <c>true</c> - je opravnen.
    /// </returns>
    public bool IsPermitted(IRalrovoPrincipal principal)
    {
      // principal and its Identity must not be null. An unauthenticated identity is refused even
      // for Everyone.
      if (!principal.Identity.IsAuthenticated)
      {
        return false;
      }

      // Plati pro vsechny.
      if (this.Type == PermissionOwnerType.Everyone)
      {
        return true;
      }

      // The owner side is resolved as PersistentUser and the principal side as LoggedUser. For
      // example, with owner domain null and DefaultDomain "corp", principal domain "corp" matches,
      // but a principal domain of null does not unless DefaultDomain is also null.
      return (this.Type == PermissionOwnerType.User &&
              this.Name == principal.Identity.Name &&
              DomainEntityKey.DomainsEquals(DomainEntityType.PersistentUser, Domain, DomainEntityType.LoggedUser, principal.Identity.Domain))
             ||
             (this.Type == PermissionOwnerType.Group && principal.IsInRole(Domain, this.Name));
    }

    /// <summary>
    /// Produces, for example, "User/corp\alice", or "Group/admins" when there is no domain.
    /// </summary>
    public string ToStringIdentification()
    {
      return
        String.IsNullOrEmpty(Domain)
          ? String.Format(CultureInfo.InvariantCulture, "{0}/{1}", Type, Name)
          : String.Format(CultureInfo.InvariantCulture, "{0}/{1}\\{2}", Type, Domain, Name);
    }

    public override bool Equals(object obj)
    {
      var check = obj as PermissionOwner;
      if (check == null)
      {
        return false;
      }

      // Both domains are resolved with the default, so null and DefaultDomain count as equal.
      return Name == check.Name && Type == check.Type
             && DomainEntityKey.DomainsEquals(DomainEntityType.PersistentUser, Domain, DomainEntityType.PersistentUser, check.Domain);
    }

    public override int GetHashCode()
    {
      // The domain is left out of the hash, so owners that are equal only through the default
      // domain still hash alike.
      return Name != null ? Name.GetHashCode() + (int) Type : 0;
    }

    public override string ToString()
    {
      return String.Format("Owner: {0}", ToStringIdentification());
    }

    #region IRalrovoSerializable Members

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
    }

    public string DefaultName
    {
      get { return "permissionOwner"; }
    }

    public void ReadFrom(IReader reader)
    {
      // Missing attributes fall back to type User, an empty name and a null domain.
      Type = reader.ReadValueAsAttribute<PermissionOwnerType>("http://dev.jalmedor.eu/permissions", "type", PermissionOwnerType.User);
      Name = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/permissions", "name", String.Empty);
      Domain = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/permissions", "domain", null);
      // An empty domain is normalised to null so that it behaves as no domain. The getter may
      // still return an implicit domain here.
      if (String.IsNullOrEmpty(Domain))
      {
        Domain = null;
      }
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<PermissionOwnerType>("http://dev.jalmedor.eu/permissions", "type", Type);

      if (Name != null)
      {
        writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/permissions", "name", Name, String.Empty);
      }

      // Domain is read through the getter, so an implicit domain is written out as if it were
      // explicit.
      if (!String.IsNullOrEmpty(Domain))
      {
        writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/permissions", "domain", Domain, null);
      }
    }

    #endregion
  }
}
