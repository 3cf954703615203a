/*
 * Hashes a string to a 32-bit value by XOR-ing each UTF-16 char into the hash, then multiplying by
 * a fixed prime.
 */
namespace RALROVO.Service.Shared
{
    internal sealed class Crc32
    {
        internal static uint ComputeStringHash(string s)
        {
            uint hash = 0;
            // A null string yields 0, with no seeding.
            if (s != null)
            {
                hash = 2166136261;

                for (var i = 0; i < s.Length; i++)
                {
                    // The product wraps modulo 2^32 in an unchecked context. Changing the seed or
                    // multiplier changes every stored hash.
                    hash = (((uint)s[i]) ^ hash) * 16777619;
                }
            }
            return hash;
        }
    }
}
