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
			// issue 29: role names the ASP.NET Core generation uses with no counterpart here (406_RALROVONetCoreDomain2HostControl/Domain2Names-joins.md): no permission is bound to them
			Owner,
			Admin,
			Editor,
			Viewer,
			ShareOnly,
			Indirect,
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
