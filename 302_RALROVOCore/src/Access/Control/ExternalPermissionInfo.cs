/*
 * Holds an external permission type together with the domain it applies to.
 */
using RALROVO.Core.Access.Authentication;

namespace RALROVO.Core.Access.Control
{
	public class ExternalPermissionInfo
	{
		public ExternalPermissionType PermissionType;
		public string Domain;
	}
}
