using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using System;

namespace RALROVO.Domain2.Shared.Permissions
{
    public static class PermissionHelpers
    {
        public static Boolean IsStringGuid(String value)
        {
            return value.Equals("Guid", StringComparison.InvariantCultureIgnoreCase);
        }
        public static Boolean IsPermissionType_SELF(PermissionTypes type)
        {
            return IsPermissionType_SELF(type.ToString());
        }
        public static Boolean IsPermissionType_SELF(String type)
        {
            return type.EndsWith("_SELF");
        }
        public static Boolean IsPermissionType_WithoutSelfOrNotSelf(PermissionTypes type)
        {
            // AUTH and SCHEMA have no _SELF form either (PermissionTypes); without them here the
            // engine's sign-in check (AUTH, in the user's own domain) asked Enum.Parse for "AUTH_SELF" and failed
            return type == PermissionTypes.PLACEHOLDER_NoRights || type == PermissionTypes.LOGOUT
                || type == PermissionTypes.AUTH || type == PermissionTypes.SCHEMA;
        }
        /// <summary>
        /// Only the text before the first underscore is kept, so a key whose base name itself holds
        /// an underscore would not parse back.
        /// </summary>
        public static PermissionTypes GetPermissionWithoutSELF(PermissionTypes type)
        {
            if (!IsPermissionType_WithoutSelfOrNotSelf(type) && IsPermissionType_SELF(type))
            {
                String x = type.ToString();
                // Enum.Parse throws if the stripped name is not a member of PermissionTypes.
                return (PermissionTypes)Enum.Parse(typeof(PermissionTypes), x.Substring(0, x.IndexOf('_')));
            }
            else return type;
        }
        /// <summary>
        /// Appends "_SELF" to a non-self type; throws if no such member exists.
        /// PLACEHOLDER_NoRights, LOGOUT, AUTH and SCHEMA (no _SELF form) come back unchanged.
        /// </summary>
        public static PermissionTypes GetPermissionWithSELF(PermissionTypes type)
        {
            if (!IsPermissionType_WithoutSelfOrNotSelf(type) && !IsPermissionType_SELF(type))
            {
                String x = type.ToString();
                return (PermissionTypes)Enum.Parse(typeof(PermissionTypes), x + "_SELF");
            }
            else return type;
        }
    }
}
