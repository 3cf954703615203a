/*
 * Checks whether the current Windows identity is in the built-in Administrators role. If it is
 * not, the method returns false, or throws UnauthorizedAccessException when asked to.
 */
using System;
using System.Security.Principal;

namespace RALROVO.Core.Access
{
    public static class WindowsIdentityHelpers
    {
        public static bool CheckAdminRights(bool throwUnauthorizedAccess)
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal wp = new WindowsPrincipal(identity);
            if(wp.IsInRole(WindowsBuiltInRole.Administrator)) {
                return true;
            }
            if(throwUnauthorizedAccess) {
                throw new UnauthorizedAccessException("This operation requires admin rights.");
            }
            else {
                return false;
            }
        }
    }
}
