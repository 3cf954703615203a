/*
 * Defines the abstract condition hierarchy that notification graphs evaluate. Every condition
 * carries an Id and two flags that decide whether a successful evaluation may change the shared
 * graph context. Composites derive from ConditionBaseWithOwnGraphStateCtx, whose sealed Evaluate
 * gives the child logic a lazily built private context, then erases or merges into the caller's
 * context only when the result is true. Leaf conditions derive from
 * ConditionWithoutInnerConditions and test the current UTC date, weekday or time of day.
 * Persistence runs through GetSerializedObjectForStore and InitializeFromStore, which composites
 * pass on to their inner conditions.
 */
using RALROVO.NotificationLibrary.Base.Service;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    /// <summary>
    /// Root of all conditions. It supplies the Id that composites use as the key when persisting
    /// their children, and leaves type name, evaluation, initialization and persistence to
    /// subclasses.
    /// </summary>
    public abstract class ConditionBase : ICondition, IJsonType, IDataWithId
    {
        public Guid Id { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// When true, a successful composite evaluation merges the inner conditions' own contexts
        /// into the caller's graph context. When false, those contexts are not merged.
        /// </summary>
        public bool EnableChangeGraphCtxData { get; set; }
        /// <summary>
        /// Checked before merging: when true and the evaluation succeeds, the caller's graph
        /// context is erased and no merge happens, whatever EnableChangeGraphCtxData says.
        /// </summary>
        public bool EraseGraphCtxData { get; set; }

        /// <summary>
        /// The parameterless form gives an empty Guid, with context changes enabled and erasing
        /// disabled.
        /// </summary>
        public ConditionBase()
            : this(Guid.Empty, true)
        { }

        public ConditionBase(Guid id, bool enableChangeGraphCtxData)
        {
            Id = id;
            EnableChangeGraphCtxData = enableChangeGraphCtxData;
            EraseGraphCtxData = false;
        }

        public Guid GetId()
        {
            return Id;
        }

        public abstract string GetConditionType();

        public abstract void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory);

        public abstract ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx);

        public abstract ConditionWithOwnGraphCtxEvalResult EvaluateWithOwnGraphCtx(ConditionEvalCtx ctxEvalData, GraphStateCtx ownGraphStateCtx);

        /// <summary>
        /// Flattens the condition tree: implementations below return this condition followed by
        /// every nested one.
        /// </summary>
        public abstract IEnumerable<ICondition> GetInnerConditionsAndSelf();

        /// <summary>
        /// Receives the string that GetSerializedObjectForStore produced for the same condition, so
        /// the pair round-trips runtime state through a store.
        /// </summary>
        public abstract void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore);
        public abstract string GetSerializedObjectForStore();
    }

    /// <summary>
    /// Base for composites: subclasses implement EvaluateWithOwnGraphStateCtx, and the sealed
    /// Evaluate decides what reaches the caller's context.
    /// </summary>
    public abstract class ConditionBaseWithOwnGraphStateCtx : ConditionBase
    {
        public ConditionBaseWithOwnGraphStateCtx()
        { }

        public ConditionBaseWithOwnGraphStateCtx(Guid id, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        { }

        public abstract ConditionWithOwnGraphStateCtxEvalResult EvaluateWithOwnGraphStateCtx(ConditionEvalCtx ctxEvalData, Func<GraphStateCtx> ownGraphStateCtxGetter);

        /// <summary>
        /// Does nothing; the composite subclasses below call it before initializing their children.
        /// </summary>
        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
        }

        public sealed override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
        {
            // The getter runs only if the subclass invokes it. Each call builds a new context with
            // null as its first argument, copying group id, graph id and custom values from the
            // caller's context.
            var result = EvaluateWithOwnGraphStateCtx(ctxEvalData, () => new GraphStateCtx(null, graphStateCtx.GroupId, graphStateCtx.GraphId, graphStateCtx.GraphStateCtxCustomValues));
            // A false result leaves the caller's context untouched and is returned as is.
            if (result.Result)
            {
                // Erasing wins over merging: with both flags set, a successful evaluation clears
                // the context and ignores InternalOwnContext.
                if (EraseGraphCtxData)
                {
                    graphStateCtx.EraseContext();
                }
                else if (result.InternalOwnContext != null && result.InternalOwnContext.Count > 0)
                {
                    foreach (var graphCtxTuple in result.InternalOwnContext)
                    {
                        // Entries that are null or have a null Item1 are skipped; Item2 is passed
                        // along with Item1 to the merge.
                        if (graphCtxTuple != null && graphCtxTuple.Item1 != null)
                        {
                            // With EnableChangeGraphCtxData false the loop merges nothing, so the
                            // returned result still carries the inner contexts while the caller's
                            // context stays as it was.
                            if (EnableChangeGraphCtxData)
                            {
                                graphStateCtx.MergeAnotherContext(this, ctxEvalData, graphCtxTuple.Item1, graphCtxTuple.Item2);
                            }
                        }
                    }
                }
            }

            return result;
        }
    }

    public abstract class ConditionWithoutInnerConditions : ConditionBase
    {
        public ConditionWithoutInnerConditions()
        { }

        public ConditionWithoutInnerConditions(Guid id, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        { }

        public sealed override IEnumerable<ICondition> GetInnerConditionsAndSelf()
        {
            // Returns only itself, so flattening a tree stops at a leaf.
            return new ConditionWithoutInnerConditions[] { this };
        }

        public override ConditionWithOwnGraphCtxEvalResult EvaluateWithOwnGraphCtx(ConditionEvalCtx ctxEvalData, GraphStateCtx ownGraphStateCtx)
        {
            // Evaluates with a null graph context and wraps only the boolean. The date, day and
            // time bases below never read the context.
            return new ConditionWithOwnGraphCtxEvalResult(Evaluate(ctxEvalData, null).Result);
        }
    }

    public abstract class SingleConditionBase : ConditionBaseWithOwnGraphStateCtx
    {
        /// <summary>
        /// The single wrapped child. Initialize and both persistence methods tolerate null, but
        /// GetInnerConditionsAndSelf calls it directly and so needs it set.
        /// </summary>
        public ICondition Condition { get; set; }

        public SingleConditionBase()
        { }

        public SingleConditionBase(Guid id, ICondition condition, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            Condition = condition;
        }

        public sealed override IEnumerable<ICondition> GetInnerConditionsAndSelf()
        {
            // Self comes first; Union drops repeats under default equality, so a condition
            // reachable twice appears once.
            return (new SingleConditionBase[] { this }).Union(Condition.GetInnerConditionsAndSelf());
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
            base.Initialize(ctxEvalData, loggerFactory);
            if (Condition != null)
            {
                Condition.Initialize(ctxEvalData, loggerFactory);
            }
        }

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            if (Condition != null)
            {
                // The whole stored string goes to the child unchanged, matching
                // GetSerializedObjectForStore, which returns the child's string unwrapped.
                Condition.InitializeFromStore(conditionEvalCtx, loggerFactory, serializedObjectFromStore);
            }
        }

        public override string GetSerializedObjectForStore()
        {
            // With no child, the stored value is an empty string.
            string serializedCondition = string.Empty;
            if (Condition != null)
            {
                serializedCondition = Condition.GetSerializedObjectForStore();
            }

            return serializedCondition;
        }
    }

    public abstract class MultipleConditionBase : ConditionBaseWithOwnGraphStateCtx
    {
        /// <summary>
        /// Only the id-taking constructor creates this list. After the parameterless one it stays
        /// null until set, which Initialize and the persistence methods check for.
        /// </summary>
        public List<ICondition> Conditions { get; set; }

        public MultipleConditionBase()
        { }

        public MultipleConditionBase(Guid id, IEnumerable<ICondition> conditions, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            // Copies the given items into a new list, so later changes to the caller's sequence do
            // not reach it; null gives an empty list.
            Conditions = new List<ICondition>();
            if (conditions != null)
            {
                Conditions.AddRange(conditions);
            }
        }

        public sealed override IEnumerable<ICondition> GetInnerConditionsAndSelf()
        {
            // Flattens depth first: self, then each child's own flattened sequence in list order,
            // with Union removing repeats.
            return (new MultipleConditionBase[] { this }).Union(Conditions.SelectMany(c => c.GetInnerConditionsAndSelf()));
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
            base.Initialize(ctxEvalData, loggerFactory);

            if (Conditions != null)
            {
                foreach (ICondition condition in Conditions)
                {
                    condition.Initialize(ctxEvalData, loggerFactory);
                }
            }            
        }

        public override ConditionWithOwnGraphCtxEvalResult EvaluateWithOwnGraphCtx(ConditionEvalCtx ctxEvalData, GraphStateCtx ownGraphStateCtx)
        {
            // Composites support only the getter-based EvaluateWithOwnGraphStateCtx; calling this
            // overload always throws.
            throw new NotImplementedException($"{nameof(MultipleConditionBase)} can not implement EvaluateWithoutCtxMerge()");
        }

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            // The stored form is a JSON map from child Id to that child's own stored string, as
            // written by GetSerializedObjectForStore.
            Dictionary<Guid, string> serializedConditionsInStore = Shared.Persistence.Json.DeserializeCustomObject<Dictionary<Guid, string>>(serializedObjectFromStore);
            if (serializedConditionsInStore != null && Conditions != null)
            {
                foreach (ICondition condition in Conditions)
                {
                    // Children with an entry in the map are restored from it; children without one
                    // get a fresh Initialize instead.
                    if (serializedConditionsInStore.ContainsKey(condition.GetId()))
                    {
                        condition.InitializeFromStore(conditionEvalCtx, loggerFactory, serializedConditionsInStore[condition.GetId()]);
                    }
                    else
                    {
                        condition.Initialize(conditionEvalCtx, loggerFactory);
                    }
                }
            }
            else
            {
                // When nothing usable was stored or there are no children, this falls back to a
                // full Initialize of every child.
                Initialize(conditionEvalCtx, loggerFactory);
            }
        }

        public override string GetSerializedObjectForStore()
        {
            var serializedConditions = new Dictionary<Guid, string>();
            if (Conditions != null)
            {
                foreach (var condition in Conditions)
                {
                    // Child Ids must be distinct: Dictionary.Add throws ArgumentException on a
                    // repeated key, for example two children both left at Guid.Empty.
                    serializedConditions.Add(condition.GetId(), condition.GetSerializedObjectForStore());
                }
            }

            return Shared.Persistence.Json.SerializeCustomObject<Dictionary<Guid, string>>(serializedConditions);
        }
    }

    public abstract class DateConditionBase : ConditionWithoutInnerConditions
    {
        /// <summary>
        /// Dates are matched on day and month only; the year is ignored. The list is null after the
        /// parameterless constructor, which makes Evaluate return false.
        /// </summary>
        protected List<DateTime> EnabledDates { get; set; }

        public DateConditionBase()
        { }

        public DateConditionBase(Guid id, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            EnabledDates = new List<DateTime>();
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        { }

        public sealed override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
        {
            var now = DateTime.UtcNow;
            // Compares against the current UTC date, so the day turns at UTC midnight rather than
            // local midnight. An entry with year 1 matches the same day and month in every year.
            bool result = (EnabledDates != null) && (EnabledDates.Where(d => (d.Day == now.Day) && (d.Month == now.Month)).Count() > 0);
            return new ConditionEvalResult(result);
        }

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            // Nothing is persisted, so restoring only reruns Initialize, which does nothing here.
            Initialize(conditionEvalCtx, loggerFactory);
        }

        public override string GetSerializedObjectForStore()
        {
            return string.Empty;
        }
    }

    public abstract class DayConditionBase : ConditionWithoutInnerConditions
    {
        /// <summary>
        /// Weekdays as DayOfWeek integers, from Sunday as 0 through Saturday as 6.
        /// </summary>
        protected List<int> EnabledDays { get; set; }

        public DayConditionBase()
        { }

        public DayConditionBase(Guid id, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            EnabledDays = new List<int>();
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        { }

        public sealed override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
        {
            // Uses the UTC weekday. For example, a Saturday in UTC gives 6, which matches a list
            // holding 6. A null list yields false.
            bool result = (EnabledDays != null) && EnabledDays.Contains((int)DateTime.UtcNow.DayOfWeek);
            return new ConditionEvalResult(result);
        }

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            Initialize(conditionEvalCtx, loggerFactory);
        }

        public override string GetSerializedObjectForStore()
        {
            return string.Empty;
        }
    }

    public abstract class TimeConditionBase : ConditionWithoutInnerConditions
    {
        /// <summary>
        /// Time-of-day windows as (start, end) pairs, with both ends inclusive.
        /// </summary>
        protected List<Tuple<TimeSpan, TimeSpan>> EnabledTimes { get; set; }

        public TimeConditionBase()
        {
            // Unlike the date and day bases, the parameterless form here also creates an empty
            // list.
            EnabledTimes = new List<Tuple<TimeSpan, TimeSpan>>();
        }

        public TimeConditionBase(Guid id, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            EnabledTimes = new List<Tuple<TimeSpan, TimeSpan>>();
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
            
        }

        public sealed override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
        {
            var now = DateTime.UtcNow;
            // Example: the window (08:00, 17:00) matches UTC times from 08:00 through exactly
            // 17:00. A pair whose start is after its end, such as (22:00, 02:00), matches nothing.
            bool result = (EnabledTimes != null) && (EnabledTimes.Where(t => (t.Item1 <= now.TimeOfDay) && (t.Item2 >= now.TimeOfDay)).Count() > 0);
            return new ConditionEvalResult(result);
        }

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            Initialize(conditionEvalCtx, loggerFactory);
        }

        public override string GetSerializedObjectForStore()
        {
            return string.Empty;
        }
    }
}
