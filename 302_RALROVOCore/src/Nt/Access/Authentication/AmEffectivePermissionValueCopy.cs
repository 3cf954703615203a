/*
 * Declares two enums, member kinds and allow/deny values; both start at 1, with no zero member.
 */
namespace RALROVO.Core.Nt.Access.Authentication;

public enum AmExtendedMemberTypeCopy
{
    User = 1,
    Group = 2,
    ImplicitGroup = 3,
}

public enum AmEffectivePermissionValueCopy
{
    Allow = 1,
    Deny = 2,
}
