/*
 * Emits the jump for a return statement and renders initial values as assembler initializer text,
 * and declares helper types the generator uses elsewhere. A return jumps to the label on top of
 * m_BlockEndLabelTrackerStack, which is created on first use and then shared by later returns in
 * the same block. Initializer text is built by asking m_InitValResolver for the effective value of
 * a type, then formatting it recursively into one StringBuilder: simple values as literals,
 * structs in braces, arrays as one brace level per dimension. The nested delegates, the EpilogDesc
 * class and the EpilogOption flags describe the shape of built-in function body generators and
 * their epilogs.
 */
using RALROVO.Core.DataStructures;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    public partial class SasmCodeGeneratorV2 : RALROVO.Core.VisitorPattern.VisitorBase
    {
        private void GenerateRetval(ReturnIF constant)
        {
            // The current scope must be an ICallable, or the member access fails on null.
            FunctionPrototype fp = ((this.m_ScopesStack.Peek() as ICallable)).Prototype;
            // The top entry is popped and pushed back so that a null placeholder is replaced by a
            // real label; every later return in the same block then jumps to that same label.
            string lab = this.m_BlockEndLabelTrackerStack.Pop();
            if ((lab == null))
            {
                lab = this.GetNewLabel();
            }

            this.m_BlockEndLabelTrackerStack.Push(lab);
            if ((fp.HasReturnValue == true))
            {
                this.AppendJump("JMP", lab);
            }
            else
            {
                this.AppendJump("JMP", lab);
            }
        }

        private string CGGenerateInitVal(Type st, InitialValue @override = null)
        {
            // The resolver combines the type's own initial value with the optional override; the
            // result is prefixed with '=' to form the initializer text.
            InitialValue val = this.m_InitValResolver.GetInitialValue(st, @override);
            StringBuilder buffer = new StringBuilder();
            buffer.Append('=');
            this.CGFormatInitVal(buffer, val);
            return buffer.ToString();
        }

        private void CGGenerateInitVal(StringBuilder buffer, Type st, InitialValue @override = null)
        {
            InitialValue val = this.m_InitValResolver.GetInitialValue(st, @override);
            buffer.Append('=');
            this.CGFormatInitVal(buffer, val);
        }

        /// <summary>
        /// Returns initializer text only when the type itself or at least one of its Variable
        /// children has an explicit initial value, and an empty string otherwise. Either way, the
        /// whole type is formatted, not the child that triggered it.
        /// </summary>
        private string CGGenerateTypeInitVal(Type st)
        {
            if ((st.InitialValue != null))
            {
                return this.CGGenerateInitVal(st);
            }

            IReadOnlyList<LibraryElement> kids = st.Children;
            for (int i = 0; (i < kids.Count); i = (i + 1))
            {
                Variable v = (kids[i] as Variable);
                if (((v != null) 
                            && (v.InitialValue != null)))
                {
                    return this.CGGenerateInitVal(st);
                }
            }

            return string.Empty;
        }

        private void CGFormatInitVal(StringBuilder sb, InitialValue val)
        {
            if ((val is SimpleInitialvalue))
            {
                SimpleInitialvalue impval = (val as SimpleInitialvalue);
                // Enumerated values are written qualified by their type's full name, e.g.
                // Type.Member.
                if ((val.Type is EnumeratedType))
                {
                    sb.Append(this.GetFullSasmName(val.Type));
                    sb.Append('.');
                    sb.Append(this.GetSasmName(impval.EnumValue));
                    return;
                }
                else if (((val.Type is ReferenceType) 
                            || (val.Type is PointerType)))
                {
                    sb.Append("NULL");
                    return;
                }

                // A string value takes its padding length from the StringType; if more than one of
                // the string, real and numeric values is set, they are appended one after another.
                if ((impval.StringValue != null))
                {
                    sb.Append(this.GetSasmStringValue(impval.StringValue, ((StringType)(impval.Type)).Length));
                }

                if (impval.RealValue.HasValue)
                {
                    sb.Append(this.GetSasmStringValue(impval.RealValue.Value));
                }

                if (impval.NumericValue.HasValue)
                {
                    sb.Append(this.GetSasmStringValue(impval.NumericValue.Value));
                }
            }
            else if ((val is StructInitialvalue)) 
            {
                StructInitialvalue structval = (val as StructInitialvalue);
                sb.Append('{');
                this.CGFormatInitVal(sb, structval);
                sb.Append('}');
            }
            else if ((val is ArrayInitialvalue))
            {
                ArrayInitialvalue arrayval = (val as ArrayInitialvalue);
                this.CGFormatInitVal(sb, ((ArrayType)(val.Type)), arrayval.Values);
            }
        }

        private void CGFormatInitVal(StringBuilder sb, StructInitialvalue sval)
        {
            // Struct members are written in the order of sval.Values, separated by commas with no
            // trailing comma; the caller supplies the braces.
            bool first = true;
            foreach (StructInitialvalue.Initializator vv in sval.Values)
            {
                if ((first == false))
                {
                    sb.Append(",");
                }

                this.CGFormatInitVal(sb, vv.Value);
                first = false;
            }
        }

        /// <summary>
        /// Walks all dimensions iteratively instead of recursing. high[d] is the element count of
        /// dimension d and low[d] counts the entries already written at that depth. The innermost
        /// depth writes a whole row at once, taking initializers in order; other depths open a
        /// brace, then descend. For ARRAY[1..2,0..2], high is {2,3} and the output is
        /// {{a,b,c},{d,e,f}}. The initializer list must supply at least as many elements as the
        /// array holds, counting repeats.
        /// </summary>
        private void CGFormatInitVal(StringBuilder sb, ArrayType type, List<ArrayInitialvalue.Initializator> initializators)
        {
            int[] low = new int[type.Dimensions.Length];
            int[] high = new int[type.Dimensions.Length];

            int depth = 0;
            for (int i = 0; (i < high.Length); i = (i + 1))
            {
                high[i] = ((type.Dimensions[i].HighIndex - type.Dimensions[i].LowIndex) + 1);
            }

            char[] buffer = null;
            try
            {
                int element = -1;
                int offset = 0;
                int sequenceLength = 0;

                while ((depth >= 0))
                {
                    // A finished level closes its brace and counts one more completed entry at the
                    // parent. At depth 0 this ends the loop with depth -1.
                    if ((low[depth] == high[depth]))
                    {
                        depth = (depth - 1);
                        if ((depth >= 0))
                        {
                            low[depth] = (low[depth] + 1);
                        }

                        sb.Append('}');
                        continue;
                    }
                    else if ((low[depth] == 0))
                    {
                        sb.Append('{');
                    }
                    else
                    {
                        sb.Append(',');
                    }

                    if ((depth == (high.Length - 1)))
                    {
                        for (int i = 0; (i < high[depth]); i = (i + 1))
                        {
                            if ((i > 0))
                            {
                                sb.Append(',');
                            }

                            // sequenceLength is carried across rows, so a repeat count can
                            // continue into the next row.
                            if ((sequenceLength == 0))
                            {
                                element = (element + 1);
                                // For an initializer with arity 3, the value is formatted once and
                                // its text is captured in a pooled buffer. The next two slots copy
                                // that text, giving e.g. 0,0,0.
                                if ((initializators[element].Arity > 1))
                                {
                                    sequenceLength = (initializators[element].Arity - 1);
                                    int marker = sb.Length;
                                    this.CGFormatInitVal(sb, initializators[element].Value);
                                    offset = (sb.Length - marker);
                                    // The rented array may be longer than requested; only the
                                    // first offset characters are used. A smaller buffer is
                                    // returned to the pool before a larger one is rented.
                                    if (((buffer == null) 
                                                || (buffer.Length < offset)))
                                    {
                                        if ((buffer != null))
                                        {
                                            ArrayPool<char>.Shared.Return(buffer);
                                        }
                                        buffer = ArrayPool<char>.Shared.Rent(offset);
                                    }
                                    sb.CopyTo(marker, buffer, 0, offset);
                                }
                                else
                                {
                                    this.CGFormatInitVal(sb, initializators[element].Value);
                                }
                            }
                            else
                            {
                                sb.Append(buffer, 0, offset);
                                sequenceLength = (sequenceLength - 1);
                            }
                        }
                        // Setting low to high makes the next iteration close this row's brace.
                        low[depth] = high[depth];
                        continue;
                    }

                    low[(depth + 1)] = 0;
                    depth = (depth + 1);
                }
            }
            finally
            {
                // Returns the pooled buffer even if formatting throws.
                if ((buffer != null))
                {
                    ArrayPool<char>.Shared.Return(buffer);
                    buffer = null;
                }
            }
        }

        private class EpilogDesc
        {

            /// <summary>
            /// Flags saying how the epilog should behave; GenerateDefaultValue holds the action
            /// that emits the default value.
            /// </summary>
            public SasmCodeGeneratorV2.EpilogOption Option;

            public System.Action GenerateDefaultValue;
        }

        private delegate void BifComposableBodyGenerator(RALROVO.SharkPLC.Compiler.STLib.Function call, RALROVO.SharkPLC.Compiler.Frontend.FunctionInvocationDesc desc, bool enOrEno, string errlabel);

        /// <summary>
        /// Same signature as BifComposableBodyGenerator, but it returns an EpilogDesc describing
        /// the epilog it needs.
        /// </summary>
        private delegate SasmCodeGeneratorV2.EpilogDesc BifComposableBodyGeneratorDesc(RALROVO.SharkPLC.Compiler.STLib.Function call, RALROVO.SharkPLC.Compiler.Frontend.FunctionInvocationDesc desc, bool enOrEno, string errlabel);

        private delegate string BifGenerateComparisonCode(RALROVO.SharkPLC.Compiler.STLib.Type type);

        private delegate string BifGenerateMinMaxCode(RALROVO.SharkPLC.Compiler.STLib.Type type);

        /// <summary>
        /// Bit flags; combine and test them with bitwise operators.
        /// </summary>
        [FlagsAttribute()]
        private enum EpilogOption : int
        {

            Empty = 0,

            CustomDefaultValue = 1,

            ReportsError = 2,

            /// <summary>
            /// The value 6 is ReportsError (2) plus bit 4, so a test for the ReportsError bit also
            /// matches SkipPopOnError.
            /// </summary>
            SkipPopOnError = 6,
        }

        protected enum ExpressionKind : int
        {

            Normal = 0,

            Ref = 1,
        }

        protected enum Phase : int
        {

            First = 0,

            Second = 1,

            InitValues = 2,
        }
    }
}
