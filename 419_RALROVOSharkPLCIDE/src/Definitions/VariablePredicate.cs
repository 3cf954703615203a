/*
 * Defines keyed predicates over variable models and library elements, each with a plain check and
 * a check that also takes an invalidation callback and returns the result with an optional
 * subscription. VariableGenericPredicate delegates to supplied functions, and
 * VariableTypePredicate tests the variable's STLib type.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.Compiler.STLib;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public abstract class VariablePredicate
	{
		string m_Key;

		public VariablePredicate(string key)
		{
			m_Key = key;
		}

		public abstract bool Check(VariableModel variableModel);

		/// <summary>
		/// Returns the result plus a disposable subscription, which may be null when no
		/// invalidation tracking applies.
		/// </summary>
		public abstract Tuple<bool, IDisposable> Check(VariableModel variableModel, Action onInvalidated);

		public abstract bool Check(LibraryElement libraryElement);

		public abstract Tuple<bool, IDisposable> Check(LibraryElement libraryElement, Action onInvalidated);

		public string Key { get { return m_Key; } }
	}

	/// <summary>
	/// Simple predicate based on delegates
	/// </summary>
	public class VariableGenericPredicate : VariablePredicate
	{
		protected Func<VariableModel, bool> m_VmPredicate;
		protected Func<LibraryElement, bool> m_LibElPredicate;

		/// <summary>
		/// Optional invalidation-aware delegates; when absent, the matching plain delegate is used
		/// and no subscription is returned.
		/// </summary>
		protected Func<VariableModel, Action, Tuple<bool, IDisposable>> m_VmIPredicate;
		protected Func<LibraryElement, Action, Tuple<bool, IDisposable>> m_LibElIPredicate;

		/// <summary>
		/// Lets derived classes assign the delegate fields themselves.
		/// </summary>
		protected VariableGenericPredicate(string key) : base(key) { }

		public VariableGenericPredicate(string key, Func<VariableModel, bool> vmPredicate, Func<LibraryElement, bool> libElPredicate, Func<VariableModel, Action, Tuple<bool, IDisposable>> vmIPredicate = null, Func<LibraryElement, Action, Tuple<bool, IDisposable>> libElIPredicate = null) : base(key)
		{
			m_VmPredicate = vmPredicate;
			m_LibElPredicate = libElPredicate;
			m_VmIPredicate = vmIPredicate;
			m_LibElIPredicate = libElIPredicate;
		}

		public override bool Check(VariableModel variableModel)
		{
			// A missing delegate or a null target counts as false rather than throwing.
			return ((m_VmPredicate == null) || (variableModel == null)) ? false : m_VmPredicate(variableModel);
		}

		public override bool Check(LibraryElement libraryElement)
		{
			return ((m_LibElPredicate == null) || (libraryElement == null)) ? false : m_LibElPredicate(libraryElement);
		}

		public override Tuple<bool, IDisposable> Check(VariableModel variableModel, Action onInvalidated)
		{
			// The invalidation-aware delegate takes priority; otherwise the result falls back to
			// the plain check paired with a null subscription.
			if((m_VmIPredicate != null) && (variableModel != null))
			{
				return m_VmIPredicate(variableModel, onInvalidated);
			}

			return ((m_VmPredicate == null) || (variableModel == null)) ?
				Tuple.Create<bool, IDisposable>(false, null) :
				Tuple.Create<bool, IDisposable>(m_VmPredicate(variableModel), null);
		}

		public override Tuple<bool, IDisposable> Check(LibraryElement libraryElement, Action onInvalidated)
		{
			if((m_LibElIPredicate != null) && (libraryElement != null))
			{
				return m_LibElIPredicate(libraryElement, onInvalidated);
			}

			return ((m_LibElPredicate == null) || (libraryElement == null)) ?
				Tuple.Create<bool, IDisposable>(false, null) :
				Tuple.Create<bool, IDisposable>(m_LibElPredicate(libraryElement), null);
		}
	}

	public class VariableTypePredicate : VariablePredicate
	{
		Func<Type, bool> m_Predicate;

		public VariableTypePredicate(string key, Func<Type, bool> predicate) : base(key)
		{
			m_Predicate = predicate;
		}

		public override bool Check(VariableModel variableModel)
		{
			// The model's type is cast to the STLib Type, so a type of another kind reaches the
			// predicate as null.
			return (variableModel == null) ? false : m_Predicate(variableModel.Type as Type);
		}

		public override bool Check(LibraryElement element)
		{
			// Only Variable elements are tested; every other library element is false.
			return (element is Variable variable) ? m_Predicate(variable.Type) : false;
		}

		/// <summary>
		/// Type checks never register for invalidation, so the subscription is always null.
		/// </summary>
		public override Tuple<bool, IDisposable> Check(VariableModel variableModel, Action onInvalidated)
		{
			return Tuple.Create<bool, IDisposable>(Check(variableModel), null);
		}

		public override Tuple<bool, IDisposable> Check(LibraryElement libraryElement, Action onInvalidated)
		{
			return Tuple.Create<bool, IDisposable>(Check(libraryElement), null);
		}

		/// <summary>
		/// Applies the predicate to a type directly, without a variable.
		/// </summary>
		public bool CheckType(Type type)
		{
			return m_Predicate(type);
		}
	}
}
