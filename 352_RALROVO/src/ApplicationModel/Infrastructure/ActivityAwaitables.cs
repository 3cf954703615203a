using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// How a continuation of an activity resumes: on the awaiting thread, posted to or sent through
    /// the captured synchronization context, or on a pool thread.
    /// </summary>
    internal enum ActivityResumeMode
    {
        Inline,
        Post,
        Send,
        Background,
    }

    /// <summary>
    /// The options an awaitable builder collects: wait for the context's end (the default) or not, the
    /// resume mode, and which activity contexts the continuation runs in (the awaiting code's
    /// supporting contexts unless NoContext; the awaited context too with Attach/InContext).
    /// </summary>
    public abstract class ActivityAwaitableBuilderBase
    {
        internal readonly ActivityContextBase m_Context;
        internal bool m_WhenDisposed = true;
        internal bool m_Attach;
        internal bool m_InContext;
        internal bool m_NoContext;
        internal ActivityResumeMode m_Resume;

        protected ActivityAwaitableBuilderBase(ActivityContextBase context)
        {
            m_Context = context;
        }

        /// <summary>Done at once when the context need not end first and nothing is to be posted.</summary>
        internal bool IsCompleted
        {
            get
            {
                if (m_Resume != ActivityResumeMode.Inline || m_Attach || m_InContext) return false;
                return !m_WhenDisposed || m_Context.m_ActivationCount <= 0;
            }
        }

        /// <summary>
        /// Captures the contexts the continuation runs in, then runs it when the awaited context
        /// ends (WhenDisposed) or at once, in the chosen resume mode; the captured contexts are
        /// current while it runs and released after it.
        /// </summary>
        internal void OnCompleted(Action continuation)
        {
            var contexts = new List<ActivityContextBase>();
            if (!m_NoContext)
            {
                // the awaited context is not held while waiting for its own end
                contexts.AddRange(ActivityContext.Current.Supporting().Where(c => !(m_WhenDisposed && ReferenceEquals(c, m_Context))).Where(c => c.TryCapture()));
            }
            if ((m_Attach || m_InContext) && !contexts.Contains(m_Context) && m_Context.TryCapture())
                contexts.Add(m_Context);

            var syncContext = SynchronizationContext.Current ?? GlobalContext.UIContext;
            var resume = m_Resume;

            Action run = () =>
            {
                using (ActivityContext.MakeCurrent(contexts))
                using (contexts.ToDisposable())
                {
                    continuation();
                }
            };

            Action dispatch = () =>
            {
                switch (resume)
                {
                    case ActivityResumeMode.Post:
                        if (syncContext != null) syncContext.Post(_ => run(), null);
                        else ThreadPool.QueueUserWorkItem(_ => run());
                        break;
                    case ActivityResumeMode.Send:
                        if (syncContext != null) syncContext.Send(_ => run(), null);
                        else run();
                        break;
                    case ActivityResumeMode.Background:
                        ThreadPool.QueueUserWorkItem(_ => run());
                        break;
                    default:
                        run();
                        break;
                }
            };

            if (m_WhenDisposed)
                m_Context.Disposed += _ => dispatch();
            else
                dispatch();
        }
    }

    /// <summary>
    /// Configures how "await" on an activity context resumes (see AwaitableExtensions).
    /// </summary>
    public class ActivityAwaitableBuilder<T> : ActivityAwaitableBuilderBase
        where T : ActivityContextBase
    {
        public ActivityAwaitableBuilder(T context) : base(context)
        {
        }

        public T Context { get { return (T)m_Context; } }

        /// <summary>Resumes only when the context has ended (its activation count reached zero).</summary>
        public ActivityAwaitableBuilder<T> WhenDisposed() { m_WhenDisposed = true; return this; }

        /// <summary>
        /// Resumes without waiting for the context to end; the continuation holds it instead (it
        /// ends only after the continuation).
        /// </summary>
        public ActivityAwaitableBuilder<T> Attach() { m_Attach = true; m_WhenDisposed = false; return this; }

        /// <summary>The awaited context is current while the continuation runs.</summary>
        public ActivityAwaitableBuilder<T> InContext() { m_InContext = true; return this; }

        /// <summary>The continuation runs without the awaiting code's activity contexts.</summary>
        public ActivityAwaitableBuilder<T> NoContext() { m_NoContext = true; return this; }

        /// <summary>Resumes posted to the captured synchronization context (the UI context when none).</summary>
        public ActivityAwaitableBuilder<T> Post() { m_Resume = ActivityResumeMode.Post; return this; }

        /// <summary>Resumes synchronously through the captured synchronization context.</summary>
        public ActivityAwaitableBuilder<T> Send() { m_Resume = ActivityResumeMode.Send; return this; }

        /// <summary>Resumes on a pool thread.</summary>
        public ActivityAwaitableBuilder<T> Background() { m_Resume = ActivityResumeMode.Background; return this; }
    }

    /// <summary>
    /// Awaits a promise's outcome: resumes with the result when OnResult is set and the promise
    /// resolved with a value, with nothing when OnResult is clear and the promise was cancelled;
    /// the other outcome never resumes.
    /// </summary>
    public class PromiseResultAwaitableBuilder<T> : ActivityAwaitableBuilderBase
    {
        public PromiseResultAwaitableBuilder(PromiseContext<T> context) : base(context)
        {
        }

        public PromiseContext<T> Context { get { return (PromiseContext<T>)m_Context; } }

        public bool OnResult { get; set; }

        public PromiseResultAwaitableBuilder<T> WhenDisposed() { m_WhenDisposed = true; return this; }

        public PromiseResultAwaitableBuilder<T> Post() { m_Resume = ActivityResumeMode.Post; return this; }

        public PromiseResultAwaitableBuilder<T> NoContext() { m_NoContext = true; return this; }
    }

    public class ActivityAwaiter<T> : INotifyCompletion
        where T : ActivityContextBase
    {
        private readonly ActivityAwaitableBuilder<T> m_Builder;

        public ActivityAwaiter(ActivityAwaitableBuilder<T> builder)
        {
            m_Builder = builder;
        }

        public bool IsCompleted { get { return m_Builder.IsCompleted; } }

        public void OnCompleted(Action continuation)
        {
            m_Builder.OnCompleted(continuation);
        }

        public T GetResult()
        {
            return m_Builder.Context;
        }
    }

    /// <summary>Awaiting a promise gives its outcome: a value, or none when it was cancelled.</summary>
    public class PromiseAwaiter<T> : INotifyCompletion
    {
        private readonly ActivityAwaitableBuilder<PromiseContext<T>> m_Builder;

        public PromiseAwaiter(ActivityAwaitableBuilder<PromiseContext<T>> builder)
        {
            m_Builder = builder;
        }

        public bool IsCompleted { get { return m_Builder.IsCompleted; } }

        public void OnCompleted(Action continuation)
        {
            m_Builder.OnCompleted(continuation);
        }

        public Option<T> GetResult()
        {
            return m_Builder.Context.Result;
        }
    }

    public class PromiseResultAwaiter<T> : INotifyCompletion
    {
        private readonly PromiseResultAwaitableBuilder<T> m_Builder;

        public PromiseResultAwaiter(PromiseResultAwaitableBuilder<T> builder)
        {
            m_Builder = builder;
        }

        public bool IsCompleted
        {
            get { return m_Builder.IsCompleted && m_Builder.Context.Result.HasValue == m_Builder.OnResult; }
        }

        public void OnCompleted(Action continuation)
        {
            var builder = m_Builder;
            // the other outcome drops the continuation, so the awaiting method ends there
            builder.OnCompleted(() =>
            {
                if (builder.Context.Result.HasValue == builder.OnResult)
                    continuation();
            });
        }

        public T GetResult()
        {
            return m_Builder.Context.Result.GetValueOrDefault();
        }
    }
}
