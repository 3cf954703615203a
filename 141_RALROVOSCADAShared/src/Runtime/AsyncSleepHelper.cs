/*
 * Two shared AsyncSleep instances with 50 ms and 500 ms time bases, created once in the static
 * constructor and used by every caller.
 */
using System;
using RALROVO.Core.Multithreading;

namespace RALROVO.SCADA.Shared.Runtime
{
    public static class AsyncSleepHelper
    {
        public static readonly AsyncSleep TimeBase50ms;

        public static readonly AsyncSleep TimeBase500ms;

        static AsyncSleepHelper()
        {
            TimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50.0));
            TimeBase500ms = new AsyncSleep(TimeSpan.FromMilliseconds(500.0));
        }
    }
}
