/*
 * Turns compiler library elements into SASM text: names, literal values, variable flags, metadata
 * and type, block and callable declarations. Full names are built by walking an element's parent
 * chain and are cached in m_Elements2SasmMap. Multi-dimensional arrays are split into chains of
 * one-dimensional array types, cached in m_ArraySubdim; the extra types are recorded in
 * m_InternalElements so GetMetadata marks them Internal. Most CGGenerateCode overloads append to
 * m_Code, and the string, subrange, array, derived, enum, pointer and reference ones consult
 * m_ElementDeclaredMap so that each such type is written once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using RALROVO.Core.Text;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.Compiler.Backend {
	public partial class SasmCodeGeneratorV2 : VisitorBase {

		#region Enum value

		/// <summary>
		/// Returns enumeration value in SASM-compliant format.
		/// </summary>
		/// <param name="enut"><see cref="STLib.EnumeratedType"/> context.</param>
		/// <param name="enumval">Enumeration value name in our format.</param>
		/// <returns></returns>
		public string GetEnumValue(EnumeratedType enut, IIdentifier enumval)
		{
			// The result is the zero-based position of enumval in enut.Values, compared with
			// Equals: for values A, B, C and enumval B it returns "1". If nothing matches, the
			// loop runs to the end and idx equals the value count, for example "3" for three
			// values.
			int idx = 0;
			foreach (var val in enut.Values) {
				if (val.Equals(enumval))
					break;
				++idx;
			}
			return idx.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Builds the qualified form: the enum type's full SASM name, a dot, then the escaped name
		/// of the identifier the enum type resolves for this text.
		/// </summary>
		public string GetEnumStackValue(EnumeratedType enut, string enumval)
			=> GetFullSasmName(enut) + "." + GetSasmName(enut.GetIdentifier(enumval));

		/// <summary>
		/// Same as the string overload, resolving through the identifier's Value text.
		/// </summary>
		public string GetEnumStackValue(EnumeratedType enut, IIdentifier enumval)
			=> GetFullSasmName(enut) + "." + GetSasmName(enut.GetIdentifier(enumval.Value));

		#endregion

		#region String value conversion

		/// <summary>
		/// Returns literal value in SASM-compliant format.
		/// </summary>
		/// <param name="val">Our identifier name value.</param>
		/// <returns></returns>
		public string GetSasmStringValue(string val)
		{
			// Each m_Regex match is mapped: newline, tab, carriage return, double quote and single
			// quote become backslash escapes, and any other matched text is kept unchanged. For
			// example a"b becomes a\"b.
			val = m_Regex.Replace(val, (Match x) => {
				switch (x.Value) {
					case "\n":
						return "\\n";
					case "\t":
						return "\\t";
					case "\r":
						return "\\r";
					case "\"":
						return "\\\"";
					case "'":
						return "\\'";
					default:
						return x.Value;
				}
			});
			return "\"" + val + "\"";
		}

		public string GetSasmStringValue(string val, int maxlen) {
			// The limit is checked against the unescaped length but applied to the escaped, quoted
			// text: Substring(0, maxlen + 1) keeps the opening quote plus maxlen characters, then
			// a closing quote is added. For example "hello" with maxlen 3 yields "hel" in quotes;
			// an escaped character uses two of the maxlen positions.
			if (maxlen < val.Length)
				return GetSasmStringValue(val).Substring(0, maxlen + 1) + "\"";
			return GetSasmStringValue(val);
		}

		public string GetSasmStringValue(double val) {
			// Infinities and NaN get textual spellings; NaN is always written as +nan whatever its
			// sign bit.
			if (double.IsPositiveInfinity(val))
				return "+inf";
			if (double.IsNegativeInfinity(val))
				return "-inf";
			if (double.IsNaN(val))
				return "+nan";

			// The "r" round-trip format with the invariant culture uses '.' as separator and gives
			// text that parses back to the same double.
			return val.ToString("r", CultureInfo.InvariantCulture);
		}

		/// <inheritdoc cref="GetSasmStringValue(double)"/>
		public string GetSasmStringValue(double? val) {
			// A missing value yields null, not an empty string.
			if (!val.HasValue)
				return null;
			return GetSasmStringValue(val.Value);
		}

		public string GetSasmStringValue(decimal val) {
			return val.ToString(CultureInfo.InvariantCulture);
		}

		/// <inheritdoc cref="GetSasmStringValue(decimal)"/>
		public string GetSasmStringValue(decimal? val) {
			if (!val.HasValue)
				return null;
			return val.Value.ToString(CultureInfo.InvariantCulture);
		}

		public string GetSasmStringValue(int val) {
			return val.ToString(CultureInfo.InvariantCulture);
		}

		/// <inheritdoc cref="GetSasmStringValue(int)"/>
		public string GetSasmStringValue(int? val) {
			if (!val.HasValue)
				return null;
			return val.Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Magnitude and sign arrive separately, so -9223372036854775808 can be written from
		/// magnitude 9223372036854775808. For val 5 and negative true the result is "-5"; a zero
		/// magnitude with negative true gives "-0".
		/// </summary>
		public string GetSasmStringValue(ulong val, bool negative) {
			var sign = negative ? "-" : "";
			return sign + val.ToString(CultureInfo.InvariantCulture);
		}

		public string GetSasmStringValue(long val) {
			return val.ToString(CultureInfo.InvariantCulture);
		}

		/// <inheritdoc cref="GetSasmStringValue(long)"/>
		public string GetSasmStringValue(long? val) {
			if (!val.HasValue)
				return null;
			return val.Value.ToString(CultureInfo.InvariantCulture);
		}

		#endregion

		/// <summary>
		/// Builds, once per array, the list of one-dimensional array types that stand for its
		/// dimensions. Entry 0 is the array itself; each further dimension gets a new ArrayType
		/// with a random name, recorded in m_InternalElements and added to the internals' default
		/// namespace.
		/// </summary>
		public void CreateArrayImplNames(ArrayType array)
		{
			// The edit transaction is opened only when the first extra type is created and is
			// disposed in finally even if building throws.
			ILibraryElementEditChildrenTransaction elemtr = null;
			try {
				if (!m_ArraySubdim.TryGetValue(array, out var ats)) {
					ats = new List<ArrayType>();

					// orig marks the first dimension, which maps to the original array instead of
					// a new type.
					bool orig = true;
					foreach (var dim in array.Dimensions) {
						if (orig) {
							orig = false;
							ats.Add(array);
						} else {
							var at = new ArrayType();
							at.NameIdentifier = CasePreservingIdentifier.Create(BackendHelpers.GenerateRandomId());
							at.Dimensions = new [] { dim };
							ats.Add(at);
							m_InternalElements.Add(at);
							if (elemtr == null) {
								elemtr = Results.Internals.DefaultNamespace.EditChildren();
							}
							elemtr.Add(at);
						}
					}

					// Links element types back to front; entry 0 keeps its own ElementType. For
					// three dimensions [A, S1, S2]: S2 gets the array's element type, then S1 gets
					// S2.
					for (int i = ats.Count - 1;i >= 0;--i) {
						if (i != 0) {
							if (i == ats.Count - 1) {
								ats[i].ElementType = array.ElementType;
							} else {
								ats[i].ElementType = ats[i + 1];
							}
						}
					}

					// Cached only once fully built, so later calls return the same generated types
					// and names.
					m_ArraySubdim.Add(array, ats);
				}

			}
			finally {
				elemtr?.Dispose();
			}
		}

		/// <summary>
		/// Returns generated type name for array's sub-dimension.
		/// </summary>
		/// <param name="at"><see cref="STLib.ArrayType"/> context.</param>
		/// <param name="dim">Dimension identifier.</param>
		/// <returns></returns>
		public string GetArraySubArrayName(ArrayType at, int dim) {
			// Ensures the chain exists before indexing; dim is zero-based, 0 names the array
			// itself, and an index past the dimension count throws from the list indexer.
			CreateArrayImplNames(at);
			return GetFullSasmName(m_ArraySubdim[at][dim]);
		}

		public ArrayType GetArraySubArray(ArrayType at, int dim) {
			CreateArrayImplNames(at);
			return m_ArraySubdim[at][dim];
		}

		public string GetNewLabel() => BackendHelpers.GenerateRandomLabel();

		/// <summary>
		/// Returns SASM'ified full name of a <see cref="STLib" /> element.
		/// </summary>
		/// <param name="elem">Element for concat.</param>
		/// <returns></returns>
		public string GetFullSasmName(LibraryElement elem) {
			// Cached per element. Each named element in ParentChain is prepended, so the last one
			// yielded ends up leftmost: a chain yielding X, then Y, then Z gives "Z.Y.X".
			if (!m_Elements2SasmMap.TryGetValue(elem, out var name)) {
				name = "";
				bool orig = true;
				foreach (var x in elem.ParentChain) {

					var cname = GetSasmName(x);
					// Its possible to be empty for the $[Local]$
					if (x.NameIdentifier != CasePreservingIdentifier.Empty) {
						if (!orig) {
							name = cname + "." + name;
						} else {
							orig = false;
							name = cname;
						}
					}
				}

				// The library name is wrapped in dollars and put in front, so library L with the
				// chain above gives "$L$.Z.Y.X".
				name = "$" + elem.Library.Name + "$" + "." + name;

				m_Elements2SasmMap.Add(elem, name);
			}

			return name;
		}

		public string GetSasmName(LibraryElement elem) => elem.NameIdentifier.EscapedValue;
		/// <summary>
		/// Unlike the other two overloads, this one wraps the raw text in dollars instead of using
		/// an escaped identifier.
		/// </summary>
		public string GetSasmName(string name) => "$" + name + "$";
		public string GetSasmName(IIdentifier name) => name.EscapedValue;


		/// <summary>
		/// Generates variable flags in stack assembly format.
		/// </summary>
		public string GetVariableSasmFlags(Variable @var, bool omitFlagRetain = false, bool omitFlagInOut = false, bool omitMetadata = false, Variable.Kind? variableKindOverride = default, string addFlags = null, Metadata addMetadata = 0)
		{
			// Produces two parts: keywords (IN/OUT/INOUT, RETAIN/NONRETAIN, addFlags) and a META
			// bitmask. variableKindOverride replaces VarKind for both parts; omitFlagInOut drops
			// only the keywords, so the In/Out metadata bits are still set.
			string flags = string.Empty;
			// Starting from addMetadata lets caller bits, such as the top bit set by
			// CGGenerateCode(Variable), be combined with the ones derived below.
			var varMeta = addMetadata;

			if (!omitFlagInOut) {
				switch (variableKindOverride ?? @var.VarKind) {
					case Variable.Kind.Local:
					case Variable.Kind.Temp:
					case Variable.Kind.Global:
					case Variable.Kind.External:
						break;
					case Variable.Kind.In:
						flags += "IN ";
						break;
					case Variable.Kind.Out:
						flags += "OUT ";
						break;
					case Variable.Kind.Inout:
						flags += "INOUT ";
						break;
				}
			}

			switch (variableKindOverride ?? @var.VarKind) {
				case Variable.Kind.In:     varMeta |= Metadata.In;    break;
				case Variable.Kind.Out:    varMeta |= Metadata.Out;   break;
				// INOUT is recorded as both the In and the Out bit.
				case Variable.Kind.Inout:  varMeta |= Metadata.In |
				                                      Metadata.Out;   break;
				case Variable.Kind.Temp:   varMeta |= Metadata.Temp;  break;
				case Variable.Kind.Local:  break;
				case Variable.Kind.Global: break;
				case Variable.Kind.External: break;
			}

			switch (@var.VarModifiers) {
				case Variable.Modifiers.FEdge: varMeta |= Metadata.FallingEdge; break;
				case Variable.Modifiers.REdge: varMeta |= Metadata.RaisingEdge; break;
				case Variable.Modifiers.None: break;
			}

			switch (@var.VarAccessModifiers) {
				case Variable.AccessModifiers.None: break;
				case Variable.AccessModifiers.Constant: varMeta |= Metadata.Constant; break;
			}

			if (!omitFlagRetain) {
				// Persistency values other than these two add no keyword.
				switch (@var.VarPersistency) {
					case Variable.Persistency.NonRetain:   flags += "NONRETAIN ";                    break;
					case Variable.Persistency.Retain:      flags += "RETAIN ";                       break;
				}
			}

			// addFlags is appended exactly as given, after any keywords.
			if (!string.IsNullOrEmpty(addFlags)) {
				flags += addFlags;
			}

			// The int-then-uint cast prints the mask unsigned, so the top bit alone appears as
			// META (2147483648) instead of a negative number.
			if (varMeta != 0 && !omitMetadata) {
				flags += string.Format("META ({0})", (uint)(int)varMeta);
			}

			return flags;
		}

		/// <summary>
		/// Generates metadata format of <see cref="Metadata" />.
		/// </summary>
		public string GetMetadata(LibraryElement declelem)
		{
			// Collects element-level bits: Virtual and the method kind for methods, Internal for
			// types generated by CreateArrayImplNames, and Unnamed for unnamed types. With no bits
			// set it returns an empty string, so no META clause is written.
			uint elmeta = 0u;
			if (declelem is Method m) {
				if (m.Virtual)
					elmeta |= (uint)Metadata.Virtual;

				switch (m.MethodType) {
					case MethodType.Main:       elmeta |= (uint)MethodKind.Main;     break;
					case MethodType.Init:       elmeta |= (uint)MethodKind.Init;     break;
					case MethodType.Finish:     elmeta |= (uint)MethodKind.Finish;   break;
				}
			}

			if (m_InternalElements.Contains(declelem))
				elmeta |= (uint)Metadata.Internal;

			if (declelem is STLib.Type st && st.Unnamed)
				elmeta |= (uint)Metadata.Unnamed;

			if (elmeta != 0)
				return string.Format("META ({0})", elmeta);
			return string.Empty;
		}

		/// <summary>
		/// Returns the alias declaration instead of appending it and does not record the type as
		/// declared.
		/// </summary>
		public string CGGenerateCode(ElementaryType st)
		{
			return $"type {GetFullSasmName(st)}: alias {GetTypeSasmCoreType(st)}" +
				$" end alias {GetMetadata(st)}";
		}

		///<summary>
		/// Generate source code for <see cref="IENTTypeName.StringElementary" />.
		///</summary>
		public void CGGenerateCode(StringType st)
		{
			// The type is recorded before its line is appended, so a repeated call writes nothing.
			if (m_ElementDeclaredMap.Contains(st))
				return;

			m_ElementDeclaredMap.Add(st);
			// The declared size is the string's Length plus 2, so a length of 10 is written as
			// string [12].
			m_Code.AppendLine(string.Format("type {0}: string [{1}] end string {2} {3}",
				GetFullSasmName(st), st.Length + 2, CGGenerateTypeInitVal(st), GetMetadata(st)));
		}

		/// <summary>
		/// Builds the same text without the initial value and without recording or appending
		/// anything.
		/// </summary>
		public string CGGenerateCode_(StringType st)
		{
			return $"type {GetFullSasmName(st)}: string [{st.Length + 2}] end string" +
				$" {GetMetadata(st)}";
		}

		/// <summary>
		/// Generate source code for <see cref="IENTTypeName.SubrangeElementary" />.
		/// </summary>
		public void CGGenerateCode(SubrangeType st)
		{
			if (m_ElementDeclaredMap.Contains(st))
				return;

			m_ElementDeclaredMap.Add(st);
			// The subrange is written with the core type of its integral base and both bounds
			// formatted by GetSasmStringValue.
			m_Code.AppendLine(string.Format("type {0}: subrange {1} ( {2}, {3} ) end subrange {4} {5}",
				GetFullSasmName(st), GetTypeSasmCoreType(st.IntegralType),
				GetSasmStringValue(st.LowBound), GetSasmStringValue(st.HighBound),
				CGGenerateTypeInitVal(st), GetMetadata(st)));
		}

		/// <summary>
		/// Generate source code for <see cref="IENTTypeName.ArrayType" />.
		/// </summary>
		public void CGGenerateCode(ArrayType st)
		{
			if (m_ElementDeclaredMap.Contains(st))
				return;

			m_ElementDeclaredMap.Add(st);

			CreateArrayImplNames(st);
			for (int i = 0; i < st.Dimensions.Length; ++i) {
				if (i < st.Dimensions.Length - 1) {
					m_Code.AppendLine(string.Format("type {0}: array {1} [ {2}, {3} ] end array {4} {5}",
						GetArraySubArrayName(st, i), GetArraySubArrayName(st, i + 1),
						GetSasmStringValue(st.Dimensions[i].LowIndex), GetSasmStringValue(st.Dimensions[i].HighIndex),
						i == 0 ? CGGenerateTypeInitVal(st) : string.Empty,
						GetMetadata(GetArraySubArray(st, i))));
				} else {
					m_Code.AppendLine(string.Format("type {0}: array {1} [ {2}, {3} ] end array {4} {5}",
						GetArraySubArrayName(st, i), GetFullSasmName(st.ElementType),
						GetSasmStringValue(st.Dimensions[i].LowIndex), GetSasmStringValue(st.Dimensions[i].HighIndex),
						i == 0 ? CGGenerateTypeInitVal(st) : string.Empty,
						GetMetadata(GetArraySubArray(st, i))));
				}
			}
		}

		/// <summary>
		/// Generate source code for <see cref="IENTTypeName.StructuredType" />.
		/// </summary>
		public void CGGenerateCode(StructureType st)
		{
			// This overload does not consult m_ElementDeclaredMap, so each call appends the
			// declaration again.
			m_Code.AppendLine(string.Format("type {0}: struct", GetFullSasmName(st)));

			bool first = true;
			foreach (var fld in st.Fields) {
				// The first field is written bare and every later one starts with a comma.
				if (first) {
					m_Code.AppendLine(string.Format("\t{0}: {1} {2}", GetSasmName(fld.NameIdentifier),
						GetFullSasmName(fld.Type), GetMetadata(fld)));
				} else {
					m_Code.AppendLine(string.Format("\t, {0}: {1} {2}", GetSasmName(fld.NameIdentifier),
						GetFullSasmName(fld.Type), GetMetadata(fld)));
				}
				first = false;
			}
			m_Code.AppendLine(string.Format("end struct {0} {1}", CGGenerateTypeInitVal(st), GetMetadata(st)));
		}

		public void CGGenerateCode(DerivedType st)
		{
			// Recorded before writing, so the alias line appears once per derived type.
			if (m_ElementDeclaredMap.Contains(st))
				return;

			m_ElementDeclaredMap.Add(st);
			m_Code.AppendLine(string.Format(
				"type {0}: alias {1} end alias {2} {3}",
				GetFullSasmName(st), GetFullSasmName(st.BaseType),
				CGGenerateTypeInitVal(st), GetMetadata(st)
				));
		}

		/// <summary>
		/// Builds the same alias text, with the initial value, but neither records nor appends it.
		/// </summary>
		public string CGGenerateCode_(DerivedType st)
		{
			return $"type {GetFullSasmName(st)}: alias {GetFullSasmName(st.BaseType)} end alias " +
				$"{CGGenerateTypeInitVal(st)} {GetMetadata(st)}";
		}

		/// <summary>
		/// Generate source code for <see cref="IENTTypeName.Enumerated" />.
		/// </summary>
		public void CGGenerateCode(EnumeratedType st)
		{
			if (m_ElementDeclaredMap.Contains(st))
				return;

			m_ElementDeclaredMap.Add(st);
			m_Code.AppendLine(string.Format("type {0}: enum", GetFullSasmName(st)));

			bool first = true;
			// Each value's number comes from GetEnumValue, its position, so values are declared as
			// 0, 1, 2 in order.
			foreach (var val in st.Values) {
				if (first) {
					m_Code.AppendLine(string.Format("\t{0}= {1}", GetSasmName(val),
									  GetEnumValue(st, val)));
				} else {
					m_Code.AppendLine(string.Format("\t, {0}= {1}", GetSasmName(val),
									  GetEnumValue(st, val)));
				}
				first = false;
			}

			m_Code.AppendLine(string.Format("end enum {0} {1}", CGGenerateTypeInitVal(st), GetMetadata(st)));
		}

		public void CGGenerateCode(PointerType st)
		{
			if (m_ElementDeclaredMap.Contains(st))
				return;

			m_ElementDeclaredMap.Add(st);
			m_Code.AppendLine(string.Format("type {0}: ptr {1} end ptr {2}", GetFullSasmName(st),
				GetFullSasmName(st.TargetType), GetMetadata(st)));
		}

		public void CGGenerateCode(ReferenceType st)
		{
			if (m_ElementDeclaredMap.Contains(st))
				return;

			m_ElementDeclaredMap.Add(st);
			m_Code.AppendLine(string.Format("type {0}: ref {1} end ref {2}", GetFullSasmName(st),
				GetFullSasmName(st.TargetType), GetMetadata(st)));
		}

		/// <summary>
		/// Generate source code for <see cref="FunctionBlockType" />.
		/// </summary>
		public void CGGenerateCode(FunctionBlockLED node)
		{
			// Node metadata must be a FunctionBlockType, or the cast throws. Output order: header,
			// type line, fb, optional extends, implements, VMT entry, method headers, variables,
			// end line, then the copy block.
			var fbtype = ((FunctionBlockType)node.Metadata);

			CGGenerateCodeHeader("FUNCTION BLOCK DECLARATION " + fbtype.ToString("p", null));
			m_Code.AppendLine(string.Format("type {0}:", GetFullSasmName(fbtype)));

			m_Code.AppendLine("fb");

			if(fbtype.SuperBlock != null)
				m_Code.AppendLine(string.Format("\textends\t(\t{0}\t)", GetFullSasmName(fbtype.SuperBlockOrigType)));

			bool first = true;
			if (fbtype.Implements.Count > 0) {
				m_Code.Append("\timplements\t(\t");

				foreach (var impl in fbtype.Implements) {
					if (first) {
						m_Code.Append(GetFullSasmName(impl));
					} else {
						m_Code.Append(string.Format(", {0}", GetFullSasmName(impl)));
					}
					first = false;
				}

				m_Code.AppendLine("\t)");
			}

			// Every block gets the same fixed VMT entry.
			m_Code.AppendLine("\tVMT\t(\tvmt\t)");

			foreach (var fb in fbtype.LocalMethods) {
				m_Code.AppendLine("\tMETHOD\t" + GetSasmName(fb) +
					CGGenerateMethodHeader(fb, fb.Prototype)
				);
			}

			first = true;
			foreach (var var in fbtype.Variables) {
				// The later-variable format is an interpolated string, so its braces are doubled
				// to leave {0}, {1} and {2} for string.Format; the comma and newline go before
				// each variable after the first.
				m_Code.Append(string.Format(first ? "\t{0}: {1} {2}" : $",{Environment.NewLine}\t{{0}}: {{1}} {{2}}",
					GetSasmName(var), GetFullSasmName(var.Type),
					GetVariableSasmFlags(var, false, false, false)));

				first = false;
			}

			// Ends the last variable line, which was written with Append.
			m_Code.AppendLine();
			m_Code.AppendLine(string.Format("end fb {0} {1}", CGGenerateTypeInitVal(fbtype), GetMetadata(fbtype)));
			m_Code.AppendLine();

			CGGenerateCopyBlock(fbtype);
		}

		public void CGGenerateCode(STLib.Function st, string code)
		{
			CGGenerateCodeHeader("FUNCTION DECLARATION " + st.ToString("p", null));

			// Append leaves the function name on the line that CGGenerateCallableCode continues.
			m_Code.Append("func " + GetFullSasmName(st));
			CGGenerateCallableCode(st, st.Prototype, code);
		}

		public void CGGenerateCode(ProgramLED node)
		{
			Program prog = (Program)node.Metadata;
			// The body text is read from the node's "code" metadata and passed on as returned.
			var code = node.TryGetMetadata<string>("code");

			CGGenerateCodeHeader("PROGRAM DECLARATION " + prog.ToString("p", null));

			m_Code.Append("prog " + GetFullSasmName(prog));
			CGGenerateCallableCode(prog, prog.Prototype, code);
		}

		/// <summary>
		/// Generates either variable declaration, or the source code for the initialisation expression, if any.
		/// skipInitialValue declares a parameter's "._value" buffer (internal, written by the prologue,
		/// so it has no initial value); global leaves out the IN/OUT keywords (a program's variables).
		/// (Its callers name these parameters; the declaration had declareInternal/omitFlagInOut/
		/// vkOverride/addFlags for the same four.)
		/// </summary>
		public void CGGenerateCode(Variable st,
			bool skipInitialValue = false, bool global = false, Variable.Kind? overrideVarKind = default,
			string otherAttrs = null
			)
		{
			// global is passed as omitFlagInOut, and skipInitialValue adds the int.MinValue top
			// bit to the metadata, shown as 2147483648 in META.
			var tmpFlags = GetVariableSasmFlags(st, false, global, default, overrideVarKind, otherAttrs,
				skipInitialValue ? unchecked((Metadata)int.MinValue) : default);

			// The comma separates the flags from the type and initial value; with no flags nothing
			// follows.
			if (!string.IsNullOrEmpty(tmpFlags))
				tmpFlags = ", " + tmpFlags;

			// Placeholder {2} sits before ": {1}", so the suffix attaches to the name: "var
			// N._value: T".
			m_Code.AppendFormat("var {0}{2}: {1} ", GetFullSasmName(st), GetFullSasmName(st.Type), skipInitialValue ? "._value" : "");
			if (!skipInitialValue)
				CGGenerateInitVal(m_Code, st.Type, st.InitialValue);
			m_Code.Append(' ');
			m_Code.AppendLine(tmpFlags);
		}

		/// <summary>
		/// Generate source code for <see cref="IENTTypeName.InterfaceType" />.
		/// </summary>
		public void CGGenerateCode(STNode node, InterfaceType st)
		{
			CGGenerateCodeHeader("INTERFACE DECLARATION " + st.ToString("p", null));

			m_Code.AppendLine(string.Format("type {0}: iface", GetFullSasmName(st)));

			bool first = true;
			if (st.Extends.Count > 0) {
				m_Code.Append("\textends (");
				// Only the first super interface is accepted; each further one raises an error but
				// is still written to the list.
				foreach (var ext in st.Extends) {
					if (first) {
						m_Code.Append(GetFullSasmName(ext));
					} else {
                        SemanticMessage.EmitError(node, CompilerMessageCode.SasmDoesNotSupport,
                            RALROVO.Core.Gettext.GT._("we do not support multiple super interfaces at the moment"));
						m_Code.Append(string.Format(", {0}", GetFullSasmName(ext)));
					}
					first = false;
				}

				m_Code.AppendLine("\t)");
			}

			m_Code.AppendLine("VMT (\tvmt\t)");

			foreach (var method in st.Methods) {
				m_Code.AppendLine("METHOD " + GetSasmName(method) + CGGenerateMethodHeader(method, method.Prototype));
			}

			m_Code.Append("end iface ");
			m_Code.AppendLine(GetMetadata(st));
			m_Code.AppendLine();
		}

		public void CGGenerateCode(Method st, string code)
		{
			// A method whose parent is a Program is written as a prog, any other as a meth; both
			// use AppendLine, so the callable code starts on a new line, unlike functions and
			// programs.
			if (st.ParentElement is Program) {
				CGGenerateCodeHeader("SUBPROGRAM DECLARATION " + st.ToString("p", null));

				m_Code.AppendLine("prog " + GetFullSasmName(st));

				CGGenerateCallableCode(st, st.Prototype, code);
			} else {
				CGGenerateCodeHeader("METHOD DECLARATION " + st.ToString("p", null));

				m_Code.AppendLine("meth " + GetFullSasmName(st));
				CGGenerateCallableCode(st, st.Prototype, code);
			}

		}
	}
}
