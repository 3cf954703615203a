/*
 * Builds four lookup tables that map the listed ST elementary types to SASM text: a mnemonic for
 * loading a constant, one for loading a variable, one for storing a variable, and a core type
 * name. Each table is written as an ordered array of pairs and copied into a dictionary that the
 * Get accessors index. The visitor overrides route each visited node, by its runtime type, to a
 * typed overload. Generated SASM lines build up in m_Prologs through AddSasmPart, and
 * GenerateSasmPrologue joins them in call order. CreateStringConstant interns string literals, and
 * emits each new string type and each new variable declaration only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    public partial class SasmCodeGeneratorV2 : VisitorBase
    {
        /// <summary>
        /// Runs once, before the class is first used. The arrays are built first and copied into
        /// their dictionaries at the end. A duplicate key makes Dictionary.Add throw, and inside a
        /// static constructor that surfaces as a TypeInitializationException.
        /// </summary>
        static SasmCodeGeneratorV2()
        {
            // Constant-load mnemonics use the pattern L plus U or S plus a width letter. Comparing
            // with the core-type table below, U marks the unsigned and S the signed types, and
            // B/W/D/Q match 8/16/32/64 bits. Bool shares the byte load with Byte, and every time
            // and date type loads as a signed 64-bit value.
            m_STType2SasmConstLD = new[]
            {
                new KeyValuePair<ElementaryType, string>(ElementaryType.Bool, "LUB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Byte, "LUB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Word, "LUW"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dword, "LUD"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lword, "LUQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Sint, "LSB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Int, "LSW"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dint, "LSD"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lint, "LSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Usint, "LUB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Uint, "LUW"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Udint, "LUD"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ulint, "LUQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Real, "LF"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lreal, "LL"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Time, "LSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Tod, "LSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dt, "LSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Date, "LSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ltime, "LSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ltod, "LSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ldt, "LSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ldate, "LSQ")
            };
            // Created empty here and filled from the array only after all four arrays exist.
            m_STType2SasmConstLDDict = new Dictionary<ElementaryType, string>();

            // Variable loads follow the same signedness and width scheme as the constant loads,
            // with an RD prefix; RDF and RDL cover the two float types.
            m_STType2SasmVarLD = new[]
            {
                new KeyValuePair<ElementaryType, string>(ElementaryType.Bool, "RDUB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Byte, "RDUB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Word, "RDUW"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dword, "RDUD"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lword, "RDUQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Sint, "RDSB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Int, "RDSW"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dint, "RDSD"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lint, "RDSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Usint, "RDUB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Uint, "RDUW"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Udint, "RDUD"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ulint, "RDUQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Real, "RDF"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lreal, "RDL"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Time, "RDSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Tod, "RDSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dt, "RDSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Date, "RDSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ltime, "RDSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ltod, "RDSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ldt, "RDSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ldate, "RDSQ")
            };
            m_STType2SasmVarLDDict = new Dictionary<ElementaryType, string>();

            // Stores mirror the variable loads with a WR prefix, so a value read with RDSW is
            // written back with WRSW.
            m_STType2SasmVarST = new[]
            {
                new KeyValuePair<ElementaryType, string>(ElementaryType.Bool, "WRUB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Byte, "WRUB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Word, "WRUW"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dword, "WRUD"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lword, "WRUQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Sint, "WRSB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Int, "WRSW"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dint, "WRSD"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lint, "WRSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Usint, "WRUB"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Uint, "WRUW"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Udint, "WRUD"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ulint, "WRUQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Real, "WRF"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lreal, "WRL"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Time, "WRSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Tod, "WRSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dt, "WRSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Date, "WRSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ltime, "WRSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ltod, "WRSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ldt, "WRSQ"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ldate, "WRSQ")
            };
            m_STType2SasmVarSTDict = new Dictionary<ElementaryType, string>();

            // The core type names fix the storage size behind the mnemonics above. For example,
            // Int maps to sint16, which agrees with LSW, RDSW and WRSW, and all time and date
            // types map to sint64, which agrees with their Q-width instructions.
            m_STType2SasmType = new[]
            {
                new KeyValuePair<ElementaryType, string>(ElementaryType.Bool, "uint8"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Byte, "uint8"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Word, "uint16"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dword, "uint32"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lword, "uint64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Sint, "sint8"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Int, "sint16"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dint, "sint32"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lint, "sint64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Usint, "uint8"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Uint, "uint16"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Udint, "uint32"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ulint, "uint64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Real, "float32"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Lreal, "float64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Time, "sint64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Tod, "sint64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Dt, "sint64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Date, "sint64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ltime, "sint64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ltod, "sint64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ldt, "sint64"),
                new KeyValuePair<ElementaryType, string>(ElementaryType.Ldate, "sint64")
            };
            m_STType2SasmTypeDict = new Dictionary<ElementaryType, string>();

            // IgnorePatternWhitespace drops the spaces around each bar, so the pattern matches any
            // single newline, tab, carriage return, double quote (written as a doubled quote in
            // the verbatim string) or single quote.
            m_Regex = new Regex(@"(\n | \t | \r | "" | ' )", RegexOptions.IgnorePatternWhitespace);

            // Copying uses Add, so each array must list a type at most once; a second entry for
            // the same type throws instead of overwriting the first.
            foreach (var k in m_STType2SasmConstLD)
            {
                m_STType2SasmConstLDDict.Add(k.Key, k.Value);
            }

            foreach (var k in m_STType2SasmVarLD)
            {
                m_STType2SasmVarLDDict.Add(k.Key, k.Value);
            }

            foreach (var k in m_STType2SasmVarST)
            {
                m_STType2SasmVarSTDict.Add(k.Key, k.Value);
            }

            foreach (var k in m_STType2SasmType)
            {
                m_STType2SasmTypeDict.Add(k.Key, k.Value);
            }
        }

        /// <summary>
        /// Each case variable has a specific static type, so the call binds to the matching typed
        /// overload. A new case with no matching overload would bind back to this object overload
        /// and recurse without end. Cases are tested top to bottom, so the first listed base type
        /// catches a derived node.
        /// </summary>
        public override bool OnVisiting(object o)
        {
            switch (o)
            {
                // Ordinary types
                case StringTypeSpecNode k: return OnVisiting(k);
                case SubrangeTypeSpecNode k: return OnVisiting(k);
                case ArrayTypeSpecNode k: return OnVisiting(k);
                case EnumeratedTypeSpecNode k: return OnVisiting(k);
                case DerivedTypeSpecNode k: return OnVisiting(k);
                case PointerTypeSpecNode k: return OnVisiting(k);
                case ReferenceTypeSpecNode k: return OnVisiting(k);

                // POUs
                case FunctionBlockLED k: return OnVisiting(k);
                case FunctionLED k: return OnVisiting(k);
                case ProgramLED k: return OnVisiting(k);
                case MethodNode k: return OnVisiting(k);

                case ExecutableBlockNode k:
                    // The exact type check skips subclasses of ExecutableBlockNode. They fall
                    // through to the break and get true without being visited.
                    if (k.GetType() == typeof(ExecutableBlockNode))//Only visit plain execution blocks.
                        return OnVisiting(k);
                    break;
                case NamespaceNode k: return OnVisiting(k);
            }

            // Any object not handled above returns true without further action.
            return true;
        }

        /// <summary>
        /// The after-visit dispatch covers more node kinds than OnVisiting, namely interfaces,
        /// structures, using directives and variable declarations. Unlisted objects are ignored.
        /// </summary>
        public override void OnVisited(object o)
        {
            switch (o)
            {
                case FunctionBlockLED k: OnVisited(k); break;
                case FunctionLED k: OnVisited(k); break;
                case ProgramLED k: OnVisited(k); break;
                case InterfaceLED k: OnVisited(k); break;
                case MethodNode k: OnVisited(k); break;
                case StructureTypeSpecNode k: OnVisited(k); break;
                case UsingNode k: OnVisited(k); break;
                case NamespaceNode k: OnVisited(k); break;
                case VarDeclNode k: OnVisited(k); break;
            }
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a type missing from the table, and the three
        /// accessors below behave the same way.
        /// </summary>
        public string GetInstrConstLoad(ElementaryType type)
        {
            return m_STType2SasmConstLDDict[type];
        }

        public string GetInstrVarLoad(ElementaryType type)
        {
            return m_STType2SasmVarLDDict[type];
        }

        public string GetInstrVarStore(ElementaryType type)
        {
            return m_STType2SasmVarSTDict[type];
        }

        public string GetTypeSasmCoreType(ElementaryType type)
        {
            return m_STType2SasmTypeDict[type];
        }

        /// <summary>
        /// Generates a code body from the collected SASM parts.
        /// </summary>
        public string GenerateSasmPrologue()
        {
            // Parts are joined in the order AddSasmPart received them, each followed by a newline.
            // With no parts, the result is an empty string.
            var k = new StringBuilder();

            foreach (var i in m_Prologs)
            {
                k.AppendLine(i);
            }

            return k.ToString();
        }

        /// <summary>
        /// Generates a code body containing the base type definitions.
        /// </summary>
        public string GenerateSasmBaseDefs()
        {
            var baseDefs = new StringBuilder();

            // One line is emitted per entry of ElementaryTypeInstances, followed by the default
            // string type and the enumeration metadata.
            foreach (var elementaryType in ElementaryType.ElementaryTypeInstances)
            {
                baseDefs.AppendLine(CGGenerateCode(elementaryType));
            }

            baseDefs.AppendLine(CGGenerateCode_(StringType.DefaultStringType));

            baseDefs.AppendLine(CGGenerateCode_(CustomElementaryTypes.EnBool)); //Just to output the "default" enumeration metadata.

            return baseDefs.ToString();
        }

        public void AddSasmPart(string sasm)
        {
            // Appends to the same list GenerateSasmPrologue reads, so the order of calls here
            // becomes the order of lines in the output.
            m_Prologs.Add(sasm);
        }

        public void AddSasmPart(string format, params object[] parameters)
        {
            // string.Format throws FormatException if the format string refers to more arguments
            // than were supplied.
            m_Prologs.Add(string.Format(format, parameters));
        }

        public Variable CreateStringConstant(string value)
        {
            // Strings are bucketed by tens of characters. A 25-character value gives bucket 2, and
            // its type's Length is (2+1)*10 = 30. Capacity always exceeds the value's length: 9
            // characters gives 10, 10 gives 20, and an empty string gives bucket 0 and capacity
            // 10. A null value throws here.
            int length = value.Length / 10;
            StringType t = null;
            Variable v = null;

            // Identical literals return the same cached Variable and emit no further SASM.
            if (!m_StringConstants.TryGetValue(value, out v))
            {
                using (var k = Results.Internals.DefaultNamespace.EditChildren())
                {
                    // All literals in the same bucket share one StringType, so each bucket's type
                    // is declared once.
                    if (!m_StringTypes.TryGetValue(length, out t))
                    {
                        t = new StringType()
                        {
                            Length = (length + 1) * 10,
                            NameIdentifier = CasePreservingIdentifier.Create(BackendHelpers.GenerateRandomId())
                        };

                        m_StringTypes.Add(length, t);
                        m_InternalElements.Add(t);
                        k.Add(t);
                        // The declared size is two more than the type's Length; for bucket 2 that
                        // is 32. This part is added before the variable's own declaration, so in
                        // the prologue the type comes before the var that uses it.
                        AddSasmPart("type {0}: string[{1}] end string {2}", GetFullSasmName(t), GetSasmStringValue((length + 1) * 10 + 2), GetMetadata(t));
                    }

                    // Each distinct literal gets its own variable, with a generated name, typed by
                    // the bucket's string type.
                    v = new Variable()
                    {
                        Type = t,
                        NameIdentifier = CasePreservingIdentifier.Create(BackendHelpers.GenerateRandomId())
                    };

                    // The cache entry is made before the declaration is emitted. The variable is
                    // also recorded among the internal elements and added to the default namespace
                    // inside the edit scope.
                    m_StringConstants.Add(value, v);
                    m_InternalElements.Add(v);
                    k.Add(v);
                }

                // This runs only for a new value, after the edit scope has closed. The variable's
                // own metadata is attached to its declaration.
                AddSasmPart("var {0}: {1} = {2}, {3}", GetFullSasmName(v), GetFullSasmName(v.Type), GetSasmStringValue(value), GetMetadata(v));
            }

            // Returns either the cached variable for this value or the one just created.
            return v;
        }
    }
}
