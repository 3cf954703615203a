/*
 * Decides whether two compiled library elements, or two initial values, describe the same
 * structure, rather than being the same object. Every comparison enters through the non-generic
 * Equals, which dispatches on the runtime kind of both arguments to a matching private _Equals.
 * Most of those pack the relevant fields into a Tuple and compare it through IStructuralEquatable
 * with this comparer, so nested elements, arrays and initial values come back into the same
 * dispatcher. Hash codes use only FullNameIdentifier, so structurally equal elements hash alike.
 * The class keeps no state, so one shared instance can serve every comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
	/// <summary>
	/// Implements both typed comparers and the non-generic one; the typed members only forward to
	/// the non-generic pair.
	/// </summary>
	public class LibraryElementStructuralEqualityComparer
		: IEqualityComparer<LibraryElement>
		, IEqualityComparer<InitialValue>
		, IEqualityComparer
	{
		/// <summary>
		/// The constructor is private, so callers use this shared instance; it holds no fields, so
		/// sharing it across calls is harmless.
		/// </summary>
		public static readonly LibraryElementStructuralEqualityComparer Instance = new LibraryElementStructuralEqualityComparer();

		// Declarations might be reordered, e.g. ExportAsModule() relocates some of the declarations while sorting.
		public static bool CompareDeclarations(IEnumerable<LibraryElement> l1, IEnumerable<LibraryElement> l2)
		{
			// Both sequences are sorted by FullNameIdentifier before comparison, so differing
			// declaration order does not matter. Arrays are IStructuralEquatable, so lengths must
			// match and then elements are compared pairwise through this comparer.
			return
				((IEqualityComparer)new LibraryElementStructuralEqualityComparer()).Equals(
					l1.OrderBy(x => x.FullNameIdentifier).ToArray(),
					l2.OrderBy(x => x.FullNameIdentifier).ToArray()
				);
		}

		private LibraryElementStructuralEqualityComparer()
		{ }

		/// <summary>
		/// Elementary types match on their Type value, library name and identifier; nothing is
		/// resolved.
		/// </summary>
		private bool _Equals(ElementaryType l1, ElementaryType l2)
		{
			return
				l1.Type == l2.Type
				&& l1.Library.Name == l2.Library.Name
				&& object.Equals(l1.FullNameIdentifier, l2.FullNameIdentifier);
		}

		private bool _Equals(DerivedType l1, DerivedType l2)
		{
			// Name, library and unnamed flag must match, and the base types must be equal, before
			// initial values are looked at.
			if (
				l1.Unnamed == l2.Unnamed
				&& l1.Library.Name == l2.Library.Name
				&& object.Equals(l1.FullNameIdentifier, l2.FullNameIdentifier)
				&& Equals(l1.BaseType, l2.BaseType)
			)
			{
				// Initial values come from the resolver rather than the declared property, so a
				// derived type without its own value is compared by the value it resolves to.
				InitialValueResolver res = new InitialValueResolver();
				InitialValue l1init = res.GetInitialValue(l1);
				InitialValue l2init = res.GetInitialValue(l2);

				// Each resolved value must be absent or typed as the derived type's base type;
				// otherwise the types are reported unequal.
				if (
					(l1init == null || l1init.Type == BackendHelpers.GetTypeBaseType(l1))
					&& (l2init == null || l2init.Type == BackendHelpers.GetTypeBaseType(l2))
				)
				{
					return Equals(l1init, l2init);
				}
			}
			return false;
		}

		private bool _Equals(Variable l1, Variable l2)
		{
			if (
				l1.IsEnEno == l2.IsEnEno
				&& l1.VarAccessModifiers == l2.VarAccessModifiers
				&& l1.VarKind == l2.VarKind
				&& l1.VarModifiers == l2.VarModifiers
				&& l1.VarPersistency == l2.VarPersistency
				&& l1.Library.Name == l2.Library.Name
				&& object.Equals(l1.FullNameIdentifier, l2.FullNameIdentifier)
				&& Equals(l1.Type, l2.Type)
			)
			{
				// Skip type check of initial value as it stores the FunctionBlockType in case of FunctionBlock variables.
				// It's MAYBE ok with other types too because non block initial value behaviour is transferred to the variable type
				InitialValueResolver res = new InitialValueResolver();
				// For variables declared inside a function block, both initial values become null,
				// so those initial values are never compared.
				bool skipFbTypeCheck = l1.ParentElement as FunctionBlockType != null;
				// When the variable declares no initial value, the default resolved from its type
				// is used instead.
				InitialValue l1init = skipFbTypeCheck ? null : (l1.InitialValue ?? res.GetInitialValue(l1.Type));
				InitialValue l2init = skipFbTypeCheck ? null : (l2.InitialValue ?? res.GetInitialValue(l2.Type));

				// This consistency check uses the declared values, not the resolved ones: a
				// declared value must be typed as the base type of the variable's type.
				if (
					(l1.InitialValue == null || l1.InitialValue.Type == BackendHelpers.GetTypeBaseType(l1.Type))
					&& (l2.InitialValue == null || l2.InitialValue.Type == BackendHelpers.GetTypeBaseType(l2.Type))
				)
				{
					return Equals(l1init, l2init);
				}
			}
			return false;
		}

		private bool _Equals(EnumeratedType l1, EnumeratedType l2)
		{
			// A declared initial value must belong to this very enumerated type before values are
			// compared.
			if (
				l1.Unnamed == l2.Unnamed
				&& l1.Library.Name == l2.Library.Name
				&& object.Equals(l1.FullNameIdentifier, l2.FullNameIdentifier)
				&& (l1.InitialValue == null || l1.InitialValue.Type == l1)
				&& (l2.InitialValue == null || l2.InitialValue.Type == l2)
				&& Equals(l1.InitialValue, l2.InitialValue)
			)
			{
				// Enumerated values are compared in order with their default equality, not with
				// this comparer.
				return l1.Values.SequenceEqual(l2.Values);
			}
			return false;
		}

		private bool _Equals(SubrangeType l1, SubrangeType l2)
		{
			// Identifier, library, integral type, unnamed flag, both bounds and the initial value
			// must all match; the tuple compares each item through this comparer.
			Tuple<CasePreservingCompoundIdentifier, string, ElementaryType, bool, decimal, decimal, InitialValue> l1T
				= Tuple.Create(l1.FullNameIdentifier, l1.Library.Name, l1.IntegralType, l1.Unnamed, l1.LowBound, l1.HighBound, l1.InitialValue);
			Tuple<CasePreservingCompoundIdentifier, string, ElementaryType, bool, decimal, decimal, InitialValue> l2T
				= Tuple.Create(l2.FullNameIdentifier, l2.Library.Name, l2.IntegralType, l2.Unnamed, l2.LowBound, l2.HighBound, l2.InitialValue);

			// As for the other named types, a declared initial value must point back at its own
			// type, or the result is false.
			if (
				(l1.InitialValue == null || l1.InitialValue.Type == l1)
				&& (l2.InitialValue == null || l2.InitialValue.Type == l2)
			)
			{
				return ((IStructuralEquatable)l1T).Equals(l2T, this);
			}
			return false;
		}

		private bool _Equals(StringType l1, StringType l2)
		{
			// Strings compare by length as well as identity. Their initial values reach the
			// simple-value comparison, which truncates to that length.
			Tuple<CasePreservingCompoundIdentifier, string, bool, int, InitialValue> l1T
				= Tuple.Create(l1.FullNameIdentifier, l1.Library.Name, l1.Unnamed, l1.Length, l1.InitialValue);
			Tuple<CasePreservingCompoundIdentifier, string, bool, int, InitialValue> l2T
				= Tuple.Create(l2.FullNameIdentifier, l2.Library.Name, l2.Unnamed, l2.Length, l2.InitialValue);

			if (
				(l1.InitialValue == null || l1.InitialValue.Type == l1)
				&& (l2.InitialValue == null || l2.InitialValue.Type == l2)
			)
			{
				return ((IStructuralEquatable)l1T).Equals(l2T, this);
			}
			return false;
		}

		private bool _Equals(StructureType l1, StructureType l2)
		{
			// The tuple holds the resolved initial value, while the check below uses the declared
			// one. Fields are compared in declaration order.
			InitialValueResolver res = new InitialValueResolver();
			Tuple<CasePreservingCompoundIdentifier, string, bool, StructureField[], InitialValue> l1T
				= Tuple.Create(l1.FullNameIdentifier, l1.Library.Name, l1.Unnamed, l1.Fields.ToArray(), res.GetInitialValue(l1));
			Tuple<CasePreservingCompoundIdentifier, string, bool, StructureField[], InitialValue> l2T
				= Tuple.Create(l2.FullNameIdentifier, l2.Library.Name, l2.Unnamed, l2.Fields.ToArray(), res.GetInitialValue(l2));

			if (
				(l1.InitialValue == null || l1.InitialValue.Type == l1)
				&& (l2.InitialValue == null || l2.InitialValue.Type == l2)
			)
			{
				return ((IStructuralEquatable)l1T).Equals(l2T, this);
			}
			return false;
		}

		private bool _Equals(StructureField l1, StructureField l2)
		{
			// A field matches on identifier, library and type; the type is compared structurally
			// through the dispatcher.
			Tuple<CasePreservingCompoundIdentifier, string, Type> l1T
				= Tuple.Create(l1.FullNameIdentifier, l1.Library.Name, l1.Type);
			Tuple<CasePreservingCompoundIdentifier, string, Type> l2T
				= Tuple.Create(l2.FullNameIdentifier, l2.Library.Name, l2.Type);
			return ((IStructuralEquatable)l1T).Equals(l2T, this);
		}

		private bool _Equals(ArrayType l1, ArrayType l2)
		{
			// Dimensions are compared as an array of Dimension values, each by its low and high
			// index. The element type and the overall element count must also match.
			Tuple<CasePreservingCompoundIdentifier, string, bool, ArrayType.Dimension[], Type, int, InitialValue> l1T
				= Tuple.Create(l1.FullNameIdentifier, l1.Library.Name, l1.Unnamed, l1.Dimensions, l1.ElementType, l1.OverallElementCount, l1.InitialValue);
			Tuple<CasePreservingCompoundIdentifier, string, bool, ArrayType.Dimension[], Type, int, InitialValue> l2T
				= Tuple.Create(l2.FullNameIdentifier, l2.Library.Name, l2.Unnamed, l2.Dimensions, l2.ElementType, l2.OverallElementCount, l2.InitialValue);

			if (
				(l1.InitialValue == null || l1.InitialValue.Type == l1)
				&& (l2.InitialValue == null || l2.InitialValue.Type == l2)
			)
			{
				return ((IStructuralEquatable)l1T).Equals(l2T, this);
			}
			return false;
		}

		private bool _Equals(ArrayType.Dimension l1, ArrayType.Dimension l2)
		{
			return l1.HighIndex == l2.HighIndex && l1.LowIndex == l2.LowIndex;
		}

		private bool _Equals(ReferenceType l1, ReferenceType l2)
		{
			// The target type is compared only by library name and identifier, so the comparison
			// never descends into the target's structure.
			Tuple<CasePreservingCompoundIdentifier, string, bool, string, CasePreservingCompoundIdentifier> l1T
				= Tuple.Create(l1.FullNameIdentifier, l1.Library.Name, l1.Unnamed, l1.TargetType.Library.Name, l1.TargetType.FullNameIdentifier);
			Tuple<CasePreservingCompoundIdentifier, string, bool, string, CasePreservingCompoundIdentifier> l2T
				= Tuple.Create(l2.FullNameIdentifier, l2.Library.Name, l2.Unnamed, l2.TargetType.Library.Name, l2.TargetType.FullNameIdentifier);
			return ((IStructuralEquatable)l1T).Equals(l2T, this);
		}

		/// <summary>
		/// Compared exactly like a reference type: the target is matched by name only.
		/// </summary>
		private bool _Equals(PointerType l1, PointerType l2)
		{
			Tuple<CasePreservingCompoundIdentifier, string, bool, string, CasePreservingCompoundIdentifier> l1T
				= Tuple.Create(l1.FullNameIdentifier, l1.Library.Name, l1.Unnamed, l1.TargetType.Library.Name, l1.TargetType.FullNameIdentifier);
			Tuple<CasePreservingCompoundIdentifier, string, bool, string, CasePreservingCompoundIdentifier> l2T
				= Tuple.Create(l2.FullNameIdentifier, l2.Library.Name, l2.Unnamed, l2.TargetType.Library.Name, l2.TargetType.FullNameIdentifier);
			return ((IStructuralEquatable)l1T).Equals(l2T, this);
		}

		private bool _Equals(FunctionBlockType l1, FunctionBlockType l2)
		{
			// Not IBlockElements, not FullHierarchicIdentifier, no Parameters, no DynamicStart (they're always the same, since no overloading is allowed) and no Body
			InitialValueResolver res = new InitialValueResolver();

			// Implemented interfaces and local methods are sorted by identifier, so their order is
			// ignored, while variables stay in declaration order. The remaining fields sit in an
			// inner tuple, which is compared through this comparer in turn.
			Tuple<InterfaceType[], Method[], Variable[], CasePreservingCompoundIdentifier, string, InitialValue, Tuple<bool, bool, bool, FunctionBlockType, Type, FunctionPrototype, bool>> l1T
				= Tuple.Create(l1.Implements.OrderBy(x => x.FullNameIdentifier).ToArray(), l1.LocalMethods.OrderBy(x => x.FullNameIdentifier).ToArray(), l1.Variables.ToArray(), l1.FullNameIdentifier, l1.Library.Name, res.GetInitialValue(l1), Tuple.Create(l1.HasFinish, l1.HasInit, l1.Unnamed, l1.SuperBlock, l1.SuperBlockOrigType, l1.Prototype, l1.Virtual));
			Tuple<InterfaceType[], Method[], Variable[], CasePreservingCompoundIdentifier, string, InitialValue, Tuple<bool, bool, bool, FunctionBlockType, Type, FunctionPrototype, bool>> l2T
				= Tuple.Create(l2.Implements.OrderBy(x => x.FullNameIdentifier).ToArray(), l2.LocalMethods.OrderBy(x => x.FullNameIdentifier).ToArray(), l2.Variables.ToArray(), l2.FullNameIdentifier, l2.Library.Name, res.GetInitialValue(l2), Tuple.Create(l2.HasFinish, l2.HasInit, l2.Unnamed, l2.SuperBlock, l2.SuperBlockOrigType, l2.Prototype, l2.Virtual));
			return ((IStructuralEquatable)l1T).Equals(l2T, this);
		}

		private bool _Equals(InterfaceType l1, InterfaceType l2)
		{
			// Extended interfaces and methods are sorted by identifier before comparison, so their
			// declaration order does not matter.
			Tuple<string, CasePreservingCompoundIdentifier, bool, InterfaceType[], Method[]> l1T
				= Tuple.Create(l1.Library.Name, l1.FullNameIdentifier, l1.Unnamed, l1.Extends.OrderBy(x => x.FullNameIdentifier).ToArray(), l1.Methods.OrderBy(x => x.FullNameIdentifier).ToArray());
			Tuple<string, CasePreservingCompoundIdentifier, bool, InterfaceType[], Method[]> l2T
				= Tuple.Create(l2.Library.Name, l2.FullNameIdentifier, l2.Unnamed, l2.Extends.OrderBy(x => x.FullNameIdentifier).ToArray(), l2.Methods.OrderBy(x => x.FullNameIdentifier).ToArray());
			return ((IStructuralEquatable)l1T).Equals(l2T, this);
		}

		private bool _Equals(Method l1, Method l2)
		{
			// Methods match on library, identifier, prototype, method type and the virtual flag;
			// the prototype goes through the prototype comparison.
			Tuple<string, CasePreservingCompoundIdentifier, FunctionPrototype, MethodType, bool> l1T
				= Tuple.Create(l1.Library.Name, l1.FullNameIdentifier, l1.Prototype, l1.MethodType, l1.Virtual);
			Tuple<string, CasePreservingCompoundIdentifier, FunctionPrototype, MethodType, bool> l2T
				= Tuple.Create(l2.Library.Name, l2.FullNameIdentifier, l2.Prototype, l2.MethodType, l2.Virtual);
			return ((IStructuralEquatable)l1T).Equals(l2T, this);
		}

		private bool _Equals(Function l1, Function l2)
		{
			// Functions also compare the built-in flag and its class name besides the prototype.
			Tuple<string, CasePreservingCompoundIdentifier, bool, string, FunctionPrototype> l1T
				= Tuple.Create(l1.Library.Name, l1.FullNameIdentifier, l1.IsBif, l1.BifClassName, l1.Prototype);
			Tuple<string, CasePreservingCompoundIdentifier, bool, string, FunctionPrototype> l2T
				= Tuple.Create(l2.Library.Name, l2.FullNameIdentifier, l2.IsBif, l2.BifClassName, l2.Prototype);
			return ((IStructuralEquatable)l1T).Equals(l2T, this);
		}

		private bool _Equals(Program l1, Program l2)
		{
			// Programs are compared step by step with early exits: identity first, then the init
			// and finish flags, then the prototype.
			if (
				l1.Library.Name != l2.Library.Name
				|| !object.Equals(l1.FullNameIdentifier, l2.FullNameIdentifier)
			)
			{
				return false;
			}
			if (
				l1.HasInit != l2.HasInit
				|| l1.HasFinish != l2.HasFinish
			)
			{
				return false;
			}
			if (!_Equals(l1.Prototype, l2.Prototype))
			{
				return false;
			}
			// Methods are copied to arrays so they can be sorted. The count check before sorting
			// fails fast on differing method counts.
			Method[] l1M = l1.Methods.ToArray();
			Method[] l2M = l2.Methods.ToArray();

			if (l1M.Length != l2M.Length)
			{
				return false;
			}

			// Sorting both arrays by identifier pairs methods by name; for example, methods B, A
			// against A, B become A, B against A, B and then match.
			Array.Sort(l1M, (x, y) => x.FullNameIdentifier.CompareTo(y.FullNameIdentifier));
			Array.Sort(l2M, (x, y) => x.FullNameIdentifier.CompareTo(y.FullNameIdentifier));
			for (int i = 0; i < l1M.Length; i++)
			{
				if (!_Equals(l1M[i], l2M[i]))
				{
					return false;
				}
			}

			return true;
		}

		private bool _Equals(FunctionPrototype l1, FunctionPrototype l2)
		{
			// The return type and dynamic-parameter type are compared through this comparer, so an
			// absent type on both sides counts as equal.
			if (!Equals(l1.ReturnType, l2.ReturnType))
			{
				return false;
			}
			if (
				l1.MaxDynamicCount != l2.MaxDynamicCount
				|| l1.MinDynamicCount != l2.MinDynamicCount
			)
			{
				return false;
			}
			if (!Equals(l1.DynamicVariablesType, l2.DynamicVariablesType))
			{
				return false;
			}
			// Prototype variables are compared pairwise by position, so the same parameters in a
			// different order do not match.
			if (l1.Variables.Count == l2.Variables.Count)
			{
				for (int i = 0; i < l1.Variables.Count; i++)
				{
					if (!_Equals(l1.Variables[i], l2.Variables[i]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}


		/// <summary>
		/// Each entry carries an Arity, a repeat count, so the same sequence can be written in
		/// different groupings.
		/// </summary>
		private bool _Equals(ArrayInitialvalue l1, ArrayInitialvalue l2)
		{
			if (l1 == null || l2 == null)
			{
				return false;
			}
			// An empty list only equals another empty list.
			if (l1.Values.Count == 0 || l2.Values.Count == 0)
			{
				return l1.Values.Count == l2.Values.Count;
			}

			int l1Arity = l1.Values[0].Arity;
			int l2Arity = l2.Values[0].Arity;
			int l1Idx = 0;
			int l2Idx = 0;

			// Both lists are consumed at once, taking the smaller remaining repeat count from each
			// step. For example, with (3 × 5) against (2 × 5, 1 × 5): 3 > 2 leaves 1 on the left
			// and moves the right to (1 × 5). The next values match with equal counts, and both
			// lists end together, giving true.
			while (l1Idx < l1.Values.Count && l2Idx < l2.Values.Count)
			{
				if (!Equals(l1.Values[l1Idx].Value, l2.Values[l2Idx].Value))
				{
					break;
				}

				// Once a count reaches zero, that side advances and loads the next entry's Arity.
				// A mismatch breaks out before advancing, so at least one index stays short of the
				// end.
				if (l1Arity == l2Arity)
				{
					l1Arity = l2Arity = 0;
				}
				else if (l1Arity > l2Arity)
				{
					l1Arity -= l2Arity;
					l2Arity = 0;
				}
				else
				{
					l2Arity -= l1Arity;
					l1Arity = 0;
				}

				if (l1Arity == 0)
				{
					l1Idx++;
					if(l1Idx < l1.Values.Count)
					{
						l1Arity = l1.Values[l1Idx].Arity;
					}
				}

				if (l2Arity == 0)
				{
					l2Idx++;
					if (l2Idx < l2.Values.Count)
					{
						l2Arity = l2.Values[l2Idx].Arity;
					}
				}
			}

			// Equal only if both lists were consumed fully; a leftover entry on either side, or a
			// mismatch, gives false.
			if (l1Idx == l1.Values.Count && l2Idx == l2.Values.Count)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Field initializers are matched by FieldName regardless of order, and each right-hand
		/// entry may be used once.
		/// </summary>
		private bool _Equals(StructInitialvalue l1, StructInitialvalue l2)
		{
			if (l1 == null || l2 == null)
			{
				return false;
			}
			if (l1.Values.Count == l2.Values.Count)
			{
				// indexUsage is a bitset of right-hand entries already matched. An entry at index
				// i uses bit i & 7 of byte i >> 3; for example, index 10 is byte 1, bit 2.
				Span<byte> indexUsage = l1.Values.Count <= 256 ? stackalloc byte[32] : new byte[(l1.Values.Count | 7) >> 3];
				bool matched = true;
				for (int l1Idx = 0; l1Idx < l1.Values.Count && matched; l1Idx++)
				{
					matched = false;

					int l2StartIdx = 0;
					// Whole bytes that are full (0xff) are skipped first, then single set bits, to
					// find the first unused right-hand index.
					while (indexUsage[(l2StartIdx & 0xf8) >> 3] == 0xff)
					{
						l2StartIdx += 8;
					}
					while ((indexUsage[(l2StartIdx & 0xf8) >> 3] & (1 << (l2StartIdx & 7))) != 0)
					{
						l2StartIdx++;
					}
					for (int l2Idx = l2StartIdx; l2Idx < l2.Values.Count; l2Idx++)
					{
						// The first unused entry with the same field name is claimed before its
						// value is compared. A value mismatch then leaves matched false, which
						// ends the outer loop.
						if ((indexUsage[(l2Idx & 0xf8) >> 3] & (1 << (l2Idx & 7))) == 0 && object.Equals(l2.Values[l2Idx].FieldName, l1.Values[l1Idx].FieldName))
						{
							indexUsage[(l2Idx & 0xf8) >> 3] |= (byte)(1 << (l2Idx & 7));
							if (!Equals(l2.Values[l2Idx].Value, l1.Values[l1Idx].Value))
							{
								break;
							}
							matched = true;
							break;
						}
					}
				}
				// matched is true only if every left-hand field found an unused right-hand entry
				// with an equal value; counts were already required to be equal.
				if (matched)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Enum, numeric and real parts must all match exactly before strings are considered.
		/// </summary>
		private bool _Equals(SimpleInitialvalue l1, SimpleInitialvalue l2)
		{
			if (l1 == null || l2 == null)
			{
				return false;
			}
			if (!object.Equals(l1.EnumValue, l2.EnumValue))
			{
				return false;
			}
			if (!object.Equals(l1.NumericValue, l2.NumericValue))
			{
				return false;
			}
			if (!object.Equals(l1.RealValue, l2.RealValue))
			{
				return false;
			}
			// If either string is missing, the two are equal only when both are missing.
			if (l1.StringValue == null || l2.StringValue == null)
			{
				return l1.StringValue == l2.StringValue;
			}

			// A non-null string value requires the value's Type to be a StringType, or the cast
			// throws. Both declared lengths must match.
			int strLength = ((StringType)l1.Type).Length;
			if (strLength != ((StringType)l2.Type).Length)
			{
				return false;
			}

			// Each string is cut to the declared length, so text past it is ignored; with length
			// 5, "abcdefg" and "abcde" both become "abcde".
			ReadOnlySpan<char> l1Str = l1.StringValue.AsSpan(0, Math.Min(strLength, l1.StringValue.Length));
			ReadOnlySpan<char> l2Str = l2.StringValue.AsSpan(0, Math.Min(strLength, l2.StringValue.Length));
			if (l1Str.Length == l2Str.Length)
			{
				return l1Str.SequenceEqual(l2Str);
			}
			ReadOnlySpan<char> restStr;
			// The shorter string must be a prefix of the longer one, and the longer one's extra
			// characters must all be whitespace. With length 5, "ab" against "ab  " leaves "  ",
			// so the two are equal.
			if (l1Str.Length > l2Str.Length)
			{
				if (!l2Str.SequenceEqual(l1Str.Slice(0, l2Str.Length)))
				{
					return false;
				}
				restStr = l1Str.Slice(l2Str.Length);
			}
			else
			{
				if (!l1Str.SequenceEqual(l2Str.Slice(0, l1Str.Length)))
				{
					return false;
				}
				restStr = l2Str.Slice(l1Str.Length);
			}
			for (int i = 0; i < restStr.Length; i++)
			{
				if (!char.IsWhiteSpace(restStr[i]))
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Used when no kind-specific comparison applies; only the identifier and library name are
		/// checked.
		/// </summary>
		private bool _Equals(LibraryElement l1, LibraryElement l2)
		{
			return
				object.Equals(l1.FullNameIdentifier, l2.FullNameIdentifier)
				&& l1.Library.Name == l2.Library.Name;
		}

		/// <summary>
		/// Both arguments pass through every typed comparison, so their runtime kinds decide which
		/// _Equals runs.
		/// </summary>
		bool IEqualityComparer.Equals(object x, object y)
		{
			// Reference equality covers the same object and two nulls. A single null falls through
			// to object.Equals, which returns false.
			if (x == y)
			{
				return true;
			}

			// Tuples and arrays are checked first, so their items are compared through this
			// comparer.
			if (x is IStructuralEquatable)
			{
				return ((IStructuralEquatable)x).Equals(y, this);
			}
			if (x is ArrayType.Dimension && y is ArrayType.Dimension)
			{
				return _Equals((ArrayType.Dimension)x, (ArrayType.Dimension)y);
			}
			if (x is FunctionPrototype && y is FunctionPrototype)
			{
				return _Equals((FunctionPrototype)x, (FunctionPrototype)y);
			}
			if (x is InitialValue && y is InitialValue)
			{
				switch (x)
				{
					case SimpleInitialvalue l1simple:
						if (y is SimpleInitialvalue l2simple)
						{
							return _Equals(l1simple, l2simple);
						}
						break;
					case StructInitialvalue l1struct:
						if (y is StructInitialvalue l2struct)
						{
							return _Equals(l1struct, l2struct);
						}
						break;
					case ArrayInitialvalue l1array:
						if (y is ArrayInitialvalue l2array)
						{
							return _Equals(l1array, l2array);
						}
						break;
				}
			}
			// The switch matches on the left argument's kind and requires the right one to be of
			// the same kind.
			if (x is LibraryElement && y is LibraryElement)
			{
				switch(x)
				{
					case ElementaryType l1elementary:
						if (y is ElementaryType l2elementary)
						{
							return _Equals(l1elementary, l2elementary);
						}
						break;
					case DerivedType l1derived:
						if (y is DerivedType l2derived)
						{
							return _Equals(l1derived, l2derived);
						}
						break;
					case StructureField l1structfield when y is StructureField l2structfield:
						return _Equals(l1structfield, l2structfield);
					case Variable l1var:
						if (y is Variable l2var)
						{
							return _Equals(l1var, l2var);
						}
						break;
					case EnumeratedType l1enumerated:
						if (y is EnumeratedType l2enumerated)
						{
							return _Equals(l1enumerated, l2enumerated);
						}
						break;
					case SubrangeType l1subrange:
						if (y is SubrangeType l2subrange)
						{
							return _Equals(l1subrange, l2subrange);
						}
						break;
					case StringType l1string:
						if (y is StringType l2string)
						{
							return _Equals(l1string, l2string);
						}
						break;
					case StructureType l1struct:
						if (y is StructureType l2struct)
						{
							return _Equals(l1struct, l2struct);
						}
						break;
					case ArrayType l1array:
						if (y is ArrayType l2array)
						{
							return _Equals(l1array, l2array);
						}
						break;
					case ReferenceType l1reference:
						if (y is ReferenceType l2reference)
						{
							return _Equals(l1reference, l2reference);
						}
						break;
					case PointerType l1pointer:
						if (y is PointerType l2pointer)
						{
							return _Equals(l1pointer, l2pointer);
						}
						break;
					case FunctionBlockType l1fb:
						if (y is FunctionBlockType l2fb)
						{
							return _Equals(l1fb, l2fb);
						}
						break;
					case InterfaceType l1if:
						if (y is InterfaceType l2if)
						{
							return _Equals(l1if, l2if);
						}
						break;
					case Method l1method:
						if (y is Method l2method)
						{
							return _Equals(l1method, l2method);
						}
						break;
					case Function l1function:
						if (y is Function l2function)
						{
							return _Equals(l1function, l2function);
						}
						break;
					case Program l1prg:
						if (y is Program l2prg)
						{
							return _Equals(l1prg, l2prg);
						}
						break;
				}
				// When the two elements are of different kinds, or the kind has no case above,
				// only the identifier and library name are compared.
				return _Equals((LibraryElement)x, (LibraryElement)y);
			}
			// Anything else, such as strings, numbers, booleans or initial values of different
			// kinds, uses default equality.
			return object.Equals(x, y);
		}

		/// <summary>
		/// Hashing only by FullNameIdentifier keeps the hash consistent with Equals, because every
		/// element comparison requires equal identifiers.
		/// </summary>
		int IEqualityComparer.GetHashCode(object obj)
		{
			// LibraryElement is the only identifiable type at the moment
			if (obj is LibraryElement)
			{
				return ((LibraryElement)obj).FullNameIdentifier.GetHashCode();
			}
			return obj.GetHashCode();
		}

		/// <summary>
		/// The typed members forward to the non-generic implementation, so dictionaries and LINQ
		/// get the same structural rules.
		/// </summary>
		public bool Equals(LibraryElement x, LibraryElement y)
		{
			return ((IEqualityComparer)this).Equals(x, y);
		}

		public int GetHashCode(LibraryElement l1)
		{
			return ((IEqualityComparer)this).GetHashCode(l1);
		}


		/// <summary>
		/// Initial values have no identifier, so they hash with their own GetHashCode.
		/// </summary>
		public bool Equals(InitialValue x, InitialValue y)
		{
			return ((IEqualityComparer)this).Equals(x, y);
		}

		public int GetHashCode(InitialValue l1)
		{
			return ((IEqualityComparer)this).GetHashCode(l1);
		}
	}
}
