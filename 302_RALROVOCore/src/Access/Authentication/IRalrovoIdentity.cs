using System.Security.Principal;

namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// Represents identity of logged user.
    /// </summary>
    public interface IRalrovoIdentity
    {
        /// <summary>
        /// Name of logged user.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Security domain of the username. Can be null for local, old, system.
        /// </summary>
        string Domain { get; }

        /// <summary>
        /// Name of the logged user. Can be null.
        /// </summary>
        string Fullname { get; }

        /// <summary>
        /// Name of the method used to authenticate the principal.
        /// </summary>
        string AuthenticationType { get; }

        /// <summary>
        /// This property always reflects an account that has been authenticated.
        /// </summary>
        /// <remarks>
        /// The IsAuthenticated property is always true for an authenticated user account.
        /// </remarks>
        bool IsAuthenticated { get; }
    }
}
