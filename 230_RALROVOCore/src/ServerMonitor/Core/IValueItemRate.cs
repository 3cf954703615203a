/*
 * Internal contract whose sampling and per-minute recount both take a UTC time.
 */
using System;

namespace RALROVO.Core.ServerMonitor.Core
{
    interface IValueItemRate
    {
        void SampleMaker(DateTime elapsedUtcTime);
        void RecountSamplesRateMinute(DateTime elapsedUtcTime);
    }
}
