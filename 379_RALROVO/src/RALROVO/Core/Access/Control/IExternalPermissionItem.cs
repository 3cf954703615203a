/*
 * Exposes a readable and writable external permission type and domain record.
 */
namespace RALROVO.Core.Access.Control
{
	public interface IExternalPermissionItem
	{
		ExternalPermissionInfo ExternalPermissionInfo
		{
			get;
			set;
		}
	}
}
