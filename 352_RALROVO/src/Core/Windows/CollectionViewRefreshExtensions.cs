using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// A debounced collection-view refresh (written from the callers in 357 and 419, whose
    /// comments give it: "the refresh is debounced by the delay; a cancelled refresh throws
    /// OperationCanceledException"). A later call for the same view within the delay cancels the
    /// earlier one; the refresh runs where the caller awaits (the UI thread).
    /// </summary>
    public static class CollectionViewRefreshExtensions
    {
        private static readonly ConditionalWeakTable<ICollectionView, CancellationTokenSource> s_Pending =
            new ConditionalWeakTable<ICollectionView, CancellationTokenSource>();

        public static async Task RefreshAsync(this ICollectionView view, TimeSpan delay, CancellationToken cancellationToken)
        {
            CancellationTokenSource cts;
            lock (s_Pending)
            {
                if (s_Pending.TryGetValue(view, out var previous))
                {
                    previous.Cancel();
                    s_Pending.Remove(view);
                }
                cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                s_Pending.Add(view, cts);
            }

            await Task.Delay(delay, cts.Token);
            lock (s_Pending)
            {
                cts.Token.ThrowIfCancellationRequested();
                s_Pending.Remove(view);
            }
            view.Refresh();
        }
    }
}
