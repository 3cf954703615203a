/*
 * Keeps an event subscription on at most one context of type T, the one Update last found, and
 * runs the given callback when that context starts disposing. Callers must call Update to follow
 * context changes.
 */
using RALROVO.ApplicationModel;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using System;
using System.Linq;

namespace RALROVO.Core.Utility
{
    public class ContextTracker<T> where T : ActivityContextBase
    {
        T m_CurrentContext;
        WeakReferenceKey<object> m_ActivityObjectRef;

        Action m_OnContextDisposingAction;
        public ContextTracker(object activityObject, Action onContextDisposingAction)
        {
            if ( activityObject != null )
                m_ActivityObjectRef = activityObject.AsWeakKey();
            m_OnContextDisposingAction = onContextDisposingAction;
        }

        /// <summary>
        /// The keyed singleton type is looked up by the tracked object while that object is alive.
        /// Any other T, or a collected object, uses the first T in ActivityContext.Current.
        /// </summary>
        T GetContext() =>
            ( typeof( KeyedSingletonActivityContext) == typeof(T) && m_ActivityObjectRef.IsAlive )
            ? ( KeyedSingletonActivityContext.TryGet(m_ActivityObjectRef.Target, out var context) ? context as T : default )
            : ActivityContext.Current.OfType<T>().FirstOrDefault();

        void OnContextDisposing( ActivityContextBase context )
        {
            // Cleared first, so the next Update subscribes to whatever context it then finds.
            m_CurrentContext = default;
            if ( m_OnContextDisposingAction != null )
                m_OnContextDisposingAction();
        }

        public void Update()
        {
            var newContext = GetContext();
            // Unsubscribing keeps a replaced context's later disposal from clearing the newer one.
            if ( m_CurrentContext != null && ReferenceEquals( m_CurrentContext, newContext ) == false )
            {
                m_CurrentContext.Disposing -= OnContextDisposing;
                m_CurrentContext = default;
            }

            // After a switch, this subscribes the new context.
            if ( ( m_CurrentContext == null ) && ( newContext != null ) )
            {
                m_CurrentContext = newContext;
                m_CurrentContext.Disposing += OnContextDisposing;
            }
        }
    }
}
