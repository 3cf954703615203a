/*
 * Wraps a condition on application state rather than on any variable or library element, so every
 * Check overload ignores its argument and evaluates the same delegates. The plain delegate gives a
 * one-off answer. The optional second delegate also receives a callback and returns the current
 * answer together with an IDisposable.
 */
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class StatePredicate : VariablePredicate
    {
        private Func<bool> m_Predicate;
        private Func<Action, Tuple<bool, IDisposable>> m_IPredicate;

        public StatePredicate(string key, Func<bool> predicate, Func<Action, Tuple<bool, IDisposable>> iPredicate) : base(key)
        {
            m_Predicate = predicate;
            m_IPredicate = iPredicate;
        }

        public bool Check()
        {
            return m_Predicate.Invoke();
        }
        /// <summary>
        /// Without the callback-aware delegate, the answer comes from the plain delegate paired
        /// with a null handle, so onInvalidated is never used and callers must accept a null
        /// IDisposable.
        /// </summary>
        public Tuple<bool, IDisposable> Check(Action onInvalidated)
        {
            if (m_IPredicate != null)
                return m_IPredicate.Invoke(onInvalidated);

            return Tuple.Create(m_Predicate.Invoke(), (IDisposable)null);
        }

        public override bool Check(VariableModel variableModel)         
        {
            return Check();        
        }
        public override Tuple<bool, IDisposable> Check(VariableModel variableModel, Action onInvalidated)
        {
            return Check(onInvalidated);
        }   

        public override bool Check(LibraryElement libraryElement)
        {
            return Check();
        }
        public override Tuple<bool, IDisposable> Check(LibraryElement libraryElement, Action onInvalidated)
        {
            return Check(onInvalidated);
        }
    }
}
