/*
 * Folds any number of hash codes into one int by feeding them alternately into two accumulators
 * and combining those at the end.
 */
namespace RALROVO.Core.Collections
{
    #region .net

    using System;

    #endregion

    public static class HashUtils
    {
        public static int CombineHashCodes(params Int32[] hashCodes)
        {
            int hash1 = unchecked(352654597 /*some arbitrary, yet static value*/);
            int hash2 = hash1;

            int count = 0;
            foreach (int i in hashCodes)
            {
                // Even positions feed hash1 and odd positions hash2, so swapping two neighbouring
                // codes changes the result. An empty array returns the combination of the two
                // seeds.
                if ((count & 1) == 0)
                {
                    hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ i;
                }
                else
                {
                    hash2 = ((hash2 << 5) + hash2 + (hash2 >> 27)) ^ i;
                }
                ++count;
            }

            unchecked
            {
                // unchecked lets the multiplication wrap instead of throwing.
                return hash1 + (hash2 * 1566083941);
            }
        }
    }
}
