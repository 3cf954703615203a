/*
 * Runs an injected IBackgroundCycle as a hosted background loop: BackgroundLoopService starts
 * BackgroundLoopAsync with its own cancellation token, and this class passes that token to
 * ProcessCycleAsync and awaits it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.BackgroundWorker
{
    public class BackgroundLoop : BackgroundLoopService
    {
        ILogger m_Logger;
        IBackgroundCycle m_BackgroundCycle;

        public BackgroundLoop(IBackgroundCycle backgroundCycle, Microsoft.Extensions.Logging.ILogger<BackgroundLoop> logger)
        {
            m_BackgroundCycle = backgroundCycle;
            m_Logger = logger;
        }

        protected override async Task BackgroundLoopAsync(CancellationToken cancellationToken)
        {
            await m_BackgroundCycle.ProcessCycleAsync(cancellationToken);
        }
    }
}
