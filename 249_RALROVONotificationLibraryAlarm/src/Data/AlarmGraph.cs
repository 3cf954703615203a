/*
 * Extends the generic notification graph with an alarm state filter and a per-graph alarm point
 * action message resolver. When a non-prototype graph that belongs to an AlarmGroup is validated,
 * the graph's own filter, or else the group's, is pushed into every alarm point condition that has
 * no filter. It does this by walking the global, repetition and restart conditions and every
 * transition reachable from the boot and restart transitions. Conditions nested inside single or
 * multiple wrapper conditions are reached by recursion.
 */
using System.Collections.Generic;
using RALROVO.NotificationLibrary.Alarm.Action;
using RALROVO.NotificationLibrary.Base.Condition;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Prototype;

namespace RALROVO.NotificationLibrary.Alarm.Data
{
    public class AlarmGraph : Graph
    {
        public AlarmStateTransitionFilter AlarmStateFilter { get; set; }

        private AlarmPointActionMessageResolver m_AlarmPointActionMessageResolver;

        public AlarmGraph() : this(System.Guid.Empty, string.Empty)
        { 
        }

        public AlarmGraph(System.Guid id, string version) : base(id, version)
        {
            // Each graph owns its own resolver, and GetActionMessageResolver returns that
            // instance.
            m_AlarmPointActionMessageResolver = new AlarmPointActionMessageResolver();
        }
        
        public override Graph Copy()
        {
            return Copy<AlarmGraph>();
        }

        public override bool ValidateAndExtend(Group parentGroup, bool isPrototype, out string errorMessage)
        {
            var res = base.ValidateAndExtend(parentGroup, isPrototype, out errorMessage);

            if (!isPrototype) //do it only once 
            {
                if ((res) && (parentGroup is AlarmGroup alParentGroup))
                {
                    // The graph's filter takes precedence over the group's; when neither is set,
                    // no condition is changed.
                    var finalAlarmGraphStateFilter = AlarmStateFilter ?? alParentGroup.AlarmStateFilter;
                    if (finalAlarmGraphStateFilter != null)
                    {
                        //go recursively through all conditions and transitions and fix AlarmPointCondition AlarmStateFilters settings
                        //once set here in the init phase, this filter is not changed during the lifetime of the group
                        CheckConditionAlarmStateFilter(finalAlarmGraphStateFilter, GlobalCondition);
                        CheckConditionAlarmStateFilter(finalAlarmGraphStateFilter, GraphRepetitionCondition);
                        CheckConditionAlarmStateFilter(finalAlarmGraphStateFilter, RestartCondition);
                        // Each boot and restart transition starts with an empty visited list, so a
                        // transition shared by two roots is walked twice. This does no harm,
                        // because filters that are already set are not overwritten.
                        if (BootTransitions != null)
                            foreach (Transition transition in BootTransitions)
                                CheckTransitionAlarmStateFilter(finalAlarmGraphStateFilter, transition, new List<Transition>());
                        if (RestartTransitions != null)
                            foreach (Transition transition in RestartTransitions)
                                CheckTransitionAlarmStateFilter(finalAlarmGraphStateFilter, transition, new List<Transition>());
                    }
                }
            }
            return res;
        }


        public override void UpdateInstanceFromPrototype<T>(PrototypeDefinition<T> prototypeDef)
        {
            var type = ((object)prototypeDef.PrototypeObject).GetType();
            // Only an exact AlarmGraph runtime type is accepted; a subclass or any other graph
            // type throws.
            if (type == typeof(AlarmGraph))
            {
                base.UpdateInstanceFromPrototype<T>(prototypeDef);
                // The filter is taken from a fresh Copy of the prototype rather than from the
                // prototype object itself.
                AlarmGraph src = (prototypeDef.PrototypeObject as Graph).Copy() as AlarmGraph;
                AlarmStateFilter = src.AlarmStateFilter;
            }
            else
                throw new System.Exception("Type for creating new instance from prototype is not AlarmGraph: " + typeof(T).FullName);
        }

        //privates

        private void CheckTransitionAlarmStateFilter(AlarmStateTransitionFilter parentFilter, Transition transition, List<Transition> stackOverflowCheck)
        {
            // The visited list stops the walk at any transition already seen from the same root,
            // so cyclic chains end. For example, the chain A→B→A visits A and B once each.
            if ((transition != null) && (!stackOverflowCheck.Contains(transition)))
            {
                stackOverflowCheck.Add(transition);
                CheckConditionAlarmStateFilter(parentFilter, transition.Condition);
                if (transition.Item?.Transitions != null)
                {
                    foreach (Transition tr in transition.Item.Transitions)
                        CheckTransitionAlarmStateFilter(parentFilter, tr, stackOverflowCheck);
                }
            }
        }

        private void CheckConditionAlarmStateFilter(AlarmStateTransitionFilter parentFilter, ICondition condition)
        {
            // An alarm point condition that already has a filter keeps it, so an explicit setting
            // wins over the inherited one. The recursion into wrapped conditions continues in
            // either case.
            if (condition != null)
            {
                //whatever is the type of condition -> is condition AlarmPoint type?
                if ((condition is Condition.AlarmPointConditionBase apCondition) && (apCondition.AlarmStateFilter == null))
                    apCondition.AlarmStateFilter = parentFilter;

                //go recurse deeper, if SingleConditionBase/MultipleConditionBase
                if (condition is SingleConditionBase singleCondition)
                    CheckConditionAlarmStateFilter(parentFilter, singleCondition.Condition);
                // A multiple condition whose Conditions list is null is skipped.
                if (condition is MultipleConditionBase multiCondition)
                {
                    if (multiCondition.Conditions != null)
                        foreach (ICondition cond in multiCondition.Conditions)
                            CheckConditionAlarmStateFilter(parentFilter, cond);
                }
            }
        }

        public override IActionMessageResolver GetActionMessageResolver()
        {
            return m_AlarmPointActionMessageResolver;
        }
    }
}
