/*
 * Makes activity contexts, promises and tasks awaitable. Each GetAwaiter extension calls the
 * ConfigureAwait overload that matches the context type, then wraps the resulting builder in an
 * awaiter. The configuration depends on the type: commands, synchronization contexts and promises
 * get WhenDisposed().Post(), while task bundles get WhenDisposed().Background(). Other activity
 * contexts get a bare builder. Plain tasks enter this path through AsActivity, which captures an
 * activity context and disposes it again when the task completes. OnResult and OnCancel differ
 * only in the OnResult flag on the builder they return.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using System.Diagnostics;
using System.Threading.Tasks;
using ActivityContext = RALROVO.ApplicationModel.ActivityContext;

namespace RALROVO.Core.Extensions
{
  public static class AwaitableExtensions
  {
    public static ActivityAwaiter<T> GetAwaiter<T>( this ActivityAwaitableBuilder<T> aab )
      where T : ActivityContextBase
    {
      return new ActivityAwaiter<T>( aab );
    }

    /// <summary>
    /// This overload takes builders whose context is a PromiseContext&lt;T&gt; and returns a
    /// PromiseAwaiter rather than an ActivityAwaiter.
    /// </summary>
    public static PromiseAwaiter<T> GetAwaiter<T>( this ActivityAwaitableBuilder<PromiseContext<T>> aab )
    {
      return new PromiseAwaiter<T>( aab );
    }

    public static PromiseResultAwaiter<T> GetAwaiter<T>( this PromiseResultAwaitableBuilder<T> aab )
    {
      return new PromiseResultAwaiter<T>( aab );
    }
    public static ActivityAwaiter<CommandContext> GetAwaiter( this CommandContext ctx )
    {
      // ctx.ConfigureAwait() binds to the non-generic CommandContext overload, not to
      // ConfigureAwait<T>, so awaiting a command directly uses WhenDisposed().Post().
      return ctx.ConfigureAwait().GetAwaiter();
    }
    public static ActivityAwaiter<SynchronizationActivityContext> GetAwaiter( this SynchronizationActivityContext ctx )
    {
      return ctx.ConfigureAwait().GetAwaiter();
    }
    public static PromiseAwaiter<T> GetAwaiter<T>( this PromiseContext<T> ctx )
    {
      return ctx.ConfigureAwait().GetAwaiter();
    }
    public static ActivityAwaiter<TaskBundleContext> GetAwaiter( this TaskBundleContext ctx )
    {
      return ctx.ConfigureAwait().GetAwaiter();
    }
    public static ActivityAwaiter<TaskBundleContext<Tparam, Tresult>> GetAwaiter<Tparam, Tresult>( this TaskBundleContext<Tparam, Tresult> ctx )
      where Tparam : TaskBundleParameters
    {
      return ctx.ConfigureAwait().GetAwaiter();
    }
    /// <summary>
    /// This is the fallback for any ActivityContextBase that has no more specific overload. It goes
    /// through ConfigureAwait&lt;T&gt;, which applies no WhenDisposed, Post or Background call.
    /// </summary>
    public static ActivityAwaiter<T> GetAwaiter<T>( this T ctx )
        where T : ActivityContextBase
    {
      return ctx.ConfigureAwait().GetAwaiter();
    }

    /// <summary>
    /// Uses Attach().InContext().Post() instead of the WhenDisposed().Post() that the plain
    /// CommandContext ConfigureAwait applies.
    /// </summary>
    public static ActivityAwaitableBuilder<CommandContext> AttachConfigureAwait( this CommandContext ctx )
    {
      return new ActivityAwaitableBuilder<CommandContext>( ctx ).Attach().InContext().Post();
    }
    public static ActivityAwaitableBuilder<T> ConfigureAwait<T>( this T ctx )
      where T : ActivityContextBase
    {
      return new ActivityAwaitableBuilder<T>( ctx );
    }
    /// <summary>
    /// (419 awaits a keyed command's context so): with false the continuation does not
    /// come back through the captured context, it resumes on a pool thread; with true it is posted
    /// there.
    /// </summary>
    public static ActivityAwaitableBuilder<T> ConfigureAwait<T>( this T ctx, bool continueOnCapturedContext )
      where T : ActivityContextBase
    {
      var builder = new ActivityAwaitableBuilder<T>( ctx );
      // This is the only overload that takes a bool, so ctx.ConfigureAwait(false) on a
      // CommandContext also lands here and gets no WhenDisposed. For example, false gives
      // builder.Background() and true gives builder.Post().
      return continueOnCapturedContext ? builder.Post() : builder.Background();
    }
    public static ActivityAwaitableBuilder<SynchronizationActivityContext> ConfigureAwait( this SynchronizationActivityContext ctx )
    {
      return new ActivityAwaitableBuilder<SynchronizationActivityContext>( ctx ).WhenDisposed().Post();
    }
    public static ActivityAwaitableBuilder<CommandContext> ConfigureAwait( this CommandContext ctx )
    {
      return new ActivityAwaitableBuilder<CommandContext>( ctx ).WhenDisposed().Post();
    }
    public static ActivityAwaitableBuilder<PromiseContext<T>> ConfigureAwait<T>( this PromiseContext<T> ctx )
    {
      //optimized case: do NOT resume the context in which the promise was resolved
      return new ActivityAwaitableBuilder<PromiseContext<T>>( ctx ).WhenDisposed().Post();
    }
    /// <summary>A task awaited as an activity (419 awaits an event's WaitOneAsync this way), as its promise is.</summary>
    public static ActivityAwaitableBuilder<PromiseContext<T>> ConfigureAwait<T>( this System.Threading.Tasks.Task<T> task )
    {
      // Because task is Task<T>, AsActivity resolves to the generic overload and returns a
      // PromiseContext<T>, whose ConfigureAwait adds WhenDisposed().Post().
      return task.AsActivity().ConfigureAwait();
    }
    public static ActivityAwaitableBuilder<TaskBundleContext> ConfigureAwait( this TaskBundleContext ctx )
    {
      // Task bundles, in both forms, use Background where the other context types use Post.
      return new ActivityAwaitableBuilder<TaskBundleContext>( ctx ).WhenDisposed().Background();
    }
    public static ActivityAwaitableBuilder<TaskBundleContext<Tparam, Tresult>> ConfigureAwait<Tparam, Tresult>( this TaskBundleContext<Tparam, Tresult> ctx )
      where Tparam : TaskBundleParameters
    {
      return new ActivityAwaitableBuilder<TaskBundleContext<Tparam, Tresult>>( ctx ).WhenDisposed().Background();
    }
    public static PromiseResultAwaitableBuilder<T> OnResult<T>( this PromiseContext<T> ctx )
    {
      //optimized case: do NOT resume the context in which the promise was resolved
      var oFinal = new PromiseResultAwaitableBuilder<T>( ctx ).WhenDisposed().Post();
      // The flag set to true marks the builder as awaiting the promise's result.
      oFinal.OnResult = true;
      return oFinal;
    }
    public static PromiseResultAwaitableBuilder<T> OnCancel<T>( this PromiseContext<T> ctx )
    {
      //optimized case: do NOT resume the context in which the promise was resolved
      var oFinal = OnResult( ctx ).WhenDisposed().Post();
      // OnCancel reuses OnResult's builder, applies WhenDisposed().Post() a second time and then
      // clears the flag.
      oFinal.OnResult = false;
      return oFinal;
    }
    public static ActivityContextBase AsActivity( this Task task )
    {
      // The using block disposes the captured context once as the method returns. The continuation
      // disposes it again when the task finishes, and ExecuteSynchronously runs that on the
      // completing thread. If the task has already completed, the continuation may run inside
      // ContinueWith, before return.
      using ( var context = ActivityContext.Capture( new DummyContext(), ActivityExecutionMode.Synchronous ) )
      {
        task.ContinueWith( _ => context.Dispose(), TaskContinuationOptions.ExecuteSynchronously );
        return context;
      }
    }

    public static PromiseContext<T> AsActivity<T>( this Task<T> task )
    {
      using ( var context = ActivityContext.Capture( new PromiseContext<T>( task ), ActivityExecutionMode.Synchronous ) )
      {
        task.ContinueWith( _ => context.Dispose(), TaskContinuationOptions.ExecuteSynchronously );
        // The cast gives callers the PromiseContext<T> overloads of ConfigureAwait and OnResult.
        return (PromiseContext<T>)context;
      }
    }
    /// <summary>
    /// This context type has no cleanup of its own. It represents a plain Task, which has no
    /// result, as an activity.
    /// </summary>
    [DebuggerDisplay("dummy, act = {m_ActivationCount}")]
    sealed class DummyContext : ActivityContextBase
    {
      protected override void DisposeCore()
      {
      }

      public override bool ExtendsLifetime
      {
        get { return true; } // Extend lifetime indefinitely
      }

      public override string ToString()
      {
        return string.Format( "dummy, act = {0}", m_ActivationCount );
      }
    }
  }
}
