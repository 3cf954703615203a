/*
 * Turns a wait on a WaitHandle into an awaitable task by registering a one-shot thread-pool wait
 * and a cancellation callback on one TaskCompletionSource. Whichever fires first completes the
 * task: true when signaled, false on timeout, or canceled by the token. Both registrations are
 * released once the await ends.
 */
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Extensions
{
    public static class WaitHandleExtensions
    {
        public static Task WaitOneAsync(this WaitHandle handle, CancellationToken cancellationToken)
        {
            // A timeout of -1 means wait without limit, so the bool result carries nothing and the
            // task is returned as a plain Task.
            return handle.WaitOneAsync(-1, cancellationToken);
        }
        public static async Task<bool> WaitOneAsync(this WaitHandle handle, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            RegisteredWaitHandle registeredHandle = null;
            CancellationTokenRegistration tokenRegistration = default(CancellationTokenRegistration);
            try
            {
                var tcs = new TaskCompletionSource<bool>();
                registeredHandle = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) =>
                {
                    var localTcs = (TaskCompletionSource<bool>)state;
                    // Try-methods are used because the wait and cancellation can race, and only
                    // the first completion counts.
                    localTcs.TrySetResult(!timedOut);
                }, tcs, millisecondsTimeout, true);
                tokenRegistration = cancellationToken.Register(state =>
                {
                    var localTcs = (TaskCompletionSource<bool>)state;
                    // A canceled task makes the await throw an OperationCanceledException; a token
                    // that is already canceled runs this callback during Register.
                    localTcs.TrySetCanceled();
                }, tcs);
                return await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                if (registeredHandle != null)
                {
                    // Stops a wait that is still pending, such as after cancellation won.
                    registeredHandle.Unregister(null);
                }
                tokenRegistration.Dispose();
            }
        }
    }
}
