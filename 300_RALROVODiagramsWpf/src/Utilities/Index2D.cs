/*
 * Integer index pair used as a value key. Its hash comes from a 1024-entry table of pseudo-random
 * numbers, built once with a fixed seed so the hashes are the same on every run.
 */
using System;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public struct Index2D
    {
        static public readonly int[] RandHashPatt;
        static Index2D()
        {
            RandHashPatt = new int[1 << 10];
            var rnd = new Random(1);
            for (int i = 0; i < (1 << 10); i++)
            {
                RandHashPatt[i] = rnd.Next(Int32.MaxValue);
            }
        }
        public int i, j;
        public static Index2D Empty
        {
            get
            {
                return new Index2D(0, 0);
            }
        }
        public override int GetHashCode()
        {
            // Only the low 10 bits of each coordinate pick a table entry, so i=5 and i=1029 hash
            // alike. The two masks share no bits, so the OR keeps both halves.
            int res1 = (RandHashPatt[i & 0x3ff] & (0x5555555));
            int res2 = (RandHashPatt[j & 0x3ff] & (0x2AAAAAAA));
            int res = (res1 | res2);
            return res;
        }
        public override bool Equals(object obj)
        {
            Index2D t = (Index2D)obj;
            return ((t.i == i) && (t.j == j));
        }
        public Index2D(int I, int J) { i = I; j = J; }
    }
}
