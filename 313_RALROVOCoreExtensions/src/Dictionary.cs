/*
 * Dictionary lookups that either insert a value when the key is missing or fall back to a default
 * without changing the dictionary.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Extensions
{
	public static class Dictionary
	{
        /// <summary>
        /// On a miss, stores a new TValue() under key and returns that same instance, so later
        /// calls get it back.
        /// </summary>
        public static TValue GetCreate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
		{
		    TValue result;
		    if (!dictionary.TryGetValue(key, out result))
		    {
		        result = new TValue();
		        dictionary[key] = result;
		    }

		    return result;
		}

	    /// <summary>
	    /// The factory runs only when the key is missing.
	    /// </summary>
	    public static TValue GetCreate<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, Func<TValue> createNewValue)
	    {
	        TValue value;
	        if (!dict.TryGetValue(key, out value))
	        {
	            value = createNewValue();
	            dict[key] = value;
	        }
	        return value;
	    }

		/// <summary>
		/// Returns the stored value or defaultValue; the dictionary is never modified.
		/// </summary>
		public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default(TValue))
		{
			TValue result;
            result = default(TValue);
			if( !dict.TryGetValue( key, out result ) ) {
				return defaultValue;
			}

			return result;
		}
    }
}
