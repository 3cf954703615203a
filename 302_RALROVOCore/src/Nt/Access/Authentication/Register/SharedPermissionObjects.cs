/*
 * Caches, for each enum permission value, a deny item registered for a global bit index and an
 * allow copy built by the factory. Callers register deny items first with RegisterObjectPair.
 * TryGetSharedPermission then hands out the shared item for either state with the same bit, and
 * GetPermissionsMask ORs the bits of registered types into one mask.
 */
using RALROVO.Core.Access.Control;

namespace RALROVO.Core.Nt.Access.Authentication.Register;

internal class SharedPermissionObjects<TPerm, TPermItem>
    where TPerm : Enum
    where TPermItem : PermissionItem
{
    private readonly Func<TPerm, bool, TPermItem> m_PermCreator;
    private readonly Dictionary<TPerm, PermissionPair> m_SharedObjects;

    internal SharedPermissionObjects(Func<TPerm, bool, TPermItem> permCreator)
    {
        this.m_PermCreator = permCreator;
        this.m_SharedObjects = new Dictionary<TPerm, PermissionPair>();
    }

    internal TPermItem CreatePerm(TPerm perm, bool allow)
    {
        return m_PermCreator.Invoke(perm, allow);
    }

    internal void RegisterObjectPair(TPerm permType, TPermItem permObject)
    {
        // A null item is ignored without error.
        if (permObject != null)
        {
            // The enum value, unboxed to int, must equal the item's EnumValue; the unboxing throws
            // InvalidCastException if TPerm's underlying type is not int.
            if ((int)(object)permType != permObject.EnumValue)
                throw new ArgumentException("Wrong mapping of enum to object");
            if (permObject.Allow) throw new ArgumentException("Permission must be disabled", nameof(permObject));

            // A type already registered keeps its first pair, so a later item for it is dropped
            // and gets no bit.
            if (!m_SharedObjects.ContainsKey(permType))
            {
                int bitIndex = ApplicationPermissionRegister.RegisterPermission(permObject);

                // The allow copy is built once here, so every later lookup for this type returns
                // the same two instances.
                var permAllowCopy = m_PermCreator.Invoke(permType, true);
                m_SharedObjects[permType] = new PermissionPair(bitIndex, permObject, permAllowCopy);
            }
        }
    }


    internal bool TryGetSharedPermission(TPerm permType, bool allow, out BitAndPermission bitPermission)
    {
        if (m_SharedObjects.TryGetValue(permType, out var objectItem))
        {
            if (allow)
            {
                bitPermission = new BitAndPermission(objectItem.BitIndex, objectItem.Permission_ON);
                return true;
            }
            else
            {
                bitPermission = new BitAndPermission(objectItem.BitIndex, objectItem.Permission_OFF);
                return true;
            }
        }

        // On a miss, the out value holds index 0 and a null permission, so reading its Allow would
        // throw.
        bitPermission = new BitAndPermission(0, null);
        return false;
    }

    internal long GetPermissionsMask(IEnumerable<TPerm> permTypes)
    {
        long ret = 0;
        foreach (var permType in permTypes)
        {
            if (m_SharedObjects.TryGetValue(permType, out var objectItem))
            {
                // Indexes must stay below 64 to be distinct, because C# uses only the low six bits
                // of a long shift count; types at indexes 0 and 3 give 0b1001 = 9, and
                // unregistered types add nothing.
                ret |= (((long)1) << objectItem.BitIndex);
            }
        }

        return ret;
    }

    private readonly struct PermissionPair
    {
        internal readonly int BitIndex;
        internal readonly TPermItem Permission_OFF;
        internal readonly TPermItem Permission_ON;

        public PermissionPair(int bitIndex, TPermItem permOff, TPermItem permOn)
        {
            BitIndex = bitIndex;
            Permission_OFF = permOff;
            Permission_ON = permOn;
        }
    }
}
