/*
 * Holds the runtime state of one graph inside a group: the transitions it is currently positioned
 * on, how many times each action has fired, and a context built from the parent group and graph.
 * The public constructor wires the parent graph, group and context. Callers bump action counters
 * through IncreaseRepetitionCount, and read IsActive and GraphActionsLoopCount to decide what
 * happens next.
 */
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Core;
using RALROVO.NotificationLibrary.Shared.Core.Eval;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.NotificationLibrary.Shared.Data
{
    public class GraphState
    {
        #region readonly properties

        public Graph ParentGraph_ForReadOnly { get; }
        public Group ParentGroup_ForReadOnly { get; }
        public GraphStateCtx GraphStateInnerCtx { get; }
        #endregion

        #region Rw properties that can be passed into node process

        /// <summary>
        /// IsActive compares this list to the graph's BootTransitions by reference, not by content,
        /// so assigning that very list object makes the graph count as inactive.
        /// </summary>
        public List<Transition> GraphActualItems { get; set; }
        public Dictionary<RALROVO.NotificationLibrary.Shared.Action.Actions, int> ActionsRepetitionCount { get; set; }
        public bool IsInPassiveEnd { get; set; }
        public DateTime ActiveStartTime { get; set; }
        public int GraphRepetitionCount { get; set; }

        #endregion

        /// <summary>
        /// Необходимо для десериализации
        /// </summary>
        private GraphState(ILoggerFactory loggerFactory)
        {
            // Only the two collections are set here; the parent graph, parent group and context
            // stay null unless the public constructor runs.
            GraphActualItems = new List<Transition>();
            ActionsRepetitionCount = new Dictionary<Actions, int>();
        }

        /// <summary>
        /// Нормальный конструктор
        /// </summary>
        public GraphState(ILoggerFactory loggerFactory, Graph parentGraph, Group parentGroup)
            : this(loggerFactory)
        {
            ParentGraph_ForReadOnly = parentGraph;
            ParentGroup_ForReadOnly = parentGroup;
            GraphStateInnerCtx = new GraphStateCtx(loggerFactory, parentGroup, parentGraph);
        }

        /// <summary>
        /// A null argument is ignored. The first call for an Actions key stores 0 and then
        /// increments it, so its count becomes 1. Keys are matched by the Actions type's own
        /// equality. When the action's id equals the reserved graph-repetition id,
        /// GraphRepetitionCount is increased as well.
        /// </summary>
        public void IncreaseRepetitionCount(RALROVO.NotificationLibrary.Shared.Action.Actions actions)
        {
            if (actions != null)
            {
                if (!ActionsRepetitionCount.ContainsKey(actions))
                {
                    ActionsRepetitionCount.Add(actions, 0);
                }

                ActionsRepetitionCount[actions]++;

                if (actions.Id == Shared.Const.ReservedIds.GraphRepetitionActionDefaultId)
                {
                    GraphRepetitionCount++;
                }
            }
        }

        public bool IsActive
        {
            get
            {
                // Inactive when the list is empty or is the same object as the graph's boot
                // transitions.
                return GraphActualItems.Count > 0 && !object.ReferenceEquals(ParentGraph_ForReadOnly.BootTransitions, GraphActualItems);
            }
        }

        /// <summary>
        /// Количество повторений графа
        /// </summary>
        public int GraphActionsLoopCount
        {
            get
            {
                // With no action counted yet the highest count is taken as 0.
                int iMaxValue = ActionsRepetitionCount.Select(ac => ac.Value).DefaultIfEmpty(0).Max();
                // The first firing is not counted as a repeat. For counts {A:3, B:1}, the maximum
                // is 3 and the result is 2. A maximum of 0 gives max(0, -1) = 0.
                return Math.Max(0, iMaxValue - 1);
            }
        }
    }
}
