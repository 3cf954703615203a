using System;
using System.Collections.Generic;
using System.Data;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.AlvoTix.Engine;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
    internal class T41_IntervalTimeBase
    {
        private Terminal m_TimeTerminal;
        private Environment m_Environment;
        private DateTime m_EnergeticTime;

        public DateTime Time
        {
            get { return m_EnergeticTime; }
            set { m_EnergeticTime = value; }
        }

        public T41_IntervalTimeBase(Terminal timeTerminal, Environment environment)
        {
            // MinValue is replaced right away by UpdateTime, which runs in the constructor.
            m_EnergeticTime = DateTime.MinValue;

            m_TimeTerminal = timeTerminal;
            m_Environment = environment;

            // Upadetime for the first time...
            this.UpdateTime();
        }

        public void UpdateTime()
        {
            // UpdateTime checks the time and stores it if needed
            if (m_TimeTerminal.Status == TerminalStatus.Good)
            {
                // The cast requires the connected variable to hold a DateTime.
                Time = (DateTime)m_TimeTerminal.Variable.GetValue();
            }
            else  // if it is not connected to any good variable it uses system time
            {
                bool bUpdated;
                Time = (DateTime)m_Environment.TimeTransformations.GetLocalTime(m_Environment.CurrentUtcTime, out bUpdated);
            }
        }
    }
    internal class T41_FixedInterval
    {
        private T41_FixedIntervalKind m_IntervalKind;
        private DateTime m_IntervalStart;
        private T41_IntervalTimeBase m_TimeBase;
        private Terminal m_IntervalStartSignalTerminal;
        private DateTime m_LastSignaledIntervalStart;

        public T41_FixedIntervalKind Interval{ get { return m_IntervalKind;}}
        public DateTime IntervalStart{ get { return m_IntervalStart;}}
        public T41_IntervalTimeBase TimeBase { get { return m_TimeBase;}}

        public T41_FixedInterval(T41_FixedIntervalKind intervalKind, Terminal signalTerminal, T41_IntervalTimeBase timeBase)
        {
            m_IntervalKind = intervalKind;
            m_IntervalStartSignalTerminal = signalTerminal;
            m_TimeBase = timeBase;
            // MinValue means no interval start has been signalled yet.
            m_LastSignaledIntervalStart = DateTime.MinValue;
            if (signalTerminal != null)
            {
                // The pulse output starts low.
                signalTerminal.Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            InitIntervalStart();
        }

        /// <summary>
        /// Classifies the time base against the stored interval and its neighbours of the same
        /// length: Before is the preceding interval, After is the following one, and anything
        /// farther away is Outside.
        /// </summary>
        public T41_IntervalMatch CheckIntervalBoundaries()
        {
            int intervalDuration = this.GetIntervalDurationInSeconds();

            DateTime intervalEndt = m_IntervalStart.AddSeconds(intervalDuration);

            // inside of the interval
            if (m_TimeBase.Time >= m_IntervalStart && m_TimeBase.Time < intervalEndt)
            {
                return T41_IntervalMatch.Inside;
            } 
            // outside of start boundary of interval
            else if (m_TimeBase.Time < m_IntervalStart && m_TimeBase.Time >= m_IntervalStart.AddSeconds(-intervalDuration))
            {
               return T41_IntervalMatch.Before; 
            }
            // outside of end boundary of interval
            else if (m_TimeBase.Time >= intervalEndt && m_TimeBase.Time < intervalEndt.AddSeconds(intervalDuration))
            {
                return T41_IntervalMatch.After;
            }
            // outside of under limit
            else
            {
                return T41_IntervalMatch.Outside;
            }


        }
        public int GetIntervalDurationInSeconds()
        {
            switch (m_IntervalKind)
            { 
                case T41_FixedIntervalKind.Quarter:
                    return 15*60;

                case T41_FixedIntervalKind.Hour:
                    return 60*60;

                case T41_FixedIntervalKind.Day:
                    return 24*60*60;

                case T41_FixedIntervalKind.Week:
                    return 7*24*60*60;

                // The length depends on the month of the stored start. Example: a February 2024
                // start gives 29 * 86400 = 2505600 s.
                case T41_FixedIntervalKind.Month:
                    return DateTime.DaysInMonth(m_IntervalStart.Year, m_IntervalStart.Month) * 24 * 60* 60;

                // The length follows the actual calendar year, so a leap year gives 366 * 86400
                // seconds.
                case T41_FixedIntervalKind.Year:
                    return (int)m_IntervalStart.AddYears(1).Subtract(m_IntervalStart).TotalSeconds;

                // An unknown kind is treated as one hour here, but InitIntervalStart leaves the
                // start unchanged for such a kind.
                default:
                    return 60*60;
            }                    
        }

        public TimeSpan GetDeltaFromIntervalStart()
        {
            TimeSpan deltaTime = m_TimeBase.Time.Subtract(m_IntervalStart);

            return deltaTime;
        }

        /// <summary>
        /// Aligns the start to the calendar boundary that contains the current time base, so the
        /// time base must be up to date before this is called.
        /// </summary>
        public void InitIntervalStart()
        {
            // Initialize the start of the interval to behave like standard defined day or month intervals.
            DateTime timeBase = this.TimeBase.Time;
            switch (m_IntervalKind)
            {
                case T41_FixedIntervalKind.Quarter:
                    m_IntervalStart = new DateTime(
                        timeBase.Year,
                        timeBase.Month,
                        timeBase.Day,
                        timeBase.Hour,
                        (timeBase.Minute / 15) * 15, // no seconds
                        0);
                    break;

                case T41_FixedIntervalKind.Hour:
                    m_IntervalStart = new DateTime(
                        timeBase.Year,
                        timeBase.Month,
                        timeBase.Day,
                        timeBase.Hour,
                        0,
                        0);
                    break;

                case T41_FixedIntervalKind.Day:
                    m_IntervalStart = new DateTime(
                        timeBase.Year,
                        timeBase.Month,
                        timeBase.Day);
                    break;

                case T41_FixedIntervalKind.Week:
                    // First get the start of the day:
                    m_IntervalStart = new DateTime(
                        timeBase.Year,
                        timeBase.Month,
                        timeBase.Day);
                    // Shift the result to the first day of the week -- Monday
                    // NOTE: is the timeBase day of week Monday
                    //       then it returns 0 whic is a displacement in days in Monday to the beginning of the same week.
                    //       For example Monday 15.10.2007 -> 15.10.2007; Wednesday 17.10.2007 -> 15.10.2007; Sunday 21.10.2007 -> 15.10.2007
                    m_IntervalStart = m_IntervalStart.Subtract(TimeSpan.FromDays((timeBase.DayOfWeek - DayOfWeek.Monday + 7) % 7));
                    break;

                case T41_FixedIntervalKind.Month:
                    m_IntervalStart = new DateTime(
                        timeBase.Year,
                        timeBase.Month,
                        1);
                    break;

                case T41_FixedIntervalKind.Year:
                    m_IntervalStart = new DateTime(
                        timeBase.Year,
                        1,
                        1);
                    break;

                default:
                    break;
            }
        }
        public void SignalizeStartOfInterval()
        {
            // Signalize start of the interval with the signal terminal.
            // The signal must be set for 5 second since the start of the interval.
            // 5s serves as a prevention against the easyConnect cycle reaction error for the case
            // when it is necessary to reset the interval statistic.
            if (m_IntervalStartSignalTerminal != null
                && m_IntervalStart != m_LastSignaledIntervalStart
                && m_IntervalStartSignalTerminal.Status == TerminalStatus.Good)
            {
                TimeSpan intervalTimeDifference;
                // re-calibration could have been accured right in moment when the interval start = end = now
                // e.g. newly defined interval and signal interval in synchronization
                // the calculation of the difference in time (from -5.0s to +5.0s) must be adjusted
                // if the interval time is Minidate then the calc of the delta must be done differently...
                if (this.CheckIntervalBoundaries() == T41_IntervalMatch.After)
                {
                    // In the After case the boundary has already passed but m_IntervalStart still
                    // holds the old start, so one interval length is subtracted to measure from
                    // the new start. Example: hour interval starting 10:00, time 11:00:03, delta
                    // 3603 s minus 3600 s gives 3 s, which is inside the 5 s window.
                    intervalTimeDifference = this.GetDeltaFromIntervalStart().Subtract(TimeSpan.FromSeconds(GetIntervalDurationInSeconds()));
                }
                else
                {
                    intervalTimeDifference = this.GetDeltaFromIntervalStart();
                }
                bool bValue = m_IntervalStartSignalTerminal.Variable.GetBoolValue();
                // The pulse is high only while the measured offset is in the range 0 to under 5
                // seconds; a negative offset (time before the start) keeps it low.
                if (intervalTimeDifference.TotalSeconds >= 0
                    && intervalTimeDifference.TotalSeconds < 5)
                {
                    if (bValue == false)
                    {
                        m_IntervalStartSignalTerminal.Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                }
                // after 5 second after interval start set the signal to false
                // and freeze the last signaled start of interval
                else
                {
                    if (bValue == true)
                    {
                        m_IntervalStartSignalTerminal.Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                        // Recording the start here, only on the falling edge, makes the outer
                        // condition false for this interval afterwards, so each interval start
                        // produces exactly one pulse.
                        m_LastSignaledIntervalStart = m_IntervalStart;
                    }
                }
            }
            else if (m_IntervalStartSignalTerminal != null)
            {
                // With a bad terminal status, or once this start has already been signalled, the
                // output is forced low on every call.
                m_IntervalStartSignalTerminal.Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
        }
    }

    internal abstract class T41_EnergeticStatistic
    {
        // Terminals for calculating the total seze
        protected Terminal m_X0;
        protected Terminal m_Last_X0;

        protected Terminal m_TotalEnergyTerminal;
        protected Terminal m_LastTotalEnergyTerminal;

        protected double m_TotalEnergy;
        protected double m_LastTotalEnergy;

        public abstract void Update(double increment);

        public T41_EnergeticStatistic(Terminal initTerminal, Terminal initLastTerminal, Terminal totalEnergyTerminal, Terminal lastTotalEnergyTerminal)
        {
            m_X0 = initTerminal;
            m_Last_X0 = initLastTerminal;

            m_TotalEnergyTerminal = totalEnergyTerminal;
            m_LastTotalEnergyTerminal = lastTotalEnergyTerminal;

            // The starting total is the value already held by the output terminal, so a restart
            // continues from the stored value instead of from zero.
            if (m_TotalEnergyTerminal != null)
            {
                m_TotalEnergy = m_TotalEnergyTerminal.Variable.GetDoubleValue();

                // Supplies a current value freshness information in SetDoubleValue.
                m_TotalEnergyTerminal.Variable.SetDoubleValue(m_TotalEnergy, ValueAttributes.NowAndGood);
            }
            if (m_LastTotalEnergyTerminal != null)
            {
                m_LastTotalEnergy = m_LastTotalEnergyTerminal.Variable.GetDoubleValue();

                // Supplies a current value freshness information in SetDoubleValue.
                m_LastTotalEnergyTerminal.Variable.SetDoubleValue(m_LastTotalEnergy, ValueAttributes.NowAndGood);
            }
        }
        public virtual void Reset()
        {
            double initValue = 0;
            double initLastValue = 0;

            if (m_X0 != null)
            {
                initValue = m_X0.Variable.GetDoubleValue();
            }
            if (m_Last_X0 != null)
            {
                initLastValue = m_Last_X0.Variable.GetDoubleValue();
            }

            // A negative init value leaves the total unchanged, so only values of 0 or more are
            // taken as a preset.
            if (initValue >= 0)
            {
                m_TotalEnergy = initValue;

                // Supplies a current value freshness information in SetDoubleValue.
                if (m_TotalEnergyTerminal != null)
                {
                    m_TotalEnergyTerminal.Variable.SetDoubleValue(m_TotalEnergy, ValueAttributes.NowAndGood);
                    // The preset is committed at once, unlike regular updates, which only set the
                    // value.
                    m_TotalEnergyTerminal.Variable.CommitValue(true, true);
                }
            }

            if (initLastValue >= 0)
            {
                m_LastTotalEnergy = initLastValue;

                // Supplies a current value freshness information in SetDoubleValue.
                if (m_LastTotalEnergyTerminal != null)
                {
                    m_LastTotalEnergyTerminal.Variable.SetDoubleValue(m_LastTotalEnergy, ValueAttributes.NowAndGood);
                    m_LastTotalEnergyTerminal.Variable.CommitValue(true, true);
                }
            }
        }
    }

    internal class T41_CommonIntervalEnergeticStatistic : T41_EnergeticStatistic
    {
        /// <summary>
        /// No initial value for the last total is passed, so Reset keeps the current last total for
        /// this kind.
        /// </summary>
        public T41_CommonIntervalEnergeticStatistic(Terminal initTerminal, Terminal totalEnergyTerminal, Terminal lastTotalEnergyTerminal)               
            :base(initTerminal, null, totalEnergyTerminal, lastTotalEnergyTerminal){}

        public override void Update(double increment)
        {
            m_TotalEnergy += increment;

            // Supplies a current value freshness information in SetDoubleValue.
            if (m_TotalEnergyTerminal != null)
            {
                m_TotalEnergyTerminal.Variable.SetDoubleValue(m_TotalEnergy, ValueAttributes.NowAndGood);
            }

            // Supplies a current value freshness information in SetDoubleValue.
            if (m_LastTotalEnergyTerminal != null)
            {
                m_LastTotalEnergyTerminal.Variable.SetDoubleValue(m_LastTotalEnergy, ValueAttributes.NowAndGood);
            }

        }

        /// <summary>
        /// Begins a new period with this increment. The last total is stored only when a last-total
        /// terminal exists, and nothing happens without a total terminal.
        /// </summary>
        public void NewPeriodeStart(double increment)
        {
            // if the interval has expired
            if (m_TotalEnergyTerminal != null)
            {
                if (m_LastTotalEnergyTerminal != null)
                {
                    // Save the last total result
                    m_LastTotalEnergy = m_TotalEnergy;

                    m_TotalEnergy = increment;
                }
                else
                {
                    m_TotalEnergy = increment;
                }
            }
        }
        public override void Reset()
        {
            base.Reset();
        }
    }

    internal class T41_TotalEnergeticStatistic : T41_EnergeticStatistic
    {
        private Terminal m_EstimateTerminal;
        private double m_Estimate;

        private T41_FixedInterval m_Interval;

        private List<T41_MaximumRecord> m_MaximumStorage; 

        public T41_TotalEnergeticStatistic(T41_FixedInterval interval, Terminal initValueTerminal, Terminal initLastValueTerminal, Terminal totalEnergyTerminal, Terminal lastTotalEnergyTerminal, Terminal estimatedEnergyTerminal)               
            :base(initValueTerminal, initLastValueTerminal , totalEnergyTerminal, lastTotalEnergyTerminal)
        {
            m_Interval = interval;
            m_EstimateTerminal = estimatedEnergyTerminal;
            if (m_EstimateTerminal != null)
            {
                m_Estimate = m_EstimateTerminal.Variable.GetDoubleValue();
                // Supplies a current value freshness information in SetDoubleValue.
                m_EstimateTerminal.Variable.SetDoubleValue(m_Estimate, ValueAttributes.NowAndGood);
            }
            m_MaximumStorage = new List<T41_MaximumRecord>();
        }

        public override void Update(double increment)
        {
            if (m_TotalEnergyTerminal == null)
            {
                return;
            }
            T41_IntervalMatch intervalResult = m_Interval.CheckIntervalBoundaries();

            // Before is accumulated as well, because several calculation steps for one cycle can
            // lie just before the current start.
            if (intervalResult == T41_IntervalMatch.Inside || intervalResult == T41_IntervalMatch.Before) // intervalResult == Before because before start of the interval can be several calculation steps in the while loop.
            {
                m_TotalEnergy += increment;
            }

            if (intervalResult == T41_IntervalMatch.After)
            {
                if (m_LastTotalEnergyTerminal != null)
                {
                    // This happen only when the first block of increments comes over to new interval.
                    m_LastTotalEnergy = m_TotalEnergy;
                }
                // On After the previous total becomes the last total, and the new total begins
                // with this increment alone. m_IntervalStart is not moved here, so this class
                // depends on the owner re-initialising the interval start.
                m_TotalEnergy = increment;   // set to value of the first incrementation step in the new interval
            }
            
            // This should not occur!
            if (intervalResult == T41_IntervalMatch.Outside)
            {
                // Outside means the time is more than one interval length away from the stored
                // start, for example after a large clock jump, so both totals are cleared and not
                // carried over.
                m_TotalEnergy = 0;
                if (m_LastTotalEnergyTerminal != null)
                {
                    m_LastTotalEnergy = 0;
                }
            }

            // Outputs are not written on After, so the terminals keep the finished period's values
            // for this step and the new values are published on the next call.
            if (intervalResult != T41_IntervalMatch.After)
            {
                // Save last calculated value        
                // Supplies a current value freshness information in SetDoubleValue.
                m_TotalEnergyTerminal.Variable.SetDoubleValue(m_TotalEnergy, ValueAttributes.NowAndGood);
                if (m_LastTotalEnergyTerminal != null)
                {
                    // Supplies a current value freshness information in SetDoubleValue.
                    m_LastTotalEnergyTerminal.Variable.SetDoubleValue(m_LastTotalEnergy, ValueAttributes.NowAndGood);
                }
            }
            if (m_EstimateTerminal != null)
            {
                double estimate = this.CalculateEstimate();
                // Supplies a current value freshness information in SetDoubleValue.
                m_EstimateTerminal.Variable.SetDoubleValue(estimate, ValueAttributes.NowAndGood);
            }

            this.UpdateMax();
        }
        public override void Reset()
        {
            base.Reset();
            if (m_EstimateTerminal != null)
            {
                // Supplies a current value freshness information in SetDoubleValue.
                m_EstimateTerminal.Variable.SetDoubleValue(0, ValueAttributes.NowAndGood);
            }
            for (int i = 0; i < m_MaximumStorage.Count; i++)
            {
                m_MaximumStorage[i].Reset();
            }
        }
        public void AddMaximum(T41_MaximumRecord maximumRecord)
        {
            if (maximumRecord.MaximumTerminal != null)
            {
                // Writing back the stored values refreshes their freshness, so the restored
                // maximum and timestamp appear current.
                maximumRecord.MaximumTerminal.Variable.SetDoubleValue(maximumRecord.MaximumTerminal.Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
            }
            if (maximumRecord.MaximumTimeStampTerminal != null)
            {
                maximumRecord.MaximumTimeStampTerminal.Variable.SetValue(maximumRecord.MaximumTimeStampTerminal.Variable.GetValue(), ValueAttributes.NowAndGood);
            }
            m_MaximumStorage.Add(maximumRecord);
        }
        private double CalculateEstimate()
        {
            // Estimate next interval based on the current interval
            double estimate = 0;
            // This is the elapsed time since the interval start, not the interval length.
            double intervalDuration = m_Interval.GetDeltaFromIntervalStart().TotalSeconds;
            // At or before the interval start the elapsed time is zero or negative, so 0 is
            // returned and division by zero is avoided.
            if (intervalDuration > 0)
            {
                // Linear projection of the current rate to the end of the interval. Example: 5 kWh
                // after 900 s of a 3600 s hour gives 5 + 5/900 * 2700 = 20 kWh.
                estimate = m_TotalEnergy + m_TotalEnergy / intervalDuration * (m_Interval.GetIntervalDurationInSeconds() - intervalDuration);
            }
            return estimate;
        }
        private void UpdateMax()
        {
            for (int i = 0; i < m_MaximumStorage.Count; i++)
            {
                T41_IntervalMatch intervalResult = m_MaximumStorage[i].MaximumInterval.CheckIntervalBoundaries();
                if (intervalResult == T41_IntervalMatch.Inside)
                {
                    // Only the running total of this statistic is compared, so a record keeps the
                    // highest cumulative value reached while its own interval is current.
                    m_MaximumStorage[i].SaveMaximum(m_TotalEnergy);
                }

                // After and Outside both clear the record, so a new maximum interval starts from 0
                // with a MinValue timestamp.
                if (intervalResult == T41_IntervalMatch.After)
                {
                    m_MaximumStorage[i].Reset();
                }

                // This should not occur!
                if (intervalResult == T41_IntervalMatch.Outside)
                {
                    m_MaximumStorage[i].Reset();
                }
                // Newly started interval have RESETED (before this method UpdateMax is called in the Update method) statistic TotalEnergeticStatistic m_TotalEnergy value =>
                // => m_MaximumStorage[i] contains after "After" result of the intervalResult actual values and this values have to be printed or COMMITED.
                if (intervalResult != T41_IntervalMatch.After)
                {
                    m_MaximumStorage[i].UpdateTerminals();
                }
            }
        }
    }

    internal class T41_MaximumRecord
    {
        private Terminal m_MaximumTerminal;
        private Terminal m_MaximumTimeStampTerminal;
        private T41_FixedInterval m_MaximumInterval;
        private double m_Maximum;
        private DateTime m_TimeStamp;

        public Terminal MaximumTerminal 
        { 
            get { return m_MaximumTerminal; } 
            set { m_MaximumTerminal = value; } 
        }
        public Terminal MaximumTimeStampTerminal 
        { 
            get { return m_MaximumTimeStampTerminal; } 
            set { m_MaximumTimeStampTerminal = value; } 
        }
        public T41_FixedInterval MaximumInterval 
        { 
            get { return m_MaximumInterval; } 
            set { m_MaximumInterval = value; } 
        }

        public T41_MaximumRecord(Terminal maximumTerminal, Terminal maximumTimeStampTerminal, T41_FixedInterval maximumInterval)
        {
            // Both terminals are dereferenced without null checks, so a maximum record requires a
            // value terminal and a timestamp terminal.
            m_Maximum = maximumTerminal.Variable.GetDoubleValue();
            m_TimeStamp = (DateTime)maximumTimeStampTerminal.Variable.GetValue();

            m_MaximumTerminal = maximumTerminal;
            m_MaximumTimeStampTerminal = maximumTimeStampTerminal;

            m_MaximumInterval = maximumInterval;

            // Supplies a current value freshness information in SetDoubleValue.
            m_MaximumTerminal.Variable.SetDoubleValue(m_Maximum, ValueAttributes.NowAndGood);

            // Supplies a current value freshness information in SetDoubleValue.
            m_MaximumTimeStampTerminal.Variable.SetValue(m_TimeStamp, ValueAttributes.NowAndGood);
        }

        public void SaveMaximum(double currentValue)
        {
            if (currentValue > m_Maximum)
            {
                m_Maximum = currentValue;
                // The timestamp is the time base value at which the new maximum was first
                // exceeded; an equal value keeps the older timestamp.
                m_TimeStamp = MaximumInterval.TimeBase.Time;
            }
        }

        public void Reset()
        {
            m_Maximum = 0;
            m_TimeStamp = DateTime.MinValue;
        }

        public void UpdateTerminals()
        {
            // Supplies a current value freshness information in SetDoubleValue.
            MaximumTerminal.Variable.SetDoubleValue(m_Maximum, ValueAttributes.NowAndGood);

            // Supplies a current value freshness information in SetDoubleValue.
            MaximumTimeStampTerminal.Variable.SetValue(m_TimeStamp, ValueAttributes.NowAndGood);
        }
    }
}
