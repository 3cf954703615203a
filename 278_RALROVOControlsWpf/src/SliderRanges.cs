/*
 * Builds ISliderRange objects for the primitive numeric types by choosing a typed overload from
 * the generic type argument and returning the non-generic interface. The generic entry point tests
 * TType against each supported primitive. Dispatch then reinterprets the three arguments as that
 * same type and calls the matching CreateSliderRange overload. The 8- to 32-bit integers and both
 * floating types get a DirectSliderRange with an identity mapping toward the slider. The 64-bit
 * integers get an IndexedSliderRange whose offset is the number of steps above the minimum, and
 * signed values first move into an order-preserving unsigned form so that distances between them
 * cannot overflow.
 */
using System;
using System.Runtime.CompilerServices;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Creates slider ranges for supported unmanaged domain values. Throws
    /// <see cref="NotSupportedException"/> when range values have an unsupported type.
    /// </summary>
    public static class SliderRanges
    {
        /// <summary>
        /// Largest number of steps that can still be represented exactly by a <see cref="double"/>.
        /// </summary>
        public const double MaxSupportedSteps = 9.007199254740992E+15; // 2^53

        /// <summary>
        /// Only the sign bit is set; XOR with it turns the signed ordering of a long into the
        /// unsigned ordering of a ulong (see ToOrderedUint64).
        /// </summary>
        public const ulong k_LongSignBitMask = 0x8000_0000_0000_0000;
        /// <summary>
        /// Creates a slider range for a constrained unmanaged domain type.
        /// </summary>
        public static ISliderRange CreateSliderRange<TType>(TType min, TType max, TType step)
            where TType : unmanaged
        {
            // At most one branch can match. Any other unmanaged type, including enums, char, bool
            // and decimal, falls through to the NotSupportedException at the end.
            if (typeof(TType) == typeof(sbyte))
            {
                // The method group CreateSliderRange binds to the overload whose parameter type is
                // this branch's TActual, here the sbyte one.
                return Dispatch<TType, sbyte>(ref min, ref max, ref step, CreateSliderRange);
            }
            if (typeof(TType) == typeof(byte))
            {
                return Dispatch<TType, byte>(ref min, ref max, ref step, CreateSliderRange);
            }
            if (typeof(TType) == typeof(short))
            {
                return Dispatch<TType, short>(ref min, ref max, ref step, CreateSliderRange);
            }
            if (typeof(TType) == typeof(ushort))
            {
                return Dispatch<TType, ushort>(ref min, ref max, ref step, CreateSliderRange);
            }
            if (typeof(TType) == typeof(int))
            {
                return Dispatch<TType, int>(ref min, ref max, ref step, CreateSliderRange);
            }
            if (typeof(TType) == typeof(uint))
            {
                return Dispatch<TType, uint>(ref min, ref max, ref step, CreateSliderRange);
            }
            if (typeof(TType) == typeof(long))
            {
                return Dispatch<TType, long>(ref min, ref max, ref step, CreateSliderRange);
            }
            if (typeof(TType) == typeof(ulong))
            {
                return Dispatch<TType, ulong>(ref min, ref max, ref step, CreateSliderRange);
            }
            if (typeof(TType) == typeof(float))
            {
                return Dispatch<TType, float>(ref min, ref max, ref step, CreateSliderRange);
            }
            if (typeof(TType) == typeof(double))
            {
                return Dispatch<TType, double>(ref min, ref max, ref step, CreateSliderRange);
            }

            throw new NotSupportedException($"{typeof(TType)} is not a supported slider domain.");
        }

        /// <summary>
        /// Re-interprets generic unmanaged values.
        /// </summary>
        private static ISliderRange Dispatch<TType, TActual>(ref TType min,
                                                             ref TType max,
                                                             ref TType step,
                                                             Func<TActual, TActual, TActual, ISliderRange<TActual>>
                                                                 factory)
            where TType : unmanaged where TActual : unmanaged, IComparable<TActual>
        {
            // Unsafe.As reinterprets each reference in place without conversion or check. This is
            // correct only because the caller has already proven that TType and TActual are the
            // same type, so the bits are read unchanged. The parameters are ref because Unsafe.As
            // works on references.
            return factory(Unsafe.As<TType, TActual>(ref min),
                           Unsafe.As<TType, TActual>(ref max),
                           Unsafe.As<TType, TActual>(ref step));
        }

        /// <summary>
        /// Creates a slider range for an 8-bit signed integer domain.
        /// </summary>
        public static ISliderRange<sbyte> CreateSliderRange(sbyte minimum, sbyte maximum, sbyte step)
        {
            // Toward the slider the value widens to double unchanged. On the way back the double
            // is rounded half away from zero (2.5 gives 3, -2.5 gives -3), and the checked cast
            // throws OverflowException for results outside -128..127.
            return new DirectSliderRange<sbyte>(minimum,
                                                maximum,
                                                step,
                                                v => v,
                                                v => checked((sbyte)Math.Round(v, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Creates a slider range for an 8-bit unsigned integer domain.
        /// </summary>
        public static ISliderRange<byte> CreateSliderRange(byte minimum, byte maximum, byte step)
        {
            // Same shape as the sbyte overload; rounded results outside 0..255 throw
            // OverflowException.
            return new DirectSliderRange<byte>(minimum,
                                               maximum,
                                               step,
                                               v => v,
                                               v => checked((byte)Math.Round(v, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Creates a slider range for a 16-bit signed integer domain.
        /// </summary>
        public static ISliderRange<short> CreateSliderRange(short minimum, short maximum, short step)
        {
            // Unlike the 8- and 32-bit overloads, the way back goes through
            // NumericOperations.SaturatingCast instead of a rounding checked cast.
            return new DirectSliderRange<short>(minimum,
                                                maximum,
                                                step,
                                                v => v,
                                                NumericOperations.SaturatingCast<short>);
        }

        /// <summary>
        /// Creates a slider range for a 16-bit unsigned integer domain.
        /// </summary>
        public static ISliderRange<ushort> CreateSliderRange(ushort minimum, ushort maximum, ushort step)
        {
            return new DirectSliderRange<ushort>(minimum,
                                                 maximum,
                                                 step,
                                                 v => v,
                                                 NumericOperations.SaturatingCast<ushort>);
        }

        /// <summary>
        /// Creates a slider range for a 32-bit signed integer domain.
        /// </summary>
        public static ISliderRange<int> CreateSliderRange(int minimum, int maximum, int step)
        {
            // A rounded result outside the int range makes the checked cast throw
            // OverflowException.
            return new DirectSliderRange<int>(minimum,
                                              maximum,
                                              step,
                                              v => v,
                                              v => checked((int)Math.Round(v, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Creates a slider range for a 32-bit unsigned integer domain.
        /// </summary>
        public static ISliderRange<uint> CreateSliderRange(uint minimum, uint maximum, uint step)
        {
            // A rounded result below zero, such as -1, makes the checked cast throw
            // OverflowException.
            return new DirectSliderRange<uint>(minimum,
                                               maximum,
                                               step,
                                               v => v,
                                               v => checked((uint)Math.Round(v, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Creates a slider range for a 32-bit floating-point domain.
        /// </summary>
        public static ISliderRange<float> CreateSliderRange(float minimum, float maximum, float step)
        {
            // The way back only narrows to the nearest float and does not round to a whole number.
            return new DirectSliderRange<float>(minimum, maximum, step, v => v, v => (float)v);
        }

        /// <summary>
        /// Creates a slider range for a 64-bit floating-point domain.
        /// </summary>
        public static ISliderRange<double> CreateSliderRange(double minimum, double maximum, double step)
        {
            return new DirectSliderRange<double>(minimum, maximum, step, v => v, v => v);
        }

        /// <summary>
        /// Creates a slider range for an unsigned 64-bit integer domain.
        /// </summary>
        public static ISliderRange<ulong> CreateSliderRange(ulong minimum, ulong maximum, ulong step)
        {
            // Current assumption is that step is always a tick step, which in significantly smaller than
            // slider range, so compatible with double values.
            return
                    new IndexedSliderRange<ulong>(minimum,
                                                  maximum,
                                                  step,
                                                  toSliderOffset: value =>
                                                          value < minimum
                                                              ? double.NegativeInfinity
                                                              : value > maximum
                                                                  ? double.PositiveInfinity
                                                                  : (double)(value - minimum) / (double)step,
                                                  fromSliderOffset: offset =>
                                                  {
                                                      // IndexedSliderRange snaps the offset to a whole
                                                      // number between 0 and SliderMaximum before calling
                                                      // this, so the truncating cast loses nothing. The
                                                      // forward converter maps a value to its distance
                                                      // from minimum in steps, and sends values outside
                                                      // the range to an infinity that the range clamps.
                                                      // With minimum 10, maximum 50 and step 10, value 35
                                                      // gives 2.5, which snaps to 3, and offset 3 comes
                                                      // back here as 40.
                                                      var index = (ulong)offset;
                                                      checked
                                                      {
                                                          // An overflowing product or sum throws
                                                          // OverflowException instead of wrapping.
                                                          return minimum + index * step;
                                                      }
                                                  });
        }

        /// <summary>
        /// Creates a slider range for a 64-bit signed integer domain.
        /// </summary>
        public static ISliderRange<long> CreateSliderRange(long minimum, long maximum, long step)
        {
            // Both bounds are converted once and captured by the converters below; minimum -5
            // becomes 2^63 - 5.
            var minOrdered = ToOrderedUint64(minimum);
            var maxOrdered = ToOrderedUint64(maximum);
            // A negative step makes this checked cast throw OverflowException while the range is
            // being created.
            var unsignedStep = checked((ulong)step);
            return
                    new IndexedSliderRange<long>(minimum,
                                                 maximum,
                                                 step,
                                                 toSliderOffset: value =>
                                                                 {
                                                                     // Out-of-range values become infinities, which
                                                                     // IndexedSliderRange clamps to its first or last
                                                                     // offset.
                                                                     if (value < minimum)
                                                                     {
                                                                         return double.NegativeInfinity;
                                                                     }
                                                                     if (value > maximum)
                                                                     {
                                                                         return double.PositiveInfinity;
                                                                     }
                                                                     var orderedValue = ToOrderedUint64(value);
                                                                     // Subtracting in the unsigned form gives the exact
                                                                     // distance even across zero or over the full long
                                                                     // range, where a signed subtraction could overflow.
                                                                     // With minimum -5, step 1 and value 3: (2^63 + 3) -
                                                                     // (2^63 - 5) = 8.
                                                                     return (double)(orderedValue - minOrdered) /
                                                                            (double)unsignedStep;
                                                                 },
                                                 fromSliderOffset: offset =>
                                                                   {
                                                                       // The offset arrives as a snapped whole number in
                                                                       // range; the checked cast throws for a negative or
                                                                       // oversized double.
                                                                       ulong index = checked((ulong)offset);
                                                                       // Offset 8 from the example above gives 2^63 + 3,
                                                                       // which FromOrderedUint64 turns back into 3.
                                                                       ulong orderedMinimum = checked(minOrdered + index * unsignedStep);
                                                                       return FromOrderedUint64(orderedMinimum);
                                                                   });
        }

        /// <summary>
        /// Straightforward numeric conversion from signed value to monotonically ordered unsigned value .
        /// </summary>
        private static ulong ToOrderedUint64(long value)
        {
            // Flipping the sign bit maps long.MinValue to 0, -1 to 2^63 - 1, 0 to 2^63 and
            // long.MaxValue to ulong.MaxValue. As a result, a < b for longs exactly when their
            // mapped values compare the same way.
            return unchecked((ulong)value ^ k_LongSignBitMask);
        }

        /// <summary>
        /// This is an inverse function of <see cref="ToOrderedUint64"/>.
        /// </summary>
        private static long FromOrderedUint64(ulong value)
        {
            // XOR with the same mask undoes ToOrderedUint64, so the round trip returns every long
            // unchanged.
            return unchecked((long)(value ^ k_LongSignBitMask));
        }

    }
}
