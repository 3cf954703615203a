/*
 * Holds a workflow graph: boot transitions lead to Start items, which chain through
 * condition-guarded transitions to further items, plus separate restart transitions, graph-level
 * conditions and custom values. ValidateAndExtend is the entry point. The private Validate walks
 * the whole reachable graph, checking ids, item types, loops and actions. Only if that passes does
 * GraphExtensionByGraphRepetition wire every leaf back to the boot transitions. The result is
 * stored in m_IsRunnableByValidation and LastValidationMessage, and IsRunnable combines it with
 * Enabled. Every walk keeps visited objects in lists so cyclic graphs terminate, and
 * UpdateInstanceFromPrototype refreshes an instance's structure from a JSON copy of its prototype.
 */
namespace RALROVO.NotificationLibrary.Shared.Data
{
    using RALROVO.NotificationLibrary.Shared.Action;
    using RALROVO.NotificationLibrary.Shared.Condition;
    using RALROVO.NotificationLibrary.Shared.Const;
    using RALROVO.NotificationLibrary.Shared.CustomValue;
    using RALROVO.NotificationLibrary.Shared.Data.Persistence;
    using RALROVO.NotificationLibrary.Shared.Persistence;
    using RALROVO.NotificationLibrary.Shared.Prototype;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class Graph : PrototypeImplBase, IJsonType, IDataWithId
    {
        /// <summary>
        /// JsonProperty makes Newtonsoft include this private field under the given name, so the
        /// validation result is part of the JSON form. It stays false until ValidateAndExtend
        /// succeeds.
        /// </summary>
        [JsonProperty(PropertyName = "IsRunnableByValidation")]
        private bool m_IsRunnableByValidation = false;

        /// <summary>
        /// Supplies the resolver passed to every action validation, both in restart transitions and
        /// in GraphLevelValidator.
        /// </summary>
        public abstract IActionMessageResolver GetActionMessageResolver();

        /// <summary>
        /// An empty Id and Version make Validate fail until both are set.
        /// </summary>
        public Graph(): this(Guid.Empty, string.Empty)
        {
        }

        public Graph(Guid id, string version) : base()
        {
            // The lists start non-null, but Validate still checks BootTransitions for null because
            // the public setters may replace them.
            this.BootTransitions = new List<Transition>();
            this.RestartTransitions = new List<Transition>();
            this.CustomValues = new List<ICustomValue>();

            this.Id = id;
            this.Version = version;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public DateTime LastUpdate { get; set; }

        public bool GraphContainsInternalLoop { get; set; }

        /// <summary>
        /// GraphExtensionByGraphRepetition may raise this to at least GraphRepetitionLimit.
        /// </summary>
        public int ActionLoopLimit { get; set; }

        public List<Transition> BootTransitions { get; set; }

        public List<Transition> RestartTransitions { get; set; }

        public ICondition GlobalCondition { get; set; }

        public ICondition RestartCondition { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// True only after a successful ValidateAndExtend while Enabled. A disabled graph that
        /// passes its reduced validation stays non-runnable.
        /// </summary>
        public bool IsRunnable { get { return m_IsRunnableByValidation && this.Enabled; } }

        public string Comment { get; set; }

        public bool GraphRepetitionEnabled { get; set; }

        public int GraphRepetitionLimit { get; set; }

        public ICondition GraphRepetitionCondition { get; set; }

        public List<ICustomValue> CustomValues { get; set; }

        public string LastValidationMessage { get; private set; }

        /// <summary>
        /// Set once the repetition extension has been considered, even if no leaves were found, so
        /// the extension is never applied twice.
        /// </summary>
        public bool IsGraphExtendetByGraphRepetition { get; private set; }

        public static string PrototypeType { get { return "Graph"; } }

        /// <summary>
        /// A non-referenced graph counts as empty when it has no boot transitions. A referenced one
        /// counts as empty when it is not prototyped or has no PrototypeId, whatever its own
        /// transitions hold.
        /// </summary>
        public bool GetIsGraphEmpty()
        {
            if (!this.IsReferenced)
            {
                return this.BootTransitions == null || this.BootTransitions.Count == 0;
            }

            return (!this.IsPrototyped || this.PrototypeId == Guid.Empty);
        }

        public virtual Graph Copy()
        {
            return this.Copy<Graph>();
        }

        /// <summary>
        /// Copies by serializing to JSON text and deserializing that text, so the result is a new
        /// object rather than a reference to this one. Derived types call this with their own type.
        /// </summary>
        protected T Copy<T>() where T : Graph
        {
            string prototypeAsJsonText = Json.SerializeGraph((T)this);

            T prototypeGraph = Json.DeserializeGraph<T>(prototypeAsJsonText);

            return prototypeGraph;
        }

        public override void UpdateInstanceFromPrototype<T>(PrototypeDefinition<T> prototypeDef)
        {
            if (typeof(T) == typeof(Graph))
            {
                // The prototype is copied first, so this instance does not share transition,
                // condition or custom value objects with the prototype object.
                Graph prototypeGraph = (prototypeDef.PrototypeObject as Graph).Copy();

                // Only structure and repetition settings are taken over. Id, Name, Version,
                // LastUpdate and Comment keep this instance's values.
                this.GraphContainsInternalLoop = prototypeGraph.GraphContainsInternalLoop;
                this.ActionLoopLimit = prototypeGraph.ActionLoopLimit;
                this.BootTransitions = prototypeGraph.BootTransitions;
                this.RestartTransitions = prototypeGraph.RestartTransitions;
                this.GlobalCondition = prototypeGraph.GlobalCondition;
                this.RestartCondition = prototypeGraph.RestartCondition;
                this.GraphRepetitionEnabled = prototypeGraph.GraphRepetitionEnabled;
                this.GraphRepetitionLimit = prototypeGraph.GraphRepetitionLimit;
                this.GraphRepetitionCondition = prototypeGraph.GraphRepetitionCondition;
                this.CustomValues = prototypeGraph.CustomValues;

                // The instance stays enabled only if both are enabled: a disabled prototype
                // disables it, but an enabled prototype never re-enables a disabled instance.
                this.Enabled &= prototypeGraph.Enabled;

                this.PrototypeName = prototypeDef.PrototypeName;
                this.PrototypeVersion = prototypeDef.PrototypeVersion;

                // Validate reads this flag to skip its reserved-id check.
                this.IsPrototypeEvaluated = true;
            }
            else
            {
                // Only PrototypeDefinition<Graph> is accepted; any other type argument throws
                // instead of being ignored.
                throw new Exception("Type for creating new instance from prototype is not Graph: " + typeof(T).FullName);
            }
        }

        /// <summary>
        /// Validation runs first and the extension only on success. After extension, later
        /// validations skip the reserved-id check, because the graph then holds the reserved
        /// repetition ids.
        /// </summary>
        public virtual bool ValidateAndExtend(Group parentGroup, bool isPrototype, out string errorMessage)
        {
            bool isValid = this.Validate(out errorMessage);

            if (isValid)
            {
                this.GraphExtensionByGraphRepetition();
            }
            
            // Stored after both steps, so a failed validation also clears an earlier runnable
            // state.
            this.m_IsRunnableByValidation = isValid;
            this.LastValidationMessage = errorMessage;

            return isValid;
        }

        public virtual ResolverData GetResolverData()
        {
            ResolverData retVal = new ResolverData("GRAPH");

            // The type is taken from the value or an empty string, so a null Name still reports
            // string instead of throwing on a null GetType call.
            retVal.Add("Name", (this.Name ?? string.Empty).GetType(), this.Name);
            retVal.Add("Version", (this.Version ?? string.Empty).GetType(), this.Version);
            retVal.Add("LastUpdate", this.LastUpdate.GetType(), this.LastUpdate);
            retVal.Add("Comment", (this.Comment ?? string.Empty).GetType(), this.Comment);

            return retVal;
        }

        public override string ToString()
        {
            return string.Format("Id:{0} Name:{1} ({2})", this.Id, this.Name, this.Comment);
        }

        /// <summary>
        /// Turns the graph into a loop. Every leaf reachable from the boot transitions gets one
        /// extra transition, guarded by GraphRepetitionCondition, to a synthetic End item whose
        /// Transitions is the BootTransitions list itself. Passing that item leads straight back to
        /// the Start items.
        /// </summary>
        private void GraphExtensionByGraphRepetition()
        {
            // Runs only when repetition is enabled with a positive limit and no earlier extension
            // happened. A limit of 0 leaves the graph unchanged.
            if (this.GraphRepetitionEnabled && this.GraphRepetitionLimit > 0 && !this.IsGraphExtendetByGraphRepetition)
            {
                List<GraphItem> leafGraphItems = new List<GraphItem>();
                // Each boot item is walked with a fresh visited list, so the leaves below every
                // Start item are gathered.
                foreach (GraphItem leaf in this.BootTransitions.Select(bt => bt.Item))
                {
                    leafGraphItems.AddRange(this.GetAllGraphItemsWithoutTransitions(leaf, new List<GraphItem>()));
                }

                // With no leaves there is nothing to wire back, but the graph is still marked as
                // considered below.
                if(leafGraphItems.Count > 0)
                {
                    ICondition repCond = this.GraphRepetitionCondition;
                    // The transition, item and action use reserved ids that Validate rejects in
                    // user-supplied parts of the graph.
                    GraphItem repItem = new GraphItem(ReservedIds.GraphRepetitionGraphItemDefaultId, GraphItemType.End) { Transitions = this.BootTransitions, Action = new Actions(ReservedIds.GraphRepetitionActionDefaultId) };
                    Transition repTrans = new Transition(ReservedIds.GraphRepetitionTransitionDefaultId, repCond, repItem);

                    foreach(GraphItem li in leafGraphItems)
                    {
                        if (li.Transitions == null)
                        {
                            li.Transitions = new List<Transition>();
                        }

                        // A former End leaf now has an outgoing transition, so it becomes Middle,
                        // leaving the synthetic item as the End on this path.
                        if(li.ItemType == GraphItemType.End)
                        {
                            li.ItemType = GraphItemType.Middle;
                        }

                        // The same transition object is added to every leaf, so all leaves lead to
                        // the one synthetic item.
                        li.Transitions.Add(repTrans);
                    }

                    // The graph now loops, so it is flagged and its loop limit raised. With
                    // GraphRepetitionLimit 5 and ActionLoopLimit 3, the limit becomes 5; an
                    // ActionLoopLimit of 8 is kept.
                    this.GraphContainsInternalLoop = true;
                    if (this.ActionLoopLimit < this.GraphRepetitionLimit)
                    {
                        this.ActionLoopLimit = this.GraphRepetitionLimit;
                    }
                }

                this.IsGraphExtendetByGraphRepetition = true;
            }
        }

        /// <summary>
        /// Depth-first walk returning the items whose Transitions is null or empty.
        /// checkedGraphItems is shared through the recursion, so each item is visited once and
        /// cycles end. Example: for A to B to C plus A to D, it yields C and D.
        /// </summary>
        private List<GraphItem> GetAllGraphItemsWithoutTransitions(GraphItem graphItem, List<GraphItem> checkedGraphItems)
        {
            List<GraphItem> retVal = new List<GraphItem>();
            if(graphItem != null && !checkedGraphItems.Contains(graphItem))
            {
                checkedGraphItems.Add(graphItem);

                if (graphItem.Transitions == null || graphItem.Transitions.Count == 0)
                {
                    retVal.Add(graphItem);
                }
                else
                {
                    foreach (Transition tr in graphItem.Transitions)
                    {
                        retVal.AddRange(this.GetAllGraphItemsWithoutTransitions(tr.Item, checkedGraphItems));
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Collects every failure as text ending in "; " and returns false on any; appending to the
        /// initial null treats it as empty. Checks run in three stages, returning early after the
        /// basic and the structural stage, so later stages can rely on boot transitions existing
        /// and pointing to Start items.
        /// </summary>
        private bool Validate(out string errorMessage)
        {
            errorMessage = null;

            bool isValidResult = true;

            // Graph
            if (this.Id == Guid.Empty || string.IsNullOrEmpty(this.Version))
            {
                errorMessage += "Graph does not contain Id or Version; ";
                isValidResult = false;
            }

            // Graph: More deep check if Graph/prototype is enabled
            if (this.Enabled)
            {
                // Global Condition can be null

                if (this.BootTransitions == null || this.BootTransitions.Count == 0)
                {
                    errorMessage += "Graph does not contain BootTransitions; ";
                    isValidResult = false;
                }
                // Every boot transition must point to a Start item; a single null item or wrong
                // type fails the graph.
                if(this.BootTransitions != null && this.BootTransitions.Any(bt => bt.Item == null || bt.Item.ItemType != GraphItemType.Start))
                {
                    errorMessage += "BootTransitions has not GraphItem or GrapItem is not flagged as GraphItemType.Start; ";
                    isValidResult = false;
                }
                
                if (this.IsPrototyped)
                {
                    if (this.PrototypeId == Guid.Empty || string.IsNullOrEmpty(this.PrototypeName) || string.IsNullOrEmpty(this.PrototypeVersion))
                    {
                        errorMessage += "Graph has prototype mark, but PrototypeId, PrototypeName or PrototypeVersion is empty; ";
                        isValidResult = false;
                    }
                }

                if (!isValidResult)
                {
                    return isValidResult; // Basic requests failed.
                }

                // Each of the four uniqueness checks starts with fresh lists, so ids must be
                // unique within transitions, items, conditions and actions separately, not across
                // these kinds. The same object reached twice counts once, while two different
                // objects with the same Id fail.
                if (!this.CheckUniqueIds(this.BootTransitions, new List<Guid>(), new List<Transition>(), new List<IDataWithId>(), transition => { return new[] { transition }; }))
                {
                    errorMessage += "Graph transitions IDs are not unique; ";
                    isValidResult = false;
                }

                if (!this.CheckUniqueIds(this.BootTransitions, new List<Guid>(), new List<Transition>(), new List<IDataWithId>(), transition => { return new[] { transition.Item }; }))
                {
                    errorMessage += "Graph graphItems IDs are not unique; ";
                    isValidResult = false;
                }

                // Each transition contributes its condition together with the conditions nested
                // inside it.
                if (!this.CheckUniqueIds(this.BootTransitions, new List<Guid>(), new List<Transition>(), new List<IDataWithId>(), transition => { return transition.Condition.GetInnerConditionsAndSelf(); }))
                {
                    errorMessage += "Graph conditions IDs are not unique; ";
                    isValidResult = false;
                }

                // The null-conditional access yields null for items without actions, and
                // CheckUniqueIds skips a null result.
                if (!this.CheckUniqueIds(this.BootTransitions, new List<Guid>(), new List<Transition>(), new List<IDataWithId>(), transition => { return transition.Item?.Action?.ActionList; }))
                {
                    errorMessage += "Graph actions IDs are not unique; ";
                    isValidResult = false;
                }

                // GraphLevelValidator fills this with every reachable item, mapped to how many
                // extra times it was reached; 0 means it was reached once.
                Dictionary<GraphItem, int> overflowCheck = new Dictionary<GraphItem, int>();
                Tuple<bool /* isValid */, string /* errorMessage */> levelValidatorResult = this.GraphLevelValidator(this.BootTransitions, this.GraphContainsInternalLoop, overflowCheck);
                // Nested messages are appended and the results are combined with AND, so one
                // failure anywhere marks the graph invalid.
                errorMessage += levelValidatorResult.Item2;
                isValidResult &= levelValidatorResult.Item1;

                // When the walk found a different number of items than there are boot transitions,
                // at least one item must be End. Example: one boot transition to a Start with one
                // child gives 2 entries against 1, so an End item is required.
                if (overflowCheck.Count != this.BootTransitions.Count())
                {
                    if (!overflowCheck.Any(g => g.Key.ItemType == GraphItemType.End))
                    {
                        errorMessage += "GrapItem with GraphItemType.End flag not found; ";
                        isValidResult = false;
                    }
                }
                

                // A graph flagged as looping must have some item reached more than once.
                if (this.GraphContainsInternalLoop)
                {
                    if (overflowCheck.All(g => g.Value == 0))
                    {
                        errorMessage += "GrapItem is flagged as repetitive but no repetition found; ";
                        isValidResult = false;
                    }
                }

                if (!isValidResult)
                {
                    return isValidResult;
                }

                // Restart transitions are checked flat. Each needs an Id and an item with an Id,
                // and that item may not lead further.
                if (this.RestartTransitions != null)
                {
                    foreach (Transition tr in this.RestartTransitions)
                    {
                        if (tr.Item == null || tr.Item.Id == Guid.Empty || tr.Id == Guid.Empty)
                        {
                            errorMessage += string.Format("Transition has not set Id or Item. Id={0}; ", tr.Id);
                            isValidResult = false;
                        }

                        if (tr.Item?.Transitions != null && tr.Item.Transitions.Count > 0)
                        {
                            errorMessage += string.Format("GraphItem can not have Transitions in this case. Id={0}; ", tr.Item?.Id);
                            isValidResult = false;
                        }

                        if (tr.Item?.Action != null)
                        {
                            string msg = "";
                            // Actions are validated against the resolver from the derived class
                            // and this graph's custom values.
                            if (!tr.Item.Action.Validate(this.GetActionMessageResolver(), this.CustomValues, out msg))
                            {
                                errorMessage += string.Format("GraphItem action validation error. Id={0}: Message={1}; ", tr.Item.Action.Id, msg);
                                isValidResult = false;
                            }
                        }
                    }
                }

                // Skipped for graphs filled from a prototype, whose ids were already checked, and
                // for graphs already extended by repetition, which now hold the reserved ids.
                if (!IsPrototypeEvaluated && !this.IsGraphExtendetByGraphRepetition)
                {
                    string strErrMsg = "";
                    if (this.CheckGraphIdsToReservedIds(out strErrMsg))
                    {
                        errorMessage += strErrMsg + "; ";
                        isValidResult = false;
                    }
                }

                // Each custom value needs a Name or an Id, and the values that have them must not
                // repeat them. Example: names "a", "a" and empty give 1 group for 2 named values,
                // which fails; the unnamed value is left out of that count.
                if (this.CustomValues != null && this.CustomValues.Count > 0)
                {
                    if (this.CustomValues.Any(x => string.IsNullOrEmpty(x.Name) && x.Id == Guid.Empty))
                    {
                        errorMessage += string.Format("Graph CustomValues validation error. Name or Id not found; ");
                        isValidResult = false;
                    }

                    if(this.CustomValues.Where(x => !string.IsNullOrEmpty(x.Name)).GroupBy(x => x.Name).Count() != this.CustomValues.Where(x => !string.IsNullOrEmpty(x.Name)).Count() ||
                       this.CustomValues.Where(x => x.Id != Guid.Empty).GroupBy(x => x.Id).Count() != this.CustomValues.Where(x => x.Id != Guid.Empty).Count())
                    {
                        errorMessage += string.Format("Graph CustomValues property Name or Id is not unique; ");
                        isValidResult = false;
                    }

                }
            }
            else
            {
                // A disabled graph only needs Id and Version; if those are set, it validates as
                // true and carries this note as its message.
                errorMessage += "Graph is disabled, internal validation skipped; ";
            }

            return isValidResult;
        }

        /// <summary>
        /// Recursive walk over one level of transitions and everything below it. overflowCheck is
        /// shared, so each item is validated and descended into only on its first visit; later
        /// visits only raise its counter, which keeps cycles finite.
        /// </summary>
        private Tuple<bool /* isValid */, string /* errorMessage */> GraphLevelValidator(List<Transition> graphLevelTransitions, bool isGraphRepetitive, Dictionary<GraphItem, int> overflowCheck)
        {
            bool isValidResult = true;
            string errorMessage = "";
            foreach(Transition transition in graphLevelTransitions)
            {
                if (transition.Id == Guid.Empty || transition.Item == null)
                {
                    isValidResult = false;
                    errorMessage += string.Format("Transition has not set Id or Item. Id={0}; ", transition.Id);
                }

                GraphItem gi = transition.Item;
                // A transition without an item has already been reported above and has nothing to
                // descend into.
                if (gi == null)
                {
                    continue;
                }

                // Without the looping flag, no item may be able to reach itself again through its
                // transitions.
                if (!isGraphRepetitive && this.CheckLoop(gi))
                {
                    isValidResult = false;
                    errorMessage += string.Format("Graph is not set as repetitive, but this transition flows to other graphItem. Id={0}; ", transition.Id);
                }

                if (overflowCheck.ContainsKey(gi))
                {
                    overflowCheck[gi]++;
                }
                else
                {
                    // On the first visit, the counter starts at 0 and the item is validated once.
                    overflowCheck.Add(gi, 0);

                    if (gi.Id == Guid.Empty)
                    {
                        isValidResult = false;
                        errorMessage += string.Format("GraphItem has not set Id. Id={0}; ", gi.Id);
                    }

                    string msg = "";
                    if (gi.Action != null && !gi.Action.Validate(this.GetActionMessageResolver(), this.CustomValues, out msg))
                    {
                        errorMessage += string.Format("GraphItem action validation error. Id={0}: Message={1} ", gi.Action.Id, msg);
                        isValidResult = false;
                    }

                    switch(gi.ItemType)
                    {
                        // In a looping graph a Start item must lead somewhere. Middle items need a
                        // Transitions list, which may be empty. Other types get no extra rule
                        // here.
                        case GraphItemType.Start:
                            if (isGraphRepetitive)
                            {
                                if (gi.Transitions == null || gi.Transitions.Count == 0)
                                {
                                    isValidResult = false;
                                    errorMessage += string.Format("GraphItem has not Transitions but graph is repetitive: {0}; ", gi.Id);
                                }
                            }
                            break;
                        case GraphItemType.Middle:
                            {
                                if (gi.Transitions == null)
                                {
                                    isValidResult = false;
                                    errorMessage += string.Format("GraphItem has not Transitions: {0}; ", gi.Id);
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    // Descends only on the first visit, so a shared item's subtree is checked
                    // once.
                    if(gi.Transitions != null)
                    {
                        Tuple<bool, string> subLevelResult = this.GraphLevelValidator(gi.Transitions, isGraphRepetitive, overflowCheck);
                        isValidResult &= subLevelResult.Item1;
                        errorMessage += subLevelResult.Item2;
                    }
                }
            }
            return new Tuple<bool, string>(isValidResult, errorMessage);
        }

        /// <summary>
        /// Returns true when the item can reach itself through one or more transitions; an item
        /// without transitions never loops.
        /// </summary>
        private bool CheckLoop(GraphItem graphItem)
        {
            if (graphItem != null && graphItem.Transitions != null)
            {
                return this.CheckLoop(graphItem.Transitions.Select(tr => tr.Item), graphItem, new List<GraphItem>());
            }
            return false;
        }

        /// <summary>
        /// Depth-first search for checkedGraphItem among the descendants, with a shared visited
        /// list that stops cycles which bypass it. Example: when checking A, A to B to A returns
        /// true, while A to B to B returns false.
        /// </summary>
        private bool CheckLoop(IEnumerable<GraphItem> graphItems, GraphItem checkedGraphItem, List<GraphItem> overflowCheck)
        {
            foreach (GraphItem gi in graphItems)
            {
                if (gi != null && !overflowCheck.Contains(gi))
                {
                    overflowCheck.Add(gi);
                    if (gi == checkedGraphItem)
                    {
                        return true;
                    }
                    if(gi.Transitions != null)
                    {
                        if(this.CheckLoop(gi.Transitions.Select(tr => tr.Item), checkedGraphItem, overflowCheck))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when a reserved repetition id is found, which Validate treats as an error.
        /// The message lists all four reserved ids, whichever one matched.
        /// </summary>
        private bool CheckGraphIdsToReservedIds(out string errorMessage)
        {
            errorMessage = null;

            bool found = false;

            // Graph-level conditions are compared by their own id only, against the reserved
            // condition id.
            found |= this.GlobalCondition != null && this.GlobalCondition.GetId() == ReservedIds.GraphRepetitionConditionDefaultId;
            found |= this.RestartCondition != null && this.RestartCondition.GetId() == ReservedIds.GraphRepetitionConditionDefaultId;
            found |= this.GraphRepetitionCondition != null && this.GraphRepetitionCondition.GetId() == ReservedIds.GraphRepetitionConditionDefaultId;

            // Each boot and restart transition starts its walk with a fresh visited list.
            found |= this.BootTransitions != null && this.BootTransitions.Any(bt => this.CheckTransitionIdsToReservedIds(bt, new List<Guid>()));
            found |= this.RestartTransitions != null && this.RestartTransitions.Any(rt => this.CheckTransitionIdsToReservedIds(rt, new List<Guid>()));

            if (found)
            {
                errorMessage = string.Format("These IDs are reserved for GraphRepetition: {0},{1},{2},{3}", ReservedIds.GraphRepetitionConditionDefaultId, ReservedIds.GraphRepetitionGraphItemDefaultId, ReservedIds.GraphRepetitionTransitionDefaultId, ReservedIds.GraphRepetitionActionDefaultId);
            }

            return found;
        }

        /// <summary>
        /// Walks the transition and everything reachable from its item, stopping at the first
        /// reserved id. Visited entries are transition Ids, so a transition whose Id was already
        /// seen is not walked again.
        /// </summary>
        private bool CheckTransitionIdsToReservedIds(Transition transition, List<Guid> overflowCheck)
        {
            if(transition != null && !overflowCheck.Contains(transition.Id))
            {
                overflowCheck.Add(transition.Id);

                if(transition.Id == ReservedIds.GraphRepetitionTransitionDefaultId)
                {
                    return true;
                }
                if(transition.Condition != null && transition.Condition.GetId() == ReservedIds.GraphRepetitionConditionDefaultId)
                {
                    return true;
                }
                if(transition.Item != null)
                {
                    if(transition.Item.Id == ReservedIds.GraphRepetitionGraphItemDefaultId)
                    {
                        return true;
                    }
                    if(transition.Item.Action != null && transition.Item.Action.Id ==ReservedIds.GraphRepetitionActionDefaultId)
                    {
                        return true;
                    }

                    // The visited list is passed on, so sibling branches share it.
                    if(transition.Item.Transitions != null && transition.Item.Transitions.Any(t => this.CheckTransitionIdsToReservedIds(t, overflowCheck)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first walk over transitions; passedIds, the visited transitions and the visited
        /// data objects are shared through the recursion. Returns false at the first id seen on two
        /// different objects. Example: X and Y are different objects with Id 1; X records 1, then Y
        /// finds it in passedIds and fails.
        /// </summary>
        private bool CheckUniqueIds(IEnumerable<Transition> transitions, List<Guid> passedIds, List<Transition> overflowCheckTransition, List<IDataWithId> overflowCheckData, Func<Transition, IEnumerable<IDataWithId>> getDataForCheck)
        {
            if(transitions != null)
            {
                foreach(Transition tr in transitions)
                {
                    // Skipping visited transitions keeps cyclic graphs finite, including those
                    // closed by the repetition extension.
                    if (!overflowCheckTransition.Contains(tr))
                    {
                        overflowCheckTransition.Add(tr);

                        var toCheck = getDataForCheck(tr);
                        
                        if(toCheck != null)
                        { 
                            foreach (IDataWithId item in toCheck)
                            {
                                // An object met again through another path is not a duplicate;
                                // only its first encounter records its Id.
                                if (!overflowCheckData.Contains(item))
                                {
                                    overflowCheckData.Add(item);

                                    if (passedIds.Contains(item.Id))
                                    {
                                        return false;
                                    }

                                    passedIds.Add(item.Id);
                                }
                            }
                        }

                        // Descends into the item's outgoing transitions; a null Transitions list
                        // is handled by the null check at the top.
                        if(tr.Item != null)
                        { 
                            if(!this.CheckUniqueIds(tr.Item.Transitions, passedIds, overflowCheckTransition, overflowCheckData, getDataForCheck))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }
    }
}
