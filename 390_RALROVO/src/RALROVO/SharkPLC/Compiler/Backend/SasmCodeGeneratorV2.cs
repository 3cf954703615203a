/*
 * Generates SASM assembly text for the built-in functions of this compiler, on an evaluation stack
 * driven by instructions such as DUP, SWP and POP. Each BifGenerate method gets the call, its
 * invocation descriptor, an enOrEno flag and an error label. It pushes the argument values with
 * PushArgument or PushArgumentsSkipEnEno, reading them from the shared m_Arguments list, where
 * real arguments start at slot 2. It then appends instructions, labels and jumps. Multi-step
 * sequences take fresh labels from GetNewLabel, so that repeated calls do not clash. Only the
 * division and modulo generators return an EpilogDesc, which tells the caller whether the emitted
 * code can branch to the error label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using RALROVO.Core;
using RALROVO.Core.Gettext;
using RALROVO.Core.VisitorPattern;
using RALROVO.Core.Extensions;

using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Common;
using RALROVO.SharkPLC.Compiler.STLib;
using System.Text.RegularExpressions;
using RALROVO.SharkPLC.Compiler.Backend.Itf;
using RALROVO.SharkPLC.Compiler.Frontend;


namespace RALROVO.SharkPLC.Compiler.Backend
{
    #region ICAN for helpers

    public partial class SasmCodeGeneratorV2 : VisitorBase
    {
        #region protected members

        private const string CODE_FORMAT_INSTR = "\t{0}";
        private const string CODE_FORMAT_INSTR_COMMENT = "\t{0}\t;;{1}";
        private const string CODE_FORMAT_INSTR_PARAM = "\t{0}\t\t\t{1}";
        private const string CODE_FORMAT_INSTR_PARAM2 = "\t{0}\t\t\t{1}, {2}";
        private const string CODE_FORMAT_INSTR_PARAMN = "\t{0}\t\t\t";
        private const string CODE_FORMAT_JUMP_PARAM = "\t{0}\t\t\t@{1}";
        private const string CODE_FORMAT_INSTR_PARAM_COMMENT = "\t{0}\t\t\t{1}\t;;{2}";
        private const string CODE_FORMAT_LABEL = "@{0}:";
        private const string CODE_FORMAT_LABEL_COMMENT = "@{0}:\t;;{1}";
        private const string CODE_FORMAT_COMMENT = ";;{0}";

        // resulting AST
        private CompilationUnitNode m_AstRoot;

        // internal results
        private CompilationResults m_Results;

        #endregion private members

        #region public interface

        #region code helpers

        #region built-in functions

        /// <summary>
        /// Pushes the real arguments, then negates the top of the stack with a single NEG.
        /// </summary>
        private void BifGenerateNeg(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            PushArgumentsSkipEnEno();
            AppendInstr("NEG");
        }

        /// <summary>
        /// ADD, MUL, SUB, AND, OR, XOR and FPOW are all delegated to GenBinaryOp_2 with only the
        /// opcode changed.
        /// </summary>
        private void BifGenerateAdd(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenBinaryOp_2(call, desc, enOrEno, errlabel, "ADD");
        }

        private void BifGenerateMul(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenBinaryOp_2(call, desc, enOrEno, errlabel, "MUL");
        }

        private void BifGenerateSub(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenBinaryOp_2(call, desc, enOrEno, errlabel, "SUB");
        }

        /// <summary>
        /// The zero check on the divisor is emitted only when enOrEno is set; without it a bare DIV
        /// is emitted and the EpilogDesc has no error option.
        /// </summary>
        private EpilogDesc BifGenerateDiv(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // Target that skips the error branch when the divisor is non-zero; a label is taken
            // even when enOrEno is false and it goes unused.
            var divlabel = GetNewLabel();

            // The dividend (slot 2) must be pushed before the divisor (slot 3), so the divisor is
            // on top for DUP and DIV.
            PushArgument(2);
            PushArgument(3);

            if (enOrEno)
            {
                // The copy of the divisor is what JNZ tests, so the divisor itself stays below for
                // DIV. On zero, POP drops a value before jumping to errlabel.
                AppendInstr("DUP");
                AppendJump("JNZ", divlabel);
                AppendInstr("POP");
                AppendJump("JMP", errlabel);
                AppendLabel(divlabel);
                AppendInstr("DIV");
                // ReportsError tells the caller that this code can jump to errlabel, so the caller
                // must handle that path.
                return new EpilogDesc { Option = EpilogOption.ReportsError };
            }
            else
            {
                AppendInstr("DIV");
                return new EpilogDesc();
            }
        }

        /// <summary>
        /// Same shape as BifGenerateDiv with MOD: when enOrEno is set, a zero divisor jumps to
        /// errlabel instead of reaching MOD.
        /// </summary>
        private EpilogDesc BifGenerateMod(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            var modlabel = GetNewLabel();

            PushArgument(2);
            PushArgument(3);

            if (enOrEno)
            {
                AppendInstr("DUP");
                AppendJump("JNZ", modlabel);
                AppendInstr("POP");
                AppendJump("JMP", errlabel);
                AppendLabel(modlabel);
                AppendInstr("MOD");
                return new EpilogDesc { Option = EpilogOption.ReportsError };
            }
            else
            {
                AppendInstr("MOD");
                return new EpilogDesc();
            }
        }

        /// <summary>
        /// Pushes every real argument, then emits one ADD fewer than there are arguments, so all of
        /// them collapse into one sum. Example: three arguments give Count 5, pushes for slots 2, 3
        /// and 4, and two ADDs. The divisor is loaded from desc.DynamicCount, not from m_Arguments.
        /// </summary>
        private void BifGenerateAvg(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            for (int i = 2; i < m_Arguments.Count; i++)
            {
                PushArgument(i);
            }

            for (int i = 3; i < m_Arguments.Count; i++)
            {
                AppendInstr("ADD");
            }

            AppendInstr("LUB", desc.DynamicCount.ToString(CultureInfo.InvariantCulture));
            AppendInstr("DIV");
        }

        private void BifGenerateExpt(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenBinaryOp_2(call, desc, enOrEno, errlabel, "FPOW");
        }

        /// <summary>
        /// Pushes the value and then the shift count. Types other than BOOL use the VM's SHL
        /// directly.
        /// </summary>
        private void BifGenerateShl(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            PushArgumentsSkipEnEno();

            // special case for BOOL ... first arg is bit -> appropriate shifts by 0 will result on value unchanged but by >= 1 will result in zero
            if (desc.GetInferredType(2) == ElementaryType.Bool)
            {
                // For BOOL, JZ on the count skips to this label with the value unchanged. Any
                // other count drops the value and loads 0 in its place. NOP gives the label an
                // instruction to land on.
                var ret0 = GetNewLabel();

                AppendJump("JZ", ret0);
                AppendInstr("POP");
                AppendInstr("LUB", "0");                // "eat" argument and "produce" zero
                AppendLabel(ret0);
                AppendInstr("NOP");
            }
            else
                AppendCode("SHL");
        }

        /// <summary>
        /// Mirror of BifGenerateShl with SHR: a BOOL shifted by zero keeps its value, and by any
        /// other count becomes zero.
        /// </summary>
        private void BifGenerateShr(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            PushArgumentsSkipEnEno();

            // special case for BOOL ... first arg is bit -> appropriate shifts by 0 will result on value unchanged but by >= 1 will result in zero
            if (desc.GetInferredType(2) == ElementaryType.Bool)
            {
                var ret0 = GetNewLabel();

                AppendJump("JZ", ret0);
                AppendInstr("POP");
                AppendInstr("LUB", "0");                // "eat" argument and "produce" zero
                AppendLabel(ret0);
                AppendInstr("NOP");
            }
            else
                AppendCode("SHR");
        }

        /// <summary>
        /// The rotate width follows the size of the first argument's type. Sizes of 32 and above
        /// use the VM's ROL as is. Sizes other than 8, 16 or 32 and above emit POP, which drops the
        /// count and leaves the value unrotated.
        /// </summary>
        private void BifGenerateRol(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            PushArgumentsSkipEnEno();

            var size = BackendHelpers.GetTypeSize((ElementaryType)desc.GetInferredType(2));

            if (size == 8 || size == 16)
            {
                // For 8- and 16-bit values the count is first reduced modulo the width. After the
                // wide ROL, DUP plus SHR by the width copies the bits pushed past the type's top
                // back down, and OR folds them into the low bits. Example for BYTE: bits rotated
                // into bits 8 and up are shifted right by 8 and ORed into bits 0 and up.
                AppendInstr("LUB", size.ToString(CultureInfo.InvariantCulture));
                AppendInstr("MOD");
                AppendInstr("ROL");
                AppendInstr("DUP");
                AppendInstr("LUB", size.ToString(CultureInfo.InvariantCulture));
                AppendInstr("SHR");
                AppendInstr("OR");
            }
            else if (size >= 32)
                AppendCode("ROL");
            else
                AppendCode("POP");
        }

        /// <summary>
        /// Same structure as BifGenerateRol, but it undoes a right rotation.
        /// </summary>
        private void BifGenerateRor(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            PushArgumentsSkipEnEno();

            var size = BackendHelpers.GetTypeSize((ElementaryType)desc.GetInferredType(2));

            if (size == 8 || size == 16)
            {
                // After the wide ROR, the bits shifted out of the bottom sit at the top of the
                // word. Shifting right by 32 minus the width brings them down just under the
                // type's top. For a BYTE that is a shift by 24, so bits 31..24 land in bits 7..0
                // before the OR.
                AppendInstr("LUB", size.ToString(CultureInfo.InvariantCulture));
                AppendInstr("MOD");
                AppendInstr("ROR");
                AppendInstr("DUP");
                AppendInstr("LUB", (32 - size).ToString(CultureInfo.InvariantCulture));
                AppendInstr("SHR");
                AppendInstr("OR");
            }
            else if (size >= 32)
                AppendCode("ROR");
            else
                AppendCode("POP");
        }

        private void BifGenerateAnd(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenBinaryOp_2(call, desc, enOrEno, errlabel, "AND");
        }

        private void BifGenerateOr(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenBinaryOp_2(call, desc, enOrEno, errlabel, "OR");
        }

        private void BifGenerateXor(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenBinaryOp_2(call, desc, enOrEno, errlabel, "XOR");
        }

        /// <summary>
        /// NOT flips every bit of the stack word, so narrow types are masked back to their width
        /// afterwards. Example for BYTE: 0x0F becomes a word ending in F0, and AND 0xFF (emitted as
        /// the decimal 255) leaves 0xF0. Types not listed in the switch keep the unmasked NOT
        /// result.
        /// </summary>
        private void BifGenerateNot(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            var argtype = (ElementaryType)desc.GetInferredType(2);

            PushArgumentsSkipEnEno();

            AppendInstr("NOT");

            switch (argtype.Type)
            {
                case ElementaryType.Kind.BOOL:
                    AppendInstr("LUD", 1.ToString(CultureInfo.InvariantCulture));
                    AppendInstr("AND");
                    break;
                case ElementaryType.Kind.BYTE:
                    AppendInstr("LUD", 0xFF.ToString(CultureInfo.InvariantCulture));
                    AppendInstr("AND");
                    break;
                case ElementaryType.Kind.WORD:
                    AppendInstr("LUD", 0xFFFF.ToString(CultureInfo.InvariantCulture));
                    AppendInstr("AND");
                    break;
            }
        }

        private void BifGenerateAddPtr(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGeneratePtrArith(call, desc, enOrEno, errlabel, "ADD");
        }

        private void BifGenerateSubPtr(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGeneratePtrArith(call, desc, enOrEno, errlabel, "SUB");
        }

        /// <summary>
        /// Moves a pointer by a number of elements, not bytes. The element count is scaled by the
        /// size of the pointer's target type before oper is applied to the address.
        /// </summary>
        private void BifGeneratePtrArith(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel, string oper)
        {
            var ptrtype = (PointerType)desc.GetInferredType(2);

            // push first arg — an address
            PushArgument(2);

            // A constant count needs no runtime MUL: a single LUD is emitted whose operand is the
            // symbolic text "sizeof(T) * n". For a count of 3 that is "sizeof(T) * 3".
            if (desc.GetIthExpression(3).ConstantValue != null)
            {
                AppendInstr("LUD", "sizeof(" + GetFullSasmName(ptrtype.TargetType) + ") * " + GetSasmStringValue(desc.GetIthExpression(3).ConstantValue.IntegerValue));
            }
            else
            {

                // the number of elements to move by ... this can be < 0
                PushArgument(3);

                // the size of a single element
                AppendInstr("LUD", "sizeof(" + GetFullSasmName(ptrtype.TargetType) + ")");

                AppendInstr("MUL");
            }

            // The address pushed first stays beneath the scaled offset, so ADD or SUB leaves the
            // moved address.
            AppendInstr(oper);
        }

        // builds generic comparisons code such as:  A < B, A <= B, A > B, A >= B, A == B, A != B and so on.
        // in the case there is more than 2 arguments in A < B < C < D, for example, it generates a loop with
        // O(n) iterations where n is the number of argument. the loop is incremental-progressive.
        //      E.g. for arguments A, B, C, D to A < B < C < D, the loop structure will be :
        //      iteration 1 :: ( A < B )
        //      iteration 2 :: ( A < B ) && ( B < C )
        //      iteration 3 :: ( A < B ) && ( B < C ) && ( C < D )
        private void BifGenerateComp(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel, BifGenerateComparisonCode compoper, NaryExpressionNode.Oper oper)
        {
            var argtype = desc.GetInferredType(2);     // they are sure to be all the same

            // if there are just 2 argument ... generate code for the single comparison only ...
            if (m_Arguments.Count - 2 == 2)
            {
                // m_Arguments.Count - 2 is the number of real arguments. Exactly two gives one
                // comparison opcode, chosen by compoper for the argument type.
                GenBinaryOp_2(call, desc, enOrEno, errlabel, compoper(argtype));
            }
            else
            {
                var cdlabel = GetNewLabel();
                var chklabel = GetNewLabel();
                var finlabel = GetNewLabel();

                AppendComment("comparison implementation");

                PushArgumentsSkipEnEno();
                // The accumulator starts at 1 so that the ANDs only clear it. The counter below it
                // is Count - 3, the number of adjacent pairs. Example: A < B < C < D gives Count
                // 6, a counter of 3 and three comparisons.
                AppendInstr("LUB", "1");
                AppendInstr("LUB", (m_Arguments.Count - 3).ToString(CultureInfo.InvariantCulture));
                AppendLabel(chklabel);
                // The loop ends when the counter is zero. Each pass rearranges the stack with SWPs
                // so one adjacent pair is compared, ANDs that result into the accumulator, and
                // decrements the counter.
                AppendInstr("DUP");
                AppendJump("JZ", cdlabel);
                AppendInstr("SWP", "2");
                AppendInstr("SWP", "1");
                AppendInstr("SWP", "3");
                AppendInstr("DUP");
                AppendInstr("SWP", "2");
                AppendInstr(compoper(argtype));
                AppendInstr("SWP", "1");
                AppendInstr("SWP", "3");
                AppendInstr("AND");
                AppendInstr("SWP", "1");
                AppendInstr("LUB", "1");
                AppendInstr("SUB");
                AppendJump("JMP", chklabel);

                // At exit this drops the zero counter and one remaining argument under the
                // accumulator, so only the combined result stays on the stack.
                AppendLabel(cdlabel);
                AppendInstr("POP");
                AppendInstr("SWP", "1");
                AppendInstr("POP");

                AppendComment("end of comparison implementation");
            }
        }

        private void BifGenerateLE(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateComp(call, desc, enOrEno, errlabel, BifGenerateComparisonCodeLE, NaryExpressionNode.Oper.LessEq);
        }

        private void BifGenerateGE(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateComp(call, desc, enOrEno, errlabel, BifGenerateComparisonCodeGE, NaryExpressionNode.Oper.GreaterEq);
        }

        private void BifGenerateLT(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateComp(call, desc, enOrEno, errlabel, BifGenerateComparisonCodeLT, NaryExpressionNode.Oper.Less);
        }

        private void BifGenerateGT(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateComp(call, desc, enOrEno, errlabel, BifGenerateComparisonCodeGT, NaryExpressionNode.Oper.Greater);
        }

        private void BifGenerateEQ(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateComp(call, desc, enOrEno, errlabel, BifGenerateComparisonCodeEQ, NaryExpressionNode.Oper.Equal);
        }

        private void BifGenerateNE(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateComp(call, desc, enOrEno, errlabel, BifGenerateComparisonCodeNEQ, NaryExpressionNode.Oper.NotEqual);
        }

        /// <summary>
        /// Converts an unsigned value to packed BCD, with one decimal digit per 4 bits of the
        /// return type. Destinations narrower than 4 bits just get TNZ on the argument, which turns
        /// it into a truth value.
        /// </summary>
        private void BifGenerateToBcdBitBase(Function call, FunctionInvocationDesc desc, string containingVMConversion)
        {
            var desttype = (ElementaryType)desc.GetInferredReturnType();

            var typesize   = BackendHelpers.GetTypeSize(desttype);
            var lb1        = GetNewLabel();
            var lb2        = GetNewLabel();

            if (typesize<4)                         // smallest dest is BYTE so 2x4bit
            {
                PushArgumentsSkipEnEno();
                AppendInstr("TNZ");
            }
            else
            {
                // The digit count is the destination width divided by 4. Example: an 8-bit
                // destination gives 2 digits.
                var cycles = typesize >> 2;

                PushArgumentsSkipEnEno();
                // The counter operand is put into the instruction text itself, not passed as a
                // separate parameter.
                AppendInstr("LUB " + cycles.ToString(CultureInfo.InvariantCulture));
                // First loop: takes value MOD 10 as the next digit and converts it with
                // containingVMConversion. It leaves the value divided by 10 for the next pass and
                // loops while JPL sees the decremented counter.
                AppendLabel(lb1);
                AppendInstr("SWP", "1");
                AppendInstr("DUP");
                AppendInstr("LUB", "10");
                AppendInstr("MOD");
                AppendInstr(containingVMConversion);
                AppendInstr("SWP", "1");
                AppendInstr("LUB", "10");
                AppendInstr("DIV");
                AppendInstr("SWP", "1");
                AppendInstr("SWP", "2");
                AppendInstr("LUB", "1");
                AppendInstr("SUB");
                AppendInstr("DUP");
                AppendJump("JPL", lb1);
                AppendInstr("POP");
                AppendInstr("POP");
                // Second loop: combines the digits on the stack with ROL by 4 and OR, packing them
                // four bits apart. Example: 42 to an 8-bit result gives the digits 2 and 4, packed
                // as 0x42.
                AppendInstr("LUB", (cycles - 1).ToString(CultureInfo.InvariantCulture));
                AppendLabel(lb2);
                AppendInstr("SWP", "2");
                AppendInstr("SWP", "1");
                AppendInstr("LUB", "4");
                AppendInstr("ROL");
                AppendInstr("OR");
                AppendInstr("SWP", "1");
                AppendInstr("LUB", "1");
                AppendInstr("SUB");
                AppendInstr("DUP");
                AppendJump("JPL", lb2);
                AppendInstr("POP");
            }
        }

        private void BifGenerateToBcdBool(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // BOOL, BYTE, WORD and DWORD conversions all use CUD; only the LWORD variant switches
            // to CUQ.
            BifGenerateToBcdBitBase(call, desc, "CUD");
        }

        private void BifGenerateToBcdByte(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateToBcdBitBase(call, desc, "CUD");
        }

        private void BifGenerateToBcdWord(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateToBcdBitBase(call, desc, "CUD");
        }

        private void BifGenerateToBcdDword(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateToBcdBitBase(call, desc, "CUD");
        }

        private void BifGenerateToBcdLword(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
                BifGenerateToBcdBitBase(call, desc, "CUQ");
        }

        /// <summary>
        /// Reverses BifGenerateToBcdBitBase, reading one decimal digit per 4-bit nibble of the
        /// source. ContainingVMConversion converts each digit, and ContainingTypeLoad is the load
        /// used for the final mask.
        /// </summary>
        private void BifGenerateBcdToUintBase(Function call, FunctionInvocationDesc desc, string ContainingVMConversion, string ContainingTypeLoad)
        {
            var desttype = (ElementaryType)desc.GetInferredReturnType();
            var origtype = (ElementaryType)desc.GetInferredType(2);

            // A BOOL source is reported as an invalid call argument, and the method returns with
            // no code emitted.
            if (origtype == ElementaryType.Bool)
            {
                SemanticMessage.EmitError(desc.ExpressionNode, CompilerMessageCode.CallArgumentInvalid, GT._("bool must not be used for BCD conversions"));
                return;
            }

            var lb1 = GetNewLabel();
            var lb2 = GetNewLabel();
            // Nibble count of the source. Example: a 16-bit source gives 4 nibbles.
            var sz  = BackendHelpers.GetTypeSize(origtype) / 4;
            // Mask with one bit set for each bit of the destination. Example: an 8-bit destination
            // gives 255. It is only emitted when the destination is narrower than 32 bits.
            var and = ((ulong)1 << (int)BackendHelpers.GetTypeSize(desttype)) - (ulong)1;      // to mask out accessive bits

            PushArgumentsSkipEnEno();

            AppendInstr("LUB", sz.ToString(CultureInfo.InvariantCulture));
            // First loop: AND 15 isolates the low nibble as a digit, and ROR by 4 brings the next
            // nibble down. JPL repeats this while the decremented counter allows.
            AppendLabel(lb1);
            AppendInstr("SWP", "1");
            AppendInstr("DUP");
            AppendInstr("LUB", "15");
            AppendInstr("AND");
            AppendInstr(ContainingVMConversion);
            AppendInstr("SWP", "1");
            AppendInstr("LUB", "4");
            AppendInstr("ROR");
            AppendInstr("SWP", "1");
            AppendInstr("SWP", "2");
            AppendInstr("LUB", "1");
            AppendInstr("SUB");
            AppendInstr("DUP");
            AppendJump("JPL", lb1);
            AppendInstr("POP");
            AppendInstr("POP");
            // Second loop: multiplies the running value by 10 and adds the next digit. Example:
            // 0x42 gives the nibbles 2 and 4, and 4 * 10 + 2 = 42.
            AppendInstr("LUB", (sz - 1).ToString(CultureInfo.InvariantCulture));
            AppendLabel(lb2);
            AppendInstr("SWP", "2");
            AppendInstr("SWP", "1");
            AppendInstr("LUB", "10");
            AppendInstr("MUL");
            AppendInstr("ADD");
            AppendInstr("SWP", "1");
            AppendInstr("LUB", "1");
            AppendInstr("SUB");
            AppendInstr("DUP");
            AppendJump("JPL", lb2);
            AppendInstr("POP");

            // thow away overflowed bits ...

            if (BackendHelpers.GetTypeSize(desttype) < 32)
            {
                // Digits can add up to more than the destination can hold, so the result is ANDed
                // with the mask to drop the bits above its width.
                AppendInstr(ContainingTypeLoad, and.ToString(CultureInfo.InvariantCulture));
                AppendInstr("AND");
            }
        }

        private void BifGenerateBcdToUsint(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // USINT, UINT and UDINT all use the 32-bit pair CUD/LUD; only the ULINT variant uses
            // CUQ/LUQ.
            BifGenerateBcdToUintBase(call, desc, "CUD", "LUD");
        }

        private void BifGenerateBcdToUint(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateBcdToUintBase(call, desc, "CUD", "LUD");
        }

        private void BifGenerateBcdToUdint(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateBcdToUintBase(call, desc, "CUD", "LUD");
        }

        private void BifGenerateBcdToUlint(Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateBcdToUintBase(call, desc, "CUQ", "LUQ");
        }

        #endregion

        #endregion

        #region members and delegates

        /// <summary>
        /// The constant-load, variable-load, variable-store and type tables each appear twice: as a
        /// key/value array and as a dictionary with the same ElementaryType keys and string values.
        /// </summary>
        private static KeyValuePair<ElementaryType, string>[] m_STType2SasmConstLD;

        private static Dictionary<ElementaryType, string> m_STType2SasmConstLDDict;

        private static KeyValuePair<ElementaryType, string>[] m_STType2SasmVarLD;

        private static Dictionary<ElementaryType, string> m_STType2SasmVarLDDict;

        private static KeyValuePair<ElementaryType, string>[] m_STType2SasmVarST;

        private static Dictionary<ElementaryType, string> m_STType2SasmVarSTDict;

        private static KeyValuePair<ElementaryType, string>[] m_STType2SasmType;

        private static Dictionary<ElementaryType, string> m_STType2SasmTypeDict;

        private static Regex m_Regex;

        #endregion

        #endregion
    }

    #endregion
}
