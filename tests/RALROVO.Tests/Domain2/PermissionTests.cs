/*
 * Checks that the permission manager lets a user update a temporary user record's Description
 * under UPDATE_SELF only when that record's Creator is the asking user's Guid.
 */
using System;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using Xunit;

namespace RALROVO.Tests.Domain2
{
    /// <summary>
    /// 261's permission manager, as the Domain2 engine asks it about a user's own records.
    /// </summary>
    public class PermissionTests
    {
        [Fact]
        public void A_creator_may_update_their_own_temporary_user_and_no_one_elses()
        {
            Guid creatorId = Guid.NewGuid();
            var creator = new UserInfoBase { UserInfoBaseData = new UserInfoBaseData { Guid = creatorId, State = UserInfoBaseData.UserInfoBaseDataKeys_State.OK } };
            // Creator here is the asking user's Guid, while othersTemporary gets a fresh Creator,
            // so the two assertions differ in that field.
            var temporary = new UserInfoBaseData { Guid = Guid.NewGuid(), Creator = creatorId, IsTemporary = true, State = UserInfoBaseData.UserInfoBaseDataKeys_State.OK };
            var othersTemporary = new UserInfoBaseData { Guid = Guid.NewGuid(), Creator = Guid.NewGuid(), IsTemporary = true, State = UserInfoBaseData.UserInfoBaseDataKeys_State.OK };

            Assert.True(PermissionManager.IsPermitted(creator, temporary, UserInfoBaseData.UserInfoBaseDataKeys.Description, PermissionDataKeys.PermissionTypes.UPDATE_SELF));
            Assert.False(PermissionManager.IsPermitted(creator, othersTemporary, UserInfoBaseData.UserInfoBaseDataKeys.Description, PermissionDataKeys.PermissionTypes.UPDATE_SELF));
        }
    }
}
