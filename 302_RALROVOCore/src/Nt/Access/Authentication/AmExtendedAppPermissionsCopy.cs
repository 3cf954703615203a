/*
 * Holds one permission entry for an owner (user, group or implicit group) within an application,
 * with an order, string conditions and per-name allow/deny values. The comparer sorts such entries
 * by owner type alone.
 */
using System;
using System.Collections.Generic;
namespace RALROVO.Core.Nt.Access.Authentication;

public class AmAppPermissionsCopy
{
    public virtual AmExtendedMemberTypeCopy OwnerType
    {
        get;
        set;
    }

    public virtual Guid OwnerGuid
    {
        get;
        set;
    }

    public virtual Guid OwnerDomainGuid
    {
        get;
        set;
    }

    public virtual string Application
    {
        get;
        set;
    }

    public virtual int Order
    {
        get;
        set;
    }

    public virtual Dictionary<string, string> Conditions
    {
        get;
        set;
    }

    public virtual Dictionary<string, AmEffectivePermissionValueCopy> OwnPerms
    {
        get;
        set;
    }
}

public class AppPermissionOwnerTypeComparer : IComparer<AmAppPermissionsCopy>
{
    public int Compare(AmAppPermissionsCopy x, AmAppPermissionsCopy y)
    {
        // Compares the enum values, so User (1) sorts before Group (2), which sorts before
        // ImplicitGroup (3); a null x or y throws NullReferenceException.
        return x.OwnerType.CompareTo(y.OwnerType);
    }

    public static readonly AppPermissionOwnerTypeComparer Default = new AppPermissionOwnerTypeComparer();
}
