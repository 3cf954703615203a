namespace RALROVO.Core.Access.Authentication
{
  public enum DomainEntityType
  {
    /// <summary>
    /// Default value. FixEntityType rejects it when throwIfUnknown is set, and it is not
    /// persistent, so no default domain applies.
    /// </summary>
    Unknown,

    /// <summary>
    /// Externi uzivatel evidovany v databazi, identifikovana domenou, do ktere patri (ne uzivatel aktualni relace)
    /// </summary>
    PersistentUser,

    /// <summary>
    /// Skupina, identifikovana domenou (Domain z domainEntity), do ktere patri
    /// </summary>
    Group,

    /// <summary>
    /// Popis externiho opravneni.
    /// </summary>
    Permission,

    /// <summary>
    /// Aktualni prihlaseny uzivatel, jeho doména je dána automaticky - je to doména z connection stringu
    /// </summary>
    LoggedUser
  }
}
