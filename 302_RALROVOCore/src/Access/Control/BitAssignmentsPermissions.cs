using System;
using System.Collections.Generic;
using RALROVO.Core.Collections;

namespace RALROVO.Core.Access.Control;

/// <summary>
/// Class that lets you assign bit masks to permission items.
/// </summary>
internal class BitAssignmentsPermissions
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BitAssignmentsPermissions"/> class.
    /// </summary>
    public BitAssignmentsPermissions()
    {
        // The comparer ignores Allow, so the allowed and denied forms of the same item share one
        // bit.
        m_Masks_ReqOwnLock = new Dictionary<PermissionItem, long>(PermissionItemOmitAllowComparer.Default); // Allows quick access of permission mask.
    }

    private readonly Dictionary<PermissionItem, long> m_Masks_ReqOwnLock;

    /// <summary>
    /// Get the bit mask for a <see cref="PermissionItem"/>.
    /// </summary>
    /// <param name="permissionItem">Permission Item.</param>
    /// <returns>Bitmask.</returns>
    public long GetMaskForPermission(PermissionItem permissionItem)
    {
        lock (m_Masks_ReqOwnLock)
        {
            if (!m_Masks_ReqOwnLock.TryGetValue(permissionItem, out long result))
            {
                // Each new distinct item gets the next bit: the first gets 1, the second 2, the
                // third 4. A long has only 64 bits, so a 65th distinct item cannot get its own bit.
                if (m_Masks_ReqOwnLock.Count >= 64)
                {
                    throw new InvalidOperationException("No more than 64 distinct permission items can be assigned a bit mask.");
                }

                result = 1L << m_Masks_ReqOwnLock.Count;
                m_Masks_ReqOwnLock.Add(permissionItem, result);
            }

            return result;
        }
    }
}

/// <summary>
/// A comparer for <see cref="PermissionItem"/> which omits the <see cref="PermissionItem.Allow"/> flag.
/// </summary>
internal class PermissionItemOmitAllowComparer : IEqualityComparer<PermissionItem>
{
    /// <summary>
    /// Default instance of this <see cref="PermissionItemOmitAllowComparer"/> comparer.
    /// </summary>
    public static readonly PermissionItemOmitAllowComparer Default = new();

    /// <inheritdoc/>
    public bool Equals(PermissionItem x, PermissionItem y)
    {
        // Items of different runtime types are never equal, even if their other values match.
        return x.GetType() == y.GetType() && x.EqualsButOmittingAllowFlag(y);
    }

    /// <inheritdoc/>
    public int GetHashCode(PermissionItem obj)
    {
        return HashUtils.CombineHashCodes(obj.GetType().GetHashCode(), obj.GetHashCodeButOmittingAllowFlag());
    }
}
