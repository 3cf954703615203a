namespace RALROVO.Core.Access.Server
{
  /// <summary>
  /// Chooses whether a password travels as clear text or as a SHA1 hash.
  /// </summary>
  public enum PasswordEncoding
  {
    /// <summary>
    /// čisté heslo
    /// </summary>
    ClearText,
    /// <summary>
    /// Heslo kodováno SHA1 hashem, je to implicitní chování na serveru.
    /// </summary>
    SHA1
  }
}
