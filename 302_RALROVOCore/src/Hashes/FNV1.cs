/*
 * Computes FNV-1 hashes over a byte range, or over the encoded bytes of a string, in 32- and
 * 64-bit widths. Each step multiplies by the prime and then XORs in the byte, which is the FNV-1
 * order. Swapping the two steps would give FNV-1a and different results.
 */
namespace RALROVO.Core.Hashes
{
    #region .net

    using System;
    using System.Text;

    #endregion

    /// <summary>
    ///    Implementation of the Fowler-Noll-Vo hash algorithm (FNV-1)
    /// </summary>
    public static class FNV1
    {
        public static UInt64 Calc64Bit(Byte[] data, Int32 offset, Int32 count)
        {
            // The standard FNV-1 64-bit offset basis and prime.
            const UInt64 offsetBasis = 14695981039346656037ul;
            const UInt64 fnvPrime = 1099511628211ul;
            UInt64 hash = offsetBasis;

            // count becomes the exclusive end index. An empty range returns the offset basis
            // unchanged.
            count += offset;
            while (offset < count)
            {
                // Unsigned multiplication wraps around at the type width, which is what the
                // algorithm relies on.
                hash *= fnvPrime;
                hash ^= data[offset];

                offset++;
            }

            return hash;
        }

        /// <returns>
        ///    Hash code of array element
        /// </returns>
        public static UInt32 Calc32Bit(Byte[] data, Int32 offset, Int32 count)
        {
            // The standard FNV-1 32-bit offset basis and prime.
            const UInt32 offsetBasis = 2166136261u;
            const UInt32 fnvPrime = 16777619u;
            UInt32 hash = offsetBasis;

            count += offset;
            while (offset < count)
            {
                hash *= fnvPrime;
                hash ^= data[offset];

                offset++;
            }

            return hash;
        }

        public static UInt64 String64Bit(String value, Encoding encoding = null)
        {
            if (encoding == null)
            {
                // ASCII replaces non-ASCII characters with '?', so different strings can hash
                // alike unless an encoding such as UTF-8 is passed.
                encoding = Encoding.ASCII;
            }

            var data = encoding.GetBytes(value);
            return FNV1.Calc64Bit(data, 0, data.Length);
        }

        public static UInt32 String32Bit(String value, Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = Encoding.ASCII;
            }

            var data = encoding.GetBytes(value);
            return FNV1.Calc32Bit(data, 0, data.Length);
        }
    }
}
