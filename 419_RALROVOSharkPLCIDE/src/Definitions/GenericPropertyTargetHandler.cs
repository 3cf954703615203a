/*
 * Adapts plain delegates into property target handlers, mapping an object to the object its values
 * are read from and the object they are written to. The deferred variant adds a third delegate
 * that creates a subscription, returned as an IDisposable, for when that mapping changes.
 * GetGetTarget is the call CreateInheritedGet makes on whichever handler the temporary-property
 * manager returns.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class GenericPropertyTargetHandler<TTarget> : PropertyTargetHandlerBase<TTarget>
    {
        private Func<TTarget, object> m_GetTargetGetter;
        private Func<TTarget, object> m_SetTargetGetter;

        public GenericPropertyTargetHandler(Func<TTarget, object> getTargetGetter, Func<TTarget, object> setTargetGetter)
        {
            // Both delegates are required, so the overrides below can call them without a null
            // check; the exception carries no parameter name.
            if (getTargetGetter == null || setTargetGetter == null)
            {
                throw new ArgumentNullException();
            }

            m_GetTargetGetter = getTargetGetter;
            m_SetTargetGetter = setTargetGetter;
        }

        public override object GetGetTarget(TTarget target)
        {
            return m_GetTargetGetter(target);
        }

        public override object GetSetTarget(TTarget target)
        {
            return m_SetTargetGetter(target);
        }
    }
    public class GenericDeferredPropertyTargetHandler<TTarget> : DeferedPropertyTargetHandlerBase<TTarget>
    {
        private Func<TTarget, Action, IDisposable> m_CreateResolvedSubscription;
        private Func<TTarget, object> m_GetTargetGetter;
        private Func<TTarget, object> m_SetTargetGetter;

        public GenericDeferredPropertyTargetHandler(Func<TTarget, object> getTargetGetter,
            Func<TTarget, object> setTargetGetter, Func<TTarget, Action, IDisposable> createResolvedSubscription)
        {
            // All three delegates must be non-null, and this is checked before any field is
            // assigned.
            if (createResolvedSubscription == null || getTargetGetter == null || setTargetGetter == null)
            {
                throw new ArgumentNullException();
            }

            m_GetTargetGetter = getTargetGetter;
            m_SetTargetGetter = setTargetGetter;
            m_CreateResolvedSubscription = createResolvedSubscription;
        }

        public override object GetGetTarget(TTarget target)
        {
            return m_GetTargetGetter(target);
        }

        public override object GetSetTarget(TTarget target)
        {
            return m_SetTargetGetter(target);
        }

        /// <summary>
        /// Returns the delegate's IDisposable unchanged; nothing here disposes it.
        /// </summary>
        public override IDisposable CreateResolvedChangedSubscription(TTarget target, Action onResolvedChanged)
        {
            return m_CreateResolvedSubscription(target, onResolvedChanged);
        }
    }
}
