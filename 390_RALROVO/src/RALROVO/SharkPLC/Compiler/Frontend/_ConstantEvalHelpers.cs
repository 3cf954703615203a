/*
 * Folds constant calls to built-in operators (comparisons, bitwise logic, arithmetic, power,
 * negation and complement) at compile time, and converts constant values between enumerated,
 * subrange and elementary types. TryEvaluate is the entry point: it keeps only supported built-in
 * calls, then folds two or more operands left to right through BinaryOp, or passes a single
 * operand to UnaryOp. Each step runs inside a wrapper that turns divide-by-zero and overflow
 * exceptions into compiler errors and a null result. Integer constants are held as decimals, and a
 * fixed bit width is imitated by masking the decimal's 96-bit integer words in MaskDecimal and
 * SignedMaskDecimal. Cast uses the same masking helpers. The only shared state is two read-only
 * fields.
 */
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.FrontendHelpers;
using RALROVO.SharkPLC.Compiler.STLib;
using System;
using System.Collections.Generic;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
  
    public static class _ConstantEvalHelpers
    {
        /// <summary>
        /// Result returned whenever a call cannot be folded: no constant and a false strong-type
        /// flag. Tuple is immutable, so every caller can share this one instance.
        /// </summary>
        private static readonly Tuple<ConstantNode, bool> Default = new Tuple<ConstantNode, bool>(null, false);

        /// <summary>
        /// Built-in class names that may be folded. Unary and binary names sit in one set;
        /// TryEvaluate picks the path by argument count, so a name given the wrong number of
        /// operands reaches a switch with no matching case and yields null.
        /// </summary>
        private static readonly HashSet<string> m_SupportedFunctions = new HashSet<string> {"eq", "ne", "and", "or", "xor", "lt", "gt", "le", "ge", "sub", "add", "mul", "div", "mod", "expt", "neg", "not"};

        /// <summary>
        /// Signature of an operation applied to one 32-bit word of a decimal's integer bits at a
        /// time. BinOpDecimal uses it for and, or and xor.
        /// </summary>
        private delegate int binop(int x, int y);

        /// <summary>
        /// Word-wise counterpart of binop for one operand, used by UnOpDecimal for the complement.
        /// </summary>
        private delegate int unop(int x);

        /// <summary>
        /// Returns the folded constant paired with a flag saying whether any folded operand was a
        /// strongly typed constant. Default comes back when the call is not a supported built-in,
        /// has no operands, or lacks the inferred types needed to fold it.
        /// </summary>
        public static Tuple<ConstantNode, bool> TryEvaluate(FunctionInvocationDesc desc)
        {
            // Limit to BIF methods
            if (!(desc.Call is Function bifDesc) || !bifDesc.IsBif || !m_SupportedFunctions.Contains(bifDesc.BifClassName))
            {
                return Default;
            }

            // The loops below read operands at expression indexes 2 through argCount + 1, so the
            // operand count is the highest argument index minus 2.
            var argCount = desc.GetHighestArgumentIndex() - 2;
            var className = bifDesc.BifClassName;
            ConstantNode constant = null;
            if (argCount > 1)
            {
                // n-ary operator

                var first = true;
                var strongType = false;
                // An n-ary fold needs both a dynamic variables type on the prototype and an
                // inferred dynamic type for this call. The inferred type is then the operand type
                // for every step of the fold.
                if (desc.Call.Prototype.DynamicVariablesType == null)
                {
                    return Default;
                }

                var inferredDynamic = desc.GetInferredDynamic();
                if (inferredDynamic == null)
                {
                    return Default;
                }

                // Left fold. For add(1, 2, 3) the constant is seeded with 1, then add(1, 2) gives
                // 3, then add(3, 3) gives 6. Comparisons fold the same way, so a third operand is
                // compared against the 0/1 result of the first comparison.
                for (var arg = 0; arg < argCount; arg++)
                {
                    var c = desc.GetIthExpression(arg + 2);
                    if (first)
                    {
                        // The first operand only seeds the accumulator. The strong-type flag is
                        // gathered from the second operand onward.
                        constant = c.ConstantValue;
                        first = false;
                    }
                    else
                    {
                        // If an earlier step failed, the accumulator is null. BinaryOp then
                        // returns null for every later step without raising anything, so a single
                        // reported error ends the fold with a null constant.
                        constant = BinaryOPTryCatch(className, inferredDynamic, constant, c.ConstantValue);
                        strongType |= c.StronglyTypedConstant;
                    }
                }

                return new Tuple<ConstantNode, bool>(constant, strongType);
            }
            else if (argCount == 1)
            {
                // The unary path needs both an inferred type and an expression at index 2. Without
                // them, Default is returned.
                if (desc.GetInferredType(2) == null || desc.GetIthExpression(2) == null)
                {
                    return Default;
                }
                // unary operator
                return new Tuple<ConstantNode, bool>(UnaryOPTryCatch(className,
                    desc.GetInferredType(2), desc.GetIthExpression(2).ConstantValue), desc.GetIthExpression(2).StronglyTypedConstant);
            }

            // no argument
            return Default;
        }

        /// <summary>
        /// Evaluates one binary step. Division by zero and overflow are reported at the second
        /// operand's position, and null is returned. Any other exception, such as the
        /// ApplicationException thrown for unsupported type and operator combinations, is not
        /// caught and reaches the caller.
        /// </summary>
        private static ConstantNode BinaryOPTryCatch(string className, Type operandType, ConstantNode op1,
            ConstantNode op2)
        {
            try
            {
                return BinaryOp(className, operandType, op1, op2);
            }
            catch (DivideByZeroException)
            {
                // Only the integer paths, which use decimal division and modulo, throw
                // DivideByZeroException. The floating-point paths use double arithmetic, which
                // does not throw on a zero divisor.
                SemanticMessage.EmitError(op2, CompilerMessageCode.ConstantEvaluationError, GT._("divisor is zero"));
            }
            catch (OverflowException)
            {
                // OverflowException comes from decimal arithmetic going past the decimal range, or
                // from the checked decimal-to-long or decimal-to-ulong conversions in expt. The
                // message places the first operand's text, the class name and the second operand's
                // text in that order, for example "7 add 9".
                SemanticMessage.EmitError(op2, CompilerMessageCode.ConstantValueOverflow,
                    GT._("constant's expression '{1} {0} {2}' exceeds the range of '{3:p}'"), className, op1.Text, op2.Text, operandType);
            }

            return null;
        }

        /// <summary>
        /// Unary counterpart of BinaryOPTryCatch. Its overflow message puts the class name directly
        /// in front of the operand text, for example "neg" followed by the operand.
        /// </summary>
        private static ConstantNode UnaryOPTryCatch(string className, Type operandType, ConstantNode op)
        {
            try
            {
                return UnaryOp(className, operandType, op);
            }
            catch (DivideByZeroException)
            {
                SemanticMessage.EmitError(op, CompilerMessageCode.ConstantEvaluationError, GT._("divisor is zero"));
            }
            catch (OverflowException)
            {
                SemanticMessage.EmitError(op, CompilerMessageCode.ConstantValueOverflow,
                    GT._("constant's expression '{0}{1}' exceeds the range of '{2:p}'"),
                    className, op.Text, operandType);
            }

            return null;
        }

        /// <summary>
        /// Folds one operation on two constants of the same shape. Comparisons give a decimal 1 or
        /// 0. Bitwise operations are masked to the type's bit size. Integer arithmetic is computed
        /// at full decimal precision and then wrapped to 32 or 64 bits. Floating-point operands use
        /// double arithmetic. Strings are delegated to BinaryOpString.
        /// </summary>
        private static ConstantNode BinaryOp(string className, Type operandType, ConstantNode op1, ConstantNode op2)
        {
            if (op1 == null || op2 == null)
            {
                return null;
            }

            // Operations are judged on the resolved base type. Anything that is neither elementary
            // nor a string is rejected with an exception that the wrapper does not catch.
            operandType = operandType.GetTypeBaseType();
            if (!(operandType is ElementaryType) && !(operandType is StringType))
            {
                throw new ApplicationException();
            }

            // Both operands must carry the same kinds of value (integer, floating point, string).
            // Because of this, the branches below only test op1 and can read op2's value of the
            // same kind directly.
            if (op1.IntegerValue.HasValue != op2.IntegerValue.HasValue || op1.FPValue.HasValue != op2.FPValue.HasValue
                                                                       || (op1.StringValue == null) !=
                                                                       (op2.StringValue == null))
            {
                throw new ApplicationException();
            }

            if (operandType is StringType)
            {
                return BinaryOpString(className, operandType, op1, op2);
            }

            ConstantNode constantNode = null;
            var boolResult = false;
            //Since target type is known a priori, we carry out all the arithmetic operations
            //according to this target type and mask the result at the end. 

            var size = ((ElementaryType)operandType).GetTypeSize();
            var signed = ((ElementaryType)operandType).IsTypeSigned();
            // Arithmetic wraps to a 32-bit word for types up to 32 bits and to 64 bits otherwise.
            // The type's own size is not used here, so an INT sum of 30000 + 30000 stays 60000.
            var maskBits = size > 32 ? 64 : 32;
            // A class name with no case below leaves constantNode null, which is returned
            // unchanged.
            switch (className)
            {
                case "eq":
                    // The integer comparison is used whenever op1 has an integer value. Otherwise
                    // both operands are compared as doubles. The boolean result is stored as
                    // decimal 1 or 0.
                    if (op1.IntegerValue.HasValue)
                    {
                        boolResult = op1.IntegerValue.Value == op2.IntegerValue.Value;
                    }
                    else
                    {
                        boolResult = op1.FPValue.Value == op2.FPValue.Value;
                    }

                    constantNode = new ConstantNode(0, null, boolResult ? decimal.One : decimal.Zero);
                    break;
                case "ne":
                    if (op1.IntegerValue.HasValue)
                    {
                        boolResult = op1.IntegerValue.Value != op2.IntegerValue.Value;
                    }
                    else
                    {
                        boolResult = op1.FPValue.Value != op2.FPValue.Value;
                    }

                    constantNode = new ConstantNode(0, null, boolResult ? decimal.One : decimal.Zero);
                    break;
                case "and":
                    // Bitwise and, or and xor are folded only for unsigned integer types. Signed
                    // or floating-point operands throw, and the wrapper does not catch that
                    // exception.
                    if (signed)
                    {
                        throw new ApplicationException();
                    }

                    if (op1.IntegerValue.HasValue)
                    {
                        // Example on a BYTE (size 8): 16#F0 and 16#3C gives 16#30 in the low word.
                        // Masking to 8 bits leaves 48.
                        constantNode = new ConstantNode(0, null, MaskDecimal(
                            BinOpDecimal(op1.IntegerValue.Value, op2.IntegerValue.Value, BinOpAnd), size));
                    }
                    else
                    {
                        throw new ApplicationException();
                    }

                    break;
                case "or":
                    if (signed)
                    {
                        throw new ApplicationException();
                    }

                    if (op1.IntegerValue.HasValue)
                    {
                        constantNode = new ConstantNode(0, null, MaskDecimal(
                            BinOpDecimal(op1.IntegerValue.Value, op2.IntegerValue.Value, BinOpOr), size));
                    }
                    else
                    {
                        throw new ApplicationException();
                    }

                    break;
                case "xor":
                    if (signed)
                    {
                        throw new ApplicationException();
                    }

                    if (op1.IntegerValue.HasValue)
                    {
                        constantNode = new ConstantNode(0, null, MaskDecimal(
                            BinOpDecimal(op1.IntegerValue.Value, op2.IntegerValue.Value, BinOpXor), size));
                    }
                    else
                    {
                        throw new ApplicationException();
                    }

                    break;
                case "lt":
                    if (op1.IntegerValue.HasValue)
                    {
                        boolResult = op1.IntegerValue.Value < op2.IntegerValue.Value;
                    }
                    else
                    {
                        boolResult = op1.FPValue.Value < op2.FPValue.Value;
                    }

                    constantNode = new ConstantNode(0, null, boolResult ? decimal.One : decimal.Zero);
                    break;
                case "gt":
                    if (op1.IntegerValue.HasValue)
                    {
                        boolResult = op1.IntegerValue.Value > op2.IntegerValue.Value;
                    }
                    else
                    {
                        boolResult = op1.FPValue.Value > op2.FPValue.Value;
                    }

                    constantNode = new ConstantNode(0, null, boolResult ? decimal.One : decimal.Zero);
                    break;
                case "le":
                    if (op1.IntegerValue.HasValue)
                    {
                        boolResult = op1.IntegerValue.Value <= op2.IntegerValue.Value;
                    }
                    else
                    {
                        boolResult = op1.FPValue.Value <= op2.FPValue.Value;
                    }

                    constantNode = new ConstantNode(0, null, boolResult ? decimal.One : decimal.Zero);
                    break;
                case "ge":
                    if (op1.IntegerValue.HasValue)
                    {
                        boolResult = op1.IntegerValue.Value >= op2.IntegerValue.Value;
                    }
                    else
                    {
                        boolResult = op1.FPValue.Value >= op2.FPValue.Value;
                    }

                    constantNode = new ConstantNode(0, null, boolResult ? decimal.One : decimal.Zero);
                    break;
                case "sub":
                    if (op1.IntegerValue.HasValue)
                    {
                        var result = default(decimal);
                        // Example for a 32-bit signed type: 2147483647 + 1 = 2147483648 in
                        // decimal. SignedMaskDecimal with 32 bits then sees the top bit set and
                        // returns -2147483648.
                        result = op1.IntegerValue.Value - op2.IntegerValue.Value;   //Always compute using full precision
                        if (signed)
                        {
                            result = SignedMaskDecimal(result, maskBits);
                        }
                        else
                        {
                            result = MaskDecimal(result, maskBits);
                        }

                        constantNode = new ConstantNode(0, null, result);
                    }
                    else
                    {
                        constantNode = new ConstantNode(0, null, op1.FPValue.Value - op2.FPValue.Value);
                    }

                    break;
                case "add":
                    if (op1.IntegerValue.HasValue)
                    {
                        var result = default(decimal);
                        result = op1.IntegerValue.Value + op2.IntegerValue.Value; //Always compute using full precision
                        if (signed)
                        {
                            result = SignedMaskDecimal(result, maskBits);
                        }
                        else
                        {
                            result = MaskDecimal(result, maskBits);
                        }

                        constantNode = new ConstantNode(0, null, result);
                    }
                    else
                    {
                        constantNode = new ConstantNode(0, null, op1.FPValue.Value + op2.FPValue.Value);
                    }

                    break;
                case "mul":
                    if (op1.IntegerValue.HasValue)
                    {
                        var result = default(decimal);
                        // A product that exceeds the decimal range throws OverflowException before
                        // any masking happens. The wrapper reports that as a range error.
                        result = op1.IntegerValue.Value * op2.IntegerValue.Value; //Always compute using full precision
                        if (signed)
                        {
                            result = SignedMaskDecimal(result, maskBits);
                        }
                        else
                        {
                            result = MaskDecimal(result, maskBits);
                        }

                        constantNode = new ConstantNode(0, null, result);
                    }
                    else
                    {
                        constantNode = new ConstantNode(0, null, op1.FPValue.Value * op2.FPValue.Value);
                    }

                    break;
                case "div":
                    {
                        if (op1.IntegerValue.HasValue)
                        {
                            var result = default(decimal);
                            // decimal.Truncate rounds the exact quotient toward zero, so -7 / 2 =
                            // -3.5 becomes -3. A zero divisor throws DivideByZeroException here.
                            result = decimal.Truncate(op1.IntegerValue.Value /
                                                      op2.IntegerValue.Value); //Always compute using full precision
                            if (signed)
                            {
                                result = SignedMaskDecimal(result, maskBits);
                            }
                            else
                            {
                                result = MaskDecimal(result, maskBits);
                            }

                            constantNode = new ConstantNode(0, null, result);
                        }
                        else
                        {
                            constantNode = new ConstantNode(0, null, op1.FPValue.Value / op2.FPValue.Value);
                        }
                    }
                    break;
                case "mod":
                    if (op1.IntegerValue.HasValue)
                    {
                        var result = default(decimal);
                        // Decimal remainder takes the sign of the dividend: -7 mod 2 gives -1, and
                        // 7 mod -2 gives 1.
                        result = op1.IntegerValue.Value % op2.IntegerValue.Value; //Always compute using full precision
                        if (signed)
                        {
                            result = SignedMaskDecimal(result, maskBits);
                        }
                        else
                        {
                            result = MaskDecimal(result, maskBits);
                        }

                        constantNode = new ConstantNode(0, null, result);
                    }
                    else
                    {
                        constantNode = new ConstantNode(0, null, op1.FPValue.Value % op2.FPValue.Value);
                    }

                    break;
                case "expt":
                    if (op1.IntegerValue.HasValue)
                    {
                        var ret = default(decimal);
                        if (signed)
                        {
                            // These conversions are checked, so an operand outside the long range
                            // throws OverflowException. A negative exponent makes Math.Pow return
                            // a fraction, which the long cast truncates: 2 to the power -1 gives
                            // 0.
                            var val = (long) op1.IntegerValue.Value;
                            var exp = (long) op2.IntegerValue.Value;
                            var mask = maskBits < 64 ? ((1L << maskBits) - 1) : -1;
                            var shift = 64 - maskBits;
                            // The power is masked to maskBits bits, then the left and right shifts
                            // copy bit maskBits - 1 into the upper bits. For 32 bits, 2 to the
                            // power 31 = 0x80000000 becomes -2147483648. For 64 bits the mask is
                            // all ones and the shift is 0, so the value passes through.
                            ret = (decimal) ((((long) Math.Pow(val, exp)) & mask) << shift >> shift);
                        }
                        else
                        {
                            // A negative operand fails the checked conversion to ulong and throws
                            // OverflowException. The wrapper reports it as exceeding the type's
                            // range.
                            var val = (ulong) op1.IntegerValue.Value;
                            var exp = (ulong) op2.IntegerValue.Value;
                            // The unsigned result is only truncated to maskBits bits; no sign
                            // extension is applied.
                            ret = ((ulong) Math.Pow(val, exp) & (maskBits < 64 ? ((1UL << maskBits) - 1) : ulong.MaxValue));
                        }

                        constantNode = new ConstantNode(0, null, ret);
                    }
                    else
                    {
                        // Floating-point power goes straight through Math.Pow with no masking.
                        constantNode = new ConstantNode(0, null, Math.Pow(op1.FPValue.Value, op2.FPValue.Value));
                    }

                    break;
            }

            return constantNode;
        }

        /// <summary>
        /// Strings fold only for eq and ne, using C#'s ordinal, case-sensitive string equality. The
        /// result is stored as decimal 1 or 0. Any other class name returns null.
        /// </summary>
        private static ConstantNode BinaryOpString(string className, Type operandType, ConstantNode op1, ConstantNode op2)
        {
            var constantNode = default(ConstantNode);
            var boolResult = false;
            switch (className)
            {
                case "eq":
                    boolResult = op1.StringValue == op2.StringValue;
                    constantNode = new ConstantNode(0, null, boolResult ? decimal.One : decimal.Zero);
                    break;
                case "ne":
                    boolResult = op1.StringValue != op2.StringValue;
                    constantNode = new ConstantNode(0, null, boolResult ? decimal.One : decimal.Zero);
                    break;
            }

            return constantNode;
        }

        /// <summary>
        /// Folds neg or not on one integer or floating-point constant. Any other class name falls
        /// through the switch and returns null.
        /// </summary>
        private static ConstantNode UnaryOp(string className, Type operandType, ConstantNode op)
        {
            if (op == null)
            {
                return null;
            }

            // Constants with neither an integer nor a floating-point value, such as strings or
            // enumeration values, are left unfolded.
            if (!op.IntegerValue.HasValue && !op.FPValue.HasValue)
            {
                return null;
            }

            operandType = operandType.GetTypeBaseType();
            if (!(operandType is ElementaryType))
            {
                throw new ApplicationException();
            }

            //Since target type is known a priori, we carry out all the arithmetic operations
            //according to this target type and mask the result at the end. 

            ConstantNode constantNode = null;
            // The type flags choose the branch: real types negate as doubles, signed integers
            // negate as decimals, and only unsigned integers accept not.
            var real = ((ElementaryType)operandType.GetTypeBaseType()).IsReal();
            var signed = ((ElementaryType)operandType.GetTypeBaseType()).IsTypeSigned();
            var size = ((ElementaryType)operandType.GetTypeBaseType()).GetTypeSize();
            switch (className)
            {
                case "neg":
                    if (real)
                    {
                        constantNode = new ConstantNode(0, null, -(op.FPValue.Value));
                    }
                    else if (signed)
                    {
                        // Signed negation is not masked to the type's width, so for an 8-bit
                        // signed value, neg of -128 yields 128.
                        constantNode = new ConstantNode(0, null, -(op.IntegerValue.Value));
                    }
                    else
                    {
                        // Negating an unsigned integer throws, and UnaryOPTryCatch does not catch
                        // this exception.
                        throw new ApplicationException();
                    }

                    break;
                case "not":
                    if (signed || real)
                    {
                        throw new ApplicationException();
                    }
                    else
                    {
                        // The two low 32-bit words are complemented, then masked to the type size.
                        // For a BYTE holding 16#0F, the low word becomes 0xFFFFFFF0 and masking to
                        // 8 bits gives 240. The middle word is zeroed because the mask has no bits
                        // left for it.
                        constantNode = new ConstantNode(0, null,
                            MaskDecimal(UnOpDecimal(op.IntegerValue.Value, UnOpNot), size));
                    }

                    break;
            }

            return constantNode;
        }

        /// <summary>
        /// Converts a constant to another type and returns a new node, or the input node when
        /// nothing needs to change. Returns null for a missing constant, a constant with no
        /// integer, floating-point or enumeration value, an enumerated source with a non-elementary
        /// target, or an elementary pair with no matching conversion.
        /// </summary>
        public static ConstantNode Cast(Type from, Type to, ConstantNode op)
        {
            if (op == null)
            {
                return null;
            }

            if (!op.IntegerValue.HasValue && !op.FPValue.HasValue && op.EnumValue == null)
            {
                return null;
            }

            ConstantNode constantNode = null;
            // Aliases and similar types are resolved first, so every comparison below works on
            // base types.
            from = from.GetTypeBaseType();
            to = to.GetTypeBaseType();

            // Reduce the from type to its base elementary type so that
            // all the comparisons are done relatively to the base type
            if (from is SubrangeType)
            {
                from = (from as SubrangeType).IntegralType;
            }

            if (from is EnumeratedType)
            {
                if (to is ElementaryType)
                {
                    // An enumeration value becomes its index within the enumerated type. The
                    // source type is then set to the target type, so the following same-type test
                    // compares the target with itself.
                    var EnumVal = new ConstantNode(0, null, (decimal)(from as EnumeratedType).GetIndexOf(op.EnumValue));
                    constantNode = EnumVal;
                    from = to;
                }
                else
                {
                    return null;
                }
            }

            // Same type ? nothing to do !
            if (from.IsEqual(to))
            {
                //Subrange should be continuously checked
                return constantNode ?? op;
            }

            // Target type is a subrange type, compatible with the "from" type
            if (to is SubrangeType)
            {
                // The value is first converted to the subrange's integral type and then clamped.
                // For a subrange 0..10, 15 becomes 10 and -3 becomes 0. Values already inside the
                // bounds keep the converted node.
                constantNode = Cast(from, (to as SubrangeType).IntegralType, op);
                var intExpr = constantNode as ConstantNode;
                var subrangeType = (to as SubrangeType);
                if (intExpr.IntegerValue.Value > subrangeType.HighBound)
                {
                    constantNode = new ConstantNode(0, null, subrangeType.HighBound);
                }

                if (intExpr.IntegerValue.Value < subrangeType.LowBound)
                {
                    constantNode = new ConstantNode(0, null, subrangeType.LowBound);
                }
            }
            /*
             * BYTE_TO_BOOL, WORD_TO_BOOL, DWORD_TO_BOOL 
             * behaviour needed different from ST spec 
             */
            // Target type is a Bool: automatic conversion, requires true if != 0
            else if (to is ElementaryType && (to as ElementaryType).Type == ElementaryType.Kind.BOOL)
            {
                // Any non-zero value becomes 1 and zero becomes 0. A real source is tested through
                // its floating-point value, and every other source through its integer value.
                if (((ElementaryType)from).IsReal())
                {
                    constantNode = new ConstantNode(0, null, (op.FPValue.Value != 0) ? decimal.One : decimal.Zero);
                }
                else
                {
                    constantNode = new ConstantNode(0, null, (op.IntegerValue.Value != decimal.Zero) ? decimal.One : decimal.Zero);
                }
            }
            // We know from now that we will convert between elementary types, but which ones ?
            else if (to is ElementaryType && from is ElementaryType)
            {
                // tSize is the target's bit width. It is the only width the masks below use, so a
                // source value is wrapped straight into the target's range.
                var tSize = ((ElementaryType)to).GetTypeSize();
                var fSize = ((ElementaryType)from).GetTypeSize();
                switch ((from as ElementaryType).Type)
                {
                    // Convert from INT
                    // From SINT, INT, DINT
                    case ElementaryType.Kind.SINT:
                    case ElementaryType.Kind.INT:
                    case ElementaryType.Kind.DINT:
                        //definitely goes in ConstantNode, not ConstantExpression
                        if (((ElementaryType)to).IsReal())
                        {
                            // To a real target, the integer becomes a double. To an unsigned
                            // target it is masked, so DINT -1 to a 16-bit unsigned type gives
                            // 65535. To a signed target it is sign-wrapped.
                            constantNode = new ConstantNode(0, null, (double)op.IntegerValue.Value);
                        }
                        else if (!((ElementaryType)to).IsTypeSigned())
                        {
                            constantNode = new ConstantNode(0, null, MaskDecimal(op.IntegerValue.Value, tSize));
                        }
                        else
                        {
                            constantNode = new ConstantNode(0, null, SignedMaskDecimal(op.IntegerValue.Value, tSize));
                        }

                        break;
                    // From TIME, TOD
                    case ElementaryType.Kind.TIME:
                    case ElementaryType.Kind.TOD:
                        if (((ElementaryType)to).IsLongDurationOrTime())
                        {
                            // Dividing by decimal.One leaves the value unchanged, so a TIME or TOD
                            // value is multiplied by 100 for the long type: 5 becomes 500. Targets
                            // that are not long durations or times take the LINT conversion.
                            constantNode = new ConstantNode(0, null, ((op.IntegerValue.Value / decimal.One) * new decimal(100)));
                        }
                        else
                        {
                            goto case ElementaryType.Kind.LINT;
                        }

                        break;
                    case ElementaryType.Kind.DATE:
                    case ElementaryType.Kind.DT:
                        if (((ElementaryType)to).IsLongDurationOrTime())
                        {
                            // The date is rebased by subtracting LTimeConversions' start-stamp
                            // ticks and adding TimeConversions' start-stamp ticks, then multiplied
                            // by 100. The LDATE/LDT case below applies the exact inverse.
                            constantNode = new ConstantNode(0, null, (((op.IntegerValue.Value / decimal.One) -
                                                                       (decimal)LTimeConversions.StartStamp.Ticks +
                                                                       (decimal)TimeConversions.StartStamp.Ticks) *
                                                                      new decimal(100)));
                        }
                        else
                        {
                            goto case ElementaryType.Kind.LINT;
                        }

                        break;
                    // Convert from LTIME, LTOD
                    case ElementaryType.Kind.LTIME:
                    case ElementaryType.Kind.LTOD:
                        if (((ElementaryType)to).IsDurationOrTime())
                        {
                            // Decimal division is not truncated here, so an LTIME value of 150
                            // becomes 1.5 rather than 1.
                            constantNode = new ConstantNode(0, null, (op.IntegerValue.Value / new decimal(100) * decimal.One));
                        }
                        else
                        {
                            goto case ElementaryType.Kind.LINT;
                        }

                        break;
                    case ElementaryType.Kind.LDATE:
                    case ElementaryType.Kind.LDT:
                        if (((ElementaryType)to).IsDurationOrTime())
                        {
                            // Inverse of the DATE/DT step: divide by 100, then undo the
                            // start-stamp shift. A DATE value converted to LDATE and back returns
                            // to its starting value.
                            constantNode = new ConstantNode(0, null, ((op.IntegerValue.Value / new decimal(100) -
                                                                       (decimal)TimeConversions.StartStamp.Ticks +
                                                                       (decimal)LTimeConversions.StartStamp.Ticks) *
                                                                      decimal.One));
                        }
                        else
                        {
                            goto case ElementaryType.Kind.LINT;
                        }

                        break;
                    // Convert from LINT
                    case ElementaryType.Kind.LINT:
                        // Shared by the goto jumps from the time and date kinds when the target is
                        // not a matching duration or time type.
                        if (((ElementaryType)to).IsReal())
                        {
                            constantNode = new ConstantNode(0, null, (double)op.IntegerValue.Value);
                        }
                        else if (!((ElementaryType)to).IsTypeSigned())
                        {
                            constantNode = new ConstantNode(0, null, MaskDecimal(op.IntegerValue.Value, tSize));
                        }
                        else
                        {
                            constantNode = new ConstantNode(0, null, SignedMaskDecimal(op.IntegerValue.Value, tSize));
                        }

                        break;
                    // From USINT, UINT, UDINT, BOOL, BYTE, WORD, DWORD
                    case ElementaryType.Kind.USINT:
                    case ElementaryType.Kind.UINT:
                    case ElementaryType.Kind.UDINT:
                    case ElementaryType.Kind.BOOL:
                    case ElementaryType.Kind.BYTE:
                    case ElementaryType.Kind.WORD:
                    case ElementaryType.Kind.DWORD:
                        if (((ElementaryType)to).IsReal())
                        {
                            constantNode = new ConstantNode(0, null, (double)op.IntegerValue.Value);
                        }
                        else if (!((ElementaryType)to).IsTypeSigned())
                        {
                            // Example: UDINT 40000 to DINT keeps 40000, but to INT (16 bits)
                            // SignedMaskDecimal sees bit 15 set in 0x9C40 and returns 40000 -
                            // 65536 = -25536.
                            constantNode = new ConstantNode(0, null, MaskDecimal(op.IntegerValue.Value, tSize));
                        }
                        else
                        {
                            constantNode = new ConstantNode(0, null, SignedMaskDecimal(op.IntegerValue.Value, tSize));
                        }

                        break;
                    // Convert from ULINT, LWORD
                    case ElementaryType.Kind.ULINT:
                    case ElementaryType.Kind.LWORD:
                        if (((ElementaryType)to).IsReal())
                        {
                            constantNode = new ConstantNode(0, null, (double)op.IntegerValue.Value);
                        }
                        else if (!((ElementaryType)to).IsTypeSigned())
                        {
                            constantNode = new ConstantNode(0, null, MaskDecimal(op.IntegerValue.Value, tSize));
                        }
                        else
                        {
                            constantNode = new ConstantNode(0, null, SignedMaskDecimal(op.IntegerValue.Value, tSize));
                        }

                        break;
                    // From REAL
                    case ElementaryType.Kind.REAL:
                        if (((ElementaryType)to).IsReal())
                        {
                            // A REAL value is already a double, so it is returned as is for either
                            // real target.
                            constantNode = op;
                        }
                        else if (!((ElementaryType)to).IsTypeSigned())
                        {
                            // The double-to-integer cast truncates toward zero before masking, so
                            // 3.7 becomes 3, and -2.9 sent to a signed target becomes -2.
                            constantNode = new ConstantNode(0, null, MaskDecimal((decimal)((ulong)op.FPValue.Value), tSize));
                        }
                        else
                        {
                            constantNode = new ConstantNode(0, null, SignedMaskDecimal((decimal)((long)op.FPValue.Value), tSize));
                        }

                        break;
                    // From LREAL
                    case ElementaryType.Kind.LREAL:
                        // Convert to REAL
                        if (((ElementaryType)to).IsReal())
                        {
                            if (((ElementaryType)to).GetTypeSize() > 32)
                            {
                                constantNode = op; //No need to restrict the precision
                            }
                            else
                            {
                                // Rounding through float narrows an LREAL to REAL precision. For
                                // example, 0.1 becomes the double 0.100000001490116...
                                constantNode = new ConstantNode(0, null, (double)((float) op.FPValue.Value));
                            }
                        }
                        else if (!((ElementaryType)to).IsTypeSigned())
                        {
                            constantNode = new ConstantNode(0, null, MaskDecimal((decimal)((ulong)op.FPValue.Value), tSize));
                        }
                        // Convert to anything else
                        else
                        {
                            // value stored internally in between -2^63 and 2^64-1, cast to long for pos/neg detection
                            constantNode = new ConstantNode(0, null, SignedMaskDecimal((decimal)((long)op.FPValue.Value), tSize));
                        }

                        break;
                    // A source kind with no case leaves constantNode null, and null is returned.
                    default:
                        //Something went wrong
                        break;
                }
            }

            return constantNode;
        }

        private static int BinOpAnd(int x, int y)
        {
            return (int)(x & y);
        }

        private static int BinOpOr(int x, int y)
        {
            return (int)(x | y);
        }

        private static int BinOpXor(int x, int y)
        {
            return (int)(x ^ y);
        }

        /// <summary>
        /// decimal.GetBits gives four ints: three words of the 96-bit integer (low, middle, high)
        /// and a flags word with sign and scale. Only the low and middle words are combined, so the
        /// operation covers 64 bits. The high word and flags are kept from op1, and the callers
        /// mask the result to the type size.
        /// </summary>
        private static decimal BinOpDecimal(decimal op1, decimal op2, binop operation)
        {
            var p = decimal.GetBits(op1);
            var q = decimal.GetBits(op2);
            for (var i = 0; i < 2; i++)
            {
                p[i] = operation((int)p[i], (int)q[i]);
            }

            return new decimal(p);
        }

        private static int UnOpNot(int x)
        {
            return ~x;
        }

        /// <summary>
        /// Applies the operation to the low and middle words only, leaving the high word and flags
        /// as they were, so a 64-bit complement reaches at most the type mask applied afterwards.
        /// </summary>
        private static decimal UnOpDecimal(decimal op1, unop operation)
        {
            var p = decimal.GetBits(op1);
            for (var i = 0; i < 2; i++)
            {
                p[i] = operation((int)p[i]);
            }

            return new decimal(p);
        }

        /// <summary>
        /// Keeps the low maskBits bits of a value's two's-complement pattern and returns them as a
        /// non-negative whole number. Each 32-bit word is kept whole, partly masked or zeroed as
        /// maskBits counts down by 32 per word. For example, -1 with 8 bits gives 255.
        /// </summary>
        private static decimal MaskDecimal(decimal op1, int maskBits)
        {
            if (op1 < decimal.Zero)
            {
                // A negative value is replaced by 2 to the power 96 plus the value, which is its
                // 96-bit two's-complement pattern: -1 becomes all ones. Adding MaxValue before One
                // keeps the sum in range.
                op1 = decimal.MaxValue + op1 + decimal.One;
            }

            var diagnostic = decimal.GetBits(op1);
            for (var i = 0; i < 3; i++)
            {
                if (maskBits <= 0)
                {
                    diagnostic[i] = 0;
                }
                else if (maskBits < 32)
                {
                    diagnostic[i] &= (1 << maskBits) - 1;
                }

                maskBits -= 32;
            }

            // Clearing the flags word drops the sign and scale, so the three words are read as a
            // plain non-negative integer.
            diagnostic[3] = 0;
            return new decimal(diagnostic);
        }

        /// <summary>
        /// Reduces a value to a signed maskBits-bit integer. Bit maskBits - 1 is copied into every
        /// higher bit of the 96-bit pattern, and a pattern with that bit set is read back as
        /// negative.
        /// </summary>
        private static decimal SignedMaskDecimal(decimal op1, int maskBits)
        {
            if (op1 < decimal.Zero)
            {
                op1 = decimal.MaxValue + op1 + decimal.One;
            }

            var diagnostic = decimal.GetBits(op1);
            var signExtension = false;
            for (var i = 0; i < 3; i++)
            {
                // Words wholly above the width are filled with ones or zeros, according to the
                // sign bit found in the word that held the width's top bit.
                if (maskBits <= 0)
                {
                    if (signExtension)
                    {
                        diagnostic[i] = -1;
                    }
                    else
                    {
                        diagnostic[i] = 0;
                    }
                }
                else if (maskBits == 32)
                {
                    // At a width of exactly 32 in this word, the word is kept whole and its top
                    // bit is the sign.
                    signExtension = ((diagnostic[i] & int.MinValue) != 0);
                }
                else if (maskBits < 32)
                {
                    // A width ending inside this word: test bit maskBits - 1, then set every
                    // higher bit of the word to 1 for a negative value or clear them for a
                    // positive one.
                    signExtension = ((diagnostic[i] & (1 << (maskBits - 1))) != 0);
                    if (signExtension)
                    {
                        diagnostic[i] |= ~((1 << maskBits) - 1);
                    }
                    else
                    {
                        diagnostic[i] &= (1 << maskBits) - 1;
                    }
                }

                maskBits -= 32;
            }

            diagnostic[3] = 0;
            decimal ret;
            if (signExtension)
            {
                // A sign-extended pattern P stands for P minus 2 to the power 96. Example, 8 bits
                // with 200: the low word becomes 0xFFFFFFC8 and the higher words become all ones,
                // so P = 2^96 - 56 and the result is -56, which is 200 - 256.
                ret = -decimal.MaxValue + new decimal(diagnostic) - decimal.One;
            }
            else
            {
                ret = new decimal(diagnostic);
            }

            return ret;
        }
    }
}
