/*
 * Resolves an element's domain through a callback mapping root Guid to domain.
 */
using System;

namespace RALROVO.Core.Access.Authentication
{
  public interface IExternalPermissionElement
  {
    string GetDomain(Func<Guid, string> getDomainByRootId);
  }
}
