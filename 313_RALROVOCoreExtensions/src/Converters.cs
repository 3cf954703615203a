/*
 * Non-throwing conversions built on TypeDescriptor type converters. Each method sets the out value
 * to the supplied default first. It returns true only after a conversion succeeds. Any exception
 * is caught and reported as false, so the out value then keeps the default.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;

namespace RALROVO.Core.Extensions
{
    public static class Converters
    {
        /// <summary>
        /// Uses the converter for TTo and converts only when IsValid accepts the source value;
        /// otherwise it returns false.
        /// </summary>
        public static bool Convert<TFrom, TTo>(this TFrom from, out TTo to, TTo defaultValue = default(TTo))
        {
            to = defaultValue;
            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(TTo));
                if ( converter != null && converter.IsValid(from) )
                {
                    to = (TTo)converter.ConvertFrom(from);
                    return true;
                }
                
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Parses a string with TTo's converter. isInvariant selects invariant-culture parsing
        /// instead of the current culture.
        /// </summary>
        public static bool ConvertFromString<TTo>(this string from, out TTo to, TTo defaultValue = default(TTo), bool isInvariant = true)
        {
            to = defaultValue;
            try
            {
                var converter = TypeDescriptor.GetConverter(typeof (TTo));
                if ( converter != null && converter.IsValid( from ) )
                {
                    to = isInvariant ? (TTo) converter.ConvertFromInvariantString( @from ) : (TTo) converter.ConvertFromString( @from );
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Formats through TFrom's converter. Unlike the other two methods, it does not test
        /// validity first, so any non-null converter that does not throw gives true.
        /// </summary>
        public static bool ConvertToString<TFrom>(this TFrom from, out string to, string defaultValue = null,
                                                  bool isInvariant = true)
        {
            to = defaultValue;
            try
            {
                var converter = TypeDescriptor.GetConverter(typeof (TFrom));
                if ( converter != null )
                {
                    to = isInvariant
                             ? converter.ConvertToInvariantString( from )
                             : converter.ConvertToString( from );
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
