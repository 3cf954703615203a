/*
 * Supplies the concrete conditions: fixed weekend and workday sets, user-defined weekdays, time
 * windows and dates, a fixed list of calendar days, and a delay that turns true a set time after
 * initialization. Each calendar condition only fills the list its base evaluates, and its
 * parameterless constructor chains to an empty Guid with context changes enabled. GetConditionType
 * returns a fixed type string per class. ConditionDelay is the only one here with runtime state,
 * and it stores its start time as ticks through the base persistence methods.
 */
using RALROVO.NotificationLibrary.Shared;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public class ConditionWeekend : DayConditionBase
    {
        public ConditionWeekend()
            : this(Guid.Empty, true)
        { }

        public ConditionWeekend(Guid id, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            // Saturday is 6 and Sunday is 0, so the base matches both UTC weekend days.
            EnabledDays = new List<int>() { (int)DayOfWeek.Saturday, (int)DayOfWeek.Sunday };
        }

        public override string GetConditionType()
        {
            return "week";
        }
    }

    public class ConditionWorkDay : DayConditionBase
    {
        public ConditionWorkDay()
            : this(Guid.Empty, true)
        { }

        public ConditionWorkDay(Guid id, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            EnabledDays = new List<int>() { (int)DayOfWeek.Monday, (int)DayOfWeek.Tuesday, (int)DayOfWeek.Wednesday, (int)DayOfWeek.Thursday, (int)DayOfWeek.Friday };
        }

        public override string GetConditionType()
        {
            return "workDay";
        }
    }

    public class ConditionCustomDay : DayConditionBase
    {
        /// <summary>
        /// Aliases the base list: the getter and setter read and replace EnabledDays directly
        /// without copying, so later edits to an assigned list change what Evaluate sees.
        /// </summary>
        public List<int> CustomDays
        {
            get { return EnabledDays; }
            set { EnabledDays = value; }
        }

        public ConditionCustomDay()
            : this(Guid.Empty, null, true)
        { }

        public ConditionCustomDay(Guid id, List<int> customDays, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            // A null list keeps the empty list the base constructor created.
            if (customDays != null) { CustomDays = customDays; }
        }

        public override string GetConditionType()
        {
            return "conditionCustomDay";
        }
    }

    public class ConditionCustomTimeInDay : TimeConditionBase
    {
        public List<Tuple<TimeSpan, TimeSpan>> CustomTimes
        {
            get { return EnabledTimes; }
            set { EnabledTimes = value; }
        }

        public ConditionCustomTimeInDay()
            : this(Guid.Empty, null, true)
        { }

        public ConditionCustomTimeInDay(Guid id, List<Tuple<TimeSpan, TimeSpan>> customTimes, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            // A null argument keeps the empty list from the base constructor.
            if (customTimes != null) { CustomTimes = customTimes; }
        }

        /// <summary>
        /// Has the same effect as setting CustomTimes; a null argument makes Evaluate return false.
        /// </summary>
        public void SetEnableTimes(List<Tuple<TimeSpan, TimeSpan>> times)
        {
            EnabledTimes = times;
        }

        public override string GetConditionType()
        {
            return "ConditionCustomTimeInDay";
        }
    }

    public class ConditionFeastDaysCZ : DateConditionBase
    {
        public ConditionFeastDaysCZ()
            : this(Guid.Empty, true)
        { }

        public ConditionFeastDaysCZ(Guid id, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            // Each entry uses year 1 because the base compares only day and month, so the same
            // entries apply in every year.
            EnabledDates = new List<DateTime>() { new DateTime(1, 1, 1),   // Nový rok
                                                  new DateTime(1, 4, 19),  // Velký pátek
                                                  new DateTime(1, 4, 22),  // Velikonoční pondělí
                                                  new DateTime(1, 5, 1),   // Svátek práce
                                                  new DateTime(1, 5, 8),   // Den vítězství
                                                  new DateTime(1, 7, 5),   // Den slovanských věrozvěstů Cyrila a Metoděje
                                                  new DateTime(1, 7, 6),   // Den upálení mistra Jana Husa
                                                  new DateTime(1, 9, 28),  // Den české státnosti
                                                  new DateTime(1, 10, 28), // Den vzniku samostatného československého státu
                                                  new DateTime(1, 11, 17), // Den boje za svobodu a demokracii
                                                  new DateTime(1, 12, 24), // Štědrý den
                                                  new DateTime(1, 12, 25), // 1. svátek vánoční
                                                  new DateTime(1, 12, 26)  // 2. svátek vánoční
                                                };
        }

        public override string GetConditionType()
        {
            return "FeastDaysCZ";
        }
    }

    public class ConditionCustomDates : DateConditionBase
    {
        public List<DateTime> CustomDates
        {
            get { return EnabledDates; }
            set { EnabledDates = value; }
        }

        public ConditionCustomDates()
            : this(Guid.Empty, null, true)
        { }

        public ConditionCustomDates(Guid id, List<DateTime> customDates, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            // A null argument keeps the empty list from the base constructor.
            if (customDates != null) { CustomDates = customDates; }
        }

        public override string GetConditionType()
        {
            return "ConditionCustomDates";
        }
    }

    public class ConditionDelay : ConditionWithoutInnerConditions
    {
        public TimeSpan? Delay { get; set; }

        /// <summary>
        /// Start time of the delay, set by Initialize or restored from the store; null until then.
        /// </summary>
        DateTime? m_Initialized;

        public ConditionDelay()
            : this(Guid.Empty, null, true)
        { }

        public ConditionDelay(Guid id, TimeSpan? delay, bool enableChangeGraphCtxData)
            : base(id, enableChangeGraphCtxData)
        {
            m_Initialized = null;

            Delay = delay;
        }

        public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
        {
            // Each call restarts the delay from now, so calling Initialize again resets it.
            m_Initialized = DateTime.UtcNow;
        }

        public override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
        {
            // With a delay configured, evaluating before Initialize or InitializeFromStore throws.
            if (Delay != null && !m_Initialized.HasValue)
            {
                throw new Exception("Condition is not initialized");
            }

            // Example: with a Delay of 30 s and a start at T, the result is false at T+10 s and
            // true from T+30 s on. With no Delay, the result is always true.
            bool result = (Delay != null) ? (DateTime.UtcNow - m_Initialized) >= Delay : true;
            return new ConditionEvalResult(result);
        }

        public override string GetConditionType()
        {
            return "delay";
        }

        public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
        {
            // Runs Initialize first, so an empty stored string still gives a start time of now.
            Initialize(conditionEvalCtx, loggerFactory);

            if (!string.IsNullOrEmpty(serializedObjectFromStore))
            {
                // Expects the tick count written by GetSerializedObjectForStore; long.Parse throws
                // on anything else. DateTime subtraction ignores Kind, so the restored value
                // compares with UtcNow by ticks.
                m_Initialized = new DateTime(long.Parse(serializedObjectFromStore));
            }
        }

        public override string GetSerializedObjectForStore()
        {
            // An uninitialized delay stores an empty string, which InitializeFromStore treats as
            // starting now.
            if (m_Initialized.HasValue)
            {
                return m_Initialized.Value.Ticks.ToString();
            }

            return string.Empty;
        }
    }
}
