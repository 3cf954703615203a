/*
 * Turns compiled program units into SASM source text and records each result in the compilation
 * results. A static entry point builds one generator per unit, walks the unit's syntax tree with
 * it as the visitor, adds a trailing srcfile line and adds the text to results.Gold. A separate
 * generator instance made with no tree is stored as pass metadata; each later generator's
 * constructor takes its element, prolog, string and array collections by reference, so all units
 * fill one shared set. GenerateInternals then prints a prologue from that shared instance as its
 * own Gold entry. SetInternals must therefore run before any GenerateCodeFrom call, or the
 * collections are not shared.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Antlr.Runtime;
using RALROVO.Core.Text;
using RALROVO.Core.Extensions;
using RALROVO.Core.VisitorPattern;
using SimpleTraverser = RALROVO.SharkPLC.Compiler.Ast.SimpleTraverser;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Common;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ImageParser;
using System.Runtime.InteropServices.ComTypes;
using RALROVO.Core.Nt;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    public partial class SasmCodeGeneratorV2 : VisitorBase
    {
        // *** FIELDS ***

        // map of built-in functions ==> code generators
        private Dictionary<string, Action<STLib.Function, FunctionInvocationDesc>> m_BifGensMap
            = new Dictionary<string, Action<Function, FunctionInvocationDesc>>();

        // generator state
        private StringBuilder m_Code = new StringBuilder();
        /// <summary>
        /// The stacks from here down belong to one instance and are never shared between
        /// generators, so nesting state from one unit cannot leak into the next unit.
        /// </summary>
        private Stack<LibraryElement> m_ScopesStack = new Stack<LibraryElement>();
        private Stack<StringBuilder> m_BuilderStack = new Stack<StringBuilder>();
        private Stack<EnumeratedType> m_EnumResolutionStack = new Stack<EnumeratedType>();
        private Stack<ExpressionKind> m_AssignmentKindStack = new Stack<ExpressionKind>();
        private Stack<string> m_BlockEndLabelTrackerStack = new Stack<string>();

        /// <summary>
        /// The four collections starting here are replaced in the constructor by the ones held in
        /// the stored internals instance, when that instance exists.
        /// </summary>
        private HashSet<LibraryElement> m_InternalElements = new HashSet<LibraryElement>();
        private Dictionary<LibraryElement, string> m_Elements2SasmMap = new Dictionary<LibraryElement, string>();
        private HashSet<LibraryElement> m_ElementDeclaredMap = new HashSet<LibraryElement>();
        private List<string> m_Prologs = new List<string>();

        /// <summary>
        /// Keyed by the literal string text, so identical literals used in any unit that shares
        /// these collections map to a single Variable entry.
        /// </summary>
        private Dictionary<string, Variable> m_StringConstants
            = new Dictionary<string, Variable>();
        /// <summary>
        /// Keyed by an int, so each distinct int key is stored as one StringType entry in the
        /// shared map.
        /// </summary>
        private Dictionary<int, StringType> m_StringTypes
            = new Dictionary<int, StringType>();

        /// <summary>
        /// Maps an ArrayType to a list of ArrayTypes. It is shared between passes like the element
        /// maps above.
        /// </summary>
        private Dictionary<ArrayType, List<ArrayType>> m_ArraySubdim
            = new Dictionary<ArrayType, List<ArrayType>>();

        /// <summary>
        /// The two stacks below are per instance and are not taken from the shared metadata.
        /// </summary>
        private Stack<ArgumentProvidedIF> m_InvocationStack = new Stack<ArgumentProvidedIF>();
        private Stack<IList<ArgumentBlock>> m_ArgStack = new Stack<IList<ArgumentBlock>>();
        /// <summary>
        /// A new resolver is created for every generator instance, so it is never shared between
        /// units.
        /// </summary>
        private InitialValueResolver m_InitValResolver = new InitialValueResolver();

        /// <summary>
        /// Protected, so instances are made only through the static entry points below or by
        /// derived classes. The constructor rebuilds the built-in map each time, then optionally
        /// attaches to the shared collections.
        /// </summary>
        protected SasmCodeGeneratorV2(CompilationResults results,
                                      CompilationUnitNode ast)
        {
            // m_Results and m_AstRoot are declared in another part of this partial class.
            m_Results = results;
            // ast is null for the instance made by SetInternals, which only holds shared state and
            // never traverses a tree.
            m_AstRoot = ast;

            // set up codegen mappings for built-in functions
            GenerateBifCodeGenMap();

            // get meta-data shared between passes
            SasmCodeGeneratorV2 genIntsGen = results.GetPassMetadata<SasmCodeGeneratorV2>("sasmgenerator_internals");

            // Null when nothing was stored under that key yet, including the first SetInternals
            // call itself. In that case the new instance keeps its own fresh collections and
            // becomes the owner that later generators attach to.
            if (genIntsGen != null)
            {
                // pull in shared data
                this.m_InternalElements = genIntsGen.m_InternalElements;
                // These are reference assignments, so entries any unit generator adds later are
                // seen by the stored instance and by every other generator built after it. m_Code,
                // the stacks and m_BifGensMap stay private to each instance.
                this.m_Elements2SasmMap = genIntsGen.m_Elements2SasmMap;
                this.m_ElementDeclaredMap = genIntsGen.m_ElementDeclaredMap;
                this.m_ArraySubdim = genIntsGen.m_ArraySubdim;
                this.m_Prologs = genIntsGen.m_Prologs;
                this.m_StringConstants = genIntsGen.m_StringConstants;
                this.m_StringTypes = genIntsGen.m_StringTypes;
            }
        }       // constructor(2)

        // *** DISPATCH CODEGEN ***

        private void GenerateBifCodeGenMap()
        {
            // function mappings for pointer arithmetic
            m_BifGensMap["add_ptr"] = Compose(BifGenerateAddPtr);
            // Keys are lower-case literals and the Dictionary uses its default case-sensitive
            // comparer. A lookup must therefore use the same lower-case form to hit an entry.
            m_BifGensMap["sub_ptr"] = Compose(BifGenerateSubPtr);
            // ref is mapped to GenNoOp rather than to a generator with its own code.
            m_BifGensMap["ref"] = Compose(GenNoOp);

            // function mappings for math
            m_BifGensMap["abs"] = Compose(BifGenerateAbs);
            // A handful of entries (acos, asin, ln, log, sqrt, div, mod, mux) are wrapped with
            // ComposeDesc. All other fixed generators use Compose, so the two wrappers are not
            // interchangeable when adding a key.
            m_BifGensMap["acos"] = ComposeDesc(BifGenerateACos);
            m_BifGensMap["acosh"] = Compose(BifGenerateACosh);
            m_BifGensMap["asin"] = ComposeDesc(BifGenerateASin);
            m_BifGensMap["asinh"] = Compose(BifGenerateASinh);
            m_BifGensMap["atan"] = Compose(BifGenerateATan);
            m_BifGensMap["atanh"] = Compose(BifGenerateATanh);
            m_BifGensMap["cos"] = Compose(BifGenerateCos);
            m_BifGensMap["cosh"] = Compose(BifGenerateCosh);
            m_BifGensMap["sin"] = Compose(BifGenerateSin);
            m_BifGensMap["sinh"] = Compose(BifGenerateSinh);
            m_BifGensMap["tan"] = Compose(BifGenerateTan);
            m_BifGensMap["tanh"] = Compose(BifGenerateTanh);
            m_BifGensMap["exp"] = Compose(BifGenerateExp);
            m_BifGensMap["exp2"] = Compose(BifGenerateExp2);
            m_BifGensMap["exp10"] = Compose(BifGenerateExp10);
            m_BifGensMap["ln"] = ComposeDesc(BifGenerateLn);
            m_BifGensMap["log"] = ComposeDesc(BifGenerateLog);
            m_BifGensMap["rand"] = Compose(BifGenerateRand);
            m_BifGensMap["ceil"] = Compose(BifGenerateCeil);
            m_BifGensMap["floor"] = Compose(BifGenerateFloor);
            m_BifGensMap["sqrt"] = ComposeDesc(BifGenerateSqrt);
            m_BifGensMap["isinfinity"] = Compose(BifGenerateIsInfinity);
            m_BifGensMap["ispositiveinfinity"] = Compose(BifGenerateIsPositiveInfinity);
            m_BifGensMap["isnegativeinfinity"] = Compose(BifGenerateIsNegativeInfinity);
            m_BifGensMap["isnan"] = Compose(BifGenerateIsNan);

            // function mappings for arithmetic 
            m_BifGensMap["add"] = Compose(BifGenerateAdd);
            m_BifGensMap["sub"] = Compose(BifGenerateSub);
            m_BifGensMap["mul"] = Compose(BifGenerateMul);
            m_BifGensMap["div"] = ComposeDesc(BifGenerateDiv);
            m_BifGensMap["mod"] = ComposeDesc(BifGenerateMod);
            m_BifGensMap["expt"] = Compose(BifGenerateExpt);
            m_BifGensMap["avg"] = Compose(BifGenerateAvg);
            m_BifGensMap["shl"] = Compose(BifGenerateShl);
            m_BifGensMap["shr"] = Compose(BifGenerateShr);
            m_BifGensMap["rol"] = Compose(BifGenerateRol);
            m_BifGensMap["ror"] = Compose(BifGenerateRor);

            // function mappings for bitwise 
            m_BifGensMap["neg"] = Compose(BifGenerateNeg);
            m_BifGensMap["not"] = Compose(BifGenerateNot);
            m_BifGensMap["and"] = Compose(BifGenerateAnd);
            m_BifGensMap["or"] = Compose(BifGenerateOr);
            m_BifGensMap["xor"] = Compose(BifGenerateXor);

            // function mappings for selection 
            m_BifGensMap["max"] = Compose(BifGenerateMax);
            m_BifGensMap["min"] = Compose(BifGenerateMin);
            m_BifGensMap["limit"] = Compose(BifGenerateLimit);
            m_BifGensMap["mux"] = ComposeDesc(BifGenerateMux);
            m_BifGensMap["sel"] = Compose(BifGenerateSel);

            // function mappings for comparison
            m_BifGensMap["lt"] = Compose(BifGenerateLT);
            m_BifGensMap["gt"] = Compose(BifGenerateGT);
            m_BifGensMap["le"] = Compose(BifGenerateLE);
            m_BifGensMap["ge"] = Compose(BifGenerateGE);
            m_BifGensMap["eq"] = Compose(BifGenerateEQ);
            m_BifGensMap["ne"] = Compose(BifGenerateNE);

            // function mappings for time operations
            m_BifGensMap["addtime"] = Compose(BifGenerateAddTime);
            m_BifGensMap["subtime"] = Compose(BifGenerateSubTime);
            // subtod, subdate and subdt reuse the same generator as subtime. They differ only in
            // name here.
            m_BifGensMap["subtod"] = Compose(BifGenerateSubTime);
            m_BifGensMap["subdate"] = Compose(BifGenerateSubTime);
            m_BifGensMap["subdt"] = Compose(BifGenerateSubTime);
            m_BifGensMap["multime"] = Compose(BifGenerateMulTime);
            m_BifGensMap["divtime"] = Compose(BifGenerateDivTime);
            m_BifGensMap["concat_date_tod"] = Compose(BifGenerateConcatDateTod);
            // Both the date/tod and ldate/ltod concatenations share one generator.
            m_BifGensMap["concat_ldate_ltod"] = Compose(BifGenerateConcatDateTod);
            m_BifGensMap["concat_date"] = Compose(BifGenerateConcatDate);
            m_BifGensMap["concat_ldate"] = Compose(BifGenerateConcatLdate);
            m_BifGensMap["concat_tod"] = Compose(BifGenerateConcatTod);
            m_BifGensMap["concat_ltod"] = Compose(BifGenerateConcatLtod);
            m_BifGensMap["concat_dt"] = Compose(BifGenerateConcatDt);
            // concat_ldt is registered with the same generator as concat_ldate. It does not use
            // BifGenerateConcatDt.
            m_BifGensMap["concat_ldt"] = Compose(BifGenerateConcatLdate);
            m_BifGensMap["split_date"] = Compose(BifGenerateSplitDate);
            m_BifGensMap["split_ldate"] = Compose(BifGenerateSplitLdate);
            m_BifGensMap["split_tod"] = Compose(BifGenerateSplitTod);
            m_BifGensMap["split_ltod"] = Compose(BifGenerateSplitLtod);
            m_BifGensMap["split_dt"] = Compose(BifGenerateSplitDt);
            m_BifGensMap["split_ldt"] = Compose(BifGenerateSplitLdt);

            // function mappings for numeric conversions 
            m_BifGensMap["to_bcd_bool"] = Compose(BifGenerateToBcdBool);
            m_BifGensMap["to_bcd_byte"] = Compose(BifGenerateToBcdByte);
            m_BifGensMap["to_bcd_word"] = Compose(BifGenerateToBcdWord);
            m_BifGensMap["to_bcd_dword"] = Compose(BifGenerateToBcdDword);
            m_BifGensMap["to_bcd_lword"] = Compose(BifGenerateToBcdLword);
            m_BifGensMap["bcd_to_usint"] = Compose(BifGenerateBcdToUsint);
            m_BifGensMap["bcd_to_uint"] = Compose(BifGenerateBcdToUint);
            m_BifGensMap["bcd_to_udint"] = Compose(BifGenerateBcdToUdint);
            m_BifGensMap["bcd_to_ulint"] = Compose(BifGenerateBcdToUlint);
            m_BifGensMap["to_sint"] = Compose(BifGenerateToSint);
            m_BifGensMap["to_int"] = Compose(BifGenerateToInt);
            m_BifGensMap["to_dint"] = Compose(BifGenerateToDint);
            m_BifGensMap["to_lint"] = Compose(BifGenerateToLint);
            m_BifGensMap["to_usint"] = Compose(BifGenerateToUsint);
            m_BifGensMap["to_uint"] = Compose(BifGenerateToUint);
            m_BifGensMap["to_udint"] = Compose(BifGenerateToUdint);
            m_BifGensMap["to_ulint"] = Compose(BifGenerateToUlint);
            m_BifGensMap["to_bool"] = Compose(BifGenerateToBool);
            m_BifGensMap["to_byte"] = Compose(BifGenerateToByte);
            m_BifGensMap["to_word"] = Compose(BifGenerateToWord);
            m_BifGensMap["to_dword"] = Compose(BifGenerateToDword);
            m_BifGensMap["to_lword"] = Compose(BifGenerateToLword);
            m_BifGensMap["to_real"] = Compose(BifGenerateToReal);
            m_BifGensMap["to_lreal"] = Compose(BifGenerateToLreal);

            // function mappings for time manipulation 
            m_BifGensMap["to_time"] = Compose(BifGenerateToTime);
            m_BifGensMap["to_ltime"] = Compose(BifGenerateToLtime);
            m_BifGensMap["to_tod"] = Compose(BifGenerateToTod);
            m_BifGensMap["to_ltod"] = Compose(BifGenerateToLtod);
            m_BifGensMap["to_date"] = Compose(BifGenerateToDate);
            m_BifGensMap["to_ldate"] = Compose(BifGenerateToLdate);
            m_BifGensMap["to_dt"] = Compose(BifGenerateToDt);
            m_BifGensMap["to_ldt"] = Compose(BifGenerateToLdt);
            m_BifGensMap["to_string"] = Compose(BifGenerateToString);
            m_BifGensMap["trunc_sint"] = Compose(BifGenerateTruncToSint);
            m_BifGensMap["trunc_int"] = Compose(BifGenerateTruncToInt);
            m_BifGensMap["trunc_dint"] = Compose(BifGenerateTruncToDint);
            m_BifGensMap["trunc_lint"] = Compose(BifGenerateTruncToLint);
            m_BifGensMap["trunc_usint"] = Compose(BifGenerateTruncToUsint);
            m_BifGensMap["trunc_uint"] = Compose(BifGenerateTruncToUint);
            m_BifGensMap["trunc_udint"] = Compose(BifGenerateTruncToUdint);
            m_BifGensMap["trunc_ulint"] = Compose(BifGenerateTruncToUlint);
            m_BifGensMap["timetotalseconds"] = Compose(BifGenerateTotalSeconds);
            m_BifGensMap["timetotalmilliseconds"] = Compose(BifGenerateTotalMilliSeconds);
            m_BifGensMap["timetotalminutes"] = Compose(BifGenerateTotalMinutes);
            m_BifGensMap["timetotalhours"] = Compose(BifGenerateTotalHours);
            m_BifGensMap["timetotaldays"] = Compose(BifGenerateTotalDays);
            // The date*total* keys reuse the generators of the matching time*total* keys.
            m_BifGensMap["datetotalseconds"] = Compose(BifGenerateTotalSeconds);
            m_BifGensMap["datetotalmilliseconds"] = Compose(BifGenerateTotalMilliSeconds);
            m_BifGensMap["datetotalminutes"] = Compose(BifGenerateTotalMinutes);
            m_BifGensMap["datetotalhours"] = Compose(BifGenerateTotalHours);
            m_BifGensMap["datetotaldays"] = Compose(BifGenerateTotalDays);

            // function mappings for string manipulation

            m_BifGensMap["len"] = (call, desc) => BifGenerateAlias(call, desc, "base.stringlength");
            m_BifGensMap["left"] = (call, desc) => BifGenerateAlias(call, desc, "base.stringleft");
            m_BifGensMap["right"] = (call, desc) => BifGenerateAlias(call, desc, "base.stringright");
            m_BifGensMap["mid"] = (call, desc) => BifGenerateAlias(call, desc, "base.stringmid");
            // concat matches the map's delegate signature directly, so it is stored without
            // Compose or an alias lambda.
            m_BifGensMap["concat"] = BifGenerateConcat;
            m_BifGensMap["insert"] = (call, desc) => BifGenerateAlias(call, desc, "base.stringinsert");
            m_BifGensMap["delete"] = (call, desc) => BifGenerateAlias(call, desc, "base.stringdelete");
            m_BifGensMap["replace"] = (call, desc) => BifGenerateAlias(call, desc, "base.stringreplace");
            // The indexer overwrites silently, so registering a key a second time replaces the
            // earlier generator instead of throwing.
            m_BifGensMap["find"] = (call, desc) => BifGenerateAlias(call, desc, "base.stringfind");
        }       // method GenerateBifCodeGenMap

        // *** UTILITY ***

        public CompilationResults Results
        {
            // Returns the results passed to the constructor, which the shared instance and every
            // unit generator receive.
            get { return m_Results; }
        }       // property Results

        public CompoundTable SearchTable
        {
            // Shortcut that reads the search table from the current results on each access.
            get { return Results.SearchTable; }
        }       // property SearchTable

        /// <summary>
        /// Exposes this instance's own output buffer; the static entry points read and append to it
        /// after traversal.
        /// </summary>
        public StringBuilder Code
        {
            get { return m_Code; }
        }

        // *** PUBLIC INTERFACE ***

        // generates SASM source for the specified program 
        public static void GenerateCodeFrom(CompilationResults results,
                                            CompilationUnitNode ast)
        {
            // create a generator
            SasmCodeGeneratorV2 gen = new SasmCodeGeneratorV2(results, ast);

            // generate program unit code
            var generator = new SimpleTraverser(gen, CompilationPhases.None);
            // The traverser calls back into gen's visit methods, which write the unit's SASM into
            // gen.Code. The run is made with CompilationPhases.None.
            generator.RunVisitorOn(ast);

            // add a file reference
            gen.Code.AppendLine(
                $"srcfile \"{results.GetInputStreamFor(ast).SourceName}\" \"00000000000000000000000000000000\"");

            // and record the output
            results.Gold.Add(gen.Code.ToString());
        }       // GenerateCodeFrom

        /// <summary>
        /// Must run before any GenerateCodeFrom call, since the unit generators attach to the
        /// stored instance only when their constructor finds it.
        /// </summary>
        public static void SetInternals(CompilationResults results)
        {
            // Passing a null tree gives an instance that only serves as the holder of the shared
            // collections.
            SasmCodeGeneratorV2 gen = new SasmCodeGeneratorV2(results, null);
            // Calling this again stores a new instance under the same key. The new constructor
            // first finds the old instance and so keeps sharing its collections.
            results.StorePassMetadata("sasmgenerator_internals", gen);
        }       // method SetInternals

        /// <summary>
        /// Emits the shared definitions as a separate Gold entry, apart from any unit's code.
        /// </summary>
        public static void GenerateInternals(CompilationResults results)
        {
            // Fetches the instance stored by SetInternals, so that call is a precondition here.
            // Its collections are the ones every unit generator wrote into.
            SasmCodeGeneratorV2 gen = results.GetPassMetadata<SasmCodeGeneratorV2>("sasmgenerator_internals");

            // emit internal definitions
            gen.Code.AppendLine("/////////////");
            // The two comment lines mark where the internal section begins in the output.
            gen.Code.AppendLine("//internals");
            // The prologue text comes from GenerateSasmPrologue on the shared instance. It
            // reflects whatever the unit generators added to the shared collections before this
            // call.
            gen.Code.AppendLine(gen.GenerateSasmPrologue());

            // and record the output
            results.Gold.Add(gen.Code.ToString());
        }       // GenerateInternals
    }       // class SasmCodeGeneratorV2
}       // namespace RALROVO.SharkPLC.Compiler.Backend
