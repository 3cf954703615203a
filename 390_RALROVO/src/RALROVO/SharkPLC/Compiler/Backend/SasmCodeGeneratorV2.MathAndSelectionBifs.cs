/*
 * Emits stack-machine code for built-in math and selection functions: trigonometric and
 * logarithmic operations, NaN and infinity tests, MIN/MAX/LIMIT/SEL/MUX, and per-type comparison
 * and min/max snippets. GenConditionalEval wraps a body generator: it may skip the body, runs it,
 * and then lays out the skip, error and ok labels. The body's EpilogDesc decides whether the error
 * path must drop a leftover operand and which fallback value is pushed. Bodies read operands from
 * the shared m_Arguments list and write into the current code builder. The string-typed comparison
 * and min/max helpers build their snippet in a nested builder that has to be popped before
 * returning.
 */
using System;
using System.Globalization;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ImageParser;
using ST = RALROVO.SharkPLC.Compiler.STLib;
using SH = RALROVO.SharkPLC.Compiler.Frontend;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    public partial class SasmCodeGeneratorV2 : VisitorBase
    {
        /// <summary>
        /// Wraps one built-in call: an optional gate on argument 1, then the body, then an epilog
        /// chosen from the body's EpilogDesc.Option and from whether argument 0 was given. Only
        /// exact option combinations match, so a new flag mix falls through to the final branch of
        /// each chain. ReportsError means the body jumps to lerrend with a spare value on the
        /// stack, which the epilog POPs before pushing a fallback. SkipPopOnError means the
        /// fallback is already pushed when the jump happens. CustomDefaultValue means the fallback
        /// comes from result.GenerateDefaultValue rather than the return type's initial value.
        /// </summary>
        private void GenConditionalEval(ST.Function call, FunctionInvocationDesc desc, BifComposableBodyGeneratorDesc body)
        {
            // Both flags depend only on whether the argument was written in the call, not on its
            // value; the value of argument 1 is tested at run time below.
            var skipeval = m_Arguments[1].IsEmpty == false;
            var hasEN = m_Arguments[0].IsEmpty == false;
            var lokok = GetNewLabel();          // signals success or EN = false
            var lerrend = GetNewLabel();        // signals error cases
            var lok = GetNewLabel();            // all ok common exit point
            // When argument 1 evaluates to zero, the body is jumped over and control reaches
            // lokok, where a fallback value is pushed so the stack depth matches the evaluated
            // path.
            if (skipeval)
            {
                PushArgument(1);
                AppendJump("JZ", lokok);
            }

            // here goes the logic generation ... if the implementation does not care about
            // whether EN and/or ENO flag then expect that this callback will return a
            // composable value.

            var result = body(call, desc, hasEN, lerrend);

            // Only when argument 0 is present does the epilog write ENO: true on the straight
            // path, false on both the skip and the error path.
            if (hasEN)
            {
                GenerateEnoSet(true);
                // Error and skip paths share the ENO=false tail here. The skip path pushes the
                // custom default and falls into the error label. The error jump arrives with its
                // value already pushed, so no POP is emitted.
                if (result.Option == (EpilogOption.CustomDefaultValue | EpilogOption.SkipPopOnError))
                {
                    AppendJump("JMP", lok);
                    if (skipeval)
                    {
                        AppendLabel(lokok, "skip eval");
                        result.GenerateDefaultValue();
                    }
                    AppendLabel(lerrend, "error");
                    GenerateEnoSet(false);
                }
                else if (result.Option == (EpilogOption.CustomDefaultValue | EpilogOption.ReportsError))
                {
                    // The error label is placed before the skip label so that the POP discards
                    // only the body's leftover operand; the skip path enters after the POP,
                    // because nothing was pushed on that path.
                    AppendJump("JMP", lok);
                    AppendLabel(lerrend, "error");
                    AppendInstr("POP");
                    if (skipeval)
                    {
                        AppendLabel(lokok, "skip eval");
                    }
                    result.GenerateDefaultValue();
                    GenerateEnoSet(false);
                }
                else if (result.Option == EpilogOption.CustomDefaultValue)
                {
                    // With no error option, the body never jumps to lerrend, so only the skip path
                    // needs an epilog and nothing is emitted when argument 1 is absent.
                    if (skipeval)
                    {
                        AppendJump("JMP", lok);
                        AppendLabel(lokok, "skip eval");
                        result.GenerateDefaultValue();
                        GenerateEnoSet(false);
                    }
                }
                else if(result.Option == EpilogOption.SkipPopOnError)
                {
                    // Same layout as the custom-default case above, but the skip value is the
                    // initial value of the inferred return type.
                    AppendJump("JMP", lok);
                    if (skipeval)
                    {
                        AppendLabel(lokok, "skip eval");
                        GenerateInitialValue(desc.GetInferredReturnType());
                    }
                    AppendLabel(lerrend, "error");
                    GenerateEnoSet(false);
                }
                else if (result.Option == EpilogOption.ReportsError)
                {
                    // This is the layout used by BifGenerateMath with a bound check. For example,
                    // ASIN(2) jumps here, drops its operand, pushes the return type's initial
                    // value and clears ENO.
                    AppendJump("JMP", lok);
                    AppendLabel(lerrend, "error");
                    AppendInstr("POP");
                    if (skipeval)
                    {
                        AppendLabel(lokok, "skip eval");
                    }
                    GenerateInitialValue(desc.GetInferredReturnType());
                    GenerateEnoSet(false);
                }
                else
                {
                    // With no error handling requested, the skip path still pushes the return
                    // type's initial value so both paths leave one result.
                    if (skipeval)
                    {
                        AppendJump("JMP", lok);
                        AppendLabel(lokok, "skip eval");
                        GenerateInitialValue(desc.GetInferredReturnType());
                        GenerateEnoSet(false);
                    }
                }

                // Every hasEN branch ends at lok, including ones where nothing jumps to it.
                AppendLabel(lok, "ok");
            }
            else
            {
                // Without argument 0, no ENO is written, but the skip and error layouts mirror the
                // branches above.
                if (skipeval)
                {
                    // This jump is emitted before the option is inspected, so every branch below
                    // lies outside the straight-line path of the evaluated body.
                    AppendJump("JMP", lok);
                    if (result.Option == (EpilogOption.CustomDefaultValue | EpilogOption.SkipPopOnError))
                    {
                        AppendLabel(lokok, "skip eval");
                        result.GenerateDefaultValue();
                        AppendLabel(lerrend, "error");
                    }
                    else if (result.Option == (EpilogOption.CustomDefaultValue | EpilogOption.ReportsError))
                    {
                        // The error label comes first so that its POP runs only for errors; the
                        // skip path has no spare operand and enters below the POP.
                        AppendLabel(lerrend, "error");
                        AppendInstr("POP");
                        AppendLabel(lokok, "skip eval");
                        result.GenerateDefaultValue();
                    }
                    else if (result.Option == EpilogOption.CustomDefaultValue)
                    {
                        AppendLabel(lokok, "skip eval");
                        result.GenerateDefaultValue();
                    }
                    else if (result.Option == EpilogOption.SkipPopOnError)
                    {
                        AppendLabel(lokok, "skip eval");
                        GenerateInitialValue(desc.GetInferredReturnType());
                        AppendLabel(lerrend, "error");
                    }
                    else if (result.Option == EpilogOption.ReportsError)
                    {
                        AppendLabel(lerrend, "error");
                        AppendInstr("POP");
                        AppendLabel(lokok, "skip eval");
                        GenerateInitialValue(desc.GetInferredReturnType());
                    }
                    else
                    {
                        AppendLabel(lokok, "skip eval");
                        GenerateInitialValue(desc.GetInferredReturnType());
                    }
                    AppendLabel(lok, "ok");
                }
                else
                {
                    // Without the gate, the evaluated path falls straight into the error label, so
                    // the body's value and the pushed fallback both end up as the single result.
                    if (result.Option == (EpilogOption.CustomDefaultValue | EpilogOption.SkipPopOnError))
                    {
                        AppendLabel(lerrend, "error");
                    }
                    else if (result.Option == (EpilogOption.CustomDefaultValue | EpilogOption.ReportsError))
                    {
                        // Here lok is both jumped to and placed inside this branch, because the
                        // other no-gate branches never emit it.
                        AppendJump("JMP", lok);
                        AppendLabel(lerrend, "error");
                        AppendInstr("POP");
                        result.GenerateDefaultValue();
                        AppendLabel(lok, "ok");
                    }
                    else if (result.Option == EpilogOption.SkipPopOnError)
                    {
                        AppendLabel(lerrend, "error");
                    }
                    else if (result.Option == EpilogOption.ReportsError)
                    {
                        AppendJump("JMP", lok);
                        AppendLabel(lerrend, "error");
                        AppendInstr("POP");
                        GenerateInitialValue(desc.GetInferredReturnType());
                        AppendLabel(lok, "ok");
                    }
                }
            }
        }

        #region Binary operations generators

        /// <summary>
        /// Left-folds the operator over every argument from the first input on. For example, with
        /// inputs a, b and c, it emits push a, push b, op, push c, op, giving (a op b) op c.
        /// </summary>
        private void GenBinaryOp_2(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel, string opsasm)
        {
            // push 2rd parameter on the stack
            PushArgument(FuncInCallIdx._1st);
            // With a single input, the loop does not run and the pushed value is the result
            // unchanged.
            for (int i = FuncInCallIdx._2nd; i < m_Arguments.Count; i++)
            {
                // push next parameter on the stack
                PushArgument(i);
                // generate the operation code ... 
                AppendInstr(opsasm);
            }
        }

        /// <summary>
        /// Leaves the first input on the stack as the call's result, with no instruction applied.
        /// </summary>
        private void GenNoOp(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            this.PushArgument(FuncInCallIdx._1st);
        }

        #endregion

        #region Mathematical functions implementation: trygonometry, arythmetic, etc ...

        /// <summary>
        /// Common implementation of error generation, which has the simple check if EN has been specified.
        /// Once it has been determined checked then there will be sasm instruction added to perform
        /// this very action.
        /// </summary>
        /// <param name="min">Min boundary of the argument or null if there is not such.</param>
        /// <param name="max">Max boundary of the argument or null if there is not such.</param>
        /// <param name="enOrEno">Skip generating error handling.</param>
        /// <param name="errlabel">The error label .. which has to be used in here.</param>
        /// <param name="sasmInstr">The instruction to be added to the routinecode.</param>
        /// <returns>The descriptor which shows what will be the processing.</returns>
        private EpilogDesc BifGenerateMath(double? min, double? max, bool enOrEno, string errlabel,  string sasmInstr)
        {
            // skip 1st two arguments, cause they are always EN / ENO ... and here they do not represent
            // any meaning.
            PushArgumentsSkipEnEno();
            // Bounds are checked only when the caller handles errors, and both checks are
            // inclusive because the jumps are strict. For example, with max 1, the value 1 passes
            // and 1.0001 jumps to errlabel.
            if (enOrEno)
            {
                // case for generation of the check ... 
                var dmin = min?.ToString(CultureInfo.InvariantCulture);
                // The invariant culture keeps a dot as the decimal separator in the emitted
                // literal, so 0.5 is written as "0.5" whatever the machine locale.
                var dmax = max?.ToString(CultureInfo.InvariantCulture);
                var okl = GetNewLabel();
                var errl = GetNewLabel();
                var endl = GetNewLabel();
                // DUP keeps the operand on the stack for the operation after the comparison
                // consumes the copy; on a failed check, that operand is what the ReportsError
                // epilog POPs.
                if (max != null)
                {
                    AppendInstr("DUP");
                    AppendInstr("LF", dmax);
                    AppendJump("JGT", errlabel, "upper limit exceeded ..");
                }
                // Only an upper bound, only a lower bound, or both may be checked; ASIN and ACOS
                // pass both, while LN, LOG and SQRT pass only 0 as the lower bound.
                if (min != null)
                {
                    AppendInstr("DUP");
                    AppendInstr("LF", dmin);
                    AppendJump("JLT", errlabel, "lower limit exceeded ..");
                }
                // perform the operation itself
                AppendInstr(sasmInstr);
                // ReportsError tells GenConditionalEval to place a POP at the error label, because
                // the jump above leaves the argument on the stack.
                return new EpilogDesc() { Option = EpilogOption.ReportsError };
            }
            else
            {
                // Without EN/ENO handling no check is emitted, so nothing jumps to errlabel and a
                // default descriptor is returned.
                AppendInstr(sasmInstr);
                return new EpilogDesc();
            }
        }

        /// <summary>
        /// Pushes the single input, then FNAN replaces it with the NaN test result.
        /// </summary>
        private void BifGenerateIsNan(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FNAN");
        }

        /// <summary>
        /// FINF's result is tested with TNZ, so both infinities count, while the positive and
        /// negative variants below test its sign with TPL and TMI.
        /// </summary>
        private void BifGenerateIsInfinity(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FINF");
            AppendInstr("TNZ");
        }

        private void BifGenerateIsPositiveInfinity(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FINF");
            AppendInstr("TPL");
        }

        private void BifGenerateIsNegativeInfinity(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FINF");
            AppendInstr("TMI");
        }


        private void BifGenerateAbs(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("ABS");
        }

        /// <summary>
        /// Domain is -1 to 1 inclusive; with EN/ENO handling, ACOS(1.5) takes the error path
        /// instead of running FACOS.
        /// </summary>
        private EpilogDesc BifGenerateACos(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            return BifGenerateMath(-1, 1, enOrEno, errlabel, "FACOS");
        }

        private void BifGenerateACosh(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FACOSH");
        }

        /// <summary>
        /// Same -1 to 1 inclusive domain check as ACOS, applied before FASIN.
        /// </summary>
        private EpilogDesc BifGenerateASin(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            return BifGenerateMath(-1, 1, enOrEno, errlabel, "FASIN");
        }

        private void BifGenerateASinh(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FASINH");
        }

        private void BifGenerateATan(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FATAN");
        }

        private void BifGenerateATanh(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FATANH");
        }

        private void BifGenerateCos(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FCOS");
        }

        private void BifGenerateCosh(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FCOSH");
        }

        private void BifGenerateSin(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FSIN");
        }

        private void BifGenerateSinh(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FSINH");
        }

        private void BifGenerateTan(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FTAN");
        }

        private void BifGenerateTanh(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FTANH");
        }

        private void BifGenerateExp(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FEXP");
        }

        private void BifGenerateExp2(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FEXP2");
        }

        private void BifGenerateExp10(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FEXP10");
        }

        /// <summary>
        /// Lower bound 0 only; negative inputs take the error path when EN/ENO handling is active.
        /// </summary>
        private EpilogDesc BifGenerateLn(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            return BifGenerateMath(0, null, enOrEno, errlabel, "FLN");
        }

        /// <summary>
        /// Same lower bound 0 check as LN, applied before FLOG10.
        /// </summary>
        private EpilogDesc BifGenerateLog(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            return BifGenerateMath(0, null, enOrEno, errlabel, "FLOG10");
        }

        private void BifGenerateRand(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FRAND");
        }

        private void BifGenerateCeil(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("CEIL");
        }
        private void BifGenerateFloor(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // push the 2nd arg on the stack
            PushArgumentsSkipEnEno();
            AppendInstr("FLOOR");
        }

        /// <summary>
        /// Lower bound 0 only: SQRT(-4) jumps to the error label, while SQRT(0) runs FSQRT.
        /// </summary>
        private EpilogDesc BifGenerateSqrt(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            return BifGenerateMath(0, null, enOrEno, errlabel, "FSQRT");
        }

        #endregion

        #region Function generators (selection) ...

        /// <summary>
        /// Reduces all inputs pairwise with the code returned by compoper, using the type inferred
        /// for the first input.
        /// </summary>
        private void BifGenerateMinMax(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel, BifGenerateMinMaxCode compoper)
        {
            // get information for the operator itself ... 
            var ftype = desc.GetInferredType(FuncInCallIdx._1st);
            PushArgumentsSkipEnEno();
            // Count includes the two EN/ENO slots, so Count - 3 is one fewer than the number of
            // inputs. For example, MAX(a, b, c) has Count 5 and emits two MAX2 instructions.
            for (int i = 0; i < m_Arguments.Count - 3; i++)
            {
                // compoper is called on each pass rather than once, because the string variant
                // allocates a fresh label per call and reusing one snippet would duplicate that
                // label.
                AppendInstr(compoper(ftype));
            }
        }

        private void BifGenerateMax(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateMinMax(call, desc, enOrEno, errlabel, BifGenerateMaxCode);
        }

        private void BifGenerateMin(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateMinMax(call, desc, enOrEno, errlabel, BifGenerateMinCode);
        }

        /// <summary>
        /// Chooses between the second and third arguments by the first: zero keeps the second, any
        /// other value keeps the third.
        /// </summary>
        private void BifGenerateSel(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            var lok = GetNewLabel();
            PushArgument(FuncInCallIdx._2nd);
            PushArgument(FuncInCallIdx._3rd);
            PushArgument(FuncInCallIdx._1st);
            AppendJump("JZ", lok);
            // source is on 1st place in the stack, target on 2nd
            AppendInstr("SWP", "1");
            // Without the swap, the stack holds the second argument below the third, and POP drops
            // the third. After the swap, POP drops the second, so the third remains.
            AppendLabel(lok);
            AppendInstr("POP");
        }

        /// <summary>
        /// Emits a chain of equality tests of the selector against 0, 1, 2 and so on, with one case
        /// per remaining argument. Each match drops the selector, pushes that argument and jumps to
        /// lok.
        /// </summary>
        private EpilogDesc BifGenerateMux(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string lerrend)
        {
            var lok = GetNewLabel();
            var lnext = GetNewLabel();
            // The selector stays on the stack through the whole chain and is duplicated for each
            // test, so every exit, matched or not, must POP it once.
            PushArgument(FuncInCallIdx._1st);
            
            // cases iterate ...
            AppendInstr("DUP");
            // The argument right after the selector is matched by selector value 0.
            AppendInstr("LUB", "0");
            AppendInstr("TEQ");
            AppendJump("JZ", lnext);
            AppendInstr("POP");
            PushArgument(FuncInCallIdx._2nd);
            AppendJump("JMP", lok);
            
            // The selector value compared for argument i is i - 3, so consecutive arguments match
            // consecutive selector values continuing from the first case.
            for (int i=FuncInCallIdx._3rd; i < m_Arguments.Count; i++)
            {
                AppendLabel(lnext, "//case " + i);
                // lnext is reassigned right after it is placed, so each failed test jumps to the
                // next case, and the last one lands on the out-of-range block.
                lnext = GetNewLabel();
                AppendInstr("DUP");
                AppendInstr("LUB", (i - 3).ToString(CultureInfo.InvariantCulture));
                AppendInstr("TEQ");
                AppendJump("JZ", lnext);
                AppendInstr("POP");
                PushArgument(i);
                AppendJump("JMP", lok);
            }

            // A selector matching no case falls back to the first input and jumps to the error
            // label with that value already on the stack. For example, a selector of 7 with three
            // inputs yields the first input and ENO=false when ENO is in use.
            AppendLabel(lnext, "//case out of range");
            AppendInstr("POP");
            PushArgument(FuncInCallIdx._2nd);
            AppendJump("JMP", lerrend);

            AppendLabel(lok, "//end of mux implementation");
            // SkipPopOnError matches the out-of-range path, which has already pushed its result;
            // the custom default re-pushes the first input for the skip path in
            // GenConditionalEval.
            return new EpilogDesc()
            {
                Option = EpilogOption.CustomDefaultValue | EpilogOption.SkipPopOnError,
                GenerateDefaultValue = () => PushArgument(FuncInCallIdx._2nd)
            };
        }

        /// <summary>
        /// Clamps the second argument between the first (lower) and third (upper). For example,
        /// bounds 0 and 10 with input 15 give MAX(0, 15) = 15, then MIN(10, 15) = 10.
        /// </summary>
        private void BifGenerateLimit(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            // get information for the operator itself ... 
            var ftype = desc.GetInferredType(FuncInCallIdx._1st);
            AppendInstr("//limit implementation");
            // The upper bound is pushed first so it stays below the lower bound and the input
            // until the MAX of those two has been taken.
            PushArgument(FuncInCallIdx._3rd);
            PushArgument(FuncInCallIdx._1st);
            PushArgument(FuncInCallIdx._2nd);
            AppendInstr(BifGenerateMaxCode(ftype));
            AppendInstr(BifGenerateMinCode(ftype));
        }

        /// <summary>
        /// Returns the instruction text for a "less or equal" test of two values of the given type.
        /// Numeric, bit, duration, date and pointer kinds map to one TLE, and kinds not listed
        /// return an empty string.
        /// </summary>
        private string BifGenerateComparisonCodeLE(ST.Type type)
        {
            string ret = string.Empty;
            switch (BackendHelpers.GetTypeGenericType(type).Type)
            {
                case GenericType.Kind.ANY_MAGNITUDE:
                case GenericType.Kind.ANY_NUM:
                case GenericType.Kind.ANY_REAL:
                case GenericType.Kind.ANY_INT:
                case GenericType.Kind.ANY_DURATION: return "TLE";
                case GenericType.Kind.ANY_BIT: return "TLE";
                case GenericType.Kind.ANY_STRING:
                    // Strings are compared by a library call whose result is then sign-tested. The
                    // snippet is built in a nested builder so its lines return as one string
                    // instead of being appended at the current position. Each PushCodeBuilder
                    // needs its matching PopCodeBuilder.
                    PushCodeBuilder();
                    // changed, since the library function returns values between -15 ... +15.
                    AppendInstr("LUB", "0");
                    AppendInstr("LA", "NULL"); // no GAS addr but not needed, just the library function call.
                    AppendInstr("CALL", "address(base.compare2strs)");
                    // Across these helpers, a positive call result maps to LT, negative to GT and
                    // zero to EQ, so TPLZ accepts positive or zero.
                    AppendInstr("TPLZ");
                    var rval = PopCodeBuilder();
                    return rval;
                case GenericType.Kind.ANY_DATE: return "TLE";
                case GenericType.Kind.ANY_POINTER: return "TLE";
                default: return ret;
            }
        }

        /// <summary>
        /// Same layout as the LE helper, with TGE for scalar kinds and TMIZ, negative or zero, for
        /// strings.
        /// </summary>
        private string BifGenerateComparisonCodeGE(ST.Type type)
        {
            string ret = string.Empty;
            switch (BackendHelpers.GetTypeGenericType(type).Type)
            {
                case GenericType.Kind.ANY_MAGNITUDE:
                case GenericType.Kind.ANY_NUM:
                case GenericType.Kind.ANY_REAL:
                case GenericType.Kind.ANY_INT:
                case GenericType.Kind.ANY_DURATION: return "TGE";
                case GenericType.Kind.ANY_BIT: return "TGE";
                case GenericType.Kind.ANY_STRING:
                    PushCodeBuilder();
                    // changed, since the library function returns values between -15 ... +15.
                    AppendInstr("LUB", "0");
                    AppendInstr("LA", "NULL"); // no GAS addr but not needed, just the library function call.
                    AppendInstr("CALL", "address(base.compare2strs)");
                    AppendInstr("TMIZ");
                    var rval = PopCodeBuilder();
                    return rval;
                case GenericType.Kind.ANY_DATE: return "TGE";
                case GenericType.Kind.ANY_POINTER: return "TGE";
                default: return ret;
            }
        }

        /// <summary>
        /// Same layout as the LE helper, with TLT for scalar kinds and a strictly positive TPL test
        /// for strings.
        /// </summary>
        private string BifGenerateComparisonCodeLT(ST.Type type)
        {
            string ret = string.Empty;
            switch (BackendHelpers.GetTypeGenericType(type).Type)
            {
                case GenericType.Kind.ANY_MAGNITUDE:
                case GenericType.Kind.ANY_NUM:
                case GenericType.Kind.ANY_REAL:
                case GenericType.Kind.ANY_INT:
                case GenericType.Kind.ANY_DURATION: return "TLT";
                case GenericType.Kind.ANY_BIT: return "TLT";
                case GenericType.Kind.ANY_STRING:
                    PushCodeBuilder();
                    // changed, since the library function returns values between -15 ... +15.
                    AppendInstr("LUB", "0");
                    AppendInstr("LA", "NULL"); // no GAS addr but not needed, just the library function call.
                    AppendInstr("CALL", "address(base.compare2strs)");
                    AppendInstr("TPL");
                    var rval = PopCodeBuilder();
                    return rval;
                case GenericType.Kind.ANY_DATE: return "TLT";
                case GenericType.Kind.ANY_POINTER: return "TLT";
                default: return ret;
            }
        }

        /// <summary>
        /// Same layout as the LE helper, with TGT for scalar kinds and a strictly negative TMI test
        /// for strings.
        /// </summary>
        private string BifGenerateComparisonCodeGT(ST.Type type)
        {
            string ret = string.Empty;
            switch (BackendHelpers.GetTypeGenericType(type).Type)
            {
                case GenericType.Kind.ANY_MAGNITUDE:
                case GenericType.Kind.ANY_NUM:
                case GenericType.Kind.ANY_REAL:
                case GenericType.Kind.ANY_INT:
                case GenericType.Kind.ANY_DURATION: return "TGT";
                case GenericType.Kind.ANY_BIT: return "TGT";
                case GenericType.Kind.ANY_STRING:
                    PushCodeBuilder();
                    // changed, since the library function returns values between -15 ... +15.
                    AppendInstr("LUB", "0");
                    AppendInstr("LA", "NULL"); // no GAS addr but not needed, just the library function call.
                    AppendInstr("CALL", "address(base.compare2strs)");
                    AppendInstr("TMI");
                    var rval = PopCodeBuilder();
                    return rval;
                case GenericType.Kind.ANY_DATE: return "TGT";
                case GenericType.Kind.ANY_POINTER: return "TGT";
                default: return ret;
            }
        }

        /// <summary>
        /// Same layout as the LE helper, with TEQ for scalar kinds and a zero test for strings.
        /// </summary>
        private string BifGenerateComparisonCodeEQ(ST.Type type)
        {
            string ret = string.Empty;
            switch (BackendHelpers.GetTypeGenericType(type).Type)
            {
                case GenericType.Kind.ANY_MAGNITUDE:
                case GenericType.Kind.ANY_NUM:
                case GenericType.Kind.ANY_REAL:
                case GenericType.Kind.ANY_INT:
                case GenericType.Kind.ANY_DURATION: return "TEQ";
                case GenericType.Kind.ANY_BIT: return "TEQ";
                case GenericType.Kind.ANY_STRING:
                    PushCodeBuilder();
                    // changed, since the library function returns values between -15 ... +15.
                    AppendInstr("LUB", "0");
                    AppendInstr("LA", "NULL"); // no GAS addr but not needed, just the library function call.
                    AppendInstr("CALL", "address(base.compare2strs)");
                    AppendInstr("TZ");
                    var rval = PopCodeBuilder();
                    return rval;
                case GenericType.Kind.ANY_DATE: return "TEQ";
                case GenericType.Kind.ANY_POINTER: return "TEQ";
                default: return ret;
            }
        }

        /// <summary>
        /// Same layout as the LE helper, with TNE for scalar kinds and a nonzero test for strings.
        /// </summary>
        private string BifGenerateComparisonCodeNEQ(ST.Type type)
        {
            string ret = string.Empty;
            switch (BackendHelpers.GetTypeGenericType(type).Type)
            {
                case GenericType.Kind.ANY_MAGNITUDE:
                case GenericType.Kind.ANY_NUM:
                case GenericType.Kind.ANY_REAL:
                case GenericType.Kind.ANY_INT:
                case GenericType.Kind.ANY_DURATION: return "TNE";
                case GenericType.Kind.ANY_BIT: return "TNE";
                case GenericType.Kind.ANY_STRING:
                    PushCodeBuilder();
                    // changed, since the library function returns values between -15 ... +15.
                    AppendInstr("LUB", "0");
                    AppendInstr("LA", "NULL"); // no GAS addr but not needed, just the library function call.
                    AppendInstr("CALL", "address(base.compare2strs)");
                    AppendInstr("TNZ");
                    var rval = PopCodeBuilder();
                    return rval;
                case GenericType.Kind.ANY_DATE: return "TNE";
                case GenericType.Kind.ANY_POINTER: return "TNE";
                default: return ret;
            }
        }

        /// <summary>
        /// Returns code that replaces the top two stack values with the smaller one: MIN2 for
        /// scalar kinds, a library-compare sequence for strings, and an empty string for kinds not
        /// listed.
        /// </summary>
        private string BifGenerateMinCode(ST.Type type)
        {
            string ret = string.Empty;
            GenericType.Kind k = BackendHelpers.GetTypeGenericType(type).Type;
            switch (k)
            {
                case GenericType.Kind.ANY_MAGNITUDE:
                case GenericType.Kind.ANY_NUM:
                case GenericType.Kind.ANY_REAL:
                case GenericType.Kind.ANY_INT:
                case GenericType.Kind.ANY_DURATION: return "MIN2";
                case GenericType.Kind.ANY_BIT: return "MIN2";
                case GenericType.Kind.ANY_STRING:
                    // A new label is taken on each call, so every emitted string snippet has its
                    // own jump target.
                    string ltrue = GetNewLabel();
                    PushCodeBuilder();
                    // changed, since the library function returns values between -15 ... +15.
                    AppendInstr("CPY", "1");
                    // The two CPY 1 instructions copy both operands, so the comparison consumes
                    // the copies and the originals stay for the choice below.
                    AppendInstr("CPY", "1");
                    AppendInstr("LUB", "0");
                    AppendInstr("LA", "NULL"); // no GAS addr but not needed, just the library function call.
                    AppendInstr("CALL", "address(base.compare2strs)");
                    // A positive or zero result means the lower operand is less than or equal to
                    // the upper one, so it is kept. Otherwise the swap brings the upper one down
                    // before POP drops the top value.
                    AppendJump("JPLZ", ltrue);
                    AppendInstr("SWP", "1");
                    AppendLabel(ltrue);
                    AppendInstr("POP");
                    string rval = PopCodeBuilder();
                    return rval;
                case GenericType.Kind.ANY_DATE: return "MIN2";
                case GenericType.Kind.ANY_POINTER: return "MIN2";
                default: return ret;
            }
        }

        /// <summary>
        /// Mirror of the min helper, returning MAX2 for scalar kinds and a string sequence that
        /// keeps the greater operand.
        /// </summary>
        private string BifGenerateMaxCode(ST.Type type)
        {
            string ret = string.Empty;
            GenericType.Kind k = BackendHelpers.GetTypeGenericType(type).Type;
            switch (k)
            {
                case GenericType.Kind.ANY_MAGNITUDE:
                case GenericType.Kind.ANY_NUM:
                case GenericType.Kind.ANY_REAL:
                case GenericType.Kind.ANY_INT:
                case GenericType.Kind.ANY_DURATION: return "MAX2";
                case GenericType.Kind.ANY_BIT: return "MAX2";
                case GenericType.Kind.ANY_STRING:
                    string ltrue = GetNewLabel();
                    PushCodeBuilder();
                    // changed, since the library function returns values between -15 ... +15.
                    AppendInstr("CPY", "1");
                    AppendInstr("CPY", "1");
                    AppendInstr("LUB", "0");
                    AppendInstr("LA", "NULL"); // no GAS addr but not needed, just the library function call.
                    AppendInstr("CALL", "address(base.compare2strs)");
                    // A negative result means the lower operand is greater, so it is kept. With
                    // equal strings the swap runs and the upper operand is kept.
                    AppendJump("JMI", ltrue);
                    AppendInstr("SWP", "1");
                    AppendLabel(ltrue);
                    AppendInstr("POP");
                    string rval = PopCodeBuilder();
                    return rval;
                case GenericType.Kind.ANY_DATE: return "MAX2";
                case GenericType.Kind.ANY_POINTER: return "MAX2";
                default: return ret;
            }
        }

        #endregion
    }
}
