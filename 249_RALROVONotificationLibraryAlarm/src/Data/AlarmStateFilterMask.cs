/*
 * Matches an alarm state against a required pattern. Bits set in NopMask are ignored, and every
 * other bit must equal the corresponding bit of AndMask. By default Active is required, while
 * Acknowledged and Memory may take any value. The Unknown state has its own rule.
 */
namespace RALROVO.NotificationLibrary.Alarm.Data
{
    public class AlarmStateFilterMask
    {
        public StateIsUnknownBehaviour BehaviourWhenStateIsUnknown { get; set; }
        public AlarmState AndMask { get; set; }
        public AlarmState NopMask { get; set; }

        public AlarmStateFilterMask() : this(AlarmState.Active, AlarmState.Acknowledged | AlarmState.Memory)
        {

        }

        public AlarmStateFilterMask(AlarmState andMask, AlarmState nopMask) : this(StateIsUnknownBehaviour.EvaluateAsFalse, andMask, nopMask)
        {

        }

        public AlarmStateFilterMask(StateIsUnknownBehaviour stateIsUnknownBehaviour, AlarmState andMask, AlarmState nopMask)
        {
            BehaviourWhenStateIsUnknown = stateIsUnknownBehaviour;
            AndMask = andMask;
            NopMask = nopMask;
        }

        public bool Evaluate(AlarmState apState)
        {
            if (apState == AlarmState.Unknown)
            {
                // A NopMask that covers all four flags ignores every bit, so Unknown passes as
                // well.
                if (NopMask == (AlarmState.Ok | AlarmState.Active | AlarmState.Acknowledged | AlarmState.Memory))
                {
                    return true;
                }
                switch (BehaviourWhenStateIsUnknown)
                {
                    case StateIsUnknownBehaviour.EvaluateAsTrue:
                        return true;
                    default:
                        return false;
                }
            }

            // Both sides have the ignored bits forced on. Example with the default masks:
            // Active|Memory becomes Active|Acknowledged|Memory on both sides, so it matches.
            return ((apState | NopMask) == (AndMask | NopMask));
        }

        public AlarmStateFilterMask Copy()
        {
            // A shallow clone suffices because the three properties are copied by value.
            return (AlarmStateFilterMask)MemberwiseClone();
        }
    }
}
