/*
 * Keeps a lazily created list of weak references to advanced temporary properties, and when a
 * solution-closed event arrives on a background thread it calls Cleanup on each live entry and
 * drops dead ones under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class ATPCleanupHelper
    {
        internal static readonly Lazy<List<WeakReference>> AdvancedTemporaryProperties = new(() => new());

        internal static readonly object m_CleanupLocker = new();

        public const long MinCleanupTicks = 30 * TimeSpan.TicksPerSecond;

        /// <summary>
        /// The subscription handle is held in a static field so it stays alive. The closed solution
        /// argument itself is ignored.
        /// </summary>
        private static readonly IDisposable m_OnSolutionClosed = EventExtensions.Subscribe<SolutionDocument>(SolutionEvents.SolutionClosedEvent, sol =>
        {
            CleanupSubscriptions();
        }, ThreadOption.BackgroundThread);

        private static void CleanupSubscriptions()
        {
            lock (m_CleanupLocker)
            {
                // If the list was never created, nothing runs and the Lazy is not forced.
                if (AdvancedTemporaryProperties.IsValueCreated)
                {
                    // Iterates a snapshot copy, so entries can be removed from the live list
                    // inside the loop without breaking enumeration.
                    foreach (var wrApr in AdvancedTemporaryProperties.Value.ToArray())
                    {
                        if (wrApr.TryGetTarget(out IAdvancedTemporaryProperty apr) && apr is {})
                        {
                            apr.Cleanup();
                        }
                        else
                        {
                            // Entries whose target yields no IAdvancedTemporaryProperty are pruned
                            // rather than cleaned.
                            AdvancedTemporaryProperties.Value.Remove(wrApr);
                        }
                    }
                }
            }
        }
    }
}
