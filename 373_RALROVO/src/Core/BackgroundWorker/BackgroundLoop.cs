/*
 * Runs a repeating background job as a hosted service. BackgroundLoopService handles host start
 * and stop: it starts the abstract loop with a cancellation source it owns, and cancels it when
 * stopping. BackgroundLoop supplies that loop: it calls the cycle's ProcessCycleAsync, waits one
 * second, and repeats until cancellation. A failed cycle is logged and the loop keeps going.
 * StartAsync must run before StopAsync, because StopAsync cancels the source that StartAsync
 * creates.
 */
using RALROVO.Core.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.BackgroundWorker {
    public class BackgroundLoop : BackgroundLoopService {
        private ILogger m_Logger;
        private IBackgroundCycle m_BackgroundCycle;

        public BackgroundLoop(IBackgroundCycle backgroundCycle, ILogger<BackgroundLoop> logger) {
            m_BackgroundCycle = backgroundCycle;
            m_Logger = logger;
        }

        protected async override Task BackgroundLoopAsync(CancellationToken cancellationToken) {
            m_Logger?.LogInformation("BackgroundLoop - Begin");

            try {
                while (!cancellationToken.IsCancellationRequested) {
                    try {
                        await m_BackgroundCycle.ProcessCycleAsync(cancellationToken);
                    }
                    catch (Exception exc) {
                        // Exceptions that arrive after cancellation was requested are swallowed
                        // without logging, so a shutdown in the middle of a cycle does not log an
                        // error.
                        if (!cancellationToken.IsCancellationRequested) {
                            m_Logger?.LogError("BackgroundLoop - Failed\r\n{0}\r\n{1}", exc.GetMessages(true), exc.SelectRALROVOLinesFromStackTrace(5));
                        }
                    }

                    if (!cancellationToken.IsCancellationRequested) {
                        // If the token is cancelled during this wait, Task.Delay throws
                        // OperationCanceledException, which the outer catch absorbs to end the
                        // loop normally.
                        await Task.Delay(1000, cancellationToken);
                    }
                }
            }
            catch (OperationCanceledException) {
            }
            finally {
                m_Logger?.LogInformation("BackgroundLoop - End");
            }
        }
    }

    public abstract class BackgroundLoopService : IHostedService {
        private object m_Lock = new object();
        private Task m_BackgroundLoopTask;
        private CancellationTokenSource m_CancellationTokenSource;

        protected abstract Task BackgroundLoopAsync(CancellationToken cancellationToken);

        public async Task StartAsync(CancellationToken cancellationToken) {
            // If the host cancels its start token, the callback cancels the loop's own source as
            // well.
            cancellationToken.Register(OnCancel);

            m_CancellationTokenSource = new CancellationTokenSource();

            lock (m_Lock) {
                // The loop is stored and not awaited, so StartAsync returns while the cycles keep
                // running.
                m_BackgroundLoopTask = BackgroundLoopAsync(m_CancellationTokenSource.Token);
            }

            await Task.Yield();
        }

        public async Task StopAsync(CancellationToken cancellationToken) {
            // request cancellation
            m_CancellationTokenSource.Cancel();

            // get loop task or quit
            Task backgroundLoopTask;
            lock (m_Lock) {
                // Taking and clearing the task under the lock means only one StopAsync call awaits
                // the loop; a later call finds null and returns.
                backgroundLoopTask = m_BackgroundLoopTask;
                m_BackgroundLoopTask = null;
            }

            if (backgroundLoopTask == null) {
                return;
            }

            // Completes normally after cancellation, since BackgroundLoopAsync catches
            // OperationCanceledException itself; it waits for the current cycle to return.
            await backgroundLoopTask;
        }

        private void OnCancel() {
            m_CancellationTokenSource.Cancel();
        }
    }
}
