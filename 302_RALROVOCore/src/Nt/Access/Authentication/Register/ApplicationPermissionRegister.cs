/*
 * Assigns each distinct deny-state permission item a process-wide sequential bit index. Access is
 * guarded by a lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;

namespace RALROVO.Core.Nt.Access.Authentication.Register;

public static class ApplicationPermissionRegister
{
    private static readonly Dictionary<PermissionItem, int> m_PermissionBitIndex_ReqOwnLock = new Dictionary<PermissionItem, int>();

    public static int RegisterPermission(PermissionItem permission)
    {
        if (permission == null) throw new ArgumentNullException(nameof(permission));

        // Only deny items (Allow false) get indexes; SharedPermissionObjects stores the same index
        // with the allow copy.
        if (permission.Allow) throw new ArgumentException("allow permission unacceptable");

        
        lock (m_PermissionBitIndex_ReqOwnLock)
        {
            if (!m_PermissionBitIndex_ReqOwnLock.TryGetValue(permission, out int index))
            {
                // The index equals the count before adding, so indexes run 0, 1, 2, and so on; a
                // key already present returns its existing index.
                index = m_PermissionBitIndex_ReqOwnLock.Count;
                m_PermissionBitIndex_ReqOwnLock.Add(permission, index);
            }

            return index;
        }
    }


}
