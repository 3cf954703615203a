/*
 * Graph holds a notification flow as a tree of GraphItem nodes reached through Transition objects,
 * starting from BootTransitions, with a separate list of RestartTransitions. An instance can take
 * its structure from a prototype definition, which is deep-copied through a JSON round-trip first.
 * ValidateAndExtend must run before the graph counts as runnable. Validate walks the item tree,
 * checking ids, item types, actions, loops and reserved ids. Only when that succeeds does
 * GraphExtensionByGraphRepetition splice a synthetic repetition item into the tree. The result and
 * message are kept on the instance and read through IsRunnable and LastValidationMessage.
 */
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Const;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using RALROVO.NotificationLibrary.Shared.Persistence;
using RALROVO.NotificationLibrary.Shared.Prototype;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.NotificationLibrary.Shared.Data
{
    public abstract class Graph : PrototypeImplBase, IJsonType
    {
        /// <summary>
        /// Static name that hides the base class's static PrototypeType; PrototypeGraph returns it
        /// as its prototype type.
        /// </summary>
        public static string PrototypeType => "Graph";

        /// <summary>
        /// Supplied by subclasses; every action check in Validate and GraphLevelValidator passes
        /// this resolver to Actions.Validate.
        /// </summary>
        public abstract Action.IActionMessageResolver GetActionMessageResolver();

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Must be true when the item tree can reach an item again. GraphLevelValidator then skips
        /// its loop check, and Validate requires at least one item to be reached more than once.
        /// </summary>
        public bool GraphContainsInternalLoop { get; set; }
        /// <summary>
        /// The repetition extension raises it to GraphRepetitionLimit when it is lower; nothing
        /// here lowers it.
        /// </summary>
        public int ActionLoopLimit { get; set; }
        /// <summary>
        /// Entry points of the graph; an enabled graph needs at least one, and each must point to
        /// an item of type Start.
        /// </summary>
        public List<Transition> BootTransitions { get; set; }
        /// <summary>
        /// Checked apart from the boot walk: each needs an Id and an Item with an Id, and that item
        /// must have no outgoing transitions.
        /// </summary>
        public List<Transition> RestartTransitions { get; set; }

        public ICondition GlobalCondition { get; set; }
        public ICondition RestartCondition { get; set; }

        /// <summary>
        /// A disabled graph is never runnable and skips structural validation; taking a prototype
        /// can only keep it disabled or disable it.
        /// </summary>
        public bool Enabled { get; set; }
        public string Comment { get; set; }

        // GraphRepetition
        public bool GraphRepetitionEnabled { get; set; }
        /// <summary>
        /// Only a value above zero lets the repetition extension run; it is also the lower bound
        /// that ActionLoopLimit is raised to.
        /// </summary>
        public int GraphRepetitionLimit { get; set; }
        /// <summary>
        /// Condition on the single shared transition that the extension adds to every leaf item; it
        /// may be null.
        /// </summary>
        public ICondition GraphRepetitionCondition { get; set; }
        // GraphRepetition extension in validation
        /// <summary>
        /// Is graph able to run. It is set by graph validation
        /// </summary>
        [JsonProperty(PropertyName = "IsRunnableByValidation")]
        private bool m_IsRunnableByValidation;

        /// <summary>
        /// Both the last validation result and Enabled must be true.
        /// </summary>
        public bool IsRunnable => m_IsRunnableByValidation && Enabled;
        public string LastValidationMessage { get; private set; }
        /// <summary>
        /// Set once the extension has run, so a later ValidateAndExtend call does not add the
        /// repetition transition again.
        /// </summary>
        public bool IsGraphExtendetByGraphRepetition { get; private set; }

        /// <summary>
        /// Leaves Id and Version empty, so Validate fails until both are set.
        /// </summary>
        public Graph()
            : this(Guid.Empty, string.Empty)
        { }

        public Graph(Guid id, string version)
        {
            // Both transition lists start empty rather than null.
            BootTransitions = new List<Transition>();
            RestartTransitions = new List<Transition>();

            Id = id;
            Version = version;
        }

        /// <summary>
        /// For an unreferenced graph, empty means no boot transitions. A referenced graph takes its
        /// content from a prototype, so it is empty only when it is not prototyped or has no
        /// PrototypeId.
        /// </summary>
        public bool GetIsGraphEmpty()
        {
            if (IsReferenced == false)
            {
                return BootTransitions == null || BootTransitions.Count == 0;
            }

            return IsPrototyped == false || PrototypeId == Guid.Empty;
        }

        /// <summary>
        /// Produces the line "BOOT =&gt; ", one line per boot transition, the line "RESTART =&gt;
        /// ", then one line per restart transition.
        /// </summary>
        public string GetGraphAsString()
        {
            return
                String.Join(
                    Environment.NewLine,
                    "BOOT => ",
                    String.Join(Environment.NewLine, BootTransitions.Select(x => x.GetTransitionAsString())),
                    "RESTART => ",
                    String.Join(Environment.NewLine, RestartTransitions.Select(x => x.GetTransitionAsString())));
        }

        public virtual Graph Copy()
        {
            return Copy<Graph>();
        }

        /// <summary>
        /// Deep copy by serializing and deserializing with the shared Json settings. Because those
        /// settings preserve references, an item reached from several transitions or through a loop
        /// stays a single shared object in the copy. The cast requires this instance to be a T.
        /// </summary>
        protected T Copy<T>()
            where T : Graph
            =>
            Json.DeserializeGraph<T>(
                Json.SerializeGraph<T>(
                    (T)this));

        /// <summary>
        /// Replaces this instance's structure with a private deep copy of the prototype graph, so
        /// later extension or edits never touch the prototype object. Id, Name, Version, LastUpdate
        /// and Comment stay this instance's own. Enabled is combined with AND: an instance stays
        /// disabled if either side is disabled. Setting IsPrototypeEvaluated makes Validate skip
        /// the reserved-id check.
        /// </summary>
        public override void UpdateInstanceFromPrototype<T>(PrototypeDefinition<T> prototypeDef)
        {
            if (typeof(T) == typeof(Graph))
            {
                Graph prototypeGraph = (prototypeDef.PrototypeObject as Graph).Copy();

                GraphContainsInternalLoop = prototypeGraph.GraphContainsInternalLoop;

                ActionLoopLimit = prototypeGraph.ActionLoopLimit;
                BootTransitions = prototypeGraph.BootTransitions;
                RestartTransitions = prototypeGraph.RestartTransitions;

                GlobalCondition = prototypeGraph.GlobalCondition;
                RestartCondition = prototypeGraph.RestartCondition;

                GraphRepetitionEnabled = prototypeGraph.GraphRepetitionEnabled;
                GraphRepetitionLimit = prototypeGraph.GraphRepetitionLimit;
                GraphRepetitionCondition = prototypeGraph.GraphRepetitionCondition;

                Enabled &= prototypeGraph.Enabled;

                PrototypeName = prototypeDef.PrototypeName;
                PrototypeVersion = prototypeDef.PrototypeVersion;

                IsPrototypeEvaluated = true;
            }
            else
            {
                // Any other T is rejected with an exception that names the requested type.
                throw new Exception("Type for creating new instance from prototype is not Graph: " + typeof(T).FullName);
            }
        }

        /// <summary>
        /// Runs Validate, extends the graph only when it is valid, and records the outcome. A
        /// second call overwrites the stored result and message, but the extension is applied at
        /// most once per instance.
        /// </summary>
        public virtual bool ValidateAndExtend(Group parentGroup, bool isPrototype, out string errorMessage)
        {
            bool valid = Validate(out errorMessage);

            if (valid)
            {
                // valid
                GraphExtensionByGraphRepetition();
            }

            // Stored even when false, so a graph that fails a later validation stops being
            // runnable.
            m_IsRunnableByValidation = valid;
            LastValidationMessage = errorMessage;

            return valid;
        }

        public virtual ResolverData GetResolverData()
        {
            // Exposes the graph's own descriptive values under the GRAPH key. When Name, Version
            // or Comment is null, the type is still recorded as string, because the type comes
            // from the coalesced value.
            ResolverData rd = new ResolverData("GRAPH");

            // Own
            rd.Add("Name", (Name ?? string.Empty).GetType(), Name);
            rd.Add("Version", (Version ?? string.Empty).GetType(), Version);
            rd.Add("LastUpdate", LastUpdate.GetType(), LastUpdate);

            rd.Add("Comment", (Comment ?? string.Empty).GetType(), Comment);

            return rd;
        }

        /// <summary>
        /// Makes the graph loop back to its start. Every leaf item reachable from the boot items
        /// gets one shared transition, guarded by GraphRepetitionCondition, into a synthetic End
        /// item. That item's transitions are the BootTransitions list itself, and its action is an
        /// Actions object under a reserved id. Example: Boot → A (Start) → B (End). B is the only
        /// leaf; it becomes Middle and gains B → R, and R leads back to A. With ActionLoopLimit 2
        /// and GraphRepetitionLimit 5, ActionLoopLimit becomes 5.
        /// </summary>
        private void GraphExtensionByGraphRepetition()
        {
            if (GraphRepetitionEnabled == true && GraphRepetitionLimit > 0 && IsGraphExtendetByGraphRepetition == false)
            {
                List<GraphItem> graphItemColl = new List<GraphItem>();

                foreach (GraphItem item in BootTransitions.Select(bt => bt.Item))
                {
                    // Each boot item is searched with its own fresh visited list.
                    graphItemColl.AddRange(GetAllGraphItemsWithoutTransitions(item, new List<GraphItem>()));
                }

                // When no leaf is found, nothing is added, but the graph is still marked as
                // extended below.
                if (graphItemColl.Count > 0)
                {
                    ICondition condition = GraphRepetitionCondition;
                    GraphItem graphItem = new GraphItem(ReservedIds.GraphRepetitionGraphItemDefaultId, GraphItemType.End)
                    {
                        Transitions = BootTransitions,
                        Action = new Action.Actions(Const.ReservedIds.GraphRepetitionActionDefaultId)
                    };
                    Transition addedTransition = new Transition(ReservedIds.GraphRepetitionTransitionDefaultId, condition, graphItem);

                    foreach (GraphItem itemFromColl in graphItemColl)
                    {
                        if (itemFromColl.Transitions == null)
                        {
                            itemFromColl.Transitions = new List<Transition>();
                        }

                        // A former End item now has an outgoing transition, so it is retyped as
                        // Middle and the synthetic item becomes the End.
                        if (itemFromColl.ItemType == GraphItemType.End)
                        {
                            itemFromColl.ItemType = GraphItemType.Middle;
                        }

                        itemFromColl.Transitions.Add(addedTransition);
                    }

                    GraphContainsInternalLoop = true;
                    if (ActionLoopLimit < GraphRepetitionLimit)
                    {
                        this.ActionLoopLimit = GraphRepetitionLimit;
                    }
                }

                IsGraphExtendetByGraphRepetition = true;
            }
        }

        /// <summary>
        /// Depth-first search that returns the items whose transition list is null or empty.
        /// checkedGraphItems is shared through the recursion and compared by reference, so each
        /// item is visited once and a cycle ends the search instead of recursing forever. A null
        /// item yields an empty list.
        /// </summary>
        private List<GraphItem> GetAllGraphItemsWithoutTransitions(GraphItem graphItem, List<GraphItem> checkedGraphItems)
        {
            List<GraphItem> graphItemsWithoutTransitionsInSubtree = new List<GraphItem>();

            if (graphItem != null && !checkedGraphItems.Contains(graphItem))
            {
                checkedGraphItems.Add(graphItem);

                if (graphItem.Transitions == null || graphItem.Transitions.Count == 0)
                {
                    graphItemsWithoutTransitionsInSubtree.Add(graphItem);
                }
                else
                {
                    foreach (Transition tr in graphItem.Transitions)
                    {
                        graphItemsWithoutTransitionsInSubtree.AddRange(
                            GetAllGraphItemsWithoutTransitions(tr.Item, checkedGraphItems));
                    }
                }
            }

            return graphItemsWithoutTransitionsInSubtree;
        }

        /// <summary>
        /// Checks run in stages and append messages ending in "; " to errorMessage, which starts
        /// null. Id and Version are always checked; the rest only for enabled graphs. The tree walk
        /// runs only when boot transitions, Start types and prototype fields pass. Restart and
        /// reserved-id checks run only when the walk also passes; otherwise the method returns
        /// early. A disabled graph with Id and Version returns true with an explanatory message.
        /// </summary>
        private bool Validate(out string errorMessage)
        {
            errorMessage = null;
            bool valid = true;

            // Graph id
            if (Id == Guid.Empty || string.IsNullOrEmpty(Version))
            {
                errorMessage += "Graph does not contain Id or Version; ";
                valid = false;
            }

            if (Enabled == true)
            {
                // Global booting condition
                _ = GlobalCondition;

                // BootTransitions
                if (BootTransitions == null || BootTransitions.Count == 0)
                {
                    errorMessage += "Graph does not contain BootTransitions; ";
                    valid = false;
                }

                // BootTransitions Items
                if (BootTransitions != null && BootTransitions.Any(bt => bt.Item == null || bt.Item.ItemType != GraphItemType.Start))
                {
                    errorMessage += "BootTransitions has not GraphItem or GrapItem is not flagged as GraphItemType.Start; ";
                    valid = false;
                }

                // Prototype Graph
                if (IsPrototyped)
                {
                    if (PrototypeId == Guid.Empty || string.IsNullOrEmpty(PrototypeName) || string.IsNullOrEmpty(PrototypeVersion))
                    {
                        errorMessage += "Graph has prototype mark, but PrototypeId, PrototypeName or PrototypeVersion is emty; ";
                        valid = false;
                    }
                }

                if (valid == true)
                {
                    // Checking and searching for flood in system
                    Dictionary<GraphItem, int> overflowCheck = new Dictionary<GraphItem, int>();
                    Tuple<bool, string> validateResult =
                        GraphLevelValidator(BootTransitions, GraphContainsInternalLoop, overflowCheck);

                    errorMessage += validateResult.Item2;
                    valid &= validateResult.Item1;

                    // When the walk reaches more items than there are boot transitions, the tree
                    // goes beyond the entry items, and some reached item must then be of type End.
                    // Example: two boot transitions to two Start items with no further items give
                    // 2 against 2, so no End is required.
                    if (overflowCheck.Count != BootTransitions.Count())
                    {
                        if (!overflowCheck.Any(g => g.Key.ItemType == GraphItemType.End))
                        {
                            errorMessage += "GrapItem with GraphItemType.End flag not found; ";
                            valid = false;
                        }
                    }

                    // A graph flagged as looping must have at least one item reached more than
                    // once; all counts at zero fails the flag.
                    if (GraphContainsInternalLoop)
                    {
                        if (overflowCheck.All(g => g.Value == 0))
                        {
                            errorMessage += "GrapItem is flagged as repetitive but no repetition found; ";
                            valid = false;
                        }
                    }

                    // If basic structure is not valid dont continue
                    if (valid == false)
                    {
                        return valid;
                    }

                    // If Action is change graph
                    if (RestartTransitions != null)
                    {
                        foreach (Transition t in RestartTransitions)
                        {
                            if (t.Item == null || t.Item.Id == Guid.Empty ||
                                t.Id == Guid.Empty)
                            {
                                errorMessage += $"Transition has not set Id or Item. Id={t.Id}; ";
                                valid = false;
                            }

                            if (t.Item?.Transitions != null && t.Item.Transitions.Count > 0)
                            {
                                errorMessage += $"GraphItem can not have Transitions in this case. Id={t.Item?.Id}; ";
                                valid = false;
                            }

                            if (t.Item?.Action != null)
                            {
                                string actionErrorMessage = "";
                                if (t.Item.Action.Validate(GetActionMessageResolver(), out actionErrorMessage) ==
                                    false)
                                {
                                    errorMessage +=
                                        $"GraphItem action validation error. Id={t.Item.Action.Id}: Message={actionErrorMessage}; ";
                                    valid = false;
                                }
                            }
                        }
                    }

                    // Checking ids
                    if (!IsPrototypeEvaluated)
                    {
                        string graphIdStructureErrorMessage;
                        if (CheckGraphIdsToReservedIds(out graphIdStructureErrorMessage))
                        {
                            errorMessage += graphIdStructureErrorMessage + "; ";
                            valid = false;
                        }
                    }
                }
            }
            else
            {
                errorMessage += "Graph is disabled, internal validation skipped; ";
            }

            return valid;
        }

        /// <summary>
        /// Recursive depth-first walk over one level of transitions, each of which needs an Id and
        /// an Item. The first time an item is reached, it is added to overflowCheck with 0, checked
        /// for Id, action and type rules, and its own transitions are walked. Every later reach
        /// only increments its count, which keeps the recursion finite on loops. Child results are
        /// ANDed into valid and their messages appended.
        /// </summary>
        private Tuple<bool, string> GraphLevelValidator(
            List<Transition> graphLevelTransitions,
            bool isGraphRepetitive,
            Dictionary<GraphItem, int> overflowCheck)
        {
            bool valid = true;
            string errorMessage = "";

            foreach (Transition t in graphLevelTransitions)
            {
                if (t.Id == Guid.Empty || t.Item == null)
                {
                    valid = false;
                    errorMessage += $"Transition has not set Id or Item. Id={t.Id}; ";
                }

                GraphItem gi = t.Item;
                if (gi == null)
                {
                    continue;
                }

                // GraphItemId check stackoverflow
                if (!isGraphRepetitive && CheckLoop(gi))
                {
                    valid = false;
                    errorMessage += $"Graph is not set as repetitive, but this transition flows to other graphItem. Id={t.Id}; ";
                }

                // GraphItemId overflowCheck
                if (overflowCheck.ContainsKey(gi))
                {
                    overflowCheck[gi]++;
                }
                else
                {
                    overflowCheck.Add(gi, 0);

                    // GraphItem structure
                    if (gi.Id == Guid.Empty)
                    {
                        valid = false;
                        errorMessage += $"GraphItem has not set Id. Id={gi.Id}; ";
                    }

                    // GraphItem actions
                    string actionMessageError;
                    if (gi.Action != null && gi.Action.Validate(GetActionMessageResolver(), out actionMessageError) == false)
                    {
                        errorMessage += $"GraphItem action validation error. Id={gi.Action.Id}: Message={actionMessageError} ";
                        valid = false;
                    }

                    switch (gi.ItemType)
                    {
                        case GraphItemType.Start:
                            {
                                // In a repetitive graph, a Start item must lead somewhere.
                                if (isGraphRepetitive)
                                {
                                    if (gi.Transitions == null || gi.Transitions.Count == 0)
                                    {
                                        valid = false;
                                        errorMessage += $"GraphItem has not Transitions but graph is repetitive: {gi.Id}; ";
                                    }
                                }

                                break;
                            }
                        case GraphItemType.Middle:
                            {
                                // A Middle item must have a transition list, though the list may
                                // be empty.
                                if (gi.Transitions == null)
                                {
                                    valid = false;
                                    errorMessage += $"GraphItem has not Transitions: {gi.Id}; ";
                                }

                                if (gi.Transitions != null)
                                {
                                    if (gi.Transitions.Any(t => t.Condition == null))
                                    {
                                        break;
                                    }
                                }

                                break;
                            }
                        case GraphItemType.End:
                            {
                                if (gi.Transitions != null)
                                {
                                    gi.Transitions.Any(t => t.Condition == null);
                                }
                                break;
                            }
                    }

                    // Recursion happens only on an item's first visit, inside this branch.
                    if (gi.Transitions != null)
                    {
                        Tuple<bool, string> result =
                            GraphLevelValidator(gi.Transitions, isGraphRepetitive, overflowCheck);

                        valid &= result.Item1;
                        errorMessage += result.Item2;
                    }
                }
            }

            return new Tuple<bool, string>(valid, errorMessage);
        }

        /// <summary>
        /// Starts from the item's direct successors, so an item without transitions is never
        /// reported as a loop.
        /// </summary>
        private bool CheckLoop(GraphItem graphItem)
        {
            if (graphItem != null && graphItem.Transitions != null)
            {
                return CheckLoop(graphItem.Transitions.Select(tr => tr.Item), graphItem, new List<GraphItem>());
            }
            return false;
        }

        /// <summary>
        /// Depth-first search with a shared visited list compared by reference; it returns true as
        /// soon as the checked item is reached again. Each item is expanded once, so a loop that
        /// does not pass through the checked item still ends the search.
        /// </summary>
        private bool CheckLoop(IEnumerable<GraphItem> graphItems, GraphItem checkedGraphItem,
            List<GraphItem> overflowCheck)
        {
            foreach (GraphItem item in graphItems)
            {
                if (item != null && !overflowCheck.Contains(item))
                {
                    overflowCheck.Add(item);

                    if (item == checkedGraphItem)
                    {
                        return true;
                    }
                    else if (item.Transitions != null)
                    {
                        if (CheckLoop(item.Transitions.Select(tr => tr.Item), checkedGraphItem,
                            overflowCheck))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true, with a message listing the four reserved ids, when any condition,
        /// transition, item or action in the global, restart or repetition conditions or the boot
        /// or restart trees uses one of them. The local valid accumulates whether such a use was
        /// found.
        /// </summary>
        private bool CheckGraphIdsToReservedIds(out string errorMessage)
        {
            errorMessage = null;
            bool valid = false;

            valid |= GlobalCondition != null && GlobalCondition.GetId() == ReservedIds.GraphRepetitionConditionDefaultId;
            valid |= RestartCondition != null && RestartCondition.GetId() == ReservedIds.GraphRepetitionConditionDefaultId;
            valid |= GraphRepetitionCondition != null && GraphRepetitionCondition.GetId() == ReservedIds.GraphRepetitionConditionDefaultId;
            valid |= BootTransitions != null && BootTransitions.Any(bt => CheckTransitionIdsToReservedIds(bt, new List<Guid>()));
            valid |= RestartTransitions != null && RestartTransitions.Any(rt => CheckTransitionIdsToReservedIds(rt, new List<Guid>()));

            if (valid)
            {
                errorMessage = $"These IDs are reserved for GraphRepetition: {ReservedIds.GraphRepetitionConditionDefaultId},{ReservedIds.GraphRepetitionGraphItemDefaultId},{ReservedIds.GraphRepetitionTransitionDefaultId},{ReservedIds.GraphRepetitionActionDefaultId}";
            }
            return valid;
        }

        /// <summary>
        /// Recursive check of one transition and everything it leads to. Visited transitions are
        /// tracked by Id rather than by reference, so a loop ends when a transition Id repeats. A
        /// null transition yields false.
        /// </summary>
        private bool CheckTransitionIdsToReservedIds(Transition transition, List<Guid> overflowCheck)
        {
            if (transition != null && !overflowCheck.Contains(transition.Id))
            {
                overflowCheck.Add(transition.Id);

                if (transition.Id == ReservedIds.GraphRepetitionTransitionDefaultId)
                {
                    return true;
                }

                if (transition.Condition != null &&
                    transition.Condition.GetId() == ReservedIds.GraphRepetitionConditionDefaultId)
                {
                    return true;
                }

                if (transition.Item != null)
                {
                    if (transition.Item.Id == ReservedIds.GraphRepetitionGraphItemDefaultId)
                    {
                        return true;
                    }

                    if (transition.Item.Action != null &&
                        transition.Item.Action.Id == ReservedIds.GraphRepetitionActionDefaultId)
                    {
                        return true;
                    }

                    if (transition.Item.Transitions != null &&
                        transition.Item.Transitions.Any(t => CheckTransitionIdsToReservedIds(t, overflowCheck)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// A node of the graph holding its type, an optional action and its outgoing transitions. The
    /// parameterless constructor creates a Start item with an empty Id and an empty transition
    /// list.
    /// </summary>
    public class GraphItem
    {
        public Guid Id { get; set; }
        public GraphItemType ItemType { get; set; }
        public Action.Actions Action { get; set; }
        public List<Transition> Transitions { get; set; }

        public GraphItem()
            : this(Guid.Empty, GraphItemType.Start)
        { }

        public GraphItem(Guid id, GraphItemType itemType)
        {
            Transitions = new List<Transition>();

            Id = id;
            ItemType = itemType;
        }

        /// <summary>
        /// Renders "TYPE: actions ---&gt; [transitions]", printing null for a missing action or
        /// transition list.
        /// </summary>
        public string GetGraphItemAsString()
        {
            return
                $"{ItemType.ToString().ToUpper()}: {(Action == null ? "null" : Action.GetActionsAsString())} ---> [{(Transitions == null ? "null" : string.Join("; ", Transitions.Select(t => t.GetTransitionAsString())))}]";
        }
    }
}
