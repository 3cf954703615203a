using System;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Authentication
{
  /// <summary>
  /// Trida reprezentuje bezstavovou identitu.
  /// </summary>
  /// <remarks>
  /// Tato identita pracuje s permanentni URL a vyuziva je Ws.
  /// </remarks>
  public class SessionLessPrincipal : PrincipalBase
  {
    #region << Konstruktory / Destruktory >>

    /// <summary>
    /// Adds nothing to PrincipalBase. The roles are copied, so later changes to the list do not
    /// reach the principal.
    /// </summary>
    public SessionLessPrincipal(IRalrovoIdentity identity, Guid id, IList<Group> roles, IEnumerable<ExternalPermission> externalPermissions)
      : base(identity, id, roles, externalPermissions)
    {
    }

    #endregion
  }
}
