/*
 * Holds nullable liveness fields: an alive flag, the last check time and the last seen time.
 */
using System;
using RALROVO.Core.Logging;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    public class ScadaInfoStatus
    {
        public bool? Alive { get; set; }
        public DateTime? LastCheckAt { get; set; }
        public DateTime? LastSeenAt { get; set; }
    }
}
