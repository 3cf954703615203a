/*
 * A timed event with a start time, a duration and an active flag.
 */
using System;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
    public interface IEvent
    {
        TimeSpan Duration { get; }
        DateTime EventTime { get; }
        Boolean Active { get; set; }
    }
}
