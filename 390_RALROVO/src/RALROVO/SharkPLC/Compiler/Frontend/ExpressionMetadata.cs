/*
 * Carries the semantic facts attached to an expression node: its type before and after
 * dereferencing, the library element it names, a constant value, the callable scope and a set of
 * flags. The boolean and LValue properties are views onto the single Flags field, and each setter
 * changes only its own bits. Assigning types or the expression object also updates the inherited
 * LexicalScope, with the dereferenced type taking precedence over the object.
 */
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Frontend
{

	public class ExpressionMetadata : ScopeMetadata
	{
		RALROVO.SharkPLC.Compiler.STLib.Type m_ExpressionType;
		RALROVO.SharkPLC.Compiler.STLib.Type m_DereferencedExpressionType;

		LibraryElement m_ExpressionObject;

		public Type DereferencedExpressionType
		{
			get { return m_DereferencedExpressionType; }
			private set { m_DereferencedExpressionType = value; LexicalScope = value; }
		}

		public Type OriginalExpressionType { get; private set; }

		public Type ExpressionType
		{
			get { return m_ExpressionType; }
			// The first assignment also fixes OriginalExpressionType and sets
			// DereferencedExpressionType; later assignments change only ExpressionType. Every
			// stored type passes through GetTypeBaseType.
			internal set
			{
				if (m_ExpressionType == null)
					OriginalExpressionType = DereferencedExpressionType = BackendHelpers.GetTypeBaseType(value);
				m_ExpressionType = BackendHelpers.GetTypeBaseType(value);
			}
		}


		public ExpressionFlags Flags
		{
			get;
			internal set;
		}

		public LValue L_Value
		{
			// L_Value lives in the L_ValueMask bits; the setter replaces just those bits and keeps
			// every other flag.
			get { return (LValue)(Flags & ExpressionFlags.L_ValueMask); }
			internal set
			{
				Flags = (ExpressionFlags)value | (Flags & ~ExpressionFlags.L_ValueMask);
			}
		}

		public bool R_Value
		{
			get { return (Flags & ExpressionFlags.R_Value) > 0; }
			internal set
			{
				Flags = value == true ? Flags | ExpressionFlags.R_Value :
				Flags & (~ExpressionFlags.R_Value);
			}
		}

		
		/// <summary>
		/// This is a lvalue with a type of reference or pointer.
		/// </summary>
		public bool IsWritable
		{
			// True only when all L_ValueMask bits are set, not merely some of them.
			get { return (Flags & ExpressionFlags.L_ValueMask) == ExpressionFlags.L_ValueMask; }
		}

		public bool This
		{
			get { return (Flags & ExpressionFlags.This) > 0; }
			internal set
			{
				Flags = value == true ? Flags | ExpressionFlags.This :
				Flags & (~ExpressionFlags.This);
			}
		}

		public bool SupressDynamicInvocation
		{
			get { return (Flags & ExpressionFlags.SupressDynamicInvocation) > 0; }
			internal set
			{
				Flags = value == true ? Flags | ExpressionFlags.SupressDynamicInvocation :
				Flags & (~ExpressionFlags.SupressDynamicInvocation);
			}
		}

		public bool StronglyTypedConstant
		{
			get { return (Flags & ExpressionFlags.StronglyTypedConstant) > 0; }
			internal set
			{
				Flags = value == true ? Flags | ExpressionFlags.StronglyTypedConstant :
				Flags & (~ExpressionFlags.StronglyTypedConstant);
			}
		}


		public bool Dereference
		{
			get { return (Flags & ExpressionFlags.Dereference) > 0; }
			internal set
			{
				// When dereferencing is turned on, the reference or pointer target replaces both
				// ExpressionType and DereferencedExpressionType. For any other type the setter
				// returns here, leaving the flags and L_Value untouched.
				if (value == true)
				{
					switch (DereferencedExpressionType)
					{
						case ReferenceType refType:
							ExpressionType = DereferencedExpressionType = BackendHelpers.GetTypeBaseType(refType.TargetType);
							break;
						case PointerType ptrType:
							ExpressionType = DereferencedExpressionType = BackendHelpers.GetTypeBaseType(ptrType.TargetType);
							break;
						default:
							return; // Dereference failed.
					}
				}

				// The Dereference flag changes only when the expression already had an L_Value
				// before this setter ran.
				if (L_Value != 0)
					Flags = (value == true ? Flags | ExpressionFlags.Dereference : Flags & (~ExpressionFlags.Dereference));

				// This line runs for both true and false, so L_Value ends up Writable either way.
				L_Value = LValue.Writable;
			}
		}

		public LibraryElement ExpressionObject
		{
			get { return m_ExpressionObject; }
			internal set
			{
				// LexicalScope falls back to the object only when no type has set it already.
				m_ExpressionObject = value; if (LexicalScope == null)
					LexicalScope = value;
			}
		}

		public ConstantNode ConstantValue { get; internal set; }

		public ICallable CallScope
		{
			get;
			internal set;
		}

		/// <summary>
		/// Null input is ignored. ExpressionType is assigned before DereferencedExpressionType, so
		/// on a fresh target OriginalExpressionType becomes met's current ExpressionType, not met's
		/// original. The explicit copy that follows then overrides the dereferenced type and
		/// LexicalScope.
		/// </summary>
		public void CopyFrom(ExpressionMetadata met)
		{
			if (met != null)
			{
				this.Flags = met.Flags;
				ConstantValue = met.ConstantValue;
				ExpressionObject = met.ExpressionObject;
				ExpressionType = met.ExpressionType;
				DereferencedExpressionType = met.DereferencedExpressionType;
			}
		}
	}
}
