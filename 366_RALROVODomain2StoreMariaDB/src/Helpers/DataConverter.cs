using System;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using static RALROVO.Domain2.Shared.DataModel.DomainLimitation;

namespace RALROVO.Domain2.Store.MariaDB.Helpers
{
    /// <summary>
    /// Written from StoreData.ApiReads's group readers (nothing calls them): a group's stored permission
    /// override as the data model's PermissionInfo, and the limitation defaults its limitation readers fall back to.
    /// </summary>
    internal static class DataConverter
    {
        public static PermissionInfo ConvertDbPermDiffToRestPermDiff(TableData_TGroupPermissionsDiff diff, TableData_CPermission permission, TableData_CPermissionGroup permissionGroup, Guid? domain)
        {
            return new PermissionInfo
            {
                Guid = diff.Permission,
                Name = permission?.Name,
                PermGroup = permissionGroup?.Name.ToString(),
                AppName = permission?.AppName,
                Domain = domain,
                State = diff.State,
                Flag = PermissionInfo.PermissionInfoKeys_Flag.DIFF,
            };
        }

        /// <summary>
        /// No part gives a default limit: below zero means none (the readers leave such keys out), not modifiable.
        /// </summary>
        public static int DefaultLimit(this DomainLimitationsKeys_Key key) => -1;

        public static bool DefaultLimitModifiable(this DomainLimitationsKeys_Key key) => false;
    }
}
