using System.Windows.Threading;

namespace System.Windows;

/// <summary>
/// Helper methods for the interaction with the dispatcher.
/// </summary>
public static class DispatcherHelper
{
    /// <summary>
    /// Invokes the specified action on the dispatcher if the dispatcher is valid for the current thread
    /// and invokation is required, otherwise the action is simply invoked.
    /// </summary>
    /// <param name="dispatcher">The dispatcher.</param>
    /// <param name="action">The action to invoke.</param>
    public static void InvokeWithCheck(this Dispatcher dispatcher, Action action)
    {
        // Dispatcher.CurrentDispatcher creates a dispatcher for the calling thread if it has none,
        // so calls from a worker thread always compare unequal and marshal.
        if (dispatcher != Dispatcher.CurrentDispatcher)
        {
            // Invoke is synchronous, so the caller blocks until the UI thread has run the action
            // and any exception is rethrown here.
            dispatcher.Invoke(action);
        }
        else
        {
            // On the owning thread the action runs inline; calling Invoke here is not needed for
            // the action to run.
            action();
        }
    }

    /// <summary>
    /// Invokes the specified action on the dispatcher if the dispatcher is valid for the current thread
    /// and invokation is required, otherwise the action is simply invoked.
    /// </summary>
    /// <typeparam name="TResult">The result of <paramref name="action"/></typeparam>
    /// <param name="dispatcher">The dispatcher.</param>
    /// <param name="action">The action to invoke.</param>
    /// <returns>The result of the <paramref name="action"/>.</returns>
    public static TResult InvokeWithCheck<TResult>(this Dispatcher dispatcher, Func<TResult> action)
    {
        // Same rule as the action overload: marshal and wait when on another thread, otherwise run
        // inline and return the result.
        return dispatcher != Dispatcher.CurrentDispatcher ? dispatcher.Invoke(action) : action();
    }
}
