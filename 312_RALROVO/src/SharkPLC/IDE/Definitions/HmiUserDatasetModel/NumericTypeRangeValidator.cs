/*
 * Checks a decimal input against the bounds of the integral primitive types. Set Input, then call
 * Dispatch with the primitive type. Dispatch picks the bounds from the CLR type argument;
 * non-integral types such as floating-point ones are accepted without any check. The Result
 * carries a validity flag and, on failure, a localised message.
 */
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    /// <summary>
    /// Validates a numeric input value against the bounds of a primitive numeric type.
    /// </summary>
    public struct NumericTypeRangeValidator : IPrimitiveTypeDispatcher<NumericTypeRangeValidator.Result>
    {
        /// <summary>
        /// Must be set before Dispatch; the default 0 passes every range.
        /// </summary>
        public decimal Input;

        public Result Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
        {
            string typeName = type.NameIdentifier.OptEscapedValue;

            if (typeof(TClrType) == typeof(byte)) { return CheckIntegral(0, 255, typeName); }
            if (typeof(TClrType) == typeof(sbyte)) { return CheckIntegral(-128, 127, typeName); }
            if (typeof(TClrType) == typeof(short)) { return CheckIntegral(-32768, 32767, typeName); }
            if (typeof(TClrType) == typeof(ushort)) { return CheckIntegral(0, 65535, typeName); }
            if (typeof(TClrType) == typeof(int)) { return CheckIntegral(int.MinValue, int.MaxValue, typeName); }
            if (typeof(TClrType) == typeof(uint)) { return CheckIntegral(0, uint.MaxValue, typeName); }
            if (typeof(TClrType) == typeof(long)) { return CheckIntegral(long.MinValue, long.MaxValue, typeName); }
            if (typeof(TClrType) == typeof(ulong)) { return CheckIntegral(0, ulong.MaxValue, typeName); }
            // Booleans are checked as the integers 0 and 1, so 1 passes and 2 or 0.5 fails.
            if (typeof(TClrType) == typeof(bool)) { return CheckIntegral(0, 1, typeName); }

            // Every CLR type not listed above counts as valid.
            return new Result(true, null);
        }

        private Result CheckIntegral(decimal min, decimal max, string typeName)
        {
            // Integrality is checked before the range, so 300.5 for a byte reports 'not integral'
            // rather than 'out of range'. Truncate rounds toward zero, so -3.0 passes and -3.5
            // fails.
            if (decimal.Truncate(Input) != Input)
            {
                string message = SH.Format(GT._("Value '{0}' is not integral, but '{1}' is an integral type."), Input, typeName);
                return new Result(false, message);
            }

            // Decimal represents every bound exactly, including ulong.MaxValue, so the comparison
            // is exact: 256 for a byte fails and 255 passes.
            if (Input < min || Input > max)
            {
                string message = SH.Format(GT._("Value '{0}' is outside the range '[{1}, {2}]' of '{3}'."), Input, min, max, typeName);
                return new Result(false, message);
            }

            return new Result(true, null);
        }

        public struct Result
        {
            public bool IsValid;
            /// <summary>
            /// Null when IsValid is true.
            /// </summary>
            public string Message;

            public Result(bool isValid, string message)
            {
                IsValid = isValid;
                Message = message;
            }
        }
    }
}
