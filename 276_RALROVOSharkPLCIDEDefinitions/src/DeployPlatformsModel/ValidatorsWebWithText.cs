/*
 * Validates user rights for a web deploy template that permits exactly one user, and registers
 * three web template validators under "withtext" template keys through attributed static fields.
 * The validator's special groups are the internal system-configuration and write-RTC groups, found
 * from their prototypes each time they are enumerated. User validation uses that list. It requires
 * a single user and checks that each special group allowing read or write is assigned to that user
 * unless the user's group lists are locked. It then appends the shared internal-group usage
 * checks. Default-user setup reduces any user list to one default admin.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.Core;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public class uPlcWebTemplateValidator : PlcWebTemplateValidatorBase, IUserRightsValidator
    { 
        /// <summary>
        /// Yields up to two groups. A prototype with no matching internal group is skipped, so the
        /// sequence can be empty.
        /// </summary>
        IEnumerable<GroupsParameters> IUserRightsValidator.GetSpecialGroups()
        {
            var internalGroups = GroupsEditorHelpers.GetInternalGroups();
            
            var systemConfigurationGroup = GroupsParametersManager.Current.FindGroupFromPrototype(GroupsParametersPrototypes.SystemConfigurationPrototype, internalGroups);
            if (systemConfigurationGroup != null)
            {
                yield return systemConfigurationGroup;
            }
            
            var writeRtc = GroupsParametersManager.Current.FindGroupFromPrototype(GroupsParametersPrototypes.WriteRTC, internalGroups);
            if (writeRtc != null)
            {
                yield return writeRtc;
            }
        }
        
        /// <summary>
        /// Group definitions are never rejected by this validator; the sequence is always empty.
        /// </summary>
        IEnumerable<ValidationResult> IUserRightsValidator.ValidateGroups(Item device, GroupsParameters[] groups)
        {
            yield break;
        }

        IEnumerable<ValidationResult> IUserRightsValidator.ValidateUsers(Item device, UserRightsParameters[] users)
        {
            var internalGroups = ((IUserRightsValidator)this).GetSpecialGroups().ToArray();

            // The read and write group ID sets are built from every user before the count check,
            // so the usage checks at the end still run when the user count is wrong.
            var readGroups = HmiTemplateValidationHelpers.GetDirectlyAssignedGroups(users, false).ToHashSet();
            var writeGroups = HmiTemplateValidationHelpers.GetDirectlyAssignedGroups(users, true).ToHashSet();

            // Zero or several users produce a single error and skip the per-group assignment
            // checks.
            if (users.Length != 1)
            {
                yield return ValidationResult.CreateError(GT._("Only single user is allowed"));
            }
            else if (!users[0].IsReadGroupsLocked || !users[0].IsWriteGroupsLocked)
            {
                // Reached only when at least one of the single user's group lists is unlocked.
                foreach (var group in internalGroups)
                {
                    if (GroupsParametersInternalProperties.AllowRead.Get(group))
                    {
                        // A write assignment also satisfies the read requirement, and this error
                        // needs both lists unlocked. For example, a locked write list with an
                        // unlocked read list gives no read error.
                        if (readGroups.Contains(group.ID) == false && writeGroups.Contains(group.ID) == false
                            && !users[0].IsReadGroupsLocked && !users[0].IsWriteGroupsLocked)
                        {
                            yield return ValidationResult.CreateError(SH.Format(GT._("Group {0} has to be assigned as Read group on default user."), group.Name));
                        }
                    }

                    // Only the write list's lock is consulted here, so this error can still fire
                    // when only the read list is locked.
                    if (GroupsParametersInternalProperties.AllowWrite.Get(group) && (!writeGroups.Contains(group.ID) && !users[0].IsWriteGroupsLocked))
                    {
                        yield return ValidationResult.CreateError(SH.Format(GT._("Group {0} has to be assigned as Write group on default user."), group.Name));
                    }
                }
            }

            //validace uzivatelu
            var results = HmiTemplateValidationHelpers.ValidateUserInternalGroupsUsage(readGroups, writeGroups, internalGroups);
            foreach(ValidationResult result in results)
            {
                yield return result;
            }
        }

        IEnumerable<UserRightsParameters> IUserRightsValidator.InitDefaultUsers(Item device, IEnumerable<UserRightsParameters> result)
        {
            UserRightsParameters[] users = result.ToArray();

            // A single user is returned as is, whatever its admin or default flags.
            if (users.Length == 1)
            {
                return users;
            }

            UserRightsParameters defaultAdmin = null;

            // Only the first admin found is cloned; later admins and all non-admin users are
            // dropped from the result.
            for (int i = 0; i < users.Length; i++)
            {
                if (users[i].IsAdmin == true)
                {
                    defaultAdmin = (UserRightsParameters)((Parameters)users[i]).Clone();
                    break;
                }
            }

            // With no admin present, including an empty list, a new admin is built with a fresh
            // default password, "All" for both group arguments and both group lists locked.
            if (defaultAdmin == null)
            {
                defaultAdmin = new UserRightsParameters("Admin", 
                    UserRightsParameters.NewDefaultPassword(), 
                    "All", 
                    "All", 
                    isAdmin: true, 
                    isDefault: true, 
                    isReadGroupsLocked: true, 
                    isWriteGroupsLocked: true);
            }

            // Whether cloned or new, the one returned user is marked as the default user.
            if (defaultAdmin.IsDefault == false)
            {
                defaultAdmin.IsDefault = true;
            }

            return new[] { defaultAdmin };
        }
    }

    /// <summary>
    /// Each attribute pairs its validator instance with the platform "web" and a template key.
    /// </summary>
    public static class ValidatorDeclarationsWebEditorText
    {
        [DeployPlatformValidator("web", "terminalweb_withtext")]
        private static readonly IDeployPlatformValidator m_TerminalWebValidator = new TerminalWebTemplateValidator();

        [DeployPlatformValidator("web", "plcweb_withtext")]
        private static readonly IDeployPlatformValidator m_PlcWebValidator = new PlcWebTemplateValidator();
        /// <summary>
        /// The "uplcweb_withtext" template uses the single-user validator defined above.
        /// </summary>
        [DeployPlatformValidator("web", "uplcweb_withtext")]
        private static readonly IDeployPlatformValidator m_uPlcWebValidator = new uPlcWebTemplateValidator();
    }
}
