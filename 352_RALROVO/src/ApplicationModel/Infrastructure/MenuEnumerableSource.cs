using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// A sequence of objects the menu predicates test (the current contexts, the selection); its
    /// Value is read anew on each evaluation, and the menu manager resets the cached transforms
    /// (Update) before it evaluates the predicates.
    /// </summary>
    public abstract class MenuEnumerableSource : IEnumerable<object>
    {
        private static readonly List<WeakReference> m_Sources = new List<WeakReference>();

        internal MenuEnumerableSource()
        {
            lock (m_Sources)
            {
                m_Sources.RemoveAll( x => !x.IsAlive );
                m_Sources.Add( new WeakReference( this ) );
            }
        }

        /// <summary>A source reading the given function's sequence.</summary>
        public static MenuEnumerableSource Create( Func<IEnumerable<object>> source )
        {
            return new _FunctionSource( source );
        }

        public IEnumerable<object> Value
        {
            get { return GetValue() ?? Enumerable.Empty<object>(); }
        }

        // The sequence operations the predicates evaluate; instance methods, so they are taken
        // before the predicate-building extensions of the same names; internal, so the modules'
        // menu definitions (PredicateSources.Contexts.Any(x => ...)) get the extensions' predicates.
        internal bool All( Func<object, bool> predicate ) { return Value.All( predicate ); }

        internal bool Any( Func<object, bool> predicate ) { return Value.Any( predicate ); }

        internal IEnumerable<object> Where( Func<object, bool> predicate ) { return Value.Where( predicate ); }

        public object FirstOrDefault() { return Value.FirstOrDefault(); }

        public int Count() { return Value.Count(); }

        internal abstract IEnumerable<object> GetValue();

        internal abstract void Update();

        /// <summary>Resets every live source, so the next evaluation reads the current state.</summary>
        internal static void UpdateAll()
        {
            MenuEnumerableSource[] sources;
            lock (m_Sources)
            {
                sources = m_Sources.Select( x => x.Target ).OfType<MenuEnumerableSource>().ToArray();
            }
            foreach (var source in sources)
                source.Update();
        }

        public IEnumerator<object> GetEnumerator()
        {
            return Value.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class _FunctionSource : MenuEnumerableSource
        {
            private readonly Func<IEnumerable<object>> m_Source;

            public _FunctionSource( Func<IEnumerable<object>> source )
            {
                m_Source = source;
            }

            internal override IEnumerable<object> GetValue()
            {
                return m_Source();
            }

            internal override void Update()
            {
            }
        }
    }
}
