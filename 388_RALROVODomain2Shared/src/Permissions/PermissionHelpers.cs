using System;
using System.Linq;

namespace RALROVO.Domain2.Shared.Permissions
{
    /// <summary>
    /// Helpers for the _SELF variants of permission types, which differ from the base name only by
    /// a trailing "_SELF".
    /// </summary>
    public static class PermissionHelpers
    {
        /// <summary>
        /// Case-insensitive match against the literal "Guid"; throws NullReferenceException when
        /// value is null.
        /// </summary>
        public static bool IsStringGuid(string value)
        {
            return value.Equals("Guid", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Easy.
        /// Does the permission name end with our magic.
        /// </summary>
        public static bool IsPermissionType_SELF(PermissionDataKeys.PermissionTypes type)
        {
            return IsPermissionType_SELF(type.ToString());
        }

        /// <summary>
        /// Easy (again).
        /// Does the permission name end with our magic.
        /// </summary>
        public static bool IsPermissionType_SELF(string type)
        {
            // The suffix check is case-sensitive and ordinal in effect for this ASCII text; a null
            // type throws.
            return type.EndsWith("_SELF");
        }

        /// <summary>
        /// Removes "_SELF" from User_Can????_SELF
        /// </summary>
        public static PermissionDataKeys.PermissionTypes GetPermissionWithoutSELF(PermissionDataKeys.PermissionTypes type)
        {
            // Cuts at the last underscore, so "X_SELF" gives "X". Enum.Parse throws if the enum
            // has no such base member.
            if (IsPermissionType_SELF(type))
            {
                var fixType = type.ToString();
                return (PermissionDataKeys.PermissionTypes)Enum.Parse(typeof(PermissionDataKeys.PermissionTypes), fixType.Substring(0, fixType.LastIndexOf('_')));
            }

            return type;
        }

        /// <summary>
        /// Adds "_SELF" to User_Can????
        /// </summary>
        public static PermissionDataKeys.PermissionTypes GetPermissionWithSELF(PermissionDataKeys.PermissionTypes type)
        {
            // Appends "_SELF" and parses it; throws ArgumentException when the enum has no _SELF
            // counterpart for type.
            if (IsPermissionType_SELF(type) == false)
            {
                var fixType = type.ToString();
                return (PermissionDataKeys.PermissionTypes)Enum.Parse(typeof(PermissionDataKeys.PermissionTypes), fixType + "_SELF");
            }

            return type;
        }
    }
}
