namespace RALROVO.Core.Access.Authentication
{
  /// <summary>
  /// Typ vlastika opravneni.
  /// </summary>
  public enum PermissionOwnerType
  {
    /// <summary>
    /// Vlastnik je typu uzivatel.
    /// </summary>
    User,

    /// <summary>
    /// Vlastnik je typu skupina.
    /// </summary>
    Group,

    /// <summary>
    /// Vlastnik je typu Everyone.
    /// </summary>
    Everyone
  }
}
