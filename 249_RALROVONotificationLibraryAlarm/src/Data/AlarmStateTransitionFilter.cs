/*
 * Checks one alarm state transition: one mask tests the previous state and the other tests the
 * current state. A null mask places no constraint on its side, but if both masks are null nothing
 * matches. By default there is no before mask, and the current state must pass the default
 * AlarmStateFilterMask.
 */
namespace RALROVO.NotificationLibrary.Alarm.Data
{
    public class AlarmStateTransitionFilter
    {
        public AlarmStateFilterMask AlarmStateFilterMask_BEFORE { get; set; }
        public AlarmStateFilterMask AlarmStateFilterMask_ACTUAL { get; set; }

        public AlarmStateTransitionFilter() : this(null, new AlarmStateFilterMask())
        {

        }

        public AlarmStateTransitionFilter(AlarmStateFilterMask maskBefore, AlarmStateFilterMask maskActual)
        {
            AlarmStateFilterMask_BEFORE = maskBefore;
            AlarmStateFilterMask_ACTUAL = maskActual;
        }

        public bool Evaluate(AlarmState apStateBefore, AlarmState apStateActual)
        {
            if (AlarmStateFilterMask_BEFORE == null && AlarmStateFilterMask_ACTUAL == null)
            {
                // With no masks at all the result is false rather than true.
                return false;
            }

            return (AlarmStateFilterMask_BEFORE == null || AlarmStateFilterMask_BEFORE.Evaluate(apStateBefore)) &&
                   (AlarmStateFilterMask_ACTUAL == null || AlarmStateFilterMask_ACTUAL.Evaluate(apStateActual));
        }

        /// <summary>
        /// Each non-null mask is cloned, so editing the copy's masks leaves this filter unchanged.
        /// </summary>
        public AlarmStateTransitionFilter Copy()
        {
            var copy = new AlarmStateTransitionFilter(null, null);
            if (AlarmStateFilterMask_BEFORE != null)
            {
                copy.AlarmStateFilterMask_BEFORE = AlarmStateFilterMask_BEFORE.Copy();
            }
            if (AlarmStateFilterMask_ACTUAL != null)
            {
                copy.AlarmStateFilterMask_ACTUAL = AlarmStateFilterMask_ACTUAL.Copy();
            }
            return copy;
        }
    }
}
