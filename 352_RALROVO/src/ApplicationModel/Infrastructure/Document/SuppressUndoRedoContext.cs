using System.Diagnostics;
using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// While current, the change of the given property key is not recorded for undo (a lazily
    /// initialized value, or a change made by undo/redo itself).
    /// </summary>
    [DebuggerDisplay("suppressundoredo, act = {m_ActivationCount}")]
    public class SuppressUndoRedoContext : ActivityContextBase
    {
        private readonly object m_Target;

        public SuppressUndoRedoContext(object target)
        {
            m_Target = target;
        }

        /// <summary>The key of the innermost current context, <c>null</c> when there is none.</summary>
        public static object CurrentTargetEvent
        {
            get
            {
                var context = ActivityContext.Current.OfType<SuppressUndoRedoContext>().LastOrDefault();
                return context == null ? null : context.m_Target;
            }
        }

        public override bool ExtendsLifetime => false;

        protected override void DisposeCore()
        {
        }

        public override string ToString()
        {
            return $"suppressundoredo, act = {m_ActivationCount}, target = {m_Target}";
        }
    }
}
