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
			SYSTEM_ADMIN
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
