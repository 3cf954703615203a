/*
 * Validates user-rights settings for the PLC web template. GetSpecialGroups yields the internal
 * groups matching four prototypes and skips any it cannot find. ValidateUsers passes those groups,
 * plus the groups assigned directly to users, to a shared helper that produces the validation
 * results. Group validation and default-user setup add nothing.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
	public class PlcWebTemplateValidator : PlcWebTemplateValidatorBase, IUserRightsValidator
	{
		IEnumerable<GroupsParameters> IUserRightsValidator.GetSpecialGroups()
		{
			var internalGroups = GroupsEditorHelpers.GetInternalGroups();

			// Each lookup matches a prototype against the internal group list. A null result
			// leaves that group out, so anywhere from zero to four groups come back.
			var minAlarms = GroupsParametersManager.Current.FindGroupFromPrototype(GroupsParametersPrototypes.AlarmsViewPrototype, internalGroups);
			if (minAlarms != null)
			{
				yield return minAlarms;
			}

			var minLog = GroupsParametersManager.Current.FindGroupFromPrototype(GroupsParametersPrototypes.SystemLogPrototype, internalGroups);
			if (minLog != null)
			{
				yield return minLog;
			}
			
			var minCfg = GroupsParametersManager.Current.FindGroupFromPrototype(GroupsParametersPrototypes.SystemConfigurationPrototype, internalGroups);
			if (minCfg != null)
			{
				yield return minCfg;
			}

			var minRTC = GroupsParametersManager.Current.FindGroupFromPrototype(GroupsParametersPrototypes.WriteRTC, internalGroups);
			if (minRTC != null)
			{
				yield return minRTC;
			}
		}

		/// <summary>
		/// Always yields no results.
		/// </summary>
		IEnumerable<ValidationResult> IUserRightsValidator.ValidateGroups(Item device, GroupsParameters[] groups)
		{
			yield break;
		}

		IEnumerable<ValidationResult> IUserRightsValidator.ValidateUsers(Item device, UserRightsParameters[] users)
		{
			// The call goes through the interface because the method is implemented explicitly. A
			// null sequence becomes an empty array.
			var specialGroups = ((IUserRightsValidator) this).GetSpecialGroups()?.ToArray() ?? System.Array.Empty<GroupsParameters>();
			
			// Collected twice, with the flag false and then true. The two results are passed on as
			// the all-groups and internal-groups arguments.
			var allUsersDefinedGroups = HmiTemplateValidationHelpers.GetDirectlyAssignedGroups(users, false);
			var internalUsersDefinedGroups = HmiTemplateValidationHelpers.GetDirectlyAssignedGroups(users, true);

			foreach (var r in HmiTemplateValidationHelpers.ValidateUserInternalGroupsUsage(allUsersDefinedGroups, internalUsersDefinedGroups, specialGroups))
			{
				yield return r;
			}
		}

		/// <summary>
		/// Returns the incoming users unchanged.
		/// </summary>
		IEnumerable<UserRightsParameters> IUserRightsValidator.InitDefaultUsers(Item device, IEnumerable<UserRightsParameters> result)
		{
			return result;
		}
	}
}
