using System.Collections.Generic;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Validates UsersAndGroups item. Implement this interface and export with Platform Model
    /// MEF part annotation to add custom validator for existing platform.
    /// </summary>
    public interface IUserRightsValidator
    {
        /// <summary>
        /// Lists group primitives provided by this platfrom model.
        /// </summary>
        /// <returns></returns>
        IEnumerable<GroupsParameters> GetSpecialGroups();

        /// <summary>
        /// Validates users
        /// </summary>
        IEnumerable<ValidationResult> ValidateUsers(Item device, UserRightsParameters[] users);

        /// <summary>
        /// Validates groups
        /// </summary>
        IEnumerable<ValidationResult> ValidateGroups(Item device, GroupsParameters[] groups);

        /// <summary>
        /// Returns default users if requested.
        /// </summary>
        IEnumerable<UserRightsParameters> InitDefaultUsers(Item device, IEnumerable<UserRightsParameters> result);
    }
}
