/*
 * Wraps a dictionary as a present NullableStruct, turning a null or empty dictionary into a
 * present null.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Service.Shared.Rest.V3
{
    public static class NullableStructExtensions
    {
        // NullableStruct

        public static NullableStruct<Dictionary<K, T>> AsNullableStructWithValue<K, T> (this Dictionary<K, T> source)
        {
            var hasValue = source != null ? source.Any() : false;
            // HasValue is always true here, so an empty dictionary gives Value null and
            // HasNotNullValue false.
            return new NullableStruct<Dictionary<K, T>>(true, hasValue ? source : null);
        }

    }
}
