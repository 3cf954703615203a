using System;
using System.Security.Principal;

namespace RALROVO.Core.Access
{
    /// <summary>
    /// Windows identity checks for the current process.
    /// </summary>
    public static class WindowsIdentityHelpers
    {
        /// <summary>
        /// Metoda zabezpecuje zda je aktualni identity v admin grupe.
        /// </summary>
        /// <param name="throwUnauthorizedAccess">Priznak, ze pokud neni aktualni identity tak vyhodi ohanbu.</param>
        public static bool CheckAdminRights(bool throwUnauthorizedAccess)
        {
            // This checks the current token. On Windows with UAC and no elevation, the
            // administrators group is filtered out, so this returns false.
            WindowsPrincipal currPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (currPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                return true;
            else if (throwUnauthorizedAccess)
                throw new UnauthorizedAccessException("This operation requires admin rights.");
            else
                return false;
        }
    }
}
