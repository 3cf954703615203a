/*
 * Settings for a periodic history check: an on/off switch and its interval.
 */
using System;

namespace RALROVO.Domain2.Shared.Config
{
    public class CallIdentifierConfig
    {
        public CallIdentifierConfig()
        {
            EnabledHistoryCheck = true;
            // Hours, minutes, seconds gives two minutes.
            HistoryCheckInterval = new TimeSpan(0, 2, 0);
        }

        public bool EnabledHistoryCheck { get; set; }
        public TimeSpan HistoryCheckInterval { get; set; }
    }
}
