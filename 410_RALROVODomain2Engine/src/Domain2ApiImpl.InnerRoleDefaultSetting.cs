using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Engine.Extensions;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Data;
using RALROVO.Domain2.Shared.Audit;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using RALROVO.Domain2.Shared.Permissions.Extension;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Engine
{
    // Left out of the build (406's csproj). An inner GetRoleDefaultSetting nothing calls (store
GetRoleDefaultSettingAsync, TryParseEnum and a response built from a list: none declared);
Domain2ApiImpl.Permissions.cs's GetRoleDefaultSettingAsync is the one built.
    public partial class Domain2ApiImpl
    {
		public async Task<GetRoleDefaultSettingResponse> GetRoleDefaultSetting(GetRoleDefaultSettingRequest req
                                                    , UserInfoBase authUser
                                                    , bool authUserChangeAfter1stLogin
                                                    , AuditMessageCtx auditMessageCtx)
        {
            PermissionDataKeys.PermissionTypes permType = PermissionDataKeys.PermissionTypes.OWNED;
			// A missing role defaults to STAFF.
			List<PermissionInfo> permInfoList = await Store.Store.GetInstance().GetRoleDefaultSettingAsync((req.Role ?? DomainInfoRoleKeys_Role.STANDARD).ToString().TryParseEnum<DomainInfoRoleKeys_Role>());

            return new GetRoleDefaultSettingResponse(permInfoList)
                        {
                        };
        }
    }
}
