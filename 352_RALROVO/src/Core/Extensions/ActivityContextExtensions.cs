using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Runs work after an activity context has ended, in the contexts that were current when it
    /// was asked for (captured until then, so they outlive the wait).
    /// </summary>
    public static class ActivityContextExtensions
    {
        /// <summary>Posts the action to the UI context when the context has ended.</summary>
        public static void ContinueInContextPost<T>(this T context, Action<T> action)
            where T : ActivityContextBase
        {
            ContinueInContextPost(context, ActivityContext.Current.Supporting().Where(c => !ReferenceEquals(c, context)).ToArray(), action);
        }

        /// <summary>Posts the action to the UI context when the context has ended, with the given contexts current.</summary>
        public static void ContinueInContextPost<T>(this T context, IEnumerable<ActivityContextBase> contexts, Action<T> action)
            where T : ActivityContextBase
        {
            // contexts that have already ended are left out
            var ctxs = contexts.Where(c => c.TryCapture()).ToArray();
            context.Disposed += _ => GlobalContext.UIContext.Post(__ => Run(context, ctxs, action), null);
        }

        /// <summary>
        /// (written from its callers in 240 and 419): posts the action to the UI context when the
        /// context has ended, without the current contexts (ContinueInContextPost takes them along); gives
        /// the context back, so a caller can await its end.
        /// </summary>
        public static T ContinuePost<T>(this T context, Action<T> action)
            where T : ActivityContextBase
        {
            context.Disposed += _ => GlobalContext.UIContext.Post(__ => action(context), null);
            return context;
        }

        /// <summary>Runs the action on the thread that ends the context (or at once when it has ended).</summary>
        public static void ContinueInContext<T>(this T context, Action<T> action)
            where T : ActivityContextBase
        {
            var ctxs = ActivityContext.Current.Supporting().Where(c => !ReferenceEquals(c, context) && c.TryCapture()).ToArray();
            context.Disposed += _ => Run(context, ctxs, action);
        }

        /// <summary>
        /// Posts the action to the UI context at once, attached to the context (419's and the
        /// modules' callers): the context is held, and current, until the action has run, so it ends
        /// only after it (see ActivityAwaitableBuilder.Attach).
        /// </summary>
        public static void AttachInContextPost<T>(this T context, Action<T> action)
            where T : ActivityContextBase
        {
            new ActivityAwaitableBuilder<T>(context).Attach().InContext().Post().OnCompleted(() => action(context));
        }

        /// <summary>Releases each context of the array (one Dispose each).</summary>
        public static void DisposeContent(this IEnumerable<ActivityContextBase> contexts)
        {
            foreach (var context in contexts)
                context.Dispose();
        }

        private static void Run<T>(T context, ActivityContextBase[] ctxs, Action<T> action)
            where T : ActivityContextBase
        {
            using (ActivityContext.MakeCurrent(ctxs))
            using (ctxs.ToDisposable())
            {
                action(context);
            }
        }
    }
}
