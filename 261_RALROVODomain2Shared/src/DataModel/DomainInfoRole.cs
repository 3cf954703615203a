using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class DomainInfoRole : KVDataBase<DomainInfoRole, DomainInfoRole.DomainInfoRoleKeys>
	{
		public enum DomainInfoRoleKeys
		{
			Guid,
			DomainInfo,
			Role
		};

		public enum DomainInfoRoleKeys_Role : uint
		{
			STANDARD,
			DOMAIN_ADMIN,
			SYSTEM_ADMIN,
			// Role names the ASP.NET Core generation uses with no counterpart here (406_RALROVONetCoreDomain2HostControl/Domain2Names-joins.md):
			// no permission is bound to them; bits apart from the three roles, so a HasFlag test on a user's role never meets one
			Owner = 0x100,
			Admin = 0x200,
			Editor = 0x400,
			Viewer = 0x800,
			ShareOnly = 0x1000,
			Indirect = 0x2000,
			Member = 0x4000,
			Installer = 0x8000,
			Observer = 0x10000,
			Guest = 0x20000,
			Unknown = 0x40000,
		};

		public Guid? Guid { get; set; }
		public DomainInfoDetail DomainInfo { get; set; }
		public DomainInfoRoleKeys_Role? Role { get; set; }

		/// <summary>
		/// The nested DomainInfo is copied deeply so that edits to the clone leave the original
		/// unchanged.
		/// </summary>
		public override DomainInfoRole Copy()
		{
			DomainInfoRole clone = base.Copy();
            if (DomainInfo != null)
                clone.DomainInfo = DomainInfo.Copy();
            return clone;
		}
	}
}
