/*
 * Two kinds of external permission: Domain and System.
 */
namespace RALROVO.Core.Access.Authentication
{
	public enum ExternalPermissionType
	{
		Domain, System
	}
}
