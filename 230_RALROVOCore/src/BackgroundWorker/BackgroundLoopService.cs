using System;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Extensions.Hosting;

namespace RALROVO.Core.BackgroundWorker
{
    /// <summary>
    /// Hosted service that starts a background task on start and cancels and awaits it on stop.
    /// </summary>
    public abstract class BackgroundLoopService : IHostedService
    {
        private Task m_BackgroundLoopTask;
        private CancellationTokenSource m_CancellationTokenSource;

        protected abstract Task BackgroundLoopAsync(CancellationToken cancellationToken);

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // Register to react on background loop cancellation.
            cancellationToken.Register(OnCancel);

            // Prepare token source to stop background loop.
            m_CancellationTokenSource = new CancellationTokenSource();

            // Start the background loop.
            lock (m_Lock)
            {
                // BackgroundLoopAsync runs synchronously up to its first await while the lock is
                // held, so a derived loop must not block before awaiting.
                m_BackgroundLoopTask = BackgroundLoopAsync(m_CancellationTokenSource.Token);
            }

            // Yields so that StartAsync returns to the host promptly.
            await Task.Yield();
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            // Cancel background task
            m_CancellationTokenSource.Cancel();

            Task backgroundLoopTask;
            lock (m_Lock)
            {
                // Seize background loop task
                backgroundLoopTask = m_BackgroundLoopTask;
                // The field is cleared so that a second stop does not await the same task again.
                m_BackgroundLoopTask = null;
            }

            // If there is some background task
            if (backgroundLoopTask != null)
            {
                // Wait until task finishes
                await backgroundLoopTask;
            }
        }

        /// <summary>
        /// Cancelling the host's start token also cancels the background loop.
        /// </summary>
        void OnCancel()
        {
            m_CancellationTokenSource.Cancel();
        }

        object m_Lock = new object();
    }
}
