using System.Collections.Generic;

using RALROVO.Db.Server.Infrastructure.Variables;

namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// Provides persistence methods for infrastructure data.
    /// </summary>
    public interface IInfrastructureDataPersistence
    {
        /// <summary>
        /// Gets all users.
        /// </summary>
        /// <returns></returns>
        UserCollection GetAllUsers();

        /// <summary>
        /// Saves all users.
        /// </summary>
        /// <param name="users"></param>
        void SaveAllUsers(IEnumerable<User> users);

        /// <summary>
        /// Gets all permissions.
        /// </summary>
        /// <returns></returns>
        PermissionCollection GetAllPermissions();

        /// <summary>
        /// Saves all permissions.
        /// </summary>
        /// <param name="permissions"></param>
        void SaveAllPermissions(IEnumerable<Permission> permissions);

        /// <summary>
        /// Gets all variables.
        /// </summary>
        /// <returns></returns>
        VariableCollection GetAllVariables();

        /// <summary>
        /// Saves all variables.
        /// </summary>
        /// <param name="variables"></param>
        void SaveAllVariables(IEnumerable<Variable> variables);
    }
}
