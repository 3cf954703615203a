/*
 * Describes an application permission entry that exposes the raw permission data alongside parsed
 * conditions and own permissions. It also defines a result type for condition evaluation and a
 * struct for one named allow/deny permission, whose helper checks whether any permission name
 * appears in a supported list.
 */
using System.Collections.Generic;
namespace RALROVO.Core.Nt.Access.Authentication.Extended;

public interface IExtendedAppPermissions
{
    string Application { get; }
    AmExtendedMemberTypeCopy OwnerType { get; }
    AmAppPermissionsCopy Permissions { get; }

    AppCondition[] Conditions2 { get; }
    OwnAppPermission[] OwnPerms2 { get; }
}

public class ConditionsResult
{
    public readonly bool AllObjects;
    public readonly int AppPriority;
    public readonly Dictionary<object, int> ObjectPriority;

    public ConditionsResult(bool allObjects, int appPriority, Dictionary<object, int> objectPriority)
    {
        this.AllObjects = allObjects;
        this.AppPriority = appPriority;
        this.ObjectPriority = objectPriority;
    }
}



public readonly struct OwnAppPermission
{
    public readonly string ExternalPermissionName;
    public readonly bool Allow;

    public OwnAppPermission(string externalPermissionName, AmEffectivePermissionValueCopy assign)
    {
        this.ExternalPermissionName = externalPermissionName;
        // Any value other than Allow, including Deny or an undefined value, yields false.
        this.Allow = (assign == AmEffectivePermissionValueCopy.Allow);
    }

    public static bool ContainsSupportedPermission(OwnAppPermission[] externalPermissions, IList<string> supportedRightNames)
    {
        // Null or empty input returns false before supportedRightNames is read; a null
        // supportedRightNames with a non-empty array throws.
        if (externalPermissions == null || externalPermissions.Length == 0) return false;

        // Linear scan that returns at the first name found in the supported list.
        for (int i = 0; i < externalPermissions.Length; i++)
        {
            if (supportedRightNames.Contains(externalPermissions[i].ExternalPermissionName)) return true;
        }

        return false;
    }
}
