/*
 * Describes one graph edge: an id, the condition that guards it and the graph item it leads to.
 * GetTransitionAsString renders it for display.
 */
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Condition;
using System;

namespace RALROVO.NotificationLibrary.Shared.Data
{
    public class Transition
    {
        public Guid Id { get; set; }
        public ICondition Condition { get; set; }
        public GraphItem Item { get; set; }

        /// <summary>
        /// The parameterless form gives an empty Guid and no condition or item, as needed for
        /// deserialization.
        /// </summary>
        public Transition()
            : this(Guid.Empty, null, null)
        { }

        public Transition(Guid id, ICondition cond, GraphItem item)
        {
            Id = id;
            Condition = cond;
            Item = item;
        }

       public string GetTransitionAsString()
        {
            // A missing condition or item is written as "null", for example "null -> null" for a
            // default-constructed transition.
            return string.Format("{0} -> {1}", Condition == null ? "null" : Condition.GetConditionAsString(), Item == null ? "null" : Item.GetGraphItemAsString());
        }
    }
}
