/*
 * Ties a role level from DomainInfoRoleKeys_Role to a DomainInfoDetail, and overrides Copy so the
 * nested detail is also copied through its own Copy.
 */
using System;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Extensions;
using System.Security.Cryptography;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class DomainInfoRole : KVDataBase<DomainInfoRole, DomainInfoRole.DomainInfoRoleKeys>
    {
        /// <summary>
        /// Role type
        /// </summary>
        public enum DomainInfoRoleKeys_Role : UInt32
        {
            STANDARD,
            DOMAIN_ADMIN,
            SYSTEM_ADMIN,
        }

        public enum DomainInfoRoleKeys
        {
            Guid,
            DomainInfo,
            Role
        }

        public Nullable<Guid> Guid { get; set; }

        public DomainInfoDetail DomainInfo { get; set; }

        public Nullable<DomainInfoRoleKeys_Role> Role { get; set; }

        public override DomainInfoRole Copy()
        {
            DomainInfoRole nDomainInfoRole = base.Copy();
            // After base.Copy, a non-null DomainInfo is replaced by DomainInfo.Copy(); when it is
            // null, the copy keeps whatever base.Copy gave it.
            if (DomainInfo != null)
                nDomainInfoRole.DomainInfo = DomainInfo.Copy();
            return nDomainInfoRole;
        }
    }
}
