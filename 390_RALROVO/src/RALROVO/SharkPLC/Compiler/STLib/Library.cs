/*
 * Builds IEC 61131-3 libraries, each holding its elements in one default namespace, and fills the
 * shared base library with the elementary and generic types and the built-in functions. The base
 * library's constructor collects types and the results of CreateBif calls into one list and passes
 * it to the namespace in a single SetChildren call. For every generic parameter, dynamic-input or
 * result type, CreateBif uses Typeset objects and NextTypeConfig to step through each combination
 * of concrete representative types. It emits one typed function per combination, then the generic
 * function last. Typed names come from GenerateSpecName, which adds each current type name to the
 * base name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// A class representing an IEC61131.3 library. A library is a container for code objects (FunctionBlockTypes, FunctionTypes, ProgramTypes, ...)
    /// </summary>
    public sealed class Library
    {
        /// <summary>
        /// Reading this property builds the base library on first access; later reads return the
        /// same instance.
        /// </summary>
        public static Library BaseLibrary
        {
            get
            { return m_BaseLibrary.Value; }
        }

        /// <summary>
        /// Lazy&lt;T&gt; with only a factory uses its thread-safe default mode, so the base library
        /// is constructed once even when several threads read BaseLibrary at the same time.
        /// </summary>
        private static Lazy<Library> m_BaseLibrary = new Lazy<Library>(() =>
        {
            return new Library(false);
        });

        /// <summary>
        /// The default namespace containing all the symbols without explicitly specifiying a namespace.
        /// </summary>
        private Namespace m_DefaultNamespace;

        /// <summary>
        /// Constructor to create the base library with types and functions according to the IEC61131.3 standard
        /// </summary>
        private Library(bool def) : this("base")
        {
            // Elements are gathered in this list and handed to the default namespace only once,
            // after every built-in has been generated, so the namespace gets its whole content in
            // one SetChildren call.
            List<LibraryElement> lelems = new List<LibraryElement>();
            // The type definitions come first and the functions follow, so the namespace holds the
            // types next to the functions that refer to them.
            lelems.AddRange(ElementaryType.ElementaryTypeInstances);
            lelems.AddRange(GenericType.GenericTypeInstances);
            lelems.Add(StringType.DefaultStringType);
            lelems.Add(CustomElementaryTypes.EnBool);
            // A reference type whose target is the default string type. It is added under the name
            // string_ref like any other element.
            lelems.Add(new ReferenceType() { NameIdentifier = CasePreservingIdentifier.Create("string_ref"), TargetType = StringType.DefaultStringType });

            // Each CreateBif row is {parameter name, type, variable kind} and may carry a fourth
            // column holding an exclusion list. The arguments after the rows are the result type,
            // the minimum and maximum number of dynamic inputs, and their type. For abs, the
            // parameter and the result use the same generic type, so they share one Typeset and
            // change together. This gives abs_<type> for each AnyNum representative, followed by
            // the generic abs.
            lelems.AddRange(this.CreateBif("abs", "abs", new object[,] { { "in", GenericType.AnyNum, Variable.Kind.In } }, GenericType.AnyNum, 0, 0, null));
            lelems.AddRange(this.CreateBif("acos", "acos", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("acosh", "acosh", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("asin", "asin", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("asinh", "asinh", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("atan", "atan", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("atanh", "atanh", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("cos", "cos", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("cosh", "cosh", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("sin", "sin", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("sinh", "sinh", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("tan", "tan", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("tanh", "tanh", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("exp", "exp", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("exp2", "exp2", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("exp10", "exp10", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("ln", "ln", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("log", "log", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            // rand has no parameters and a non-generic result, so the typed pass has no generic
            // type to expand. Only the generic function is produced.
            lelems.AddRange(this.CreateBif("rand", "rand", new object[,] { }, ElementaryType.Lreal, 0, 0, null));
            lelems.AddRange(this.CreateBif("ceil", "ceil", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("floor", "floor", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            lelems.AddRange(this.CreateBif("sqrt", "sqrt", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, GenericType.AnyReal, 0, 0, null));
            // Only the input is generic here. The predicates give isnan_<real type> per AnyReal
            // representative, and every variant keeps the fixed Bool result.
            lelems.AddRange(this.CreateBif("isnan", "isnan", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, ElementaryType.Bool, 0, 0, null));
            lelems.AddRange(this.CreateBif("isinfinity", "isinfinity", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, ElementaryType.Bool, 0, 0, null));
            lelems.AddRange(this.CreateBif("ispositiveinfinity", "ispositiveinfinity", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, ElementaryType.Bool, 0, 0, null));
            lelems.AddRange(this.CreateBif("isnegativeinfinity", "isnegativeinfinity", new object[,] { { "in", GenericType.AnyReal, Variable.Kind.In } }, ElementaryType.Bool, 0, 0, null));
            // The parameter table is empty, and from 2 to 512 dynamic inputs of AnyMagnitude are
            // allowed. The result and the dynamic type are the same generic key and share one
            // Typeset. Each representative T therefore gives add_T with T inputs and a T result.
            lelems.AddRange(this.CreateBif("add", "add", new object[,] { }, GenericType.AnyMagnitude, 2, 512, GenericType.AnyMagnitude));
            lelems.AddRange(this.CreateBif("mul", "mul", new object[,] { }, GenericType.AnyNum, 2, 512, GenericType.AnyNum));
            // With the minimum and maximum both 2, sub accepts exactly two dynamic inputs, unlike
            // add and mul which accept up to 512.
            lelems.AddRange(this.CreateBif("sub", "sub", new object[,] { }, GenericType.AnyMagnitude, 2, 2, GenericType.AnyMagnitude));
            lelems.AddRange(this.CreateBif("div", "div", new object[,] { }, GenericType.AnyNum, 2, 2, GenericType.AnyNum));
            lelems.AddRange(this.CreateBif("mod", "mod", new object[,] { }, GenericType.AnyNum, 2, 2, GenericType.AnyNum));
            lelems.AddRange(this.CreateBif("expt", "expt", new object[,] { }, GenericType.AnyNum, 2, 2, GenericType.AnyNum));
            lelems.AddRange(this.CreateBif("neg", "neg", new object[,] { { "in", GenericType.AnyNum, Variable.Kind.In } }, GenericType.AnyNum, 0, 0, null));
            lelems.AddRange(this.CreateBif("avg", "avg", new object[,] { }, GenericType.AnyNum, 2, 512, GenericType.AnyNum));
            // Two different generic keys (AnyBit for in and the result, AnyInt for n) give one
            // variant for every pair of representatives. The two type names are appended in the
            // order the dictionary enumerates its sets.
            lelems.AddRange(this.CreateBif("shl", "shl", new object[,] { { "in", GenericType.AnyBit, Variable.Kind.In }, { "n", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyBit, 0, 0, null));
            lelems.AddRange(this.CreateBif("shr", "shr", new object[,] { { "in", GenericType.AnyBit, Variable.Kind.In }, { "n", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyBit, 0, 0, null));
            lelems.AddRange(this.CreateBif("ror", "ror", new object[,] { { "in", GenericType.AnyBit, Variable.Kind.In }, { "n", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyBit, 0, 0, null));
            lelems.AddRange(this.CreateBif("rol", "rol", new object[,] { { "in", GenericType.AnyBit, Variable.Kind.In }, { "n", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyBit, 0, 0, null));
            lelems.AddRange(this.CreateBif("and", "and", new object[,] { }, GenericType.AnyBit, 2, 512, GenericType.AnyBit));
            lelems.AddRange(this.CreateBif("or", "or", new object[,] { }, GenericType.AnyBit, 2, 512, GenericType.AnyBit));
            lelems.AddRange(this.CreateBif("xor", "xor", new object[,] { }, GenericType.AnyBit, 2, 512, GenericType.AnyBit));
            lelems.AddRange(this.CreateBif("not", "not", new object[,] { { "in", GenericType.AnyBit, Variable.Kind.In } }, GenericType.AnyBit, 0, 0, null));
            // generatespec is false, so only the generic add_ptr, sub_ptr and ref functions are
            // built and no typed variants exist. The appendtypespec value then has no effect.
            lelems.AddRange(this.CreateBif("add_ptr", "add_ptr", new object[,] { { "ptr", GenericType.AnyPointer, Variable.Kind.In }, { "i", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyPointer, 0, 0, null, false, false));
            lelems.AddRange(this.CreateBif("sub_ptr", "sub_ptr", new object[,] { { "ptr", GenericType.AnyPointer, Variable.Kind.In }, { "i", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyPointer, 0, 0, null, false, false));
            lelems.AddRange(this.CreateBif("ref", "ref", new object[,] { { "in", GenericType.AnyRef, Variable.Kind.In } }, GenericType.AnyRef, 0, 0, null, false, false));
            // max and min compare any elementary type. Their result and dynamic inputs share the
            // AnyElementary Typeset, so max_T takes T inputs and returns T.
            lelems.AddRange(this.CreateBif("max", "max", new object[,] { }, GenericType.AnyElementary, 2, 512, GenericType.AnyElementary));
            lelems.AddRange(this.CreateBif("min", "min", new object[,] { }, GenericType.AnyElementary, 2, 512, GenericType.AnyElementary));
            // g has a fixed Bool type, so it gets its own Typeset outside the dictionary and never
            // varies. in0, in1 and the result share the Any Typeset and produce one sel variant
            // per Any representative.
            lelems.AddRange(this.CreateBif("sel", "sel", new object[,] { { "g", ElementaryType.Bool, Variable.Kind.In }, { "in0", GenericType.Any, Variable.Kind.In }, { "in1", GenericType.Any, Variable.Kind.In } }, GenericType.Any, 0, 0, null));
            lelems.AddRange(this.CreateBif("limit", "limit", new object[,] { { "in", GenericType.AnyElementary, Variable.Kind.In }, { "mn", GenericType.AnyElementary, Variable.Kind.In }, { "mx", GenericType.AnyElementary, Variable.Kind.In } }, GenericType.AnyElementary, 0, 0, null));
            // This call uses the overload that also takes the dynamic starting index (0). AnyInt
            // for k and Any for the dynamic inputs and result are separate keys, so the number of
            // variants is the product of the two representative counts.
            lelems.AddRange(this.CreateBif("mux", "mux", new object[,] { { "k", GenericType.AnyInt, Variable.Kind.In } }, GenericType.Any, 2, 512, 0, GenericType.Any));
            // Comparisons always return Bool. Only the dynamic inputs are generic, so gt_T
            // compares between 2 and 512 values of type T.
            lelems.AddRange(this.CreateBif("gt", "gt", new object[,] { }, ElementaryType.Bool, 2, 512, GenericType.AnyElementary));
            lelems.AddRange(this.CreateBif("ge", "ge", new object[,] { }, ElementaryType.Bool, 2, 512, GenericType.AnyElementary));
            lelems.AddRange(this.CreateBif("eq", "eq", new object[,] { }, ElementaryType.Bool, 2, 512, GenericType.AnyElementary));
            lelems.AddRange(this.CreateBif("le", "le", new object[,] { }, ElementaryType.Bool, 2, 512, GenericType.AnyElementary));
            lelems.AddRange(this.CreateBif("lt", "lt", new object[,] { }, ElementaryType.Bool, 2, 512, GenericType.AnyElementary));
            // ne, unlike the other comparisons, takes exactly two dynamic inputs.
            lelems.AddRange(this.CreateBif("ne", "ne", new object[,] { }, ElementaryType.Bool, 2, 2, GenericType.AnyElementary));
            // Every type here is concrete, so the typed pass yields nothing and one function named
            // add, implemented by the addtime class, is added next to the generic add built
            // earlier.
            lelems.AddRange(this.CreateBif("add", "addtime", new object[,] { { "in1", ElementaryType.Dt, Variable.Kind.In }, { "in2", ElementaryType.Time, Variable.Kind.In } }, ElementaryType.Dt, 0, 0, null));
            lelems.AddRange(this.CreateBif("add_dt_time", "addtime", new object[,] { { "in1", ElementaryType.Dt, Variable.Kind.In }, { "in2", ElementaryType.Time, Variable.Kind.In } }, ElementaryType.Dt, 0, 0, null));
            lelems.AddRange(this.CreateBif("add_ldt_ltime", "addtime", new object[,] { { "in1", ElementaryType.Ldt, Variable.Kind.In }, { "in2", ElementaryType.Ltime, Variable.Kind.In } }, ElementaryType.Ldt, 0, 0, null));
            lelems.AddRange(this.CreateBif("add_tod_time", "addtime", new object[,] { { "in1", ElementaryType.Tod, Variable.Kind.In }, { "in2", ElementaryType.Time, Variable.Kind.In } }, ElementaryType.Tod, 0, 0, null));
            lelems.AddRange(this.CreateBif("add_ltod_ltime", "addtime", new object[,] { { "in1", ElementaryType.Ltod, Variable.Kind.In }, { "in2", ElementaryType.Ltime, Variable.Kind.In } }, ElementaryType.Ltod, 0, 0, null));
            // Date and time subtraction comes in explicit per-type variants. Several names share
            // one implementation class, such as subdate, subtime, subtod and subdt, with the
            // argument types fixed in each row.
            lelems.AddRange(this.CreateBif("sub_date_date", "subdate", new object[,] { { "in1", ElementaryType.Date, Variable.Kind.In }, { "in2", ElementaryType.Date, Variable.Kind.In } }, ElementaryType.Time, 0, 0, null));
            lelems.AddRange(this.CreateBif("sub_ldate_ldate", "subdate", new object[,] { { "in1", ElementaryType.Ldate, Variable.Kind.In }, { "in2", ElementaryType.Ldate, Variable.Kind.In } }, ElementaryType.Ltime, 0, 0, null));
            lelems.AddRange(this.CreateBif("sub_tod_time", "subtime", new object[,] { { "in1", ElementaryType.Tod, Variable.Kind.In }, { "in2", ElementaryType.Time, Variable.Kind.In } }, ElementaryType.Tod, 0, 0, null));
            lelems.AddRange(this.CreateBif("sub_ltod_ltime", "subtime", new object[,] { { "in1", ElementaryType.Ltod, Variable.Kind.In }, { "in2", ElementaryType.Ltime, Variable.Kind.In } }, ElementaryType.Ltod, 0, 0, null));
            lelems.AddRange(this.CreateBif("sub_tod_tod", "subtod", new object[,] { { "in1", ElementaryType.Tod, Variable.Kind.In }, { "in2", ElementaryType.Tod, Variable.Kind.In } }, ElementaryType.Time, 0, 0, null));
            lelems.AddRange(this.CreateBif("sub_ltod_ltod", "subtod", new object[,] { { "in1", ElementaryType.Ltod, Variable.Kind.In }, { "in2", ElementaryType.Ltod, Variable.Kind.In } }, ElementaryType.Ltime, 0, 0, null));
            lelems.AddRange(this.CreateBif("sub_dt_time", "subtime", new object[,] { { "in1", ElementaryType.Dt, Variable.Kind.In }, { "in2", ElementaryType.Time, Variable.Kind.In } }, ElementaryType.Dt, 0, 0, null));
            lelems.AddRange(this.CreateBif("sub_ldt_ltime", "subtime", new object[,] { { "in1", ElementaryType.Ldt, Variable.Kind.In }, { "in2", ElementaryType.Ltime, Variable.Kind.In } }, ElementaryType.Ldt, 0, 0, null));
            lelems.AddRange(this.CreateBif("sub_dt_dt", "subdt", new object[,] { { "in1", ElementaryType.Dt, Variable.Kind.In }, { "in2", ElementaryType.Dt, Variable.Kind.In } }, ElementaryType.Time, 0, 0, null));
            lelems.AddRange(this.CreateBif("sub_ldt_ldt", "subdt", new object[,] { { "in1", ElementaryType.Ldt, Variable.Kind.In }, { "in2", ElementaryType.Ldt, Variable.Kind.In } }, ElementaryType.Ltime, 0, 0, null));
            // in2 is AnyNum, so besides the generic mul_time there is one mul_time_<num type> per
            // representative, while in1 and the result stay Time.
            lelems.AddRange(this.CreateBif("mul_time", "multime", new object[,] { { "in1", ElementaryType.Time, Variable.Kind.In }, { "in2", GenericType.AnyNum, Variable.Kind.In } }, ElementaryType.Time, 0, 0, null));
            lelems.AddRange(this.CreateBif("mul_ltime", "multime", new object[,] { { "in1", ElementaryType.Ltime, Variable.Kind.In }, { "in2", GenericType.AnyNum, Variable.Kind.In } }, ElementaryType.Ltime, 0, 0, null));
            lelems.AddRange(this.CreateBif("div_time", "divtime", new object[,] { { "in1", ElementaryType.Time, Variable.Kind.In }, { "in2", GenericType.AnyNum, Variable.Kind.In } }, ElementaryType.Time, 0, 0, null));
            lelems.AddRange(this.CreateBif("div_ltime", "divtime", new object[,] { { "in1", ElementaryType.Ltime, Variable.Kind.In }, { "in2", GenericType.AnyNum, Variable.Kind.In } }, ElementaryType.Ltime, 0, 0, null));
            // The LDATE/LTOD variant uses the same concat_date_tod class as the DATE/TOD one. Only
            // the declared types and the DT or LDT result differ.
            lelems.AddRange(this.CreateBif("concat_date_tod", "concat_date_tod", new object[,] { { "in1", ElementaryType.Date, Variable.Kind.In }, { "in2", ElementaryType.Tod, Variable.Kind.In } }, ElementaryType.Dt, 0, 0, null));
            lelems.AddRange(this.CreateBif("concat_ldate_ltod", "concat_date_tod", new object[,] { { "in1", ElementaryType.Ldate, Variable.Kind.In }, { "in2", ElementaryType.Ltod, Variable.Kind.In } }, ElementaryType.Ldt, 0, 0, null));
            // Every part of the date is AnyInt, so all three parameters share one Typeset. Each
            // variant uses the same integer type for year, month and day.
            lelems.AddRange(this.CreateBif("concat_date", "concat_date", new object[,] { { "year", GenericType.AnyInt, Variable.Kind.In }, { "month", GenericType.AnyInt, Variable.Kind.In }, { "day", GenericType.AnyInt, Variable.Kind.In } }, ElementaryType.Date, 0, 0, null));
            lelems.AddRange(this.CreateBif("concat_ldate", "concat_ldate", new object[,] { { "year", GenericType.AnyInt, Variable.Kind.In }, { "month", GenericType.AnyInt, Variable.Kind.In }, { "day", GenericType.AnyInt, Variable.Kind.In } }, ElementaryType.Ldate, 0, 0, null));
            lelems.AddRange(this.CreateBif("concat_tod", "concat_tod", new object[,] { { "hour", GenericType.AnyInt, Variable.Kind.In }, { "minute", GenericType.AnyInt, Variable.Kind.In }, { "second", GenericType.AnyInt, Variable.Kind.In }, { "millisecond", GenericType.AnyInt, Variable.Kind.In } }, ElementaryType.Tod, 0, 0, null));
            lelems.AddRange(this.CreateBif("concat_ltod", "concat_ltod", new object[,] { { "hour", GenericType.AnyInt, Variable.Kind.In }, { "minute", GenericType.AnyInt, Variable.Kind.In }, { "second", GenericType.AnyInt, Variable.Kind.In }, { "millisecond", GenericType.AnyInt, Variable.Kind.In } }, ElementaryType.Ltod, 0, 0, null));
            lelems.AddRange(this.CreateBif("concat_dt", "concat_dt", new object[,] { { "year", GenericType.AnyInt, Variable.Kind.In }, { "month", GenericType.AnyInt, Variable.Kind.In }, { "day", GenericType.AnyInt, Variable.Kind.In }, { "hour", GenericType.AnyInt, Variable.Kind.In }, { "minute", GenericType.AnyInt, Variable.Kind.In }, { "second", GenericType.AnyInt, Variable.Kind.In }, { "millisecond", GenericType.AnyInt, Variable.Kind.In } }, ElementaryType.Dt, 0, 0, null));
            lelems.AddRange(this.CreateBif("concat_ldt", "concat_ldt", new object[,] { { "year", GenericType.AnyInt, Variable.Kind.In }, { "month", GenericType.AnyInt, Variable.Kind.In }, { "day", GenericType.AnyInt, Variable.Kind.In }, { "hour", GenericType.AnyInt, Variable.Kind.In }, { "minute", GenericType.AnyInt, Variable.Kind.In }, { "second", GenericType.AnyInt, Variable.Kind.In }, { "millisecond", GenericType.AnyInt, Variable.Kind.In } }, ElementaryType.Ldt, 0, 0, null));
            // The split functions return their parts through Out parameters. The function value
            // itself has type Int, and all parameter types are fixed, so no typed variants are
            // generated.
            lelems.AddRange(this.CreateBif("split_tod", "split_tod", new object[,] { { "in", ElementaryType.Tod, Variable.Kind.In }, { "hour", ElementaryType.Sint, Variable.Kind.Out }, { "minute", ElementaryType.Sint, Variable.Kind.Out }, { "second", ElementaryType.Sint, Variable.Kind.Out }, { "millisecond", ElementaryType.Int, Variable.Kind.Out } }, ElementaryType.Int, 0, 0, null));
            lelems.AddRange(this.CreateBif("split_ltod", "split_ltod", new object[,] { { "in", ElementaryType.Ltod, Variable.Kind.In }, { "hour", ElementaryType.Sint, Variable.Kind.Out }, { "minute", ElementaryType.Sint, Variable.Kind.Out }, { "second", ElementaryType.Sint, Variable.Kind.Out }, { "millisecond", ElementaryType.Int, Variable.Kind.Out } }, ElementaryType.Int, 0, 0, null));
            lelems.AddRange(this.CreateBif("split_date", "split_date", new object[,] { { "in", ElementaryType.Date, Variable.Kind.In }, { "year", ElementaryType.Int, Variable.Kind.Out }, { "month", ElementaryType.Sint, Variable.Kind.Out }, { "day", ElementaryType.Sint, Variable.Kind.Out } }, ElementaryType.Int, 0, 0, null));
            lelems.AddRange(this.CreateBif("split_ldate", "split_ldate", new object[,] { { "in", ElementaryType.Ldate, Variable.Kind.In }, { "year", ElementaryType.Int, Variable.Kind.Out }, { "month", ElementaryType.Sint, Variable.Kind.Out }, { "day", ElementaryType.Sint, Variable.Kind.Out } }, ElementaryType.Int, 0, 0, null));
            lelems.AddRange(this.CreateBif("split_dt", "split_dt", new object[,] { { "in", ElementaryType.Dt, Variable.Kind.In }, { "year", ElementaryType.Int, Variable.Kind.Out }, { "month", ElementaryType.Sint, Variable.Kind.Out }, { "day", ElementaryType.Sint, Variable.Kind.Out }, { "hour", ElementaryType.Sint, Variable.Kind.Out }, { "minute", ElementaryType.Sint, Variable.Kind.Out }, { "second", ElementaryType.Sint, Variable.Kind.Out }, { "millisecond", ElementaryType.Int, Variable.Kind.Out } }, ElementaryType.Int, 0, 0, null));
            lelems.AddRange(this.CreateBif("split_ldt", "split_ldt", new object[,] { { "in", ElementaryType.Ldt, Variable.Kind.In }, { "year", ElementaryType.Int, Variable.Kind.Out }, { "month", ElementaryType.Sint, Variable.Kind.Out }, { "day", ElementaryType.Sint, Variable.Kind.Out }, { "hour", ElementaryType.Sint, Variable.Kind.Out }, { "minute", ElementaryType.Sint, Variable.Kind.Out }, { "second", ElementaryType.Sint, Variable.Kind.Out }, { "millisecond", ElementaryType.Int, Variable.Kind.Out } }, ElementaryType.Int, 0, 0, null));
            // Duration conversions take a fixed Time input and return Lreal, so each gives a
            // single function.
            lelems.AddRange(this.CreateBif("timetotalseconds", "timetotalseconds", new object[,] { { "in1", ElementaryType.Time, Variable.Kind.In } }, ElementaryType.Lreal, 0, 0, null));
            lelems.AddRange(this.CreateBif("timetotalmilliseconds", "timetotalmilliseconds", new object[,] { { "in1", ElementaryType.Time, Variable.Kind.In } }, ElementaryType.Lreal, 0, 0, null));
            lelems.AddRange(this.CreateBif("timetotalminutes", "timetotalminutes", new object[,] { { "in1", ElementaryType.Time, Variable.Kind.In } }, ElementaryType.Lreal, 0, 0, null));
            lelems.AddRange(this.CreateBif("timetotalhours", "timetotalhours", new object[,] { { "in1", ElementaryType.Time, Variable.Kind.In } }, ElementaryType.Lreal, 0, 0, null));
            lelems.AddRange(this.CreateBif("timetotaldays", "timetotaldays", new object[,] { { "in1", ElementaryType.Time, Variable.Kind.In } }, ElementaryType.Lreal, 0, 0, null));
            // The input is AnyDate, so each function is also emitted as datetotalseconds_<date
            // type> and so on, one per AnyDate representative.
            lelems.AddRange(this.CreateBif("datetotalseconds", "datetotalseconds", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In } }, ElementaryType.Lreal, 0, 0, null));
            lelems.AddRange(this.CreateBif("datetotalmilliseconds", "datetotalmilliseconds", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In } }, ElementaryType.Lreal, 0, 0, null));
            lelems.AddRange(this.CreateBif("datetotalminutes", "datetotalminutes", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In } }, ElementaryType.Lreal, 0, 0, null));
            lelems.AddRange(this.CreateBif("datetotalhours", "datetotalhours", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In } }, ElementaryType.Lreal, 0, 0, null));
            lelems.AddRange(this.CreateBif("datetotaldays", "datetotaldays", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In } }, ElementaryType.Lreal, 0, 0, null));
            // The fourth column is an exclusion list removed from the AnyInt representatives.
            // appendtypespec is false, so the type name is put in front, giving names of the form
            // <type>_to_bcd_bool.
            lelems.AddRange(this.CreateBif("to_bcd_bool", "to_bcd_bool", new object[,] { { "in1", GenericType.AnyInt, Variable.Kind.In, new ElementaryType[] { ElementaryType.Bool } } }, ElementaryType.Bool, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_bcd_byte", "to_bcd_byte", new object[,] { { "in1", GenericType.AnyInt, Variable.Kind.In, new ElementaryType[] { ElementaryType.Byte } } }, ElementaryType.Byte, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_bcd_word", "to_bcd_word", new object[,] { { "in1", GenericType.AnyInt, Variable.Kind.In, new ElementaryType[] { ElementaryType.Word } } }, ElementaryType.Word, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_bcd_dword", "to_bcd_dword", new object[,] { { "in1", GenericType.AnyInt, Variable.Kind.In, new ElementaryType[] { ElementaryType.Dword } } }, ElementaryType.Dword, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_bcd_lword", "to_bcd_lword", new object[,] { { "in1", GenericType.AnyInt, Variable.Kind.In, new ElementaryType[] { ElementaryType.Lword } } }, ElementaryType.Lword, 0, 0, null, false));
            // BCD decoding takes AnyBit inputs without the listed target type. Variants are named
            // <bit type>_bcd_to_usint and so on.
            lelems.AddRange(this.CreateBif("bcd_to_usint", "bcd_to_usint", new object[,] { { "in1", GenericType.AnyBit, Variable.Kind.In, new ElementaryType[] { ElementaryType.Usint } } }, ElementaryType.Usint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("bcd_to_uint", "bcd_to_uint", new object[,] { { "in1", GenericType.AnyBit, Variable.Kind.In, new ElementaryType[] { ElementaryType.Uint } } }, ElementaryType.Uint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("bcd_to_udint", "bcd_to_udint", new object[,] { { "in1", GenericType.AnyBit, Variable.Kind.In, new ElementaryType[] { ElementaryType.Udint } } }, ElementaryType.Udint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("bcd_to_ulint", "bcd_to_ulint", new object[,] { { "in1", GenericType.AnyBit, Variable.Kind.In, new ElementaryType[] { ElementaryType.Ulint } } }, ElementaryType.Ulint, 0, 0, null, false));
            // The default string type and the target type are removed from the AnyElementary
            // representatives. For a representative named real, GenerateSpecName with prepending
            // gives real_to_sint.
            lelems.AddRange(this.CreateBif("to_sint", "to_sint", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Sint } } }, ElementaryType.Sint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_int", "to_int", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Int } } }, ElementaryType.Int, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_dint", "to_dint", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Dint } } }, ElementaryType.Dint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_lint", "to_lint", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Lint } } }, ElementaryType.Lint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_usint", "to_usint", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Usint } } }, ElementaryType.Usint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_uint", "to_uint", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Uint } } }, ElementaryType.Uint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_udint", "to_udint", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Udint } } }, ElementaryType.Udint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_ulint", "to_ulint", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Ulint } } }, ElementaryType.Ulint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_bool", "to_bool", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Bool } } }, ElementaryType.Bool, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_byte", "to_byte", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Byte } } }, ElementaryType.Byte, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_word", "to_word", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Word } } }, ElementaryType.Word, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_dword", "to_dword", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Dword } } }, ElementaryType.Dword, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_lword", "to_lword", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Lword } } }, ElementaryType.Lword, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_real", "to_real", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Real } } }, ElementaryType.Real, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_lreal", "to_lreal", new object[,] { { "in1", GenericType.AnyElementary, Variable.Kind.In, new Type[] { StringType.DefaultStringType, ElementaryType.Lreal } } }, ElementaryType.Lreal, 0, 0, null, false));
            // Duration conversions use AnyDuration minus the target, so to_time gets no variant
            // that converts Time to itself.
            lelems.AddRange(this.CreateBif("to_time", "to_time", new object[,] { { "in1", GenericType.AnyDuration, Variable.Kind.In, new ElementaryType[] { ElementaryType.Time } } }, ElementaryType.Time, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_ltime", "to_ltime", new object[,] { { "in1", GenericType.AnyDuration, Variable.Kind.In, new ElementaryType[] { ElementaryType.Ltime } } }, ElementaryType.Ltime, 0, 0, null, false));
            // to_tod and to_ltod exclude the target and both date types, and to_date and to_ldate
            // exclude the target and both time-of-day types. Their AnyDate sets are therefore
            // smaller than those of to_dt and to_ldt.
            lelems.AddRange(this.CreateBif("to_tod", "to_tod", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In, new ElementaryType[] { ElementaryType.Tod, ElementaryType.Ldate, ElementaryType.Date } } }, ElementaryType.Tod, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_ltod", "to_ltod", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In, new ElementaryType[] { ElementaryType.Ltod, ElementaryType.Ldate, ElementaryType.Date } } }, ElementaryType.Ltod, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_dt", "to_dt", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In, new ElementaryType[] { ElementaryType.Dt } } }, ElementaryType.Dt, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_ldt", "to_ldt", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In, new ElementaryType[] { ElementaryType.Ldt } } }, ElementaryType.Ldt, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_date", "to_date", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In, new ElementaryType[] { ElementaryType.Date, ElementaryType.Ltod, ElementaryType.Tod } } }, ElementaryType.Date, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("to_ldate", "to_ldate", new object[,] { { "in1", GenericType.AnyDate, Variable.Kind.In, new ElementaryType[] { ElementaryType.Ldate, ElementaryType.Ltod, ElementaryType.Tod } } }, ElementaryType.Ldate, 0, 0, null, false));
            // Every AnyMagnitude representative except the default string type gets a
            // <type>_to_string variant returning the default string type.
            lelems.AddRange(this.CreateBif("to_string", "to_string", new object[,] { { "in1", GenericType.AnyMagnitude, Variable.Kind.In, new Type[] { StringType.DefaultStringType } } }, StringType.DefaultStringType, 0, 0, null, false));
            // Truncation takes AnyReal inputs with the target removed and prepends the source
            // type, as in <real type>_trunc_int.
            lelems.AddRange(this.CreateBif("trunc_sint", "trunc_sint", new object[,] { { "in1", GenericType.AnyReal, Variable.Kind.In, new ElementaryType[] { ElementaryType.Sint } } }, ElementaryType.Sint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("trunc_int", "trunc_int", new object[,] { { "in1", GenericType.AnyReal, Variable.Kind.In, new ElementaryType[] { ElementaryType.Int } } }, ElementaryType.Int, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("trunc_dint", "trunc_dint", new object[,] { { "in1", GenericType.AnyReal, Variable.Kind.In, new ElementaryType[] { ElementaryType.Dint } } }, ElementaryType.Dint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("trunc_lint", "trunc_lint", new object[,] { { "in1", GenericType.AnyReal, Variable.Kind.In, new ElementaryType[] { ElementaryType.Lint } } }, ElementaryType.Lint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("trunc_usint", "trunc_usint", new object[,] { { "in1", GenericType.AnyReal, Variable.Kind.In, new ElementaryType[] { ElementaryType.Usint } } }, ElementaryType.Usint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("trunc_uint", "trunc_uint", new object[,] { { "in1", GenericType.AnyReal, Variable.Kind.In, new ElementaryType[] { ElementaryType.Uint } } }, ElementaryType.Uint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("trunc_udint", "trunc_udint", new object[,] { { "in1", GenericType.AnyReal, Variable.Kind.In, new ElementaryType[] { ElementaryType.Udint } } }, ElementaryType.Udint, 0, 0, null, false));
            lelems.AddRange(this.CreateBif("trunc_ulint", "trunc_ulint", new object[,] { { "in1", GenericType.AnyReal, Variable.Kind.In, new ElementaryType[] { ElementaryType.Ulint } } }, ElementaryType.Ulint, 0, 0, null, false));
            // String functions use AnyString for the text and, where present, AnyInt for lengths
            // and positions. Different keys multiply, so left produces one variant for every pair
            // of string and integer representative.
            lelems.AddRange(this.CreateBif("len", "len", new object[,] { { "in", GenericType.AnyString, Variable.Kind.In } }, ElementaryType.Int, 0, 0, null));
            lelems.AddRange(this.CreateBif("left", "left", new object[,] { { "in", GenericType.AnyString, Variable.Kind.In }, { "l", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyString, 0, 0, null));
            lelems.AddRange(this.CreateBif("right", "right", new object[,] { { "in", GenericType.AnyString, Variable.Kind.In }, { "l", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyString, 0, 0, null));
            lelems.AddRange(this.CreateBif("mid", "mid", new object[,] { { "in", GenericType.AnyString, Variable.Kind.In }, { "l", GenericType.AnyInt, Variable.Kind.In }, { "p", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyString, 0, 0, null));
            // concat takes between 2 and 512 dynamic AnyString inputs, and its result shares the
            // same Typeset.
            lelems.AddRange(this.CreateBif("concat", "concat", new object[,] { }, GenericType.AnyString, 2, 512, GenericType.AnyString));
            // in1, in2 and the result share one AnyString set, so both strings in an insert
            // variant always have the same type.
            lelems.AddRange(this.CreateBif("insert", "insert", new object[,] { { "in1", GenericType.AnyString, Variable.Kind.In }, { "in2", GenericType.AnyString, Variable.Kind.In }, { "p", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyString, 0, 0, null));
            lelems.AddRange(this.CreateBif("delete", "delete", new object[,] { { "in", GenericType.AnyString, Variable.Kind.In }, { "l", GenericType.AnyInt, Variable.Kind.In }, { "p", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyString, 0, 0, null));
            lelems.AddRange(this.CreateBif("replace", "replace", new object[,] { { "in1", GenericType.AnyString, Variable.Kind.In }, { "in2", GenericType.AnyString, Variable.Kind.In }, { "l", GenericType.AnyInt, Variable.Kind.In }, { "p", GenericType.AnyInt, Variable.Kind.In } }, GenericType.AnyString, 0, 0, null));
            lelems.AddRange(this.CreateBif("find", "find", new object[,] { { "in1", GenericType.AnyString, Variable.Kind.In }, { "in2", GenericType.AnyString, Variable.Kind.In } }, ElementaryType.Int, 0, 0, null));

            // By this point every CreateBif iterator has been fully enumerated by AddRange. The
            // list holds the types, then each built-in's typed variants followed by its generic
            // form.
            m_DefaultNamespace.SetChildren(lelems);
        }

        /// <summary>
        /// Used by mux. ToArray runs the deferred generator once, so the starting index is set on
        /// the same Function objects that are returned. Enumerating the iterator again would build
        /// fresh functions without the index.
        /// </summary>
        private IEnumerable<Function> CreateBif(string name, string bifclassname, Object[,] param, Type resultType, int mindyn, int maxdyn, int dynstartingindex, Type dyntype)
        { 
            Function[] generatedBifs = this.CreateBif(name, bifclassname, param, resultType, mindyn, maxdyn, dyntype, true, true).ToArray();
            foreach (Function f in generatedBifs)
            {
                // Every produced function gets the index, the typed variants as well as the
                // generic one.
                f.Prototype.DynamicVariablesStartingIndex = dynstartingindex;
            }
            return generatedBifs;
        }

        /// <summary>
        /// This overload appends type names to the base name and generates typed variants, the same
        /// defaults the other short overloads use.
        /// </summary>
        private IEnumerable<Function> CreateBif(string name, string bifclassname, Object[,] param, Type resultType, int mindyn, int maxdyn, Type dyntype)
        {
            return this.CreateBif(name, bifclassname, param, resultType, mindyn, maxdyn, dyntype, true, true);
        }
        /// <summary>
        /// This overload lets callers choose between appending and prepending type names, and still
        /// generates typed variants.
        /// </summary>
        private IEnumerable<Function> CreateBif(string name, string bifclassname, Object[,] param, Type resultType, int mindyn, int maxdyn, Type dyntype, bool appendtypespec)
        {
            return this.CreateBif(name, bifclassname, param, resultType, mindyn, maxdyn, dyntype, appendtypespec, true);
        }

        /// <summary>
        /// An iterator, so nothing runs until the result is enumerated. When generatespec is true
        /// it yields every typed variant first and the generic function last. Otherwise it yields
        /// only the generic function.
        /// </summary>
        private IEnumerable<Function> CreateBif(string name, string bifclassname, Object[,] param, Type resultType, int mindyn, int maxdyn, Type dyntype, bool appendtypespec, bool generatespec)
        {
            Function fun = new Function(true, bifclassname);
            fun.NameIdentifier = CasePreservingIdentifier.Create(name);

            Variable paramvar = null;
            List<LibraryElement> lelems = new List<LibraryElement>();
            // Every built-in starts with the EN/ENO pair, flagged IsEnEno, ahead of the declared
            // parameters. EN uses the custom EnBool type, and ENO is a plain Bool output.
            lelems.Add(new Variable() { NameIdentifier = CasePreservingIdentifier.Create("eno"), Type = ElementaryType.Bool, VarKind = Variable.Kind.Out, IsEnEno = true });
            lelems.Add(new Variable() { NameIdentifier = CasePreservingIdentifier.Create("en"), Type = CustomElementaryTypes.EnBool, VarKind = Variable.Kind.In, IsEnEno = true });
            // param.GetLength(0) is the number of rows. Columns 0 to 2 are read here. A fourth
            // column holding an exclusion list is only read by the typed pass.
            for (int i = 0; i < param.GetLength(0); i++)
            {
                paramvar = new Variable();
                paramvar.NameIdentifier = CasePreservingIdentifier.Create((String)param[i, 0]);
                paramvar.Type = (Type)param[i, 1];
                paramvar.VarKind = (Variable.Kind)param[i, 2];
                lelems.Add(paramvar);
            }
            // The prototype gets the EN/ENO and declared variables plus the result type. The
            // result variable is added to the list only afterwards.
            fun.Prototype = RALROVO.SharkPLC.Compiler.STLib.FunctionPrototype.CreateFunctionPrototype(lelems.OfType<Variable>(), resultType);
            fun.Prototype.MinDynamicCount = mindyn;
            fun.Prototype.MaxDynamicCount = maxdyn;
            fun.Prototype.DynamicVariablesType = dyntype;

            // The result becomes an Out variable named like the function itself, following the
            // Structured Text rule that a function's name is its return variable.
            paramvar = new Variable();
            lelems.Add(paramvar);
            paramvar.NameIdentifier = CasePreservingIdentifier.Create(name);
            paramvar.Type = resultType;
            paramvar.VarKind = Variable.Kind.Out;
            fun.SetChildren(lelems);

            // The generic function is complete before the typed pass runs. This order matters
            // because CreateTypedBif replaces column 1 of param with Typeset objects, and the
            // (Type) cast above would fail on them.
            if (generatespec)
            {
                foreach (var v in CreateTypedBif(name, bifclassname, param, resultType, mindyn, maxdyn, dyntype, appendtypespec)) yield return v;
            }

            // The generic function is yielded after all its typed variants, so it comes last in
            // the list.
            yield return fun;
        }

        /// <summary>
        /// Builds one concrete function from the current index of each Typeset. Each param row must
        /// already hold a Typeset in column 1, which the iterator overload ensures before calling
        /// this.
        /// </summary>
        private Function CreateTypedBif(string name, string bifclassname, Object[,] param, Library.Typeset resultType, int mindyn, int maxdyn, Library.Typeset dyntype)
        {
            Function fun = new Function(true, bifclassname);
            fun.NameIdentifier = CasePreservingIdentifier.Create(name);

            Variable paramvar = null;
            List<LibraryElement> lelems = new List<LibraryElement>();
            lelems.Add(new Variable() { NameIdentifier = CasePreservingIdentifier.Create("eno"), Type = ElementaryType.Bool, VarKind = Variable.Kind.Out, IsEnEno = true });
            lelems.Add(new Variable() { NameIdentifier = CasePreservingIdentifier.Create("en"), Type = CustomElementaryTypes.EnBool, VarKind = Variable.Kind.In, IsEnEno = true });
            for (int i = 0; i < param.GetLength(0); i++)
            {
                paramvar = new Variable();
                paramvar.NameIdentifier = CasePreservingIdentifier.Create((String)param[i, 0]);
                // CurrentType returns the fixed type for a non-generic parameter, or the
                // representative at the set's current Index for a generic one.
                paramvar.Type = ((Typeset)param[i, 1]).CurrentType;
                paramvar.VarKind = (Variable.Kind)param[i, 2];
                lelems.Add(paramvar);
            }
            fun.Prototype = RALROVO.SharkPLC.Compiler.STLib.FunctionPrototype.CreateFunctionPrototype(lelems.OfType<Variable>(), resultType.CurrentType);
            fun.Prototype.MinDynamicCount = mindyn;
            fun.Prototype.MaxDynamicCount = maxdyn;
            // When the built-in has no dynamic inputs, dyntype wraps null and CurrentType returns
            // null, so the variant has no dynamic type either.
            fun.Prototype.DynamicVariablesType = dyntype.CurrentType;

            paramvar = new Variable();
            lelems.Add(paramvar);
            // The result variable takes the specialised name, such as abs_T, not the base name.
            paramvar.NameIdentifier = CasePreservingIdentifier.Create(name);
            paramvar.Type = resultType.CurrentType;
            paramvar.VarKind = Variable.Kind.Out;
            fun.SetChildren(lelems);

            return fun;
        }

        /// <summary>
        /// One position in the combination counter. It holds either a fixed type or the list of
        /// concrete representatives that a generic type can take.
        /// </summary>
        private class Typeset
        {
            /// <summary>
            /// Points into m_Types and is advanced and reset by NextTypeConfig. It is ignored while
            /// m_Types is null.
            /// </summary>
            public int Index;

            /// <summary>
            /// The candidate types, set only for generic types. A null value means the set stands
            /// for a single fixed type.
            /// </summary>
            private Type[] m_Types;
            /// <summary>
            /// The fixed type for a non-generic input. It is null for a generic type and also when
            /// the constructor receives null.
            /// </summary>
            private Type m_Type;

            public Typeset(Type paramtype, Type[] exclusionList)
            {
                this.Index = 0;
                // A null paramtype is not a GenericType, so both fields stay null and CurrentType
                // later returns null.
                this.m_Type = (paramtype is GenericType) ? null : paramtype;
                if (paramtype is GenericType)
                {
                    if (exclusionList != null)
                    {
                        Type[] alltypes = BackendHelpers.GetGenericRepresentants((GenericType)paramtype);
                        // Enumerable.Except also removes duplicates and keeps the order of first
                        // appearance, so the excluded targets are dropped and each remaining type
                        // appears once.
                        this.m_Types = alltypes.Except(exclusionList).ToArray();
                        return;
                    }
                    this.m_Types = BackendHelpers.GetGenericRepresentants((GenericType)paramtype);
                }
            }

            public Type CurrentType
            {
                get
                {
                    // A fixed set always reports its single type, whatever the value of Index.
                    if (m_Types == null) return m_Type;
                    return m_Types[Index];
                }
            }

            public int TypesCount
            {
                get
                {
                    // A fixed set counts as one option. An empty array after exclusion would
                    // report zero.
                    if (m_Types == null) return 1;
                    return m_Types.Length;
                }
            }
        }

        /// <summary>
        /// Gives one Typeset to each distinct GenericType key, so every parameter, dynamic type or
        /// result that uses the same generic type changes in step with the others. Concrete
        /// parameter types get private Typesets outside the dictionary and never vary. It then
        /// yields one function per combination of the dictionary's sets.
        /// </summary>
        private IEnumerable<Function> CreateTypedBif(string name, string bifclassname, Object[,] param, Type resultType, int mindyn, int maxdyn, Type dyntype, bool appendtypespec)
        {
            Dictionary<GenericType, Typeset> dict = new Dictionary<GenericType, Typeset>();
            for (int i = 0; i < param.GetLength(0); i++)
            {
                GenericType variablype = (param[i, 1] as GenericType);
                Typeset set = null;
                // A rectangular array has the same column count on every row, so a four-column
                // table gives each row an exclusion list.
                Type[] exclusionList = (param.GetLength(1) == 4) ? (Type[])param[i, 3] : null;

                if (variablype != null)
                {
                    // The exclusion list of the first row that creates a set applies. Later rows
                    // sharing the same generic type reuse that set and their own lists are not
                    // read.
                    if (!dict.TryGetValue(variablype, out set))
                    {
                        set = new Typeset((Type)param[i, 1], exclusionList);
                        dict.Add(variablype, set);
                    }

                    // The caller's array is overwritten in place. Each CreateBif call in the base
                    // library constructor passes a fresh array, so the mutation stays local to one
                    // built-in.
                    param[i, 1] = set;
                }
                else
                {
                    // A concrete type becomes a one-option set. It is stored in the row but kept
                    // out of the dictionary, so it never affects names or combinations.
                    param[i, 1] = new Typeset((Type)param[i, 1], exclusionList);
                }
            }

            GenericType t;
            // A null dyntype gives a null cast and takes the else branch. The resulting Typeset
            // wraps null.
            t = (dyntype as GenericType);
            Typeset _dyntype = null;
            if (t != null)
            {
                if (!dict.TryGetValue(t, out _dyntype))
                {
                    _dyntype = new Typeset(t, null);
                    dict.Add(t, _dyntype);
                }
            }
            else
            {
                _dyntype = new Typeset(dyntype, null);
            }

            // The result looks up the same dictionary, so a result of the same generic type as a
            // parameter or the dynamic inputs reuses that set, as in abs or add.
            t = (resultType as GenericType);
            Typeset _rettype = null;
            if (t != null)
            {
                if (!dict.TryGetValue(t, out _rettype))
                {
                    _rettype = new Typeset(t, null);
                    dict.Add(t, _rettype);
                }
            }
            else
            {
                _rettype = new Typeset(resultType, null);
            }

            // An empty dictionary means no generic types, so the iterator yields nothing and only
            // the generic function is produced. This happens for rand and for the DT/TIME add.
            if (dict.Values.Count > 0)
            {
                do
                {
                    // The first pass uses index 0 in every set. Each variant is built, reading the
                    // CurrentType values, before NextTypeConfig advances any index.
                    yield return this.CreateTypedBif(GenerateSpecName(name, dict.Values, appendtypespec), bifclassname, param, _rettype, mindyn, maxdyn, _dyntype);
                } while (NextTypeConfig(dict.Values.GetEnumerator()));
            }
        }

        /// <summary>
        /// Advances the sets like an odometer, where the last enumerated set changes fastest. For
        /// sets A (2 types) and B (3 types) it steps through (0,1),(0,2),(1,0),(1,1),(1,2). The
        /// next call wraps both back to 0 and returns false. That ends the loop after six variants
        /// and leaves every Index at 0.
        /// </summary>
        private bool NextTypeConfig(IEnumerator<Typeset> sets)
        {
            bool nextouter = false;
            if (sets.MoveNext())
            {
                Typeset set = sets.Current;
                // The later sets are handled first. This set only steps forward when all later
                // sets have wrapped, and the last set, with none after it, steps on every call.
                if (!NextTypeConfig(sets))
                {
                    set.Index++;
                }

                // Reaching TypesCount means this set has wrapped. It resets to 0 and returns false
                // so that the set before it steps forward.
                if (set.Index == set.TypesCount)
                {
                    nextouter = false;
                    set.Index = 0;
                }
                else
                {
                    nextouter = true;
                }
            }
            // True means a new, unused combination is ready. False means every combination has
            // been produced, and also covers an exhausted enumerator.
            return nextouter;
        }

        /// <summary>
        /// With append true each current type name is added after the base name in enumeration
        /// order, so sets A then B give name_A_B. With append false each is put in front, giving
        /// B_A_name.
        /// </summary>
        private string GenerateSpecName(string name, IEnumerable<Typeset> sets, bool append)
        {
            string genname = name;
            foreach (Typeset s in sets)
            {
                if (append)
                    genname = genname + "_" + s.CurrentType.NameIdentifier.Value;
                else
                    genname = s.CurrentType.NameIdentifier.Value + "_" + genname;
            }
            return genname;
        }

        /// <summary>
        /// The default namespace
        /// </summary>
        public Namespace DefaultNamespace
        {
            // The namespace is created by every constructor, so this property is never null.
            get
            {
                return m_DefaultNamespace;
            }
        }

        /// <summary>
        /// The name of the library.
        /// </summary>
        public string Name
        {
            // Set only by the constructors. The base library is named "base" and the invalid
            // library has an empty name.
            get;
            private set;
        }
        /// <summary>
        /// The CasePreservingIdentifier of the library.
        /// </summary>
        public IIdentifier NameIdentifier
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates an empty library.
        /// </summary>
        /// <param name="libname">The name of the library.</param>
        public Library(string libname)
        {
            // Public callers must give a non-empty name. Only the private constructor creates the
            // nameless invalid library.
            if (string.IsNullOrEmpty(libname))
            {
                throw new ArgumentException("libname mustn't be neither null nor empty");
            }
            // String.Intern makes equal library names share one string instance.
            this.Name = String.Intern(libname);
            this.NameIdentifier = CasePreservingIdentifier.Create(this.Name);
            // The namespace receives this library, which gives it a link back to the library that
            // contains it.
            m_DefaultNamespace = new Namespace(this);
        }

        public override string ToString()
        {
            // The library's text is its default namespace's text followed by a line break.
            return this.DefaultNamespace.ToString() + System.Environment.NewLine;
        }

        /// <summary>
        /// Singleton providing an invalid library. The invalid library will never be added to the program-tree.
        /// </summary>
        public static Library InvalidLibrary
        {
            get
            { return m_InvalidLibrary; }
        }
        /// <summary>
        /// Created eagerly when the type is initialised, unlike the base library, using the private
        /// constructor that allows an empty name.
        /// </summary>
        private static readonly Library m_InvalidLibrary = new Library();

        /// <summary>
        /// Skips the name check so that the invalid library can have an empty name. It still gets
        /// its own empty default namespace.
        /// </summary>
        private Library()
        {
            this.Name = String.Empty;
            this.NameIdentifier = CasePreservingIdentifier.Create(this.Name);
            m_DefaultNamespace = new Namespace(this);
        }
    }
}
