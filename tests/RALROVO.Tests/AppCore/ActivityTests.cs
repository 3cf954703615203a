using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using Xunit;

namespace RALROVO.Tests.AppCore
{
    /// <summary>
    /// The IDE's activities (352, RALROVO.AppCore): a command handler awaits a promise (a dialog
    /// or a task made an activity) and goes on only on the outcome it awaits; work continued after
    /// an activity runs once it has ended, holding the activities that were current.
    /// </summary>
    public class ActivityTests
    {
        private sealed class Activity : ActivityContextBase
        {
            public override bool ExtendsLifetime => true;
            protected override void DisposeCore() { }
        }

        private static async Task<int> AwaitResult(PromiseContext<int> promise) => await promise.OnResult();

        private static async Task<bool> AwaitCancel(PromiseContext<int> promise)
        {
            await promise.OnCancel();
            return true;
        }

        [Fact]
        public async Task PromiseResumesOnlyTheAwaiterOfItsOutcome()
        {
            var resolved = new TaskCompletionSource<int>();
            var promise = resolved.Task.AsActivity();
            var onResult = AwaitResult(promise);
            var onCancel = AwaitCancel(promise);
            Assert.False(onResult.IsCompleted);

            resolved.SetResult(7);
            Assert.Equal(7, await onResult.ConfigureAwait(false));
            Assert.NotSame(onCancel, await Task.WhenAny(onCancel, Task.Delay(300)).ConfigureAwait(false));

            var cancelled = new TaskCompletionSource<int>();
            var cancelledPromise = cancelled.Task.AsActivity();
            var noResult = AwaitResult(cancelledPromise);
            var cancelSeen = AwaitCancel(cancelledPromise);
            cancelled.SetCanceled();
            Assert.True(await cancelSeen.ConfigureAwait(false));
            Assert.NotSame(noResult, await Task.WhenAny(noResult, Task.Delay(300)).ConfigureAwait(false));
        }

        [Fact]
        public void ContinuationRunsAfterTheActivityEndsAndHoldsTheCurrentOnes()
        {
            if (GlobalContext.UIContext == null)
                GlobalContext.UIContext = new SynchronizationContext();

            var parent = new Activity();
            var child = new Activity();
            var ran = new ManualResetEventSlim();
            bool parentCurrent = false;
            child.ContinueInContextPost(_ =>
            {
                parentCurrent = ActivityContext.Current.Contains(parent);
                ran.Set();
            });

            parent.Dispose();
            Assert.False(parent.Task.IsCompleted);
            Assert.False(ran.IsSet);

            child.Dispose();
            Assert.True(ran.Wait(5000));
            Assert.True(parent.Task.Wait(5000));
            Assert.True(parentCurrent);
        }
    }
}
