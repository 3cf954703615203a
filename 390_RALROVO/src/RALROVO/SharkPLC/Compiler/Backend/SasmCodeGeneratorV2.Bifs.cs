using System;
using System.Globalization;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using ST = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    /// <summary>
    /// The built-in functions GenerateBifCodeGenMap names but whose generators never came
    ///: numeric and time conversions, time arithmetic, date/time concat and split,
    /// time totals and the string functions. Written from the map, the base library's
    /// prototypes (Library.cs) and the generators beside them, with the same instructions.
    /// Time values are 64-bit counts as the lexer writes them (TimeConversions): TIME, TOD, DATE
    /// and DT in 100 ns ticks (DATE/DT from 0001-01-01), the L-types in nanoseconds (x100, as
    /// GenerateImplicitCast converts them). A time value converted to or from a number counts
    /// milliseconds. String routines run in the base library, called as compare2strs is.
    /// </summary>
    public partial class SasmCodeGeneratorV2
    {
        private const long TicksPerMs = 10000;
        private const long LongPerShort = 100;

        #region helpers

        /// <summary>
        /// The type of argument i as the call uses it: the inferred type for a generic
        /// parameter, else the declared one.
        /// </summary>
        private static ElementaryType BifArgType(FunctionInvocationDesc desc, int i)
        {
            var proto = desc.Call.Prototype;
            var orig = i >= proto.Variables.Count ? proto.DynamicVariablesType : proto.Variables[i].Type;
            var t = orig is GenericType ? desc.GetInferredType(i) : BackendHelpers.GetTypeBaseType(orig);
            if (t is SubrangeType sr)
                t = sr.IntegralType;
            else if (t is EnumeratedType)
                t = ElementaryType.Dint;
            return t as ElementaryType;
        }

        private static ElementaryType BifReturnType(FunctionInvocationDesc desc)
        {
            return desc.GetInferredReturnType() as ElementaryType;
        }

        private static bool IsTimeKind(ElementaryType t)
        {
            return t.IsDurationOrTime() || t.IsLongDurationOrTime();
        }

        private static bool IsTodKind(ElementaryType t)
        {
            return t.Type == ElementaryType.Kind.TOD || t.Type == ElementaryType.Kind.LTOD;
        }

        private static bool IsDateKind(ElementaryType t)
        {
            return t.Type == ElementaryType.Kind.DATE || t.Type == ElementaryType.Kind.LDATE;
        }

        private static bool IsDtKind(ElementaryType t)
        {
            return t.Type == ElementaryType.Kind.DT || t.Type == ElementaryType.Kind.LDT;
        }

        /// <summary>Counts of a millisecond in the type's unit (ticks or nanoseconds).</summary>
        private static long MsUnits(ElementaryType t)
        {
            return t.IsLongDurationOrTime() ? TicksPerMs * LongPerShort : TicksPerMs;
        }

        private static long DayUnits(ElementaryType t)
        {
            return t.IsLongDurationOrTime() ? TimeSpan.TicksPerDay * LongPerShort : TimeSpan.TicksPerDay;
        }

        private static string Num(long v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Makes a REAL/LREAL on the stack integral: truncated toward zero, or rounded half away
        /// from zero.
        /// </summary>
        private void GenRealToIntegral(ElementaryType from, bool trunc)
        {
            var ld = from.Type == ElementaryType.Kind.REAL ? "LF" : "LL";
            var lneg = GetNewLabel();
            var ldone = GetNewLabel();
            AppendInstr("DUP");
            AppendInstr(ld, "0");
            AppendJump("JLT", lneg);
            if (!trunc)
            {
                AppendInstr(ld, "0.5");
                AppendInstr("ADD");
            }
            AppendInstr("FLOOR");
            AppendJump("JMP", ldone);
            AppendLabel(lneg);
            if (!trunc)
            {
                AppendInstr(ld, "0.5");
                AppendInstr("SUB");
            }
            AppendInstr("CEIL");
            AppendLabel(ldone);
        }

        /// <summary>
        /// The integer conversion of an integral real (or a 64-bit count) to the target's width
        /// and sign, then the narrow types' masking.
        /// </summary>
        private void GenToIntegerFromWide(ElementaryType to)
        {
            var size = BackendHelpers.GetTypeSize(to);
            if (BackendHelpers.IsTypeSigned(to))
                AppendInstr(size > 32 ? "CSQ" : "CSD");
            else
                AppendInstr(size > 32 ? "CUQ" : "CUD");
            GenerateMasking(to);
        }

        /// <summary>
        /// Converts between the time kinds: the unit (ticks / nanoseconds), then the day part or
        /// the time of day kept as the target needs.
        /// </summary>
        private void GenTimeUnitConvert(ElementaryType from, ElementaryType to)
        {
            if (from.IsLongDurationOrTime() && !to.IsLongDurationOrTime())
            {
                AppendInstr("LSQ", Num(LongPerShort));
                AppendInstr("DIV");
            }
            else if (!from.IsLongDurationOrTime() && to.IsLongDurationOrTime())
            {
                AppendInstr("LSQ", Num(LongPerShort));
                AppendInstr("MUL");
            }

            if (IsTodKind(to) && IsDtKind(from))
            {
                AppendInstr("LSQ", Num(DayUnits(to)));
                AppendInstr("MOD");
            }
            else if (IsDateKind(to) && IsDtKind(from))
            {
                AppendInstr("LSQ", Num(DayUnits(to)));
                AppendInstr("DIV");
                AppendInstr("LSQ", Num(DayUnits(to)));
                AppendInstr("MUL");
            }
        }

        /// <summary>
        /// Converts the value on the stack from one elementary type to another (TO_xxx when
        /// trunc is false, TRUNC_xxx when true).
        /// </summary>
        private void GenConvert(ElementaryType from, ElementaryType to, bool trunc)
        {
            if (from == to)
                return;

            if (to.Type == ElementaryType.Kind.BOOL)
            {
                AppendInstr("TNZ");
                return;
            }

            if (IsTimeKind(to))
            {
                GenTimeUnitConvert(from, to);
                return;
            }

            if (IsTimeKind(from))
            {
                // a time value as a number counts milliseconds
                if (to.IsReal())
                {
                    AppendInstr("CL");
                    AppendInstr("LL", Num(MsUnits(from)));
                    AppendInstr("DIV");
                    if (to.Type == ElementaryType.Kind.REAL)
                        AppendInstr("CF");
                }
                else
                {
                    AppendInstr("LSQ", Num(MsUnits(from)));
                    AppendInstr("DIV");
                    GenToIntegerFromWide(to);
                }
                return;
            }

            if (to.IsReal())
            {
                AppendInstr(to.Type == ElementaryType.Kind.REAL ? "CF" : "CL");
                return;
            }

            if (from.IsReal())
            {
                GenRealToIntegral(from, trunc);
                GenToIntegerFromWide(to);
                return;
            }

            // integer / bit string / BOOL to integer / bit string: sign change, then narrowing
            bool error = false;
            GenerateImplicitCast(from, to, ref error);
            if (BackendHelpers.GetTypeSize(to) < BackendHelpers.GetTypeSize(from)
                || BackendHelpers.IsTypeSigned(to) != BackendHelpers.IsTypeSigned(from))
            {
                GenerateMasking(to);
            }
        }

        private void BifGenerateConversion(FunctionInvocationDesc desc, bool trunc)
        {
            PushArgument(FuncInCallIdx._1st);
            GenConvert(BifArgType(desc, FuncInCallIdx._1st), BifReturnType(desc), trunc);
        }

        /// <summary>
        /// Calls a base-library routine as the string comparisons call compare2strs: the
        /// arguments with the first on top, then the two words that routine call pushes.
        /// </summary>
        private void GenBaseRoutineCall(string routine)
        {
            AppendInstr("LUB", "0");
            AppendInstr("LA", "NULL");
            AppendInstr("CALL", "address(" + routine + ")");
        }

        /// <summary>
        /// Stores the value on top into the output argument i, or drops it when the call left
        /// that output out.
        /// </summary>
        private void GenStoreOutArg(int i, ST.Type type)
        {
            if (i >= m_Arguments.Count || m_Arguments[i].IsEmpty)
            {
                AppendInstr("POP");
                return;
            }
            PushArgument(i);
            GenerateStore(type);
        }

        #endregion

        #region numeric conversions

        private void BifGenerateToSint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToInt(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToDint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToLint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToUsint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToUint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToUdint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToUlint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToBool(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToByte(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToWord(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToDword(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToLword(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToReal(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToLreal(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);

        private void BifGenerateTruncToSint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, true);
        private void BifGenerateTruncToInt(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, true);
        private void BifGenerateTruncToDint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, true);
        private void BifGenerateTruncToLint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, true);
        private void BifGenerateTruncToUsint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, true);
        private void BifGenerateTruncToUint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, true);
        private void BifGenerateTruncToUdint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, true);
        private void BifGenerateTruncToUlint(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, true);

        #endregion

        #region time conversions

        private void BifGenerateToTime(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToLtime(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToTod(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToLtod(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToDate(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToLdate(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToDt(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);
        private void BifGenerateToLdt(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => BifGenerateConversion(desc, false);

        /// <summary>
        /// A number or duration as text: the base library formats it (the value goes with its
        /// type on the stack, as for every routine call).
        /// </summary>
        private void BifGenerateToString(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            PushArgumentsSkipEnEnoReverse();
            GenBaseRoutineCall("base.tostring");
        }

        #endregion

        #region time arithmetic

        /// <summary>
        /// ADD/SUB of two time values in the same unit; a TOD result stays within the day.
        /// </summary>
        private void BifGenerateTimeArith(FunctionInvocationDesc desc, string oper)
        {
            PushArgument(FuncInCallIdx._1st);
            PushArgument(FuncInCallIdx._2nd);
            AppendInstr(oper);
            var ret = BifReturnType(desc);
            if (IsTodKind(ret))
            {
                AppendInstr("LSQ", Num(DayUnits(ret)));
                AppendInstr("MOD");
            }
        }

        private void BifGenerateAddTime(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateTimeArith(desc, "ADD");
        }

        /// <summary>
        /// SUB for a time from a date/TOD (subtime) and for the difference of two dates, TODs or
        /// DTs (subdate, subtod, subdt): both operands are counts in the same unit.
        /// </summary>
        private void BifGenerateSubTime(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            BifGenerateTimeArith(desc, "SUB");
        }

        /// <summary>
        /// Pushes the duration and the factor in a common type: LREAL for a REAL/LREAL factor,
        /// else the 64-bit count and the factor as LINT.
        /// </summary>
        private bool BifPushTimeAndFactor(FunctionInvocationDesc desc)
        {
            var factor = BifArgType(desc, FuncInCallIdx._2nd);
            PushArgument(FuncInCallIdx._1st);
            if (factor.IsReal())
            {
                AppendInstr("CL");
                PushArgument(FuncInCallIdx._2nd);
                if (factor.Type == ElementaryType.Kind.REAL)
                    AppendInstr("CL");
                return true;
            }
            PushArgument(FuncInCallIdx._2nd);
            bool error = false;
            GenerateImplicitCast(factor, ElementaryType.Lint, ref error);
            return false;
        }

        private void BifGenerateMulTime(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            if (BifPushTimeAndFactor(desc))
            {
                AppendInstr("MUL");
                GenRealToIntegral(ElementaryType.Lreal, false);
                AppendInstr("CSQ");
            }
            else
            {
                AppendInstr("MUL");
            }
        }

        private void BifGenerateDivTime(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            if (BifPushTimeAndFactor(desc))
            {
                AppendInstr("DIV");
                GenRealToIntegral(ElementaryType.Lreal, false);
                AppendInstr("CSQ");
            }
            else
            {
                AppendInstr("DIV");
            }
        }

        #endregion

        #region date and time concat / split

        /// <summary>
        /// DATE + TOD (or LDATE + LTOD): both count from midnight in the same unit.
        /// </summary>
        private void BifGenerateConcatDateTod(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            PushArgument(FuncInCallIdx._1st);
            PushArgument(FuncInCallIdx._2nd);
            AppendInstr("ADD");
        }

        private void PushArgumentAs(FunctionInvocationDesc desc, int i, ElementaryType to)
        {
            PushArgument(i);
            bool error = false;
            GenerateImplicitCast(BifArgType(desc, i), to, ref error);
        }

        /// <summary>
        /// Days from 0001-01-01 of the year, month and day in arguments first..first+2 (the
        /// proleptic Gregorian day count: with March as the first month, y' = y - m'/10, days =
        /// 365y' + y'/4 - y'/100 + y'/400 + (306m' + 5)/10 + d - 307).
        /// </summary>
        private void GenDaysFromCivil(FunctionInvocationDesc desc, int first)
        {
            PushArgumentAs(desc, first + 2, ElementaryType.Dint);   // d
            PushArgumentAs(desc, first, ElementaryType.Dint);       // d y
            PushArgumentAs(desc, first + 1, ElementaryType.Dint);   // d y m
            AppendInstr("LSD", "9");
            AppendInstr("ADD");
            AppendInstr("LSD", "12");
            AppendInstr("MOD");                                     // d y m'
            AppendInstr("DUP");
            AppendInstr("LSD", "10");
            AppendInstr("DIV");                                     // d y m' m'/10
            AppendInstr("CPY", "2");
            AppendInstr("SWP", "1");
            AppendInstr("SUB");                                     // d y m' y'
            AppendInstr("SWP", "2");
            AppendInstr("POP");                                     // d y' m'
            AppendInstr("LSD", "306");
            AppendInstr("MUL");
            AppendInstr("LSD", "5");
            AppendInstr("ADD");
            AppendInstr("LSD", "10");
            AppendInstr("DIV");                                     // d y' md
            AppendInstr("SWP", "1");                                // d md y'
            AppendInstr("DUP");
            AppendInstr("LSD", "365");
            AppendInstr("MUL");                                     // d md y' acc
            AppendInstr("CPY", "1");
            AppendInstr("LSD", "4");
            AppendInstr("DIV");
            AppendInstr("ADD");
            AppendInstr("CPY", "1");
            AppendInstr("LSD", "100");
            AppendInstr("DIV");
            AppendInstr("SUB");
            AppendInstr("CPY", "1");
            AppendInstr("LSD", "400");
            AppendInstr("DIV");
            AppendInstr("ADD");                                     // d md y' acc
            AppendInstr("SWP", "1");
            AppendInstr("POP");                                     // d md acc
            AppendInstr("ADD");
            AppendInstr("ADD");
            AppendInstr("LSD", "307");
            AppendInstr("SUB");                                     // days
        }

        /// <summary>
        /// Milliseconds of the day from hour, minute, second and millisecond in arguments
        /// first..first+3, as LINT.
        /// </summary>
        private void GenMsOfDay(FunctionInvocationDesc desc, int first)
        {
            PushArgumentAs(desc, first, ElementaryType.Lint);
            AppendInstr("LSQ", "60");
            AppendInstr("MUL");
            PushArgumentAs(desc, first + 1, ElementaryType.Lint);
            AppendInstr("ADD");
            AppendInstr("LSQ", "60");
            AppendInstr("MUL");
            PushArgumentAs(desc, first + 2, ElementaryType.Lint);
            AppendInstr("ADD");
            AppendInstr("LSQ", "1000");
            AppendInstr("MUL");
            PushArgumentAs(desc, first + 3, ElementaryType.Lint);
            AppendInstr("ADD");
        }

        /// <summary>
        /// CONCAT_DATE / CONCAT_LDATE (year, month, day) and, with seven arguments, CONCAT_DT /
        /// CONCAT_LDT (… hour, minute, second, millisecond): the map sends concat_ldt here too.
        /// </summary>
        private void GenConcatDate(FunctionInvocationDesc desc)
        {
            var ret = BifReturnType(desc);
            GenDaysFromCivil(desc, FuncInCallIdx._1st);
            AppendInstr("CSQ");
            AppendInstr("LSQ", Num(DayUnits(ret)));
            AppendInstr("MUL");
            if (m_Arguments.Count >= FuncInCallIdx._1st + 7)
            {
                GenMsOfDay(desc, FuncInCallIdx._1st + 3);
                AppendInstr("LSQ", Num(MsUnits(ret)));
                AppendInstr("MUL");
                AppendInstr("ADD");
            }
        }

        private void BifGenerateConcatDate(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenConcatDate(desc);
        }

        private void BifGenerateConcatLdate(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenConcatDate(desc);
        }

        private void BifGenerateConcatDt(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenConcatDate(desc);
        }

        private void GenConcatTod(FunctionInvocationDesc desc)
        {
            GenMsOfDay(desc, FuncInCallIdx._1st);
            AppendInstr("LSQ", Num(MsUnits(BifReturnType(desc))));
            AppendInstr("MUL");
        }

        private void BifGenerateConcatTod(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenConcatTod(desc);
        }

        private void BifGenerateConcatLtod(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel)
        {
            GenConcatTod(desc);
        }

        /// <summary>
        /// Splits the time of day (a count in the input's unit, on top) into the outputs hour,
        /// minute, second and millisecond at arguments first..first+3.
        /// </summary>
        private void GenSplitTod(ElementaryType input, int first)
        {
            AppendInstr("LSQ", Num(MsUnits(input)));
            AppendInstr("DIV");
            AppendInstr("CSD");                                     // ms of the day
            AppendInstr("DUP");
            AppendInstr("LSD", "1000");
            AppendInstr("MOD");
            GenStoreOutArg(first + 3, ElementaryType.Int);
            AppendInstr("LSD", "1000");
            AppendInstr("DIV");
            AppendInstr("DUP");
            AppendInstr("LSD", "60");
            AppendInstr("MOD");
            GenStoreOutArg(first + 2, ElementaryType.Sint);
            AppendInstr("LSD", "60");
            AppendInstr("DIV");
            AppendInstr("DUP");
            AppendInstr("LSD", "60");
            AppendInstr("MOD");
            GenStoreOutArg(first + 1, ElementaryType.Sint);
            AppendInstr("LSD", "60");
            AppendInstr("DIV");
            GenStoreOutArg(first, ElementaryType.Sint);
        }

        /// <summary>
        /// Splits a date (a count in the input's unit, on top) into the outputs year, month and
        /// day at arguments first..first+2: the inverse of GenDaysFromCivil (eras of 400 years).
        /// </summary>
        private void GenSplitDate(ElementaryType input, int first)
        {
            AppendInstr("LSQ", Num(DayUnits(input)));
            AppendInstr("DIV");
            AppendInstr("CSD");
            AppendInstr("LSD", "306");
            AppendInstr("ADD");                                     // z (days from 0000-03-01)
            AppendInstr("DUP");
            AppendInstr("LSD", "146097");
            AppendInstr("DIV");                                     // z era
            AppendInstr("DUP");
            AppendInstr("LSD", "146097");
            AppendInstr("MUL");
            AppendInstr("CPY", "2");
            AppendInstr("SWP", "1");
            AppendInstr("SUB");                                     // z era doe
            AppendInstr("SWP", "2");
            AppendInstr("POP");                                     // doe era
            AppendInstr("LSD", "400");
            AppendInstr("MUL");
            AppendInstr("SWP", "1");                                // y400 doe
            AppendInstr("DUP");
            AppendInstr("DUP");
            AppendInstr("LSD", "1460");
            AppendInstr("DIV");
            AppendInstr("SUB");
            AppendInstr("CPY", "1");
            AppendInstr("LSD", "36524");
            AppendInstr("DIV");
            AppendInstr("ADD");
            AppendInstr("CPY", "1");
            AppendInstr("LSD", "146096");
            AppendInstr("DIV");
            AppendInstr("SUB");
            AppendInstr("LSD", "365");
            AppendInstr("DIV");                                     // y400 doe yoe
            AppendInstr("DUP");
            AppendInstr("LSD", "365");
            AppendInstr("MUL");
            AppendInstr("CPY", "1");
            AppendInstr("LSD", "4");
            AppendInstr("DIV");
            AppendInstr("ADD");
            AppendInstr("CPY", "1");
            AppendInstr("LSD", "100");
            AppendInstr("DIV");
            AppendInstr("SUB");                                     // y400 doe yoe k
            AppendInstr("CPY", "3");
            AppendInstr("CPY", "2");
            AppendInstr("ADD");                                     // y400 doe yoe k y
            AppendInstr("SWP", "4");
            AppendInstr("POP");                                     // y doe yoe k
            AppendInstr("SWP", "1");
            AppendInstr("POP");                                     // y doe k
            AppendInstr("SUB");                                     // y doy
            AppendInstr("DUP");
            AppendInstr("LSD", "5");
            AppendInstr("MUL");
            AppendInstr("LSD", "2");
            AppendInstr("ADD");
            AppendInstr("LSD", "153");
            AppendInstr("DIV");                                     // y doy mp
            AppendInstr("DUP");
            AppendInstr("LSD", "153");
            AppendInstr("MUL");
            AppendInstr("LSD", "2");
            AppendInstr("ADD");
            AppendInstr("LSD", "5");
            AppendInstr("DIV");                                     // y doy mp x
            AppendInstr("SWP", "2");
            AppendInstr("SWP", "1");
            AppendInstr("SWP", "2");                                // y mp doy x
            AppendInstr("SUB");
            AppendInstr("LSD", "1");
            AppendInstr("ADD");                                     // y mp d
            AppendInstr("SWP", "1");                                // y d mp
            AppendInstr("DUP");
            AppendInstr("LSD", "10");
            AppendInstr("DIV");                                     // y d mp c
            AppendInstr("SWP", "3");                                // c d mp y
            AppendInstr("CPY", "3");
            AppendInstr("ADD");                                     // c d mp year
            AppendInstr("SWP", "3");
            AppendInstr("POP");                                     // year d mp
            AppendInstr("LSD", "2");
            AppendInstr("ADD");
            AppendInstr("LSD", "12");
            AppendInstr("MOD");
            AppendInstr("LSD", "1");
            AppendInstr("ADD");                                     // year d month
            GenStoreOutArg(first + 1, ElementaryType.Sint);
            GenStoreOutArg(first + 2, ElementaryType.Sint);
            GenStoreOutArg(first, ElementaryType.Int);
        }

        /// <summary>
        /// The split functions return 0 (INT) and give their parts through the outputs.
        /// </summary>
        private void GenSplit(FunctionInvocationDesc desc, bool date, bool tod)
        {
            var input = BifArgType(desc, FuncInCallIdx._1st);
            PushArgument(FuncInCallIdx._1st);
            if (date && tod)
            {
                AppendInstr("DUP");
                AppendInstr("LSQ", Num(DayUnits(input)));
                AppendInstr("MOD");
                GenSplitTod(input, FuncInCallIdx._1st + 4);
                GenSplitDate(input, FuncInCallIdx._1st + 1);
            }
            else if (date)
            {
                GenSplitDate(input, FuncInCallIdx._1st + 1);
            }
            else
            {
                GenSplitTod(input, FuncInCallIdx._1st + 1);
            }
            AppendInstr("LSW", "0");
        }

        private void BifGenerateSplitDate(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenSplit(desc, true, false);
        private void BifGenerateSplitLdate(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenSplit(desc, true, false);
        private void BifGenerateSplitTod(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenSplit(desc, false, true);
        private void BifGenerateSplitLtod(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenSplit(desc, false, true);
        private void BifGenerateSplitDt(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenSplit(desc, true, true);
        private void BifGenerateSplitLdt(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenSplit(desc, true, true);

        #endregion

        #region time totals

        /// <summary>
        /// A time or date value as LREAL in the given unit (the count divided by the unit's
        /// length in ticks, or nanoseconds for the L-types).
        /// </summary>
        private void GenTotal(FunctionInvocationDesc desc, long ticksPerUnit)
        {
            var input = BifArgType(desc, FuncInCallIdx._1st);
            var units = input.IsLongDurationOrTime() ? ticksPerUnit * LongPerShort : ticksPerUnit;
            PushArgument(FuncInCallIdx._1st);
            AppendInstr("CL");
            AppendInstr("LL", Num(units));
            AppendInstr("DIV");
        }

        private void BifGenerateTotalMilliSeconds(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenTotal(desc, TimeSpan.TicksPerMillisecond);
        private void BifGenerateTotalSeconds(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenTotal(desc, TimeSpan.TicksPerSecond);
        private void BifGenerateTotalMinutes(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenTotal(desc, TimeSpan.TicksPerMinute);
        private void BifGenerateTotalHours(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenTotal(desc, TimeSpan.TicksPerHour);
        private void BifGenerateTotalDays(ST.Function call, FunctionInvocationDesc desc, bool enOrEno, string errlabel) => GenTotal(desc, TimeSpan.TicksPerDay);

        #endregion

        #region strings

        /// <summary>
        /// A string function done by a base-library routine (LEN → base.stringlength …), in the
        /// EN/ENO frame of the other built-ins.
        /// </summary>
        private void BifGenerateAlias(ST.Function call, FunctionInvocationDesc desc, string routine)
        {
            GenConditionalEval(call, desc, (c, d, enOrEno, errlabel) =>
            {
                PushArgumentsSkipEnEnoReverse();
                GenBaseRoutineCall(routine);
                return new EpilogDesc();
            });
        }

        /// <summary>
        /// CONCAT of 2..512 strings: base.stringconcat joins two at a time, left to right.
        /// </summary>
        private void BifGenerateConcat(ST.Function call, FunctionInvocationDesc desc)
        {
            GenConditionalEval(call, desc, (c, d, enOrEno, errlabel) =>
            {
                PushArgument(FuncInCallIdx._2nd);
                PushArgument(FuncInCallIdx._1st);
                GenBaseRoutineCall("base.stringconcat");
                for (int i = FuncInCallIdx._3rd; i < m_Arguments.Count; i++)
                {
                    PushArgument(i);
                    AppendInstr("SWP", "1");
                    GenBaseRoutineCall("base.stringconcat");
                }
                return new EpilogDesc();
            });
        }

        #endregion
    }
}
