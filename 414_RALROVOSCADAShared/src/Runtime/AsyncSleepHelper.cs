using RALROVO.Core.Multithreading;
using System;

namespace RALROVO.SCADA.Shared.Runtime
{
    /// <summary>
    /// Pomocná třída k používání AsyncSleep tříd v SCADA serveru.
    /// </summary>
    public static class AsyncSleepHelper
    {
        /// <summary>
        /// Adaptér, jehož sleep task jsou optimalizovány pro TimeBaseSemaphore vykonávaný periodou zhruba 50ms.
        /// </summary>
        public static readonly AsyncSleep TimeBase50ms;

        /// <summary>
        /// Adaptér, jehož sleep task jsou optimalizovány pro TimeBaseSemaphore vykonávaný periodou zhruba 500ms.
        /// </summary>
        public static readonly AsyncSleep TimeBase500ms;

        /// <summary>
        /// Both instances are created once per process and shared by every caller.
        /// </summary>
        static AsyncSleepHelper()
        {
            TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));
            TimeBase500ms = new AsyncSleep(TimeSpan.FromMilliseconds(500));
        }
    }
}
