/*
 * Builds small composable predicates that decide menu visibility. MenuPredicate wraps a test on a
 * single object, and MenuEnumerablePredicate wraps a parameterless test. The extension methods
 * combine these with And, Or, Not and Bracket into chains of closures, and they turn a
 * MenuEnumerableSource into such tests through All, Any, Class, Empty and similar methods.
 * Implements, Extends, IsMenuClass and IsClass supply ready-made object tests by type or by menu
 * class. Every combination is built from the private _Predicate and _EnumerablePredicate nodes,
 * and later And calls rewrite Or nodes so that And binds tighter than Or.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// These test the runtime type of x, so x must not be null, because GetType is called on it.
    /// With one type parameter, All and Any are the same test.
    /// </summary>
    internal static class _Implements<T>
    {
        public static readonly Func<object, bool> All = x => typeof( T ).IsAssignableFrom( x.GetType() );
        public static readonly Func<object, bool> Any = x => typeof( T ).IsAssignableFrom( x.GetType() );
    }

    internal static class _Implements<T1, T2>
    {
        /// <summary>
        /// All requires x to be assignable to both types, while Any accepts either; a class that
        /// implements only T1 passes Any but fails All.
        /// </summary>
        public static readonly Func<object, bool> All = x => typeof( T1 ).IsAssignableFrom( x.GetType() ) && typeof( T2 ).IsAssignableFrom( x.GetType() );
        public static readonly Func<object, bool> Any = x => typeof( T1 ).IsAssignableFrom( x.GetType() ) || typeof( T2 ).IsAssignableFrom( x.GetType() );
    }

    internal static class _Implements<T1, T2, T3>
    {
        public static readonly Func<object, bool> All = x => typeof( T1 ).IsAssignableFrom( x.GetType() ) && typeof( T2 ).IsAssignableFrom( x.GetType() ) && typeof( T3 ).IsAssignableFrom( x.GetType() );
        public static readonly Func<object, bool> Any = x => typeof( T1 ).IsAssignableFrom( x.GetType() ) || typeof( T2 ).IsAssignableFrom( x.GetType() ) || typeof( T3 ).IsAssignableFrom( x.GetType() );
    }




    /// <summary>
    /// Public wrappers that turn the type tests into MenuPredicate values, once per closed generic
    /// type.
    /// </summary>
    public static class Implements<T>
    {
        public static readonly MenuPredicate All = _Implements<T>.All.AsPredicate();
        public static readonly MenuPredicate Any = _Implements<T>.Any.AsPredicate();
    }

    public static class Implements<T1, T2>
    {
        public static readonly MenuPredicate All = _Implements<T1, T2>.All.AsPredicate();
        public static readonly MenuPredicate Any = _Implements<T1, T2>.Any.AsPredicate();
    }

    public static class Implements<T1, T2, T3>
    {
        public static readonly MenuPredicate All = _Implements<T1, T2, T3>.All.AsPredicate();
        public static readonly MenuPredicate Any = _Implements<T1, T2, T3>.Any.AsPredicate();
    }




    public static class IsMenuClass // mnemonic for IsClassOfMenu
    {
        public static MenuPredicate OfName( string name )
        {
            // Matches only MenuClassContext objects whose Context equals name under ==; any other
            // object gives false.
            return new Func<object, bool>( x => x is MenuClassContext && ((MenuClassContext)x).Context == name ).AsPredicate();
        }
    }

    public static class IsClass
    {
        public static MenuPredicate OfName( MenuClassContext menuclass )
        {
            // menuclass.Context is read at each evaluation, not when the predicate is built.
            return new Func<object, bool>( x => x is MenuClassContext && ((MenuClassContext)x).Context == menuclass.Context ).AsPredicate();
        }
    }


    public static class Extends<T>
    {
        /// <summary>
        /// True when x is a T or a subclass of T; All and Any are the same test.
        /// </summary>
        public static readonly MenuPredicate All = new Func<object, bool>( x => x is T || x.GetType().IsSubclassOf( typeof( T ) ) ).AsPredicate();
        public static readonly MenuPredicate Any = new Func<object, bool>( x => x is T || x.GetType().IsSubclassOf( typeof( T ) ) ).AsPredicate();
    }

    public static class MenuPredicateExtensions
    {
        #region Operations for atomic predicates

        public static MenuPredicate And( this Func<object, bool> loper, Func<object, bool> roper )
        {
            // Each delegate is wrapped in a fresh atom before combining, so no existing node is
            // rewritten.
            return CombineAnd( EnsureAtom( loper ), EnsureAtom( roper ) );
        }

        public static MenuPredicate Or( this Func<object, bool> loper, Func<object, bool> roper )
        {
            return CombineOr( EnsureAtom( loper ), EnsureAtom( roper ) );
        }

        public static MenuPredicate And( this MenuPredicate loper, Func<object, bool> roper )
        {
            // A MenuPredicate operand is used as the node it already is, so And on an Or node
            // updates that node and returns it.
            return CombineAnd( EnsureAtom( loper ), EnsureAtom( roper ) );
        }

        public static MenuPredicate Or( this MenuPredicate loper, Func<object, bool> roper )
        {
            return CombineOr( EnsureAtom( loper ), EnsureAtom( roper ) );
        }

        public static MenuPredicate And( this MenuPredicate loper, MenuPredicate roper )
        {
            return CombineAnd( EnsureAtom( loper ), EnsureAtom( roper ) );
        }

        public static MenuPredicate Or( this MenuPredicate loper, MenuPredicate roper )
        {
            return CombineOr( EnsureAtom( loper ), EnsureAtom( roper ) );
        }

        #endregion


        #region Operations for atomic enumerable predicates


        public static MenuEnumerablePredicate And( this MenuEnumerablePredicate loper, MenuEnumerablePredicate roper )
        {
            return CombineAnd( EnsureAtom( loper ), EnsureAtom( roper ) );
        }

        public static MenuEnumerablePredicate Or( this MenuEnumerablePredicate loper, MenuEnumerablePredicate roper )
        {
            return CombineOr( EnsureAtom( loper ), EnsureAtom( roper ) );
        }

        public static MenuEnumerablePredicate And( this MenuEnumerablePredicate loper, Func<bool> roper )
        {
            return CombineAnd( EnsureAtom( loper ), EnsureAtom( roper ) );
        }

        public static MenuEnumerablePredicate Or( this MenuEnumerablePredicate loper, Func<bool> roper )
        {
            return CombineOr( EnsureAtom( loper ), EnsureAtom( roper ) );
        }

        public static MenuEnumerablePredicate Not( this MenuEnumerablePredicate oper )
        {
            // Wraps the operand in a new non-Or node that calls Evaluate each time and negates the
            // result.
            return new _EnumerablePredicate() { m_Predicate = () => !oper.Evaluate() };
        }

        /// <summary>
        /// Because the wrapper is not an Or node, a later And treats it as a whole. For example,
        /// a.Or(b).Bracket().And(c) evaluates (a || b) &amp;&amp; c, whereas a.Or(b).And(c)
        /// evaluates a || (b &amp;&amp; c).
        /// </summary>
        public static MenuEnumerablePredicate Bracket( this MenuEnumerablePredicate oper )
        {
            return new _EnumerablePredicate() { m_Predicate = () => oper.Evaluate() };
        }

        /// <summary>
        /// Folds left to right with the same grouping as chained calls. A single operand is
        /// returned unchanged, and at least one operand is expected.
        /// </summary>
        public static MenuEnumerablePredicate And( params MenuEnumerablePredicate[] opers )
        {
            if (opers.Length == 1)
                return opers[0];

            var p = CombineAnd( EnsureAtom( opers[0] ), EnsureAtom( opers[1] ) );
            for (int i = 2; i < opers.Length; i++)
                p = CombineAnd( p, EnsureAtom( opers[i] ) );

            return p;
        }

        /// <summary>
        /// Folds with CombineOr, giving o0 || o1 || ..., evaluated in order with short-circuiting.
        /// </summary>
        public static MenuEnumerablePredicate Or( params MenuEnumerablePredicate[] opers )
        {
            if (opers.Length == 1)
                return opers[0];

            var p = CombineOr( EnsureAtom( opers[0] ), EnsureAtom( opers[1] ) );
            for (int i = 2; i < opers.Length; i++)
                p = CombineOr( p, EnsureAtom( opers[i] ) );

            return p;
        }

        #endregion


        #region Operations on enumeration of objects

        /// <summary>
        /// The returned test runs over the source each time Evaluate is called. As in LINQ, All is
        /// true for an empty source and Any is false.
        /// </summary>
        public static MenuEnumerablePredicate All( this MenuEnumerableSource loper, MenuPredicate func )
        {
            return new _EnumerablePredicate() { m_Predicate = () => loper.All( EnsureAtom( func ).m_Predicate ) };
        }

        public static MenuEnumerablePredicate Any( this MenuEnumerableSource loper, MenuPredicate func )
        {
            return new _EnumerablePredicate() { m_Predicate = () => loper.Any( EnsureAtom( func ).m_Predicate ) };
        }

        public static MenuEnumerablePredicate Any( this MenuEnumerableSource loper, Func<object, bool> roper )
        {
            return new _EnumerablePredicate() { m_Predicate = () => loper.Any( EnsureAtom( roper ).m_Predicate ) };
        }

        public static MenuEnumerablePredicate All( this MenuEnumerableSource loper, Func<object, bool> roper )
        {
            return new _EnumerablePredicate() { m_Predicate = () => loper.All( EnsureAtom( roper ).m_Predicate ) };
        }

        public static MenuEnumerablePredicate Class( this MenuEnumerableSource loper, MenuClassContext context )
        {
            // True when any element Equals the given context object.
            return new _EnumerablePredicate() { m_Predicate = () => loper.Any( x => x.Equals( (object)context ) ) };
        }

        public static MenuEnumerableSource Where( this MenuEnumerableSource loper, MenuPredicate wherePred )
        {
            // Returns a derived source whose elements are filtered lazily; _EnumerableSource keeps
            // the query until the parent's Value changes.
            return new _EnumerableSource( loper, () => loper.Where( EnsureAtom( wherePred ).m_Predicate ) );
        }

        public static MenuEnumerableSource Where( this MenuEnumerableSource loper, Func<object, bool> wherePred )
        {
            return new _EnumerableSource( loper, () => loper.Where( EnsureAtom( wherePred ).m_Predicate ) );
        }

        public static MenuEnumerablePredicate Empty( this MenuEnumerableSource loper )
        {
            // Empty and NotEmpty look only at the first element, so a source whose first element
            // is null counts as empty; IsSingle counts every element.
            return new _EnumerablePredicate() { m_Predicate = () => loper.FirstOrDefault() == null };
        }

        public static MenuEnumerablePredicate IsSingle( this MenuEnumerableSource loper )
        {
            return new _EnumerablePredicate() { m_Predicate = () => loper.Count() == 1 };
        }

        public static MenuEnumerablePredicate NotEmpty( this MenuEnumerableSource loper )
        {
            return new _EnumerablePredicate() { m_Predicate = () => loper.FirstOrDefault() != null };
        }

        #endregion

        #region Internal operators, assignment operator, conversion operators

        public static MenuPredicate AsPredicate( this Func<object, bool> oper )
        {
            // Every bare delegate becomes a new atom of its own.
            return EnsureAtom( oper );
        }

        #region Internal operations on atomic predicates

        /// <summary>
        /// And binds tighter than Or: when the left side is an Or node, the right operand is pushed
        /// into that node's right branch, recursively. For (a | b) &amp; c, the Or node's m_ROper
        /// becomes b &amp; c and the same node is returned, giving a || (b &amp;&amp; c). Otherwise
        /// a new And node evaluates the left side and then the right.
        /// </summary>
        private static _Predicate CombineAnd( _Predicate lp, _Predicate rp )
        {
            if (lp.m_IsOr)
            {
                lp.m_ROper = CombineAnd( lp.m_ROper, rp );
                return lp;
            }
            else
            {
                var node = new _Predicate() { m_ROper = rp };
                node.m_Predicate = x => lp.m_Predicate( x ) && node.m_ROper.m_Predicate( x );
                return node;
            }
        }

        private static _Predicate CombineOr( _Predicate lp, _Predicate rp )
        {
            var node = new _Predicate() { m_IsOr = true, m_ROper = rp };
            // node.m_ROper is read at evaluation time, which lets CombineAnd replace the right
            // branch of this Or node afterwards.
            node.m_Predicate = x => lp.m_Predicate( x ) || node.m_ROper.m_Predicate( x );
            return node;
        }

        #endregion

        #region Internal operations on atomic enumerable predicates

        /// <summary>
        /// Same grouping rule as the object form, applied to parameterless predicates.
        /// </summary>
        private static _EnumerablePredicate CombineAnd( _EnumerablePredicate lp, _EnumerablePredicate rp )
        {
            if (lp.m_IsOr)
            {
                lp.m_ROper = CombineAnd( lp.m_ROper, rp );
                return lp;
            }
            else
            {
                var node = new _EnumerablePredicate() { m_ROper = rp };
                node.m_Predicate = () => lp.m_Predicate() && node.m_ROper.m_Predicate();
                return node;
            }
        }

        private static _EnumerablePredicate CombineOr( _EnumerablePredicate lp, _EnumerablePredicate rp )
        {
            var node = new _EnumerablePredicate() { m_IsOr = true, m_ROper = rp };
            node.m_Predicate = () => lp.m_Predicate() || node.m_ROper.m_Predicate();
            return node;
        }

        #endregion

        #region Internal conversion operators

        private static _Predicate EnsureAtom( MenuPredicate atom )
        {
            // Only the private node types carry a test; any other MenuPredicate is taken as one
            // that always returns true.
            return (atom is _Predicate) ? (_Predicate)atom : new _Predicate() { m_Predicate = x => true };
        }

        private static _Predicate EnsureAtom( Func<object, bool> atom )
        {
            return new _Predicate() { m_Predicate = atom };
        }

        private static _EnumerablePredicate EnsureAtom( MenuEnumerablePredicate atom )
        {
            return (atom is _EnumerablePredicate) ? (_EnumerablePredicate)atom : new _EnumerablePredicate() { m_Predicate = () => true };
        }

        private static _EnumerablePredicate EnsureAtom( Func<bool> atom )
        {
            return new _EnumerablePredicate() { m_Predicate = atom };
        }
        #endregion

        #endregion

        #region Utils for simple state relations (for straightforward queries such as current object selection or command execution status)

        /// <summary>
        /// Shared instances; as non-Or nodes they are never changed by CombineAnd, which rewrites
        /// only Or nodes.
        /// </summary>
        public static readonly MenuEnumerablePredicate True = new _EnumerablePredicate() { m_Predicate = () => true };
        public static readonly MenuEnumerablePredicate False = new _EnumerablePredicate() { m_Predicate = () => false };

        #endregion

        #region Implementation details of operators

        /// <summary>
        /// Node of a predicate chain: m_IsOr marks Or nodes, m_ROper is the right operand that
        /// CombineAnd may replace, and m_Predicate is the test itself.
        /// </summary>
        private class _Predicate : MenuPredicate
        {
            // Note: Use of variadic operators does not improve performance, but leads to an unbounded stack growth due to reference passing.
            public bool m_IsOr;
            public _Predicate m_ROper;

            public Func<object, bool> m_Predicate;
        }

        private class _EnumerablePredicate : MenuEnumerablePredicate
        {
            // Note: Use of variadic operators does not improve performance, but leads to an unbounded stack growth due to reference passing.
            public bool m_IsOr;
            public _EnumerablePredicate m_ROper;

            public Func<bool> m_Predicate;

            /// <summary>
            /// Runs the whole chain combined under this node.
            /// </summary>
            public override bool Evaluate() { return m_Predicate(); }
        }

        //////////////////////////////////////////////////////////////////////////

        private class _EnumerableSource : MenuEnumerableSource
        {
            /// <summary>
            /// Parent source; its Value decides when the transform runs again.
            /// </summary>
            public MenuEnumerableSource m_Source;

            public IEnumerable<object> m_PreviousSourceValue;
            public IEnumerable<object> m_Value;
            public Func<IEnumerable<object>> m_Transform;

            public _EnumerableSource( MenuEnumerableSource source, Func<IEnumerable<object>> transform )
            {
                m_Source = source;
                m_Transform = transform;
            }

            /// <summary>
            /// The transform runs again only when the parent's Value is a different object from the
            /// one seen last, compared by reference; otherwise the stored result is returned. Since
            /// LINQ Where is deferred, the stored query still filters when it is enumerated.
            /// </summary>
            internal override IEnumerable<object> GetValue()
            {
                if (!object.ReferenceEquals( m_Source.Value, m_PreviousSourceValue ))
                {
                    m_PreviousSourceValue = m_Source.Value;
                    return (m_Value = m_Transform());
                }
                else
                {
                    return m_Value;
                }
            }

            /// <summary>
            /// Clearing the remembered value makes the next GetValue run the transform again,
            /// unless the parent's Value is itself null.
            /// </summary>
            internal override void Update()
            {
                // Note: Reset state.

                m_PreviousSourceValue = null;
            }
        }
        #endregion
    }



    #region All predicate objects are derived from MenuPredicate


    /// <summary>
    /// The internal constructor keeps subclasses inside the assembly, and the &amp; and | operators
    /// forward to And and Or.
    /// </summary>
    public abstract class MenuPredicate
    {
        internal MenuPredicate() { }

        public static MenuPredicate Create( Func<object, bool> pred ) { return pred.AsPredicate(); }

        public static MenuPredicate operator &( MenuPredicate operl, MenuPredicate operr ) { return operl.And( operr ); }
        public static MenuPredicate operator &( MenuPredicate operl, Func<object, bool> operr ) { return operl.And( operr ); }
        /// <summary>
        /// The operands are swapped so the MenuPredicate becomes the left side: f &amp; p builds
        /// p.And(f), and when p is an Or node, f joins its right branch.
        /// </summary>
        public static MenuPredicate operator &( Func<object, bool> operl, MenuPredicate operr ) { return operr.And( operl ); }


        public static MenuPredicate operator |( MenuPredicate operl, MenuPredicate operr ) { return operl.Or( operr ); }
        public static MenuPredicate operator |( MenuPredicate operl, Func<object, bool> operr ) { return operl.Or( operr ); }
        public static MenuPredicate operator |( Func<object, bool> operl, MenuPredicate operr ) { return operr.Or( operl ); }
    }
    #endregion


}
