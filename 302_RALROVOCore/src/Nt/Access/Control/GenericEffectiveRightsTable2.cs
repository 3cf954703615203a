/*
 * Holds precomputed allow/deny bit masks for each object and answers whether a permission mask is
 * granted, either for one object or for any object. The constructor picks one of two calculation
 * delegates and uses the second only when both the global AppPermissionCalculation switch and
 * useNewRigths are true.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;

namespace RALROVO.Core.Nt.Access.Control;

public class GenericEffectiveRightsTable2
{
    private readonly Dictionary<object, AllowAndDenyBits> m_PrecomputedBitPermissions;

    public GenericEffectiveRightsTable2(
        Func<Dictionary<object, AllowAndDenyBits>> calculateRightOldFunc,
        Func<Dictionary<object, AllowAndDenyBits>> calculateRightWithAppRightsFunc,
        bool useNewRigths)
    {
        // The non-short-circuit & evaluates both operands before choosing a delegate.
        if (AppPermissionCalculation.UseNewApplicationRights & useNewRigths)
        {
            m_PrecomputedBitPermissions = calculateRightWithAppRightsFunc();
        }
        else
        {
            m_PrecomputedBitPermissions = calculateRightOldFunc();
        }
    }

    public GenericEffectiveRightsTable2()
    {
        this.m_PrecomputedBitPermissions = new Dictionary<object, AllowAndDenyBits>();
    }


    /// <summary>
    /// False when the table is null or empty.
    /// </summary>
    public bool HasPermissions => (m_PrecomputedBitPermissions?.Count > 0);

    public ICollection<object> GetObjectList() => m_PrecomputedBitPermissions.Keys;


    public bool AtLeastOnePermissionGranted(long permsMask)
    {
        foreach (var permBits in this.m_PrecomputedBitPermissions.Values)
        {
            // A bit counts as granted only when it is allowed and not denied; for example, Allow
            // 0b0110 and Deny 0b0100 give 0b0010, so mask 0b0100 fails but mask 0b0011 passes.
            long grantedPerms = permBits.AllowBits & (~permBits.DenyBits);
            if ((grantedPerms & permsMask) != 0) return true;
        }

        return false;
    }

    public bool AtLeastOnePermissionGranted(object checkedObject, long permsMask)
    {
        if (m_PrecomputedBitPermissions.TryGetValue(checkedObject, out var permBits))
        {
            long grantedPerms = permBits.AllowBits & (~permBits.DenyBits);
            return (grantedPerms & permsMask) != 0;
        }
        // An object absent from the table grants nothing.
        return false;
    }
}
