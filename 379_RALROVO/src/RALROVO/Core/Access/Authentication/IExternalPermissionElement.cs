/*
 * Element that resolves its domain through a caller-given root-id-to-domain lookup.
 */
using System;

namespace RALROVO.Core.Access.Authentication
{
	public interface IExternalPermissionElement
	{
		string GetDomain(Func<Guid, string> getDomainByRootId);
	}
}
