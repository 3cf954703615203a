namespace RALROVO.Core.Access.Control
{
  /// <summary>
  /// Feature, ktera umoznuje zaznality, ze takovy objekt v sobe nese permissions
  /// </summary>
  public interface IObjectWithPermissions
  {
    /// <summary>
    /// Path identifying the object that carries the permissions.
    /// </summary>
    string Path { get; }
  }
}
