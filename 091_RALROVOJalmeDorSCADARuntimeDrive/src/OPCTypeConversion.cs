/*
 * Converts a value coming from the OPC wrapper into the CLR type implied by a VARIANT type code.
 * Convert picks a routine from a dictionary that the static constructor fills once, keyed on the
 * source CLR type (Int64, double, bool, string or DateTime). Each routine switches on the
 * requested VarEnum and then casts, parses or reinterprets the value. A source type outside the
 * table, a VarEnum that a routine does not list, and any conversion that throws all hand back the
 * input object unchanged, so callers must check the result's type to know whether conversion
 * happened.
 */
using System;
using System.Globalization;

using System.Runtime.InteropServices;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.OPCDA
{
    /// <summary>
    /// The conversion functions in this class are designed to handle the opc net wrapper's machinations regarding
    ///values that aren't normally the same as the internal value type.  This forces us to use the return value types
    ///to determine how to adapt the value into the proper type.  For example, DateTimes have a VT_DATE
    ///return type the OPC Server will return an Int64 value in seconds from the
    ///Unix Epoch, which is not a usable .NET DateTime.  The OPC.NET wrapper matches up
    ///the return type with the source type, and all too often calls the InternalValueToNative()
    ///method for the type expected by the number as the source type, rather than the DateTime.
    ///Consequently, the only way to get a valid DateTime out is to take the Int64 that we get
    ///and assuming its Epoch Seconds convert it into a DateTime and return that.
    ///
    ///This is the class that handles that sort of stuff
    /// </summary>
    internal static class OPCTypeConversion
    {
        #region Delegates
        /// <summary>
        /// Signature shared by every table entry: the value to convert and the VARIANT type it
        /// should become. The result is boxed, so the caller receives object whatever the target
        /// type is.
        /// </summary>
        private delegate object GetTypedResultDelegate(object x, VarEnum returnType);
        #endregion

        ////convert a value to the desired type.
        ////The items in the conversion table specify functions of the form: Func<object,VarEnum,valuetype>
        ////with the object being the value to be converted to the return type (VarEnum)
        ////in order to do the right thing in various complicated circumstances.
        static OPCTypeConversion()
        {
            // Exactly five source types are registered. Lookups use the exact Type, so typeof(int)
            // or typeof(float) finds no entry even though a routine for a wider type exists.
            m_ConversionTable = new System.Collections.Generic.Dictionary<Type, GetTypedResultDelegate>();
            m_ConversionTable[typeof(Int64)] = GetTypedInt64;
            m_ConversionTable[typeof(double)] = GetTypedDouble;
            m_ConversionTable[typeof(bool)] = GetTypedBool;
            m_ConversionTable[typeof(string)] = GetTypedString;
            m_ConversionTable[typeof(DateTime)] = GetTypedDateTime;
        }

        /// <summary>
        /// t selects the routine but is never checked against x's runtime type. When they differ,
        /// the routine's unboxing cast throws inside its try and x comes back unchanged. For
        /// example, Convert(typeof(long), 5, VT_R8) with x a boxed int returns the int 5, not 5.0.
        /// </summary>
        internal static object Convert(Type t, object x, VarEnum resultType)
        {
            GetTypedResultDelegate del;
            if (m_ConversionTable.TryGetValue(t, out del))
            {
                return del(x, resultType);
            }
            else
            {

                // Unregistered types pass through as they are, leaving any adaptation to the
                // caller.
                return x;
            }

        }

        /// <summary>
        /// Assigned only in the static constructor and only read afterwards, so every Convert call
        /// sees the fully built table.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Type,GetTypedResultDelegate> m_ConversionTable;

        /// <summary>
        /// Unboxes x as Int64 and then casts it to the requested type. In the default unchecked
        /// context narrowing casts wrap instead of throwing: 300 requested as VT_UI1 becomes 44
        /// (300 mod 256), and -1 as VT_UI4 becomes 4294967295. An x that is not a boxed Int64,
        /// including null, throws on the unboxing cast and is returned unchanged by the catch.
        /// </summary>
        private static object GetTypedInt64(object x, VarEnum returnType)
        {
            object newX;
            try
            {
                switch (returnType)
                {
                    // Any nonzero value maps to true, so 2 and -5 both become true and only 0
                    // becomes false.
                    case VarEnum.VT_BOOL:
                        newX = !((Int64)x == 0);
                        break;

                    case VarEnum.VT_BSTR:
                        newX = ((Int64)x).ToString();
                        break;

                    // Treats the integer as whole seconds after the Unix epoch, so 86400 gives
                    // midnight one day after it; the result has Unspecified kind. A count that
                    // leaves DateTime's range throws ArgumentOutOfRangeException, and the catch
                    // then returns the raw Int64.
                    case VarEnum.VT_DATE:
                        newX = new DateTime(1970, 1, 1).AddSeconds((Int64)x);
                        break;

                    case VarEnum.VT_DECIMAL:
                        newX = (decimal)(Int64)x;
                        break;

                    case VarEnum.VT_I1:
                        newX = (byte)(Int64)x;
                        break;

                    case VarEnum.VT_I2:
                        newX = (Int16)(Int64)x;
                        break;

                    case VarEnum.VT_I4:
                        newX = (Int32)(Int64)x;
                        break;

                    case VarEnum.VT_I8:
                        newX = (Int64)x;
                        break;

                    case VarEnum.VT_INT:
                        newX = (Int32)(Int64)x;
                        break;

                    case VarEnum.VT_R4:
                        newX = (float)(Int64)x;
                        break;

                    case VarEnum.VT_R8:
                        newX = (double)(Int64)x;
                        break;

                    case VarEnum.VT_UI1:
                        newX = (byte)(Int64)x;
                        break;

                    case VarEnum.VT_UI2:
                        newX = (UInt16)(Int64)x;
                        break;

                    case VarEnum.VT_UI4:
                        newX = (UInt32)(Int64)x;
                        break;

                    case VarEnum.VT_UI8:
                        newX = (UInt64)(Int64)x;
                        break;

                    case VarEnum.VT_UINT:
                        newX = (UInt32)(Int64)x;
                        break;

                    // Codes with no case, such as VT_EMPTY or VT_CY, return the Int64 untouched.
                    default:
                        newX = x;
                        break;
                }
            }
            catch
            {
                //just return it unchanged
                return x;
            }
            return newX;
        }

        /// <summary>
        /// Maps true to 1 and false to 0 in whatever numeric width is requested, so true as VT_R8
        /// is 1.0 and false as VT_UI8 is 0. There is no VT_DATE case, so that request falls to
        /// default and returns the bool itself.
        /// </summary>
        private static object GetTypedBool(object x, VarEnum returnType)
        {
            object newX;
            try
            {
                switch (returnType)
                {
                    case VarEnum.VT_BOOL:
                        newX = (bool)x;
                        break;

                    case VarEnum.VT_BSTR:
                        // bool.ToString yields "True" or "False", and bool.Parse in GetTypedString
                        // accepts both.
                        newX = ((bool)x).ToString();
                        break;

                    case VarEnum.VT_DECIMAL:
                        newX = (decimal)((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_I1:
                        newX = (byte)((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_I2:
                        newX = (Int16)((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_I4:
                        // The ternary is already int, so VT_I4 and VT_INT box an Int32 without an
                        // explicit cast.
                        newX = ((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_I8:
                        newX = (Int64)((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_INT:
                        newX = ((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_R4:
                        newX = (float)((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_R8:
                        newX = (double)((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_UI1:
                        newX = (byte)((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_UI2:
                        newX = (UInt16)((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_UI4:
                        newX = (UInt32)((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_UI8:
                        newX = (UInt64)((bool)x ? 1 : 0);
                        break;

                    case VarEnum.VT_UINT:
                        newX = (UInt32)((bool)x ? 1 : 0);
                        break;

                    default:
                        newX = x;
                        break;
                }
            }
            catch
            {
                //just return it unchanged
                return x;
            }
            return newX;
        }

        /// <summary>
        /// Unboxes x as double; a boxed float or int throws at that step and is returned as it is.
        /// Casts to integer types truncate toward zero, so 3.7 as VT_I4 gives 3 and -3.7 gives -3.
        /// Under unchecked rules, a value outside the target's range produces an unspecified result
        /// instead of an exception.
        /// </summary>
        private static object GetTypedDouble(object x, VarEnum returnType)
        {
            object newX;
            try
            {
                switch (returnType)
                {
                    case VarEnum.VT_BOOL:
                        // Only 0.0 and -0.0 map to false. NaN compares unequal to zero and so maps
                        // to true, and so does a tiny value such as 1e-300.
                        newX = !((double)x == 0.0d);
                        break;

                    case VarEnum.VT_BSTR:
                        // Formatted with the current culture, so under a culture that uses a comma
                        // separator 1.5 comes out as "1,5".
                        newX = ((double)x).ToString();
                        break;

                    case VarEnum.VT_DATE:
                        newX = new DateTime((Int64)(double)x);
                        break;

                    case VarEnum.VT_DECIMAL:
                        // Converting a double to decimal throws OverflowException for NaN,
                        // infinities or magnitudes beyond decimal's range, and the catch then
                        // returns the original double.
                        newX = (decimal)(double)(double)x;
                        break;

                    case VarEnum.VT_I1:
                        newX = (byte)(double)x;
                        break;

                    case VarEnum.VT_I2:
                        newX = (Int16)(double)x;
                        break;

                    case VarEnum.VT_I4:
                        newX = (Int32)(double)x;
                        break;

                    case VarEnum.VT_I8:
                        newX = (Int64)(double)x;
                        break;

                    case VarEnum.VT_INT:
                        newX = (Int32)(double)x;
                        break;

                    case VarEnum.VT_R4:
                        newX = (float)(double)x;
                        break;

                    case VarEnum.VT_R8:
                        newX = (double)x;
                        break;

                    case VarEnum.VT_UI1:
                        newX = (byte)(double)x;
                        break;

                    case VarEnum.VT_UI2:
                        newX = (UInt16)(double)x;
                        break;

                    case VarEnum.VT_UI4:
                        newX = (UInt32)(double)x;
                        break;

                    case VarEnum.VT_UI8:
                        newX = (UInt64)(double)x;
                        break;

                    case VarEnum.VT_UINT:
                        newX = (UInt32)(double)x;
                        break;

                    default:
                        newX = x;
                        break;
                }
            }
            catch
            {
                //just return it unchanged
                return x;
            }

            return newX;
        }

        /// <summary>
        /// Parses the string into the requested type using the invariant culture, so "1.5" parses
        /// as VT_R8 while "1,5" does not. A null string, unparsable text, or a value out of range
        /// (for example "256" as VT_UI1) throws, and the original string comes back, so a string
        /// result for a non-string request means parsing failed. There is no VT_DATE case, so date
        /// text is returned as the string.
        /// </summary>
        private static object GetTypedString(object x, VarEnum returnType)
        {
            object newX;
            try
            {
                switch (returnType)
                {
                    case VarEnum.VT_BOOL:
                        // bool.Parse ignores case and surrounding whitespace but accepts only true
                        // and false, so "1" or "yes" fails and the string is returned.
                        newX = bool.Parse((string)x);
                        break;

                    case VarEnum.VT_BSTR:
                        // A null string is passed through here as null, because casting null to
                        // string does not throw.
                        newX = (string)x;
                        break;

                    case VarEnum.VT_DECIMAL:
                        newX = decimal.Parse((string)x, CultureInfo.InvariantCulture);
                        break;

                    case VarEnum.VT_I1:
                        newX = (byte.Parse((string)x, CultureInfo.InvariantCulture));
                        break;

                    case VarEnum.VT_I2:
                        newX = (Int16.Parse((string)x, CultureInfo.InvariantCulture));
                        break;

                    case VarEnum.VT_I4:
                        // The integer parses use the default integer number style, so "12.0" or
                        // "1,000" fail and the string is returned.
                        newX = (Int32.Parse((string)x, CultureInfo.InvariantCulture));
                        break;

                    case VarEnum.VT_I8:
                        newX = (Int64.Parse((string)x, CultureInfo.InvariantCulture));
                        break;

                    case VarEnum.VT_INT:
                        newX = Int32.Parse((string)x, CultureInfo.InvariantCulture);
                        break;

                    case VarEnum.VT_R4:
                        newX = (float.Parse((string)x, CultureInfo.InvariantCulture));
                        break;

                    case VarEnum.VT_R8:
                        newX = (double.Parse((string)x, CultureInfo.InvariantCulture));
                        break;

                    case VarEnum.VT_UI1:
                        newX = byte.Parse((string)x, CultureInfo.InvariantCulture);
                        break;

                    case VarEnum.VT_UI2:
                        newX = (UInt16.Parse((string)x, CultureInfo.InvariantCulture));
                        break;

                    case VarEnum.VT_UI4:
                        newX = (UInt32.Parse((string)x, CultureInfo.InvariantCulture));
                        break;

                    case VarEnum.VT_UI8:
                        newX = (UInt64.Parse((string)x, CultureInfo.InvariantCulture));
                        break;

                    case VarEnum.VT_UINT:
                        newX = UInt32.Parse((string)x, CultureInfo.InvariantCulture);
                        break;

                    default:
                        newX = x;
                        break;
                }
            }
            catch
            {
                //just return it unchanged
                return x;
            }

            return newX;
        }

        /// <summary>
        /// Unboxes x as DateTime, and for numeric targets reads its Ticks, the count of
        /// 100-nanosecond intervals since DateTime.MinValue. Narrowing integer casts keep only the
        /// low-order bits of that count, so VT_UI1 yields Ticks mod 256. VT_R8 rounds any tick
        /// count above 2^59 (about 5.8e17) to a multiple of 128, and VT_R4 loses far more
        /// precision.
        /// </summary>
        private static object GetTypedDateTime(object x, VarEnum returnType)
        {
            object newX;
            try
            {
                switch (returnType)
                {
                    case VarEnum.VT_BSTR:
                        DateTime dtb = (DateTime)x;
                        // Uses the current culture's default date and time pattern, so the text
                        // differs between machines with different culture settings.
                        newX = (dtb).ToString();
                        break;

                    case VarEnum.VT_DATE:
                        newX = (DateTime)(x);
                        break;

                    case VarEnum.VT_DECIMAL:
                        DateTime dt1 = (DateTime)x;
                        newX = (decimal)dt1.Ticks;
                        break;

                    case VarEnum.VT_I1:
                        DateTime dt2 = (DateTime)x;
                        newX = (byte)(dt2.Ticks);
                        break;

                    case VarEnum.VT_I2:
                        DateTime dt3 = (DateTime)x;
                        newX = (Int16)(dt3.Ticks);
                        break;

                    case VarEnum.VT_I4:
                        DateTime dt4 = (DateTime)x;
                        newX = (Int32)(dt4.Ticks);
                        break;

                    case VarEnum.VT_I8:
                        DateTime dt5 = (DateTime)x;
                        newX = dt5.Ticks;
                        break;

                    case VarEnum.VT_INT:
                        DateTime dt6 = (DateTime)x;
                        newX = (Int32)(dt6.Ticks);
                        break;

                    case VarEnum.VT_R4:
                        DateTime dt7 = (DateTime)x;
                        newX = (float)(dt7.Ticks);
                        break;

                    case VarEnum.VT_R8:
                        DateTime dt8 = (DateTime)x;
                        newX = (double)(dt8.Ticks);
                        break;

                    case VarEnum.VT_UI1:
                        DateTime dt9 = (DateTime)x;
                        newX = (byte)(dt9.Ticks);
                        break;

                    case VarEnum.VT_UI2:
                        DateTime dt10 = (DateTime)x;
                        newX = (UInt16)(dt10.Ticks);
                        break;

                    case VarEnum.VT_UI4:
                        DateTime dt11 = (DateTime)x;
                        newX = (UInt32)(dt11.Ticks);
                        break;

                    case VarEnum.VT_UI8:
                        DateTime dt12 = (DateTime)x;
                        newX = (UInt64)(dt12.Ticks);
                        break;

                    case VarEnum.VT_UINT:
                        DateTime dt13 = (DateTime)x;
                        newX = (UInt32)(dt13.Ticks);
                        break;

                    // VT_BOOL has no case here and lands in default, so a DateTime requested as
                    // bool comes back as the DateTime.
                    default:
                        newX = x;
                        break;
                }
            }
            catch
            {
                //just return it unchanged
                return x;
            }
            return newX;
        }

        private static object GetTypedTPG(object x, VarEnum returnType)
        {
            return x;
        }
    }
}
