/*
 * Pairs a bit index with a permission item; Allow reads the item's flag, so a null Permission
 * throws.
 */
using RALROVO.Core.Access.Control;

namespace RALROVO.Core.Nt.Access.Authentication.Register;

public readonly struct BitAndPermission
{
    public readonly int BitIndex;
    public readonly PermissionItem Permission;

    public BitAndPermission(int bitIndex, PermissionItem permission)
    {
        this.BitIndex = bitIndex;
        this.Permission = permission;
    }

    public bool Allow => Permission.Allow;
}
