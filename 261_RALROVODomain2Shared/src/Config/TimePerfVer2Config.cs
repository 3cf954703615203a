/*
 * Settings for the second timing-performance feature: off by default, with an empty rather than
 * null gate dictionary and a start delay of two minutes (hours 0, minutes 2, seconds 0).
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.Config
{
    public class TimePerfVer2Config
    {
        public bool Enabled { get; set; }
        public bool EnabledRatingDiag { get; set; }
        public Dictionary<string, uint> KeyTimeGates { get; set; }
        public TimeSpan StartDelay { get; set; }

        public TimePerfVer2Config()
        {
            Enabled = false;
            EnabledRatingDiag = false;
            KeyTimeGates = new Dictionary<string, uint>();
            StartDelay = new TimeSpan(0, 2, 0);
        }
    }
}
