using System;

namespace RALROVO.Core.Access.Authentication
{
  /// <summary>
  /// Essential identity interface.
  /// </summary>
  public interface IRalrovoIdentity
  {
    #region << Properties >>

    /// <summary>
    /// Unique identity's ID.
    /// </summary>
    Guid Id { get; }

    /// <summary>
    /// Name of the identity.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Name of the domain the identity belongs to.
    /// </summary>
    string Domain { get; }

    /// <summary>
    /// Returns <c>Domain\\Name</c> if the identity belongs to the domain, else identity name only.
    /// </summary>
    string Fullname { get; }

    /// <summary>
    /// Type of authentication. <c>In current version, only the JalmeDorUserDomain type is supported.</c>
    /// </summary>
    string AuthenticationType { get; }

    /// <summary>
    /// Is the identity successfully authenticated?
    /// </summary>
    bool IsAuthenticated { get; }

    #endregion
  }
}
