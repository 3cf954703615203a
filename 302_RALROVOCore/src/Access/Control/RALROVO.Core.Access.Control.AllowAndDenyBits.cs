/*
 * Pairs an allow bit set with a deny bit set, each held in a 64-bit mask.
 */
namespace RALROVO.Core.Access.Control
{
    public struct AllowAndDenyBits
    {
        public long AllowBits;
        public long DenyBits;
    }
}
