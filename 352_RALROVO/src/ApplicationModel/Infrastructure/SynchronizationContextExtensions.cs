namespace RALROVO.Core.Extensions
{
    using System.Linq;
    using System.Threading;

    using RALROVO.ApplicationModel;

    /// <summary>
    /// Sends or posts a callback to a synchronization context "in context" (written from
    /// its callers, the diagrams' graph and the IDE modules): the activity contexts that extend the
    /// caller's lifetime are captured and made current while the callback runs, then released, as
    /// the activity awaitables resume their continuations.
    /// </summary>
    public static class SynchronizationContextExtensions
    {
        public static void PostInContext(this SynchronizationContext syncContext, SendOrPostCallback callback, object state = null)
        {
            syncContext.Post(InCallersContexts(callback), state);
        }

        public static void SendInContext(this SynchronizationContext syncContext, SendOrPostCallback callback, object state = null)
        {
            syncContext.Send(InCallersContexts(callback), state);
        }

        /// <summary>
        /// (371's licence-feature state, 369, 312): a post without a state.
        /// </summary>
        public static void Post(this SynchronizationContext syncContext, SendOrPostCallback callback)
        {
            syncContext.Post(callback, null);
        }

        /// <summary>(375's certificate dialog and its action mediator): a send without a state.</summary>
        public static void Send(this SynchronizationContext syncContext, SendOrPostCallback callback)
        {
            syncContext.Send(callback, null);
        }

        private static SendOrPostCallback InCallersContexts(SendOrPostCallback callback)
        {
            var contexts = ActivityContext.Current.Supporting().Where(c => c.TryCapture()).ToList();
            return s =>
            {
                using (contexts.MakeCurrent())
                using (contexts.ToDisposable())
                {
                    callback(s);
                }
            };
        }
    }
}
