/*
 * Turns intermediate operations into Sasm assembly text. It also holds the emitters for array
 * indexing, constants, implicit casts, masking, initial values, loads, stores and copies, and
 * address computations. Translate switches on the operation kind and hands each one to one of
 * these emitters, and some kinds emit nothing at all. Call and array-access operations are put
 * into shared fields (m_Call, m_ArrayAccess) before their generator runs and removed afterwards,
 * because the generators read them from there. The dynamic-call and cached-target helpers name
 * slots of the callable on top of m_ScopesStack, so the slot names used for writing and for
 * reading must match.
 */
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.FrontendHelpers;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.STLib.Boolean;
using RALROVO.SharkPLC.Compiler.STLib.Generic;
using System;
using System.Linq;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    public partial class SasmCodeGeneratorV2 : VisitorBase
    {
        #region Intermediate Translation
        /// <summary>
        /// Each operation emits zero or more lines through AppendInstr, AppendJump, AppendLabel or
        /// AppendCode. Block, ControlFlow, ArrayInit, SlicedLoad, SlicedStore, ReferenceTo and
        /// Argument produce nothing here, and any kind not listed returns without output.
        /// </summary>
        private void Translate(IF operation)
        {
            switch (operation.Op)
            {
                case Operation.Block:
                    break;
                case Operation.ControlFlow:
                    break;
                case Operation.Constant:
                    GenerateConstant((ConstantIF)operation);
                    break;
                case Operation.Call:
                    // GenerateCall takes its invocation from m_Call rather than from a parameter,
                    // so the Push/Pop pair must bracket it; dropping the Pop would leave this call
                    // in place for whatever is generated next.
                    Push((CallIF)operation);
                    GenerateCall(m_Call.Invocation);
                    Pop(m_Call);
                    break;
                case Operation.LoadAddress:
                    LoadAddressIF laif = (LoadAddressIF)operation;
                    // Members of a function block or structure become an offset added to the
                    // address already on the stack; any other element gets its own base address
                    // loaded from scratch.
                    if(laif.Element.ParentElement is FunctionBlockType || laif.Element.ParentElement is StructureType)
                    {
                        GenerateFieldAcc(laif.Element);
                    }
                    else
                    {
                        GenerateBaseAddress(laif.Element);
                    }
                    break;
                case Operation.ArrayInit:
                    break;
                case Operation.ArrayAccess:
                    // GenerateArrayAccess reads the access from m_ArrayAccess, so the same
                    // Push/Pop bracketing as for calls is needed.
                    Push((ArrayAccessIF)operation);
                    GenerateArrayAccess();
                    Pop(m_ArrayAccess);
                    break;
                case Operation.Store:
                    StoreIF sif = (StoreIF)operation;
                    GenerateStore(sif.Type);
                    break;
                case Operation.SlicedLoad:
                    break;
                case Operation.SlicedStore:
                    break;
                case Operation.Cast:
                    CastIF cif = (CastIF)operation;
                    bool error = false;
                    // Only the flag's variable is local; the cast code itself goes straight into
                    // the output like any other instruction.
                    GenerateImplicitCast(cif.From, cif.To, ref error);
                    break;
                case Operation.Label:
                    // Labels and jump targets both use Label.ToString(), so a jump and the label
                    // it points to produce the same text.
                    AppendLabel(((LabelIF)operation).Label.ToString());
                    break;
                case Operation.Jump:
                    AppendJump("JMP", ((JumpIF)operation).To.Label.ToString());
                    break;
                case Operation.JumpIf:
                    // JumpIf and JumpIfNot differ only in the instruction name: JNZ for the
                    // former, JZ for the latter.
                    AppendJump("JNZ", ((JumpIF)operation).To.Label.ToString());
                    break;
                case Operation.JumpIfNot:
                    AppendJump("JZ", ((JumpIF)operation).To.Label.ToString());
                    break;
                case Operation.Discard:
                    AppendInstr("POP");
                    break;
                case Operation.Deref:
                    GenerateLoad(((DerefIF)operation).Type);
                    break;
                case Operation.ReferenceTo:
                    break;
                case Operation.This:
                    GenerateReadThisAddress(((ThisIF)operation).Scope);
                    break;
                case Operation.Test:
                    AppendInstr("TEQ");
                    break;
                case Operation.TestRange:
                    // The tested value is duplicated and reordered with SWP so that it feeds both
                    // TGE and TLE, and AND joins the two results into one. Each SWP relies on the
                    // stack layout left by the line before it, so the seven lines must stay in
                    // this order.
                    AppendInstr("SWP", "2");
                    AppendInstr("DUP");
                    AppendInstr("SWP", "2");
                    AppendInstr("TGE");
                    AppendInstr("SWP", "2");
                    AppendInstr("TLE");
                    AppendInstr("AND");
                    break;
                case Operation.Duplicate:
                    AppendInstr("DUP");
                    break;
                case Operation.Argument:
                    break;
                case Operation.Return:
                    GenerateRetval((ReturnIF)operation);
                    break;
                case Operation.DebugInfo:
                    DebugInfoIF dif = (DebugInfoIF)operation;
                    // Debug information is written as a raw text line of the form ## line
                    // "source", followed by a newline, instead of as an instruction.
                    AppendCode(String.Format("## {0} \"{1}\"" + Environment.NewLine, dif.Line, dif.SourceName));
                    break;
                default:
                    return;
            }
        }
        #endregion

        #region Intermediate Generation

        #region ARRAY
        /// <summary>
        /// The target's address is produced first, and then each argument block adds one
        /// dimension's byte offset, (index - LowIndex) * sizeof(element). For example, ARRAY[1..10]
        /// OF DINT with the constant index 3 emits LSD "(3 - (1)) * sizeof(...)", which makes the
        /// assembler fold the offset.
        /// </summary>
        public void GenerateArrayAccess()
        {
            // array access
            ArrayType at = m_ArrayAccess.Type;
            ArrayType.Dimension[] ads = at.Dimensions;
            TranslateBlock(m_ArrayAccess.Target);

            foreach (ArgumentBlock ab in m_Arguments)
            {
                int ix = ab.Index;
                // The last dimension steps by the element type's size. Earlier dimensions step by
                // the size of the sub-array that begins at the next dimension, so for ARRAY[0..1,
                // 0..2] the first index is scaled by the three-element row.
                string elemName = (ix == ads.Length - 1 ? GetFullSasmName(at.ElementType) : GetArraySubArrayName(at, ix + 1));
                // This is the span of valid offsets in elements, not the count. For 1..10 it is 9,
                // so the bounds instruction gets 0 and 9 * sizeof(element).
                int boundsLength = ads[ix].HighIndex - ads[ix].LowIndex;
                bool ts = BackendHelpers.IsTypeSigned(ab.ArgumentType);
                // A constant index is decided while compiling. Its offset becomes an assembler
                // expression, and bounds code is emitted only when the constant lies outside
                // LowIndex..HighIndex.
                if (ab.InnerList.Statements[0].Op == Operation.Constant)
                {
                    // If IntegerValue is null, both lifted comparisons below are false, so no
                    // bounds code is emitted for that constant.
                    decimal? c = ((ConstantIF)ab.InnerList.Statements[0]).Constant.ConstantValue.IntegerValue;
                    AppendInstrF("LSD", "({1} - ({2})) * sizeof({0})", elemName, GetSasmStringValue(c), GetSasmStringValue(ads[ix].LowIndex));
                    if (c > ads[ix].HighIndex || c < ads[ix].LowIndex)
                    {
                        // When JNZ is not taken, the fall-through code loads NULL and rearranges
                        // the stack with SWP and POP before reaching the shared label. An in-range
                        // value jumps straight past it.
                        string lb = GetNewLabel();
                        AppendInstrF("BOUNDSSD", "0, {0} * sizeof({1})", GetSasmStringValue(boundsLength), elemName);
                        AppendJump("JNZ", lb);
                        AppendInstr("LA", "NULL");
                        AppendInstr("SWP", "2");
                        AppendInstr("POP");
                        AppendLabel(lb);
                    }
                }
                else
                {
                    // For a runtime index, the signedness of the argument type picks both the load
                    // instruction and the bounds instruction. The size suffix is always D, so
                    // BOUNDSSD or BOUNDSUD is emitted.
                    string sgn = ts ? "S" : "U";
                    string sz = "D";
                    string ld = ts ? "LSD" : "LUD";
                    string bnd = "BOUNDS" + sgn + sz;
                    PushArgument(ab);
                    // The subtraction is skipped for zero-based dimensions, because removing 0
                    // would not change the index.
                    if (ads[ix].LowIndex != 0)
                    {
                        AppendInstr(ld, GetSasmStringValue(ads[ix].LowIndex));
                        AppendInstr("SUB");
                    }

                    // The index, now zero-based, is scaled to bytes before the bounds check, which
                    // is why the check's upper limit is also multiplied by sizeof(element).
                    AppendInstr(ld, $"sizeof({elemName})");
                    AppendInstr("MUL");
                    string lb = GetNewLabel();
                    AppendInstrF(bnd, "0, {0} * sizeof({1})", GetSasmStringValue(boundsLength), elemName);
                    AppendJump("JNZ", lb);
                    AppendInstr("LA", "NULL");
                    AppendInstr("SWP", "2");
                    AppendInstr("POP");
                    AppendLabel(lb);
                }
                // Every dimension, whether constant or runtime, ends by adding its offset to the
                // running address. For ARRAY[0..1, 0..2] with the index [1, 2], this accumulates 1
                // * sizeof(row) + 2 * sizeof(element).
                AppendInstr("ADD");
            }
            return;
        }
        #endregion

        #region CONSTANT
        /// <summary>
        /// The kind of the expression type decides the output. Enumerations load their stack value
        /// and strings load the address of a newly created string constant. For elementary types
        /// the integer value is preferred over the floating-point one, and a constant with neither
        /// throws ApplicationException. Any other type emits nothing.
        /// </summary>
        public void GenerateConstant(ConstantIF constant)
        {
            ExpressionMetadata em = constant.Constant;
            ConstantNode c = em.ConstantValue;
            Type et = em.ExpressionType;
            if (et is EnumeratedType et_enumerated)
            {
                AppendInstr("LSD", GetEnumStackValue(et_enumerated, c.EnumValue));
            }
            else if (et is StringType)
            {
                Variable stv = CreateStringConstant(c.StringValue);
                AppendInstr("LA", "address(" + GetFullSasmName(stv) + ")");
            }
            else if (et is ElementaryType)
            {
                string value = String.Empty;
                if (c.IntegerValue != null)
                {
                    value = GetSasmStringValue(c.IntegerValue.Value);
                }
                else if (c.FPValue != null)
                {
                    value = GetSasmStringValue(c.FPValue.Value);
                }
                else throw new ApplicationException();
                // The load instruction comes from the elementary type, so the same literal text
                // can be loaded at different widths.
                AppendInstr(GetInstrConstLoad((ElementaryType)et), value);
            }
        }
        #endregion

        #region CAST
        /// <summary>
        /// Both types are first reduced to their base types. A subrange source then counts as its
        /// integral type and an enumeration source as DINT. For elementary targets a conversion
        /// instruction is emitted only when the source needs one, so for example SINT to DINT emits
        /// nothing because both are signed.
        /// </summary>
        public void GenerateImplicitCast(Type from, Type to, ref bool error)
        {
            from = BackendHelpers.GetTypeBaseType(from);
            to = BackendHelpers.GetTypeBaseType(to);

            // This rewriting lets the elementary cases below treat subrange and enumeration
            // sources as plain integers.
            if (from is SubrangeType sr_from)
                from = sr_from.IntegralType;
            else if (from is EnumeratedType en_from)
                from = ElementaryType.Dint;

            if(to is ElementaryType et)
            {

                switch (et.Type)
                {
                    // integers, where we need a sign extension.
                    case ElementaryType.Kind.SINT:
                    case ElementaryType.Kind.INT:
                    case ElementaryType.Kind.DINT:
                        // A source that is still not elementary at this point makes the cast throw
                        // InvalidCastException. The same holds for every signedness check below.
                        if (!BackendHelpers.IsTypeSigned((ElementaryType)from))
                        {
                            AppendInstrC("CSD", $"cast code from {from:p} to {to:p}");
                        }
                        break;
                    case ElementaryType.Kind.LINT:
                        if (!BackendHelpers.IsTypeSigned((ElementaryType)from))
                        {
                            AppendInstrC("CSQ", $"cast code from {from:p} to {to:p}");
                        }
                        break;

                    // unsigned integers
                    case ElementaryType.Kind.USINT:
                    case ElementaryType.Kind.UINT:
                    case ElementaryType.Kind.UDINT:
                        if (BackendHelpers.IsTypeSigned((ElementaryType)from))
                        {
                            AppendInstrC("CUD", $"cast code from {from:p} to {to:p}");
                        }
                        break;
                    case ElementaryType.Kind.ULINT:
                        if (BackendHelpers.IsTypeSigned((ElementaryType)from))
                        {
                            AppendInstrC("CUQ", $"cast code from {from:p} to {to:p}");
                        }
                        break;

                    // bool
                    case ElementaryType.Kind.BOOL:
                        // This is a reference comparison against the shared Bool instance. Any
                        // other source, including integers, gets TNZ.
                        if (from != ElementaryType.Bool)
                        {
                            AppendInstrC("TNZ", $"cast code from {from:p} to {to:p}");
                        }
                        break;

                    // bit strings
                    case ElementaryType.Kind.BYTE:
                    case ElementaryType.Kind.WORD:
                    case ElementaryType.Kind.DWORD:
                        if (BackendHelpers.IsTypeSigned((ElementaryType)from))
                        {
                            AppendInstrC("CUD", $"cast code from {from:p} to {to:p}");
                        }
                        break;
                    case ElementaryType.Kind.LWORD:
                        if (BackendHelpers.IsTypeSigned((ElementaryType)from))
                        {
                            AppendInstrC("CUQ", $"cast code from {from:p} to {to:p}");
                        }
                        break;

                    // reals
                    case ElementaryType.Kind.REAL:
                        // Only sources narrower than 64 bits, as reported by GetTypeSize, get CF
                        // or CL. A 64-bit source or a non-elementary one emits nothing.
                        if (from is ElementaryType && BackendHelpers.GetTypeSize((ElementaryType)from) < 64)
                        {
                            AppendInstrC("CF", $"cast code from {from:p} to {to:p}");
                        }
                        break;
                    case ElementaryType.Kind.LREAL:
                        if (from is ElementaryType && BackendHelpers.GetTypeSize((ElementaryType)from) < 64)
                        {
                            AppendInstrC("CL", $"cast code from {from:p} to {to:p}");
                        }
                        break;

                    // durations
                    case ElementaryType.Kind.LTIME:
                    case ElementaryType.Kind.LTOD:
                        // This runs for every source type without a check and always multiplies by
                        // 100.
                        AppendComment($"cast code from {from:p} to {to:p}");
                        AppendInstr("LSD", "100");
                        AppendInstr("MUL");
                        break;
                    case ElementaryType.Kind.LDATE:
                    case ElementaryType.Kind.LDT:
                        AppendComment($"cast code from {from:p} to {to:p}");
                        // The StartStamp ticks are subtracted, the result is combined with zero by
                        // MAX2, and then it is multiplied by 100. The LSQ load is used because the
                        // tick count is a 64-bit quantity.
                        AppendInstr("LSQ", GetSasmStringValue(LTimeConversions.StartStamp.Ticks));
                        AppendInstr("SUB");
                        AppendInstr("LSB", "0");
                        AppendInstr("MAX2");
                        AppendInstr("LSD", "100");
                        AppendInstr("MUL");
                        break;
                }
            }
            else if (to is EnumeratedType) { }
            else if(to is SubrangeType sr_to)
            {
                // The value is converted to the subrange's integral type first and then bounded by
                // LowBound through MAX2 and HighBound through MIN2. For a subrange 1..10, the two
                // loads carry 1 and 10 at the integral type's width.
                GenerateImplicitCast(from, sr_to.IntegralType, ref error);
                AppendInstr(GetInstrConstLoad(sr_to.IntegralType), GetSasmStringValue(sr_to.LowBound));
                AppendInstr("MAX2");
                AppendInstr(GetInstrConstLoad(sr_to.IntegralType), GetSasmStringValue(sr_to.HighBound));
                AppendInstr("MIN2");
            }
            else if (to is StringType || to is StructureType) { }
            else if (to is ReferenceType rt_to) 
                GenerateImplicitCast(((ReferenceType)from).TargetType, rt_to.TargetType, ref error);
            else if (to is PointerType pt_to) 
                GenerateImplicitCast(((PointerType)from).TargetType, pt_to.TargetType, ref error);
            else if (to is ArrayType || to is FunctionBlockType){}
            else if(from is FunctionBlockType)
            {
                AppendInstrC("LUD", $"inst_ofs({GetFullSasmName(to)}, {GetFullSasmName(from)})", $"cast code from {from:p} to {to:p}");
                AppendInstrC("ADD", $"cast code from {from:p} to {to:p}");
            }
            else
            {
                // All remaining targets are resolved at run time by loading the target's typeid
                // and calling dynamic_cast.
                AppendInstrC("LA", $"typeid({GetFullSasmName(to)})", $"cast code from {from:p} to {to:p}");
                AppendInstrC("CALL", "address(dynamic_cast)", $"cast code from {from:p} to {to:p}");
            }
        }
        /// <summary>
        /// SINT and INT are narrowed by a left shift followed by a right shift, by 24 and 16. INT
        /// loads its count once and duplicates it for both shifts. BOOL, USINT/BYTE and UINT/WORD
        /// are masked with AND against 0x1, 0xFF and 0xFFFF. Types of 32 or 64 bits, and all
        /// non-elementary types, are left as they are.
        /// </summary>
        public void GenerateMasking(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);
            if (type is ElementaryType et)
                switch (((ElementaryType)et).Type)
                {
                    case ElementaryType.Kind.SINT:
                        AppendInstr("LUB", "24");
                        AppendInstr("SHL");
                        AppendInstr("LUB", "24");
                        AppendInstr("SHR");
                        break;
                    case ElementaryType.Kind.INT:
                        AppendInstr("LUB", "16");
                        AppendInstr("DUP");
                        AppendInstr("SHL");
                        AppendInstr("SHR");
                        break;
                    case ElementaryType.Kind.DINT:
                        break;
                    case ElementaryType.Kind.LINT:
                        break;
                    case ElementaryType.Kind.BOOL:
                        AppendInstr("LUD", "0x1");
                        AppendInstr("AND");
                        break;
                    case ElementaryType.Kind.USINT:
                    case ElementaryType.Kind.BYTE:
                        AppendInstr("LUD", "0xFF");
                        AppendInstr("AND");
                        break;
                    case ElementaryType.Kind.UINT:
                    case ElementaryType.Kind.WORD:
                        AppendInstr("LUD", "0xFFFF");
                        AppendInstr("AND");
                        break;
                    case ElementaryType.Kind.UDINT:
                        break;
                    case ElementaryType.Kind.ULINT:
                        break;
                    default:
                        break;
                }
        }
        #endregion

        #region INITIAL VALUE
        public void GenerateInitialValue(Type valueType, InitialValue @override = null)
        {
            Type vt = BackendHelpers.GetTypeBaseType(valueType);

            // The as cast yields null when the resolver returns anything other than a
            // SimpleInitialvalue. The subrange, enumeration, string and elementary branches would
            // then throw NullReferenceException on si.
            SimpleInitialvalue si = m_InitValResolver.GetInitialValue(valueType, @override) as SimpleInitialvalue;

            if(vt is SubrangeType st)
            {
                // The real value is tried first, and the numeric value is used only when
                // GetSasmStringValue returns null for it. The same fallback applies to elementary
                // types below.
                AppendInstr(GetInstrConstLoad(st.IntegralType), GetSasmStringValue(si.RealValue) ?? GetSasmStringValue(si.NumericValue));
            }
            else if (vt is EnumeratedType et)
            {
                AppendInstr("LSD", GetEnumStackValue(et, si.EnumValue));
            }
            else if (vt is StringType str)
            {
                Variable stv = CreateStringConstant(si.StringValue);
                AppendInstr("LA", "address(" + GetFullSasmName(stv) + ")");
            }
            else if (vt is ElementaryType eltp) 
                AppendInstr(GetInstrConstLoad(eltp), GetSasmStringValue(si.RealValue) ?? GetSasmStringValue(si.NumericValue));
            else if (vt is ReferenceType vrt)
            {
                // References, pointers and every other type all start out as NULL. Structured
                // values therefore get no field initialisation from this method.
                AppendInstr("LA", "NULL");
            }
            else if (vt is PointerType vpt)
            {
                AppendInstr("LA", "NULL");
            }
            else
            {
                AppendInstr("LA", "NULL");
            }
        }
        #endregion

        #region LOAD STORE APPLY ARGS

        /// <summary>
        /// Turns an address on the stack into a value, chosen by base type. BOOL is followed by
        /// TNZ. Types with no branch here, such as strings, structures and blocks, emit nothing and
        /// so stay as addresses.
        /// </summary>
        public void GenerateLoad(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            if(type is ElementaryType eltp && eltp == ElementaryType.Bool)
            {
                AppendInstr(GetInstrVarLoad(eltp));
                AppendInstr("TNZ");
                return;
            }
            else if (type is ElementaryType etp)
            {
                AppendInstr(GetInstrVarLoad(etp));
                return;
            }
            else if (type is EnumeratedType)
            {    
                AppendInstr("RDSD");
                return;
            }
            else if (type is SubrangeType srt)
            {    
                AppendInstr(GetInstrVarLoad(srt.IntegralType));
                return;
            }
            else if (type is ReferenceType || type is PointerType)
            {
                AppendInstr("RDA");
                return;
            }
        }

        /// <summary>
        /// Scalar kinds get a width-specific store. Strings pass their declared length to
        /// StringMove and interfaces emit a single POP. Function blocks call their type's .copy
        /// routine. Everything else, such as structures and arrays, falls through to a MEMCPY of
        /// sizeof(type) bytes.
        /// </summary>
        public void GenerateStore(Type type)
        {
            type = BackendHelpers.GetTypeBaseType(type);

            if (type is ElementaryType eltp)
            {
                AppendInstr(GetInstrVarStore(eltp));
                return;
            }
            else if (type is EnumeratedType)
            {
                AppendInstr("WRSD");
                return;
            }
            else if (type is SubrangeType srt)
            {
                AppendInstr(GetInstrVarStore(srt.IntegralType));
                return;
            }
            else if (type is ReferenceType || type is PointerType)
            {
                AppendInstr("WRA");
                return;
            }
            else if (type is StringType strp)
            {
                // The declared length is passed so that StringMove knows the target's capacity.
                // For STRING[20], 20 is loaded.
                AppendInstr("LUD", GetSasmStringValue(strp.Length));
                AppendInstr("CALL", "address(StringMove)");
                return;
            }
            else if (type is InterfaceType)
            {
                AppendInstr("POP");
                return;
            }
            else if(type is FunctionBlockType fbt)
            {
                AppendInstr("CALL", "address(" + GetFullSasmName(type) + ".copy)");
                return;
            }
            AppendInstr("LUD", "sizeof(" + GetFullSasmName(type) + ")");
            AppendInstr("MEMCPY");
            return;
        }

        /// <summary>
        /// This is the non-scalar tail of GenerateStore. An elementary, enumeration or pointer type
        /// has no branch here and is copied with MEMCPY of its sizeof.
        /// </summary>
        public void GenerateCopy(Type type)
        {
            // As in GenerateStore, the type is reduced to its base type first, so an alias of
            // a string or block type takes the same path as that type.
            type = BackendHelpers.GetTypeBaseType(type);
            if (type is StringType strp)
            {
                AppendInstr("LUD", GetSasmStringValue(strp.Length));
                AppendInstr("CALL", "address(StringMove)");
                return;
            }
            else if (type is InterfaceType)
            {
                AppendInstr("POP");
                return;
            }
            else if(type is FunctionBlockType fbt)
            {
                AppendInstr("CALL", "address(" + GetFullSasmName(type) + ".copy)");
                return;
            }
            AppendInstr("LUD", "sizeof(" + GetFullSasmName(type) + ")");
            AppendInstr("MEMCPY");
            return;
        }

        #endregion

        #region ADDRESSES
        /// <summary>
        /// The address comes from the element's parent. A block member is an offset applied through
        /// RDA_ADD. Globals in a namespace or program are absolute addresses. A parent of any other
        /// kind emits nothing.
        /// </summary>
        public void GenerateBaseAddress(LibraryElement var)
        {
            LibraryElement le = var.ParentElement;
            if(le is FunctionBlockType)
            {
                AppendInstr("RDA_ADD", "offset(" + GetFullSasmName(var) + ")");
            }
            else if(le is STLib.Function || le is STLib.Method)
            {
                // Locals, temporaries and inputs that are neither structured nor strings are
                // addressed directly. Every other kind of variable, such as outputs, in-outs, and
                // structured or string inputs, is reached through its ._value slot.
                if(((Variable)var).VarKind == Variable.Kind.Local || 
                    ((Variable)var).VarKind == Variable.Kind.Temp ||
                    (((Variable)var).VarKind == Variable.Kind.In && !BackendHelpers.IsStructured(((Variable)var).Type) && !BackendHelpers.IsString(((Variable)var).Type)))
                {
                    AppendInstr("LA", "address(" + GetFullSasmName(var) + ")");
                }
                else AppendInstr("LA", "address(" + GetFullSasmName(var) + "._value)");
            }
            else if(le is Namespace || le is Program)
            {
                AppendInstr("LA", "address(" + GetFullSasmName(var) + ")");
            }
        }

        /// <summary>
        /// Expects the containing object's address on the stack and moves it forward to the field
        /// by adding the field's assembler-computed offset.
        /// </summary>
        public void GenerateFieldAcc(LibraryElement var)
        {
            AppendInstr("LUD", "offset(" + GetFullSasmName(var) + ")");
            AppendInstr("ADD");
        }

        /// <summary>
        /// A method keeps its object pointer in a .this slot, while a function block keeps it under
        /// .main.this. The pointer is read from that slot, and any other callable throws
        /// ApplicationException.
        /// </summary>
        public void GenerateReadThisAddress(ICallable elem)
        {
            if (elem is Method)
            {
                AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)elem) + ".this)");
                AppendInstr("RDA");
            }
            else if (elem is FunctionBlockType)
            {
                AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)elem) + ".main.this)");
                AppendInstr("RDA");

            }
            else throw new ApplicationException();
        }

        /// <summary>
        /// Uses the same slot names as GenerateReadThisAddress, so a pointer written here is the
        /// one read there. It emits WRA instead of RDA, and other callables throw
        /// ApplicationException.
        /// </summary>
        public void GenerateWriteThisAddress(ICallable call)
        {
            if (call is Method)
            {
                AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)call) + ".this)");
                AppendInstr("WRA");
            }
            else if (call is FunctionBlockType)
            {
                AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)call) + ".main.this)");
                AppendInstr("WRA");
            }
            else throw new ApplicationException();
        }

        /// <summary>
        /// The slots belong to the callable on top of m_ScopesStack, which is cast directly and
        /// throws if the top is not callable. For a virtual call, the method's offset is loaded
        /// with meth_ofs, using main for a block or the method's name within its parent. The
        /// scope's dyn_met and dyn_obj slot addresses follow, placed under .main when the scope is
        /// a function block. Then DynMethodBindRet or DynMethodBind is called, depending on whether
        /// the callee returns a value.
        /// </summary>
        public void GenerateCacheTargetAddress(ICallable call, bool virtualCall)
        {
            ICallable cu = (ICallable)m_ScopesStack.Peek();
            if (virtualCall)
            {
                if (call is FunctionBlockType)
                {
                    AppendInstr("LUD", "meth_ofs(main, " + GetFullSasmName((LibraryElement)call) + ")");
                }
                else if(call is Method mt)
                {
                    AppendInstr("LUD", "meth_ofs(" + GetSasmName((LibraryElement)call) + ", " + GetFullSasmName(((LibraryElement)call).ParentElement) + ")");
                }
                if (cu is FunctionBlockType)
                {
                    AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)cu) + ".main.dyn_met)");
                    AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)cu) + ".main.dyn_obj)");
                }


                else
                {
                    AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)cu) + ".dyn_met)");
                    AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)cu) + ".dyn_obj)");
                }
                if (call.Prototype.HasReturnValue)
                {
                    AppendInstr("CALL", "address(DynMethodBindRet)");
                }
                else
                {
                    AppendInstr("CALL", "address(DynMethodBind)");
                }
            }
            else
            {
                // A non-virtual call only stores the value already on the stack into the scope's
                // dyn_obj slot, with no method offset.
                if (cu is FunctionBlockType)
                {
                    AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)cu) + ".main.dyn_obj)");
                    AppendInstr("WRA");
                }

                else
                {
                    AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)cu) + ".dyn_obj)");
                    AppendInstr("WRA");
                }
            }

            return;
        }

        /// <summary>
        /// Reads back the dyn_obj slot that GenerateCacheTargetAddress fills. The .main prefix for
        /// function blocks must match the one used when the slot was written.
        /// </summary>
        public void GenerateReadCacheTargetAddress()
        {
            ICallable cu = m_ScopesStack.Peek() as ICallable;
            if (cu is FunctionBlockType)
            {
                AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)cu) + ".main.dyn_obj)");
                AppendInstr("RDA");
            }
            else
            {
                AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)cu) + ".dyn_obj)");
                AppendInstr("RDA");
            }
            return;
        }
        /// <summary>
        /// The counterpart for the dyn_met slot, using the same .main rule for function-block
        /// scopes.
        /// </summary>
        public void GenerateReadCacheMethodAddress()
        {
            ICallable cu = m_ScopesStack.Peek() as ICallable;
            if (cu is FunctionBlockType)
            {
                AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)cu) + ".main.dyn_met)");
                AppendInstr("RDA");
            }
            else
            {
                AppendInstr("LA", "address(" + GetFullSasmName((LibraryElement)cu) + ".dyn_met)");
                AppendInstr("RDA");
            }
            return;
        }
        #endregion
        #endregion
    }
}
