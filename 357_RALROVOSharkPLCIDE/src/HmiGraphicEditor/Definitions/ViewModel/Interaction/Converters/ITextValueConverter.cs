/*
 * Turns user text into a typed value for a numeric type, with optional bounds. The factory
 * resolves the type's primitive base type and rejects anything else. The converter then runs a
 * dispatcher struct over that base type, so parsing happens in the matching CLR type. Validate
 * returns only the diagnostic. ToValue also wraps the parsed number in a Value of the original
 * target type at offset 0 when no error was reported.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;

using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Diagnostics;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Converters
{
    internal sealed class TextNumericValueConverter : ITextValueConverter
    {
        private readonly ITypeDefinition     m_TargetType;
        private readonly IPrimitiveType      m_BaseType;
        /// <summary>
        /// Cannot be readonly: it is passed by ref to DispatchTo, and its Message and Value fields
        /// carry the results back.
        /// </summary>
        private ConverterDispatcher          m_Dispatcher;

        internal TextNumericValueConverter(ITypeDefinition type, IPrimitiveType baseType, double? min, double? max, double? step)
        {
            m_TargetType = type;
            m_BaseType   = baseType;

            m_Dispatcher = new ConverterDispatcher
            {
                Min = min,
                Max = max
            };
        }

        public DiagnosticMessage Validate(string input)
        {
            // Each call overwrites Input and reruns the full parse, so the results reflect only
            // this input.
            m_Dispatcher.Input = input;

            m_BaseType.DispatchTo(ref m_Dispatcher);

            return m_Dispatcher.Message;
        }

        public (DiagnosticMessage, Value) ToValue(string input)
        {
            m_Dispatcher.Input = input;

            m_BaseType.DispatchTo(ref m_Dispatcher);

            // Dispatch sets either an error or Ok, so a Value is built exactly when both parsing
            // and the bounds check passed.
            var value = !m_Dispatcher.Message.IsError
                ? Value.Create(null, m_TargetType, m_Dispatcher.Value, 0)
                : null;

            return (m_Dispatcher.Message, value);
        }



        /// <summary>
        /// Receives the bounds and input through its fields and writes Message and Value back,
        /// since the generic Dispatch returns nothing.
        /// </summary>
        private struct ConverterDispatcher : IPrimitiveTypeDispatcher
        {
            public double? Min;
            public double? Max;
            public string Input;
            public DiagnosticMessage Message;
            public object Value;


            public void Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
            {
                // Cleared first so an earlier successful parse never leaks into a failed one.
                Value = null;
                if(string.IsNullOrWhiteSpace(Input))
                {
                    Message = DiagnosticMessage.Error(GT._("Invalid Value"));
                    return;
                }

                // Parsing uses the CLR type's own TryParse with the current culture, so text
                // outside the type's range fails here; for example, "300" is invalid for byte.
                var is_valid = TryParse(Input, out TClrType value);
                if (!is_valid)
                {
                    Message = DiagnosticMessage.Error(GT._("Invalid Value"));
                    return;
                }

                // Bounds are checked in double. With Min 0, the int input "-1" becomes -1.0, which
                // is below 0 and yields the minimum-value error.
                double number = Convert.ToDouble(value);
                if (Min.HasValue && number < Min.Value)
                {
                    Message = DiagnosticMessage.Error(SH.Format(GT._("Minimum value allowed: '{0}'"), Min.Value));
                    return;
                }

                if (Max.HasValue && number > Max.Value)
                {
                    Message = DiagnosticMessage.Error(SH.Format(GT._("Maximum value allowed: '{0}'"), Max.Value));
                    return;
                }

                Message = DiagnosticMessage.Ok;
                Value = value;
            }

            /// <summary>
            /// Each branch hands the parsed number back by reinterpreting it as TClrType, which
            /// works because the typeof test proves the two types are the same.
            /// </summary>
            private static bool TryParse<TClrType>(string s, out TClrType value)
            {
                if(typeof(TClrType) == typeof(sbyte))
                {
                    var is_valid = sbyte.TryParse(s, out var number);
                    value        = Unsafe.As<sbyte, TClrType>(ref number);
                    return is_valid;
                }

                if(typeof(TClrType) == typeof(byte))
                {
                    var is_valid = byte.TryParse(s, out var number);
                    value        = Unsafe.As<byte, TClrType>(ref number);
                    return is_valid;
                }

                if(typeof(TClrType) == typeof(short))
                {
                    var is_valid = short.TryParse(s, out var number);
                    value        = Unsafe.As<short, TClrType>(ref number);
                    return is_valid;
                }

                if(typeof(TClrType) == typeof(ushort))
                {
                    var is_valid = ushort.TryParse(s, out var number);
                    value        = Unsafe.As<ushort, TClrType>(ref number);
                    return is_valid;
                }

                if(typeof(TClrType) == typeof(int))
                {
                    var is_valid = int.TryParse(s, out var number);
                    value        = Unsafe.As<int, TClrType>(ref number);
                    return is_valid;
                }

                if(typeof(TClrType) == typeof(uint))
                {
                    var is_valid = uint.TryParse(s, out var number);
                    value        = Unsafe.As<uint, TClrType>(ref number);
                    return is_valid;
                }

                if(typeof(TClrType) == typeof(long))
                {
                    var is_valid = long.TryParse(s, out var number);
                    value        = Unsafe.As<long, TClrType>(ref number);
                    return is_valid;
                }

                if(typeof(TClrType) == typeof(ulong))
                {
                    var is_valid = ulong.TryParse(s, out var number);
                    value        = Unsafe.As<ulong, TClrType>(ref number);
                    return is_valid;
                }

                if(typeof(TClrType) == typeof(float))
                {
                    var is_valid = float.TryParse(s, out var number);
                    value        = Unsafe.As<float, TClrType>(ref number);
                    return is_valid;
                }

                if(typeof(TClrType) == typeof(double))
                {
                    var is_valid = double.TryParse(s, out var number);
                    value        = Unsafe.As<double, TClrType>(ref number);
                    return is_valid;
                }

                // Other CLR types, decimal among them, fail to parse, so Dispatch reports an
                // invalid value.
                value = default;
                return false;
            }
        }
    }



    public static class TextValueConverterFactory
    {
        public static ITextValueConverter Create(ITypeDefinition type, double? min, double? max, double? step)
        {
            // Only a base type that is an IPrimitiveType is accepted; anything else throws
            // NotSupportedException naming the type.
            var baseType = type.GetBaseType() as IPrimitiveType
                        ?? throw new NotSupportedException($"Cannot create a converter for `{type.NameIdentifier}`: no underlying primitive type.");

            return new TextNumericValueConverter(type, baseType, min, max, step);
        }
    }
}
