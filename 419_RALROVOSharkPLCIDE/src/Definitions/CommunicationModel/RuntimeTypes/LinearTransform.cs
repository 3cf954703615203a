/*
 * Provides a linear scaling y = K * x + Q between a raw numeric value and a double, plus a runtime
 * type that applies it. TransformType decodes through its origin type and passes the raw Value to
 * ITransform.Apply. On encode it calls Invert to get a raw Value back for the origin type to
 * write. Each direction runs through a struct dispatcher passed to DispatchTo, which calls the
 * dispatcher's generic Dispatch with the type's CLR type.
 */
using RALROVO.Core.Platforms;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Runtime.CompilerServices;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.RuntimeTypes
{
    public sealed class LinearTransform : ITransform
    {
        private readonly double K;
        private readonly double Q;
        private readonly INumericType m_BaseType;
        public LinearTransform(INumericType type,double k, double q)
        {
            m_BaseType = type;
            K = k;
            Q = q;
        }


        /// <summary>
        /// With K 0.1 and Q -40, a raw 650 yields 0.1 * 650 - 40 = 25.
        /// </summary>
        public double Apply(Value value)
        {
            var dispatcher = new LinearApply(K, Q, value);
            return m_BaseType.DispatchTo<LinearApply, double>(ref dispatcher);
        }

        public Value Invert(double value)
        {
            var dispatcher = new LinearInvert(K, Q, value);
            return m_BaseType.DispatchTo<LinearInvert, Value>(ref dispatcher);
        }

        private readonly struct LinearApply : IPrimitiveTypeDispatcher<double>
        {
            private readonly double K;
            private readonly double Q;
            private readonly Value m_Input;
            public LinearApply(double k, double q, Value input)
            {
                K = k;
                Q = q;
                m_Input = input;
            }
            public double Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
            {
                var value = Convert.ToDouble(m_Input.Data);
                return K * value + Q;
            }
        }

        private readonly struct LinearInvert : IPrimitiveTypeDispatcher<Value>
        {
            private readonly double K;
            private readonly double Q;
            private readonly double m_Input;
            public LinearInvert(double k, double q, double input)
            {
                K = k;
                Q = q;
                m_Input = input;
            }
            public Value Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
            {
                double value;
                // A zero K or a NaN or infinite input gives raw 0. A quotient that overflows
                // becomes double.MaxValue or double.MinValue before conversion, and a NaN quotient
                // becomes 0.
                if (K == 0 || double.IsNaN(m_Input) || double.IsInfinity(m_Input))
                {
                    value = 0;
                }
                else
                {
                    value = (m_Input - Q) / K;
                    if (double.IsNaN(value))
                        value = 0;
                    else if (double.IsPositiveInfinity(value))
                        value = double.MaxValue;
                    else if (double.IsNegativeInfinity(value))
                        value = double.MinValue;
                }
                // Integer targets round half away from zero, so 2.5 becomes 3, -2.5 becomes -3,
                // and a quotient such as 649.9999 becomes 650 before the cast.
                if (!typeof(TClrType).Equals(typeof(float)) && !typeof(TClrType).Equals(typeof(double)))
                {
                    value = Math.Round(value, MidpointRounding.AwayFromZero);
                }
                var clrData = NumericOperations.SaturatingCast<TClrType>(value);

                return Value.Create(null, type, (object)clrData, 0);
            }
        }
    }

    /// <summary>
    /// Wraps an INumericType so its values appear as transformed doubles. Size comes from the
    /// origin type, while IsSigned, IsInteger and ClrType always report a signed, non-integer
    /// double.
    /// </summary>
    public class TransformType : RuntimeType, INumericType, IPrimitiveType<double, TransformType>
    {
        private readonly INumericType m_OriginType;
        private readonly ITransform m_Transform;

        public TransformType(Compiler.Utilities.IIdentifier name, INumericType baseType, ITransform transform) : base(name)
        {
            m_OriginType = baseType;
            m_Transform = transform;
        }

        public ITypeDefinition OriginType => m_OriginType;

        public override int Size => m_OriginType.Size;

        public override Value DefaultValue => null;

        public bool IsSigned => true;

        public bool IsInteger => false;

        public Type ClrType => typeof(double);

        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
        {

            // The origin's decoded Value is replaced by a new double Value carrying the same
            // valueOffset.
            m_OriginType.DecodeData(kind, buffer, valueOffset, out value);

            var res = m_Transform.Apply(value);
            value = Value.Create(null, this, res, valueOffset);
        }


        /// <summary>
        /// Always dispatches as double, so a transform built on a TransformType works on the
        /// already scaled value.
        /// </summary>
        public TResult DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher) where TDispatcher : struct, IPrimitiveTypeDispatcher<TResult>
        {
            return dispatcher.Dispatch<double>(this);
        }

        public void DispatchTo<TDispatcher>(ref TDispatcher dispatcher) where TDispatcher : struct, IPrimitiveTypeDispatcher
        {
            dispatcher.Dispatch<double>(this);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
        {
            // value.Data is expected to hold a boxed double, since Unsafe.Unbox does not check the
            // type.
            double value0 = Unsafe.Unbox<double>(value.Data);

            Value value1 = m_Transform.Invert(value0);
            m_OriginType.EncodeData(kind, buffer, value1);
        }

        public override string FormatData(Value value)
        {
            double value0 = Unsafe.Unbox<double>(value.Data);
            // Uses the current culture's number format, as StringBuilder.Append(double) below does
            // too.
            return value0.ToString();
        }

        public override void FormatDataToBuffer(System.Text.StringBuilder buffer, Value value)
        {
            double value0 = Unsafe.Unbox<double>(value.Data);
            buffer.Append(value0);
        }

        /// <summary>
        /// Both decimal conversions report success for every input.
        /// </summary>
        public bool TryFromDecimal(decimal decimalValue, out object typeValue)
        {
            typeValue = NumericOperations.SaturatingCast<double>(decimalValue);
            return true;
        }

        public bool TryToDecimal(object typeValue, out decimal decimalValue)
        {
            double value0 = Unsafe.Unbox<double>(typeValue);
            decimalValue = NumericOperations.SaturatingCast<decimal>(value0);
            return true;
        }
    }

}
