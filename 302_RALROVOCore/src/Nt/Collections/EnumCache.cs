/*
 * Builds an enum's values into one array once per enum type, through a generic static class, so
 * the reflection call runs only on first use. Both getters and the resolver return that same
 * shared array.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Nt.Collections
{
    public static class EnumCache
    {
        public static IEnumerable<TEnum> GetValues<TEnum>()
        {
            return EnumCache.ValuesCache<TEnum>.Values;
        }

        public static ReadOnlySpan<TEnum> GetValuesSpan<TEnum>()
        {
            return EnumCache.ValuesCache<TEnum>.Values;
        }

        public static Func<TTarget, IEnumerable<TEnum>> GetConstantResolver<TTarget, TEnum>()
        {
            return EnumCache.ValuesCache<TEnum>.ResolverCache<TTarget>.ConstantResolver;
        }

        private static class ValuesCache<TEnum>
        {
            public static readonly TEnum[] Values;

            static ValuesCache()
            {
                // If TEnum is not an enum, this call throws, and every later access throws
                // TypeInitializationException.
                EnumCache.ValuesCache<TEnum>.Values = (TEnum[])System.Enum.GetValues(typeof(TEnum));
            }

            internal static class ResolverCache<TTarget>
            {
                public static readonly Func<TTarget, TEnum[]> ConstantResolver;

                static ResolverCache()
                {
                    EnumCache.ValuesCache<TEnum>.ResolverCache<TTarget>.ConstantResolver = ((TTarget _) => EnumCache.ValuesCache<TEnum>.Values);
                }
            }
        }
    }
}
