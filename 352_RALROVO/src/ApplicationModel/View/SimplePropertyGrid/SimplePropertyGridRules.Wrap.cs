namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public abstract partial class SimplePropertyGridRules
    {
        /// <summary>
        /// Wrapping rules (e.g. the IDE's exception-tracing ones) put around the rules of a property;
        /// by default the rules stay as they are.
        /// </summary>
        public virtual SimplePropertyGridRules<Y> Wrap<Y>(SimplePropertyGridRules<Y> other)
        {
            return other;
        }
    }
}
