using RALROVO.Core.Access.Authentication;

namespace RALROVO.Core.Access.Control
{
	/// <summary>
	/// Attaches the external permission type and its domain to an item.
	/// </summary>
	public class ExternalPermissionInfo
	{

		public ExternalPermissionType PermissionType;
		/// <summary>
		/// Domain in which permission belongs.
		/// </summary>
		public string	Domain;

		public ExternalPermissionInfo( )
		{
		}
	}
}
