namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// A condition on the application's state (the current contexts, the selection, the mode)
    /// that decides whether a menu part shows; evaluated by the menu manager on each update.
    /// Built by MenuPredicateExtensions.
    /// </summary>
    public abstract class MenuEnumerablePredicate
    {
        internal MenuEnumerablePredicate() { }

        public abstract bool Evaluate();

        public static MenuEnumerablePredicate operator &( MenuEnumerablePredicate operl, MenuEnumerablePredicate operr ) { return operl.And( operr ); }

        public static MenuEnumerablePredicate operator |( MenuEnumerablePredicate operl, MenuEnumerablePredicate operr ) { return operl.Or( operr ); }

        public static MenuEnumerablePredicate operator !( MenuEnumerablePredicate oper ) { return oper.Not(); }
    }
}
