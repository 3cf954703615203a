/*
 * Accumulates consumption: each evaluation takes the positive change of input x and adds it to
 * statistics for six fixed intervals, to a common interval restarted by bcint, and to the tariff
 * and shift accumulators picked by the tariff and shift inputs. The constructor builds the
 * terminals, and Initialize must run next to create the interval and statistic objects, which are
 * bound to those terminals by name. Evaluate runs each cycle in a fixed order: time update,
 * interval start signals, edge-triggered resets, accumulation, boundary checks. SaveToXML and
 * LoadFromXML keep the last x reading and evaluation time for the first generation's resync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.FBDHVAC
{
    /// <summary>
    /// Function block node whose state lives in two layers. The terminal collections are created
    /// once per instance in the constructor. The interval, statistic and edge-memory objects are
    /// created in Initialize and wired to terminals looked up by string name. Terminal names and
    /// the lookup strings must therefore be changed together.
    /// </summary>
    public class T41_GenericConsumptionMeterNode : FunctionNode
    {
        /// <summary>
        /// One interval slot per name in T41_FixedIntervalKind, indexed by casting the kind to int.
        /// Initialize fills the six kinds it knows, and Evaluate loops over the whole array. Each
        /// enum member therefore needs a slot filled in Initialize, and member values must stay
        /// within 0 to Length-1 so the casts land inside the array.
        /// </summary>
        T41_FixedInterval[] m_intervals = new T41_FixedInterval[Enum.GetNames(typeof(T41_FixedIntervalKind)).Length];
        /// <summary>
        /// Holds the six per-interval totals in the order quarter, hour, day, week, month, year.
        /// Evaluate updates and resets them in that order, and only a brst rising edge resets them.
        /// </summary>
        List<T41_EnergeticStatistic> m_fixed_interval_statistics_list = new List<T41_EnergeticStatistic>();      // akumulatory zuzycia zmierzonych w okresach stalych
        /// <summary>
        /// Eight accumulators, where element i feeds output tariff(i+1). Only the one selected by
        /// the tariff input receives the cycle's increment, and only btariff_rst resets them.
        /// </summary>
        T41_CommonIntervalEnergeticStatistic[] m_tariffs = new T41_CommonIntervalEnergeticStatistic[8];
        /// <summary>
        /// Four accumulators for shift1 to shift4. They are chosen by the shift input in the same
        /// way as the tariffs and are reset only by bshift_rst.
        /// </summary>
        T41_CommonIntervalEnergeticStatistic[] m_shifts = new T41_CommonIntervalEnergeticStatistic[4];
        /// <summary>
        /// Each BoolVariableMemory keeps an input's value across cycles so Evaluate can act on
        /// IsRisingEdge. A reset or a new common period starts on the low-to-high transition, not
        /// on every cycle the input stays high.
        /// </summary>
        BoolVariableMemory m_mem_rst = new BoolVariableMemory();
        BoolVariableMemory m_mem_cint = new BoolVariableMemory();
        BoolVariableMemory m_mem_tariff_rst = new BoolVariableMemory();
        BoolVariableMemory m_mem_shift_rst = new BoolVariableMemory();
        /// <summary>
        /// Holds the x reading. Evaluate uses its Difference as the cycle's increment. SaveToXML
        /// and LoadFromXML carry its Val, so the first Difference after a load is taken from the
        /// saved reading rather than from 0.
        /// </summary>
        DoubleVariableMemory m_mem_x = new DoubleVariableMemory();
        /// <summary>
        /// Reset by brst together with the fixed-interval totals. A bcint rising edge starts a new
        /// period through NewPeriodeStart instead of Update.
        /// </summary>
        T41_CommonIntervalEnergeticStatistic m_common_interval;     // akumulator zuzycia zmierzonego w wybranym przez operatora interwale (od ostatniego BCINT)
        /// <summary>
        /// Shared clock for every fixed interval. It is built in Initialize from the e_time input
        /// and the environment, and UpdateTime re-reads it at the start of each Evaluate.
        /// </summary>
        T41_IntervalTimeBase m_TimeBase;
        /// <summary>
        /// Time written to XML as LastEnergeticTimeStamp. After LoadFromXML it holds the stored
        /// time, or DateTime.MinValue when none was read; default(DateTime) is the same value when
        /// no load happens. Evaluate overwrites it on every cycle. On the first generation,
        /// Evaluate first uses the loaded value and then replaces it.
        /// </summary>
        DateTime m_LastDateTimeInXml;

        private TerminalCollection m_inputs;
        /// <summary>
        /// Builds the eight input terminals. Each one is passed a variable made by
        /// IVariable.CreateVariable under the terminal name plus a _default suffix. The plain names
        /// given here are the ones Initialize and Evaluate use to read the inputs.
        /// </summary>
        private void CreateInputs()
        {
            m_inputs = new TerminalCollection();
            // Time source for the interval clock. Initialize hands this terminal to
            // T41_IntervalTimeBase, and Evaluate never reads it directly.
            DateTimeVariable e_time_var = new DateTimeVariable("e_time", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "e_time"
                , null, IVariable.CreateVariable(e_time_var, "e_time_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(DateTimeVariable))));
            // Consumption reading. The terminal lists both DoubleVariable and Int64Variable, and
            // Evaluate reads it through GetDoubleValue. Only a positive Difference of this reading
            // is counted, so a fall in the value contributes 0 rather than a negative amount.
            DoubleVariable x_var = new DoubleVariable("x", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x"
                , null, IVariable.CreateVariable(x_var, "x_default"), TerminalStatus.Dynamic, TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
            // A rising edge resets the six fixed-interval totals and the common interval. The
            // tariff and shift accumulators are left untouched by it.
            BoolVariable brst_var = new BoolVariable("brst", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "brst"
                , null, IVariable.CreateVariable(brst_var, "brst_default"), TerminalStatus.Dynamic, TerminalPresence.Optional, typeof(BoolVariable), typeof(BoolVariable))));
            // A rising edge makes the common interval start a new period. While the input holds
            // its level, the common interval keeps accumulating.
            BoolVariable bcint_var = new BoolVariable("bcint", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bcint"
                , null, IVariable.CreateVariable(bcint_var, "bcint_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(BoolVariable), typeof(BoolVariable))));
            // Selects the tariff accumulator. A value n from 1 to 8 feeds output tariffn, while 0,
            // negatives, or values above 8 feed no tariff that cycle.
            Int64Variable tariff_var = new Int64Variable("tariff", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tariff"
                , null, IVariable.CreateVariable(tariff_var, "tariff_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable))));
            // A rising edge resets all eight tariff accumulators at once.
            BoolVariable btariff_rst_var = new BoolVariable("btariff_rst", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "btariff_rst"
                , null, IVariable.CreateVariable(btariff_rst_var, "btariff_rst_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(BoolVariable), typeof(BoolVariable))));
            // Selects the shift accumulator. A value n from 1 to 4 feeds output shiftn, and any
            // other value feeds none.
            Int64Variable shift_var = new Int64Variable("shift", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "shift"
                , null, IVariable.CreateVariable(shift_var, "shift_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable))));
            // A rising edge resets all four shift accumulators at once.
            BoolVariable bshift_rst_var = new BoolVariable("bshift_rst", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bshift_rst"
                , null, IVariable.CreateVariable(bshift_rst_var, "bshift_rst_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(BoolVariable), typeof(BoolVariable))));
        }
        private TerminalCollection m_outputs;
        /// <summary>
        /// Builds the output terminals. The statistic and interval objects created in Initialize
        /// are handed these terminals by name, so every name fetched there must exist here.
        /// </summary>
        private void CreateOutputs()
        {
            m_outputs = new TerminalCollection();
            //common interval statistics
            DoubleVariable cint_var = new DoubleVariable("cint", "", 0, this);
            // cint and cint_last are the current and last outputs handed to the common-interval
            // statistic in Initialize.
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "cint", cint_var, IVariable.CreateVariable(cint_var, "cint_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable cint_last_var = new DoubleVariable("cint_last", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "cint_last", cint_last_var, IVariable.CreateVariable(cint_last_var, "cint_last_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            //fixed interval statistics
            DoubleVariable q_var = new DoubleVariable("q", "", 0, this);
            // q, q_est and q_last go to the quarter statistic as its current, estimate and last
            // outputs. Only the quarter and hour statistics receive an estimate output.
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "q", q_var, IVariable.CreateVariable(q_var, "q_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable q_est_var = new DoubleVariable("q_est", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "q_est", q_est_var, IVariable.CreateVariable(q_est_var, "q_est_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable q_last_var = new DoubleVariable("q_last", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "q_last", q_last_var, IVariable.CreateVariable(q_last_var, "q_last_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));
            // Value and stamp pairs filled by the three maximum records attached to the quarter
            // statistic. These records are bound to the Hour, Day and Month intervals
            // respectively, and each value has its own DateTime stamp output.
            DoubleVariable q_hour_max_var = new DoubleVariable("q_hour_max", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "q_hour_max", q_hour_max_var, IVariable.CreateVariable(q_hour_max_var, "q_hour_max_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DateTimeVariable q_hour_max_stamp_var = new DateTimeVariable("q_hour_max_stamp", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "q_hour_max_stamp", q_hour_max_stamp_var, IVariable.CreateVariable(q_hour_max_stamp_var, "q_hour_max_stamp_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DateTimeVariable))));
            DoubleVariable q_day_max_var = new DoubleVariable("q_day_max", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "q_day_max", q_day_max_var, IVariable.CreateVariable(q_day_max_var, "q_day_max_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DateTimeVariable q_day_max_stamp_var = new DateTimeVariable("q_day_max_stamp", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "q_day_max_stamp", q_day_max_stamp_var, IVariable.CreateVariable(q_day_max_stamp_var, "q_day_max_stamp_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DateTimeVariable))));
            DoubleVariable q_month_max_var = new DoubleVariable("q_month_max", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "q_month_max", q_month_max_var, IVariable.CreateVariable(q_month_max_var, "q_month_max_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DateTimeVariable q_month_max_stamp_var = new DateTimeVariable("q_month_max_stamp", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "q_month_max_stamp", q_month_max_stamp_var, IVariable.CreateVariable(q_month_max_stamp_var, "q_month_max_stamp_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DateTimeVariable))));

            // hour, hour_est and hour_last are the hour statistic's current, estimate and last
            // outputs. hour_day_max and its stamp come from its single maximum record, which is
            // bound to the Day interval.
            DoubleVariable hour_var = new DoubleVariable("hour", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "hour", hour_var, IVariable.CreateVariable(hour_var, "hour_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable hour_est_var = new DoubleVariable("hour_est", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "hour_est", hour_est_var, IVariable.CreateVariable(hour_est_var, "hour_est_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable hour_last_var = new DoubleVariable("hour_last", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "hour_last", hour_last_var, IVariable.CreateVariable(hour_last_var, "hour_last_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable hour_day_max_var = new DoubleVariable("hour_day_max", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "hour_day_max", hour_day_max_var, IVariable.CreateVariable(hour_day_max_var, "hour_day_max_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DateTimeVariable hour_day_max_stamp_var = new DateTimeVariable("hour_day_max_stamp", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "hour_day_max_stamp", hour_day_max_stamp_var, IVariable.CreateVariable(hour_day_max_stamp_var, "hour_day_max_stamp_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DateTimeVariable))));

            // The day statistic has no estimate output. day_month_max and its stamp come from its
            // maximum record, which is bound to the Month interval.
            DoubleVariable day_var = new DoubleVariable("day", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "day", day_var, IVariable.CreateVariable(day_var, "day_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable day_last_var = new DoubleVariable("day_last", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "day_last", day_last_var, IVariable.CreateVariable(day_last_var, "day_last_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable day_month_max_var = new DoubleVariable("day_month_max", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "day_month_max", day_month_max_var, IVariable.CreateVariable(day_month_max_var, "day_month_max_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DateTimeVariable day_month_max_stamp_var = new DateTimeVariable("day_month_max_stamp", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "day_month_max_stamp", day_month_max_stamp_var, IVariable.CreateVariable(day_month_max_stamp_var, "day_month_max_stamp_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DateTimeVariable))));

            // The week, month and year statistics each have only a current and a last output, with
            // no estimate and no maximum records.
            DoubleVariable week_var = new DoubleVariable("week", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "week", week_var, IVariable.CreateVariable(week_var, "week_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable week_last_var = new DoubleVariable("week_last", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "week_last", week_last_var, IVariable.CreateVariable(week_last_var, "week_last_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));

            DoubleVariable month_var = new DoubleVariable("month", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "month", month_var, IVariable.CreateVariable(month_var, "month_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable month_last_var = new DoubleVariable("month_last", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "month_last", month_last_var, IVariable.CreateVariable(month_last_var, "month_last_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));

            DoubleVariable year_var = new DoubleVariable("year", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "year", year_var, IVariable.CreateVariable(year_var, "year_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable year_last_var = new DoubleVariable("year_last", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "year_last", year_last_var, IVariable.CreateVariable(year_last_var, "year_last_man_val"), TerminalStatus.Dynamic, TerminalPresence.Required, typeof(DoubleVariable))));

            //tariff based statistics - bezokresowe, uruchamiane stanem na jakimkolwiek wejsciu charakterystycznym
            DoubleVariable tariff1_var = new DoubleVariable("tariff1", "", 0, this);
            // Outputs of the eight tariff accumulators. The digit in each name is the tariff input
            // value that routes increments to it, so tariff1 grows while tariff is 1. None of
            // these accumulators is given a last-value output.
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tariff1", tariff1_var, IVariable.CreateVariable(tariff1_var, "tariff1_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable tariff2_var = new DoubleVariable("tariff2", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tariff2", tariff2_var, IVariable.CreateVariable(tariff2_var, "tariff2_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable tariff3_var = new DoubleVariable("tariff3", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tariff3", tariff3_var, IVariable.CreateVariable(tariff3_var, "tariff3_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable tariff4_var = new DoubleVariable("tariff4", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tariff4", tariff4_var, IVariable.CreateVariable(tariff4_var, "tariff4_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable tariff5_var = new DoubleVariable("tariff5", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tariff5", tariff5_var, IVariable.CreateVariable(tariff5_var, "tariff5_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable tariff6_var = new DoubleVariable("tariff6", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tariff6", tariff6_var, IVariable.CreateVariable(tariff6_var, "tariff6_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable tariff7_var = new DoubleVariable("tariff7", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tariff7", tariff7_var, IVariable.CreateVariable(tariff7_var, "tariff7_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable tariff8_var = new DoubleVariable("tariff8", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tariff8", tariff8_var, IVariable.CreateVariable(tariff8_var, "tariff8_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            //phase based statistics - bezokresowe, uruchamiane stanem na jakimkolwiek wejsciu charakterystycznym
            DoubleVariable shift1_var = new DoubleVariable("shift1", "", 0, this);
            // Outputs of the four shift accumulators, routed the same way by the shift input.
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "shift1", shift1_var, IVariable.CreateVariable(shift1_var, "shift1_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable shift2_var = new DoubleVariable("shift2", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "shift2", shift2_var, IVariable.CreateVariable(shift2_var, "shift2_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable shift3_var = new DoubleVariable("shift3", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "shift3", shift3_var, IVariable.CreateVariable(shift3_var, "shift3_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));
            DoubleVariable shift4_var = new DoubleVariable("shift4", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "shift4", shift4_var, IVariable.CreateVariable(shift4_var, "shift4_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(DoubleVariable))));

            // Each boolean output is handed to one fixed interval in Initialize, from bq for
            // Quarter through byear for Year. What gets written to it is decided inside
            // T41_FixedInterval.
            BoolVariable bq_var = new BoolVariable("bq", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bq", bq_var, IVariable.CreateVariable(bq_var, "bq_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(BoolVariable))));
            BoolVariable bhour_var = new BoolVariable("bhour", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bhour", bhour_var, IVariable.CreateVariable(bhour_var, "bhour_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(BoolVariable))));
            BoolVariable bday_var = new BoolVariable("bday", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bday", bday_var, IVariable.CreateVariable(bday_var, "bday_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(BoolVariable))));
            BoolVariable bweek_var = new BoolVariable("bweek", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bweek", bweek_var, IVariable.CreateVariable(bweek_var, "bweek_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(BoolVariable))));
            BoolVariable bmonth_var = new BoolVariable("bmonth", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bmonth", bmonth_var, IVariable.CreateVariable(bmonth_var, "bmonth_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(BoolVariable))));
            BoolVariable byear_var = new BoolVariable("byear", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "byear", byear_var, IVariable.CreateVariable(byear_var, "byear_man_val"), TerminalStatus.Static, TerminalPresence.Required, typeof(BoolVariable))));
        }

        private TerminalCollection m_parameters;
        /// <summary>
        /// Builds the parameter terminals that hold initial values for every statistic, each
        /// accepting Int64Variable or DoubleVariable. Initialize builds the tariff and shift lookup
        /// names by string concatenation, so tariffN_init and shiftN_init must keep exactly that
        /// pattern.
        /// </summary>
        private void CreateParameters()
        {
            m_parameters = new TerminalCollection();
            // init values
            DoubleVariable cint_init = new DoubleVariable("cint_init", "", -1, this);
            // Initial value for the common-interval statistic, passed to its constructor in
            // Initialize.
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "cint_init", null, IVariable.CreateVariable(cint_init, "cint_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));

            // Initial values for the six fixed-interval totals. Each total takes one _init
            // parameter and one _last_init parameter.
            DoubleVariable q_init = new DoubleVariable("q_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "q_init", null, IVariable.CreateVariable(q_init, "q_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));

            DoubleVariable hour_init = new DoubleVariable("hour_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "hour_init", null, IVariable.CreateVariable(hour_init, "hour_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable day_init = new DoubleVariable("day_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "day_init", null, IVariable.CreateVariable(day_init, "day_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable week_init = new DoubleVariable("week_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "week_init", null, IVariable.CreateVariable(week_init, "week_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable month_init = new DoubleVariable("month_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "month_init", null, IVariable.CreateVariable(month_init, "month_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable year_init = new DoubleVariable("year_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "year_init", null, IVariable.CreateVariable(year_init, "year_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));

            // Initial values for the last-period outputs. Initialize pairs each one with the
            // matching _init parameter above.
            DoubleVariable q_last_init = new DoubleVariable("q_last_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "q_last_init", null, IVariable.CreateVariable(q_last_init, "q_last_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));

            DoubleVariable hour_last_init = new DoubleVariable("hour_last_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "hour_last_init", null, IVariable.CreateVariable(hour_last_init, "hour_last_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable day_last_init = new DoubleVariable("day_last_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "day_last_init", null, IVariable.CreateVariable(day_last_init, "day_last_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable week_last_init = new DoubleVariable("week_last_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "week_last_init", null, IVariable.CreateVariable(week_last_init, "week_last_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable month_last_init = new DoubleVariable("month_last_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "month_last_init", null, IVariable.CreateVariable(month_last_init, "month_last_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable year_last_init = new DoubleVariable("year_last_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "year_last_init", null, IVariable.CreateVariable(year_last_init, "year_last_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));

            // Tariff and shift initial values. The loops in Initialize look them up as "tariff" +
            // i + "_init" for i from 1 to 8 and as "shift" + i + "_init" for i from 1 to 4.
            DoubleVariable tariff1_init = new DoubleVariable("tariff1_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tariff1_init", null, IVariable.CreateVariable(tariff1_init, "tariff1_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable tariff2_init = new DoubleVariable("tariff2_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tariff2_init", null, IVariable.CreateVariable(tariff2_init, "tariff2_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable tariff3_init = new DoubleVariable("tariff3_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tariff3_init", null, IVariable.CreateVariable(tariff3_init, "tariff3_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable tariff4_init = new DoubleVariable("tariff4_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tariff4_init", null, IVariable.CreateVariable(tariff4_init, "tariff4_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable tariff5_init = new DoubleVariable("tariff5_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tariff5_init", null, IVariable.CreateVariable(tariff5_init, "tariff5_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable tariff6_init = new DoubleVariable("tariff6_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tariff6_init", null, IVariable.CreateVariable(tariff6_init, "tariff6_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable tariff7_init = new DoubleVariable("tariff7_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tariff7_init", null, IVariable.CreateVariable(tariff7_init, "tariff7_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable tariff8_init = new DoubleVariable("tariff8_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tariff8_init", null, IVariable.CreateVariable(tariff8_init, "tariff8_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable shift1_init = new DoubleVariable("shift1_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "shift1_init", null, IVariable.CreateVariable(shift1_init, "shift1_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable shift2_init = new DoubleVariable("shift2_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "shift2_init", null, IVariable.CreateVariable(shift2_init, "shift2_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable shift3_init = new DoubleVariable("shift3_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "shift3_init", null, IVariable.CreateVariable(shift3_init, "shift3_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
            DoubleVariable shift4_init = new DoubleVariable("shift4_init", "", -1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "shift4_init", null, IVariable.CreateVariable(shift4_init, "shift4_init_default"), TerminalStatus.Static, TerminalPresence.Required, typeof(Int64Variable), typeof(DoubleVariable))));
        }

        /// <summary>
        /// Creates all three collections so that Inputs, Outputs and Parameters return them from
        /// construction on. None of the three builders reads another's collection.
        /// </summary>
        private void CreateTerminals()
        {
            CreateInputs();
            CreateOutputs();
            CreateParameters();
        }

        /// <summary>
        /// Creates every terminal up front. The runtime objects that read and write those terminals
        /// are only built in Initialize.
        /// </summary>
        public T41_GenericConsumptionMeterNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }

        /// <summary>
        /// This parameterless form passes Guid.Empty to the main constructor.
        /// </summary>
        public T41_GenericConsumptionMeterNode()
            : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Must run before the first Evaluate, because Evaluate dereferences m_TimeBase, the
        /// interval array, the statistics list, the common interval and every tariff and shift slot
        /// built here. Statistics are created after the intervals because each total and maximum
        /// record is given an interval object.
        /// </summary>
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            // The brst and bcint memories are seeded from the inputs' present values. This gives
            // the first edge check in Evaluate a baseline taken here.
            m_mem_rst.Initialize(Inputs["brst"].Variable.GetBoolValue());
            m_mem_cint.Initialize(Inputs["bcint"].Variable.GetBoolValue());
            // A single time base is shared by all intervals, so within one cycle they all work
            // from the same time.
            m_TimeBase = new T41_IntervalTimeBase(Inputs["e_time"], environment);

            // init state of statistics - intervals
            m_intervals[(int)T41_FixedIntervalKind.Quarter] = new T41_FixedInterval(T41_FixedIntervalKind.Quarter, Outputs["bq"], m_TimeBase);
            // Each interval is stored at the int value of its kind, as the Quarter entry above is.
            // The totals and maximum records below fetch their intervals by that same index.
            m_intervals[(int)T41_FixedIntervalKind.Hour] = new T41_FixedInterval(T41_FixedIntervalKind.Hour, Outputs["bhour"], m_TimeBase);
            m_intervals[(int)T41_FixedIntervalKind.Day] = new T41_FixedInterval(T41_FixedIntervalKind.Day, Outputs["bday"], m_TimeBase);
            m_intervals[(int)T41_FixedIntervalKind.Week] = new T41_FixedInterval(T41_FixedIntervalKind.Week, Outputs["bweek"], m_TimeBase);
            m_intervals[(int)T41_FixedIntervalKind.Month] = new T41_FixedInterval(T41_FixedIntervalKind.Month, Outputs["bmonth"], m_TimeBase);
            m_intervals[(int)T41_FixedIntervalKind.Year] = new T41_FixedInterval(T41_FixedIntervalKind.Year, Outputs["byear"], m_TimeBase);

            // init state of statistics - fixed intervals
            T41_TotalEnergeticStatistic q_stat = new T41_TotalEnergeticStatistic(
            m_intervals[(int)T41_FixedIntervalKind.Quarter], Parameters["q_init"], Parameters["q_last_init"], Outputs["q"], Outputs["q_last"], Outputs["q_est"]);

            // The hour total is tied to the Hour interval and, like the quarter total, gets an
            // estimate output.
            T41_TotalEnergeticStatistic hour_q_stat = new T41_TotalEnergeticStatistic(
            m_intervals[(int)T41_FixedIntervalKind.Hour], Parameters["hour_init"], Parameters["hour_last_init"], Outputs["hour"], Outputs["hour_last"], Outputs["hour_est"]);

            // The day, week, month and year totals all pass null for the estimate output.
            T41_TotalEnergeticStatistic day_hour_q_stat = new T41_TotalEnergeticStatistic(
            m_intervals[(int)T41_FixedIntervalKind.Day], Parameters["day_init"], Parameters["day_last_init"], Outputs["day"], Outputs["day_last"], null);

            T41_TotalEnergeticStatistic week_q_stat = new T41_TotalEnergeticStatistic(
            m_intervals[(int)T41_FixedIntervalKind.Week], Parameters["week_init"], Parameters["week_last_init"], Outputs["week"], Outputs["week_last"], null);

            T41_TotalEnergeticStatistic month_q_stat = new T41_TotalEnergeticStatistic(
            m_intervals[(int)T41_FixedIntervalKind.Month], Parameters["month_init"], Parameters["month_last_init"], Outputs["month"], Outputs["month_last"], null);

            T41_TotalEnergeticStatistic year_q_stat = new T41_TotalEnergeticStatistic(
            m_intervals[(int)T41_FixedIntervalKind.Year], Parameters["year_init"], Parameters["year_last_init"], Outputs["year"], Outputs["year_last"], null);

            // The quarter total tracks three maxima, one each over the Hour, Day and Month
            // intervals, each with its own value and stamp outputs.
            q_stat.AddMaximum(new T41_MaximumRecord(Outputs["q_hour_max"], Outputs["q_hour_max_stamp"], m_intervals[(int)T41_FixedIntervalKind.Hour]));
            q_stat.AddMaximum(new T41_MaximumRecord(Outputs["q_day_max"], Outputs["q_day_max_stamp"], m_intervals[(int)T41_FixedIntervalKind.Day]));
            q_stat.AddMaximum(new T41_MaximumRecord(Outputs["q_month_max"], Outputs["q_month_max_stamp"], m_intervals[(int)T41_FixedIntervalKind.Month]));

            // The hour total tracks a single maximum over the Day interval.
            hour_q_stat.AddMaximum(new T41_MaximumRecord(Outputs["hour_day_max"], Outputs["hour_day_max_stamp"], m_intervals[(int)T41_FixedIntervalKind.Day]));

            // The day total tracks a single maximum over the Month interval. The week, month and
            // year totals track none.
            day_hour_q_stat.AddMaximum(new T41_MaximumRecord(Outputs["day_month_max"], Outputs["day_month_max_stamp"], m_intervals[(int)T41_FixedIntervalKind.Month]));

            // List order sets the update order in Evaluate, running from quarter first to year
            // last.
            m_fixed_interval_statistics_list.Add(q_stat);
            m_fixed_interval_statistics_list.Add(hour_q_stat);
            m_fixed_interval_statistics_list.Add(day_hour_q_stat);
            m_fixed_interval_statistics_list.Add(week_q_stat);
            m_fixed_interval_statistics_list.Add(month_q_stat);
            m_fixed_interval_statistics_list.Add(year_q_stat);

            // init state of statistics - common interval
            m_common_interval = new T41_CommonIntervalEnergeticStatistic(Parameters["cint_init"], Outputs["cint"], Outputs["cint_last"]);

            //init statistic - tariff bases
            for (int i = 1; i <= m_tariffs.Length; i++)
            {
                // i runs from 1 to 8 so the names match tariff1 to tariff8, and the array slot is
                // i - 1. No last output is passed for tariff accumulators.
                m_tariffs[i - 1] = new T41_CommonIntervalEnergeticStatistic(Parameters["tariff" + i + "_init"], Outputs["tariff" + i], null);
            }
            // init phase based statistics
            for (int i = 1; i <= m_shifts.Length; i++)
            {
                // Shifts use the same scheme, with i from 1 to 4 filling slots 0 to 3.
                m_shifts[i - 1] = new T41_CommonIntervalEnergeticStatistic(Parameters["shift" + i + "_init"], Outputs["shift" + i], null);
            }
        }

        #region FBD.FunctionNode Members

        /// <summary>
        /// Returns the collection built in CreateInputs. Initialize and Evaluate index it by
        /// terminal name.
        /// </summary>
        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Inputs
        {
            get { return m_inputs; }
        }

        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Parameters
        {
            get { return m_parameters; }
        }

        /// <summary>
        /// Per-cycle processing. Every edge memory is latched before any reset is decided. Resets
        /// are applied before accumulation, so on a cycle with a reset edge, that same cycle's
        /// increment is added after the reset. Interval boundaries are checked last, once all
        /// statistics have been updated.
        /// </summary>
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            // Refreshes the time base from e_time before anything in this cycle reads
            // m_TimeBase.Time.
            m_TimeBase.UpdateTime();
            // The time is captured here, before any statistic runs (on the first generation, after
            // the sync with the stored state), and this is the value written as LastEnergeticTimeStamp.
            if (environment.CurrentGeneration != 1)
                m_LastDateTimeInXml = m_TimeBase.Time;
            // Start signals go to every interval before any statistic is updated in this cycle.
            for (int i = 0; i < m_intervals.Length; i++)
            {
                m_intervals[i].SignalizeStartOfInterval();
            }

            // pobranie stanu wejsc restart
            m_mem_rst.Val = Inputs["brst"].Variable.GetBoolValue();
            // These reads latch the reset and bcint memories together with brst above. The edge
            // tests below therefore compare this cycle's levels with those latched on the previous
            // cycle.
            m_mem_tariff_rst.Val = Inputs["btariff_rst"].Variable.GetBoolValue();
            m_mem_shift_rst.Val = Inputs["bshift_rst"].Variable.GetBoolValue();
            m_mem_cint.Val = Inputs["bcint"].Variable.GetBoolValue();
            // pobranie wartosci wejscia X*
            m_mem_x.Val = Inputs["x"].Variable.GetDoubleValue();
            // x stays 0 unless the Difference is positive, and whatever x holds then feeds every
            // statistic below. For example, a Difference of 1.5 gives x = 1.5 and a save request,
            // while a Difference of 0 or -2 leaves x at 0 and makes no save request on this path.
            double x = 0;
            if (m_mem_x.Difference > 0)
            {
                // zadbaj  o zapisanie stanu wezla
                environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
                // jezeli mamy dodatni przyrost, jestesmy zainteresowani ta wartoscia
                x = m_mem_x.Difference;
            }

            // sprawdzenie, czy nalezy zaczac prace od nowa
            // RST_CMD
            if (m_mem_rst.IsRisingEdge == true)
            {
                // Resets every fixed-interval total. The tariff and shift accumulators have their
                // own reset inputs, handled below.
                for (int i = 0; i < m_fixed_interval_statistics_list.Count; i++)
                {
                    m_fixed_interval_statistics_list[i].Reset();
                }
                // The common interval is also reset by brst, independently of bcint.
                m_common_interval.Reset();
            }
            // wejscie node'a tariff - reset
            if (m_mem_tariff_rst.IsRisingEdge == true)
            {
                // This reset is independent of brst: only btariff_rst clears the tariff
                // accumulators.
                for (int i = 0; i < m_tariffs.Length; i++)
                {
                    m_tariffs[i].Reset();
                }
            }
            // wejscie node'a phase - reset
            if (m_mem_shift_rst.IsRisingEdge == true)
            {
                for (int i = 0; i < m_shifts.Length; i++)
                {
                    m_shifts[i].Reset();
                }
            }

            // update statystyk dla interwalow stalych 
            if (environment.CurrentGeneration == 1)
            {
                // zachowanie ciagloscic pracy statystyk zabezpieczone pierwszym ewaluacji nova'y i synchronizacj czasu TimePeriodu ze stanem zapamietanym
                m_TimeBase.Time = m_LastDateTimeInXml;
                // On the first generation the time base is set back to the stored time, or
                // DateTime.MinValue if nothing was loaded. Each fixed total is then updated once
                // with 0, so this cycle's x is not added to them. That x still reaches the common,
                // tariff and shift accumulators below.
                for (int i = 0; i < m_fixed_interval_statistics_list.Count; i++)
                {
                    m_fixed_interval_statistics_list[i].Update(0);
                }
                // Restores the live e_time value after that replay and records it. The boundary
                // checks at the end of this cycle, and the next save, then use the current time.
                m_TimeBase.UpdateTime();
                m_LastDateTimeInXml = m_TimeBase.Time;
            }
            else
            {
                // Every later generation adds the same x to all six totals, in list order.
                for (int i = 0; i < m_fixed_interval_statistics_list.Count; i++)
                {
                    m_fixed_interval_statistics_list[i].Update(x);
                }
            }

            // update statsystyk dla okresu zdefiniowanego wejsciem B_CINT
            if (m_mem_cint.IsRisingEdge == true)
            {
                // On a bcint rising edge the common interval starts a new period with this cycle's
                // x instead of being updated.
                m_common_interval.NewPeriodeStart(x);
            }
            else
            {
                m_common_interval.Update(x);
            }

            // update statystyk dla maksymalnego zuzycia energii (A, V, W etc.) w zdefioniowanym jej rodzaju przy
            // wejsciu TARIFF (Tariff1, Tariff2, etc)
            long tariff = Inputs["tariff"].Variable.GetInt64Value();
            // The bounds check keeps the 1-based input inside the array. For example, tariff = 3
            // updates m_tariffs[2] (output tariff3), while 0 or 9 updates nothing.
            if ((tariff > 0) && (tariff <= m_tariffs.Length))
            {
                m_tariffs[tariff - 1].Update(x);
            }

            // update statystyk dla maksymalnego zuzycia energii (A, V, W etc.) w zdefioniowanym jej rodzaju przy
            // wejsciu SHIFT (Phase1, Phase2, etc)
            long shift = Inputs["shift"].Variable.GetInt64Value();
            // Shifts use the same 1-based routing: shift = 4 updates m_shifts[3], while 5 updates
            // nothing.
            if ((shift > 0) && (shift <= m_shifts.Length))
            {
                m_shifts[shift - 1].Update(x);
            }

            // sprawdzenie, czy jest nowy czas i zresetowanie stanow interwalow, jak tak
            for (int i = 0; i < m_intervals.Length; i++)
            {
                // Runs after all statistics, so this cycle's increment has already been applied
                // under the interval state that existed when the cycle began.
                T41_IntervalMatch match = m_intervals[i].CheckIntervalBoundaries();
                // jezeli obecny czas jest poza przedzialem, zresetuj outputy interwalu i zapamietaj bierzacy okres
                if ((match == T41_IntervalMatch.After) || (match == T41_IntervalMatch.Outside))
                {
                    // Only After and Outside restart an interval, and any other match leaves it
                    // running. Each restart also requests a save of the node.
                    m_intervals[i].InitIntervalStart();
                    // poinformuj warunkowcze polecenie save o koniczneosci zapisania stanu node'a w urzadzeniu
                    environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
                }
            }
        }

        /// <summary>
        /// Adds nothing to the base implementation's state properties.
        /// </summary>
        public override System.Collections.IDictionary GetNodeStateProperties()
        {
            return base.GetNodeStateProperties();
        }

        #endregion

        #region streaming members

        /// <summary>
        /// Writes only the last x reading and m_LastDateTimeInXml. The element names must match the
        /// ones LoadFromXML looks for.
        /// </summary>
        public override void SaveToXML(XmlWriter writer)
        {
            // zapisz ostatnia wartosc wejscia X
            writer.WriteElementString("LastStateValue", System.Xml.XmlConvert.ToString(m_mem_x.Val));
            // Stored as raw Ticks, so the DateTimeKind is not kept. LoadFromXML rebuilds the time
            // with new DateTime(ticks), which gives Kind Unspecified.
            writer.WriteElementString("LastEnergeticTimeStamp", System.Xml.XmlConvert.ToString(m_LastDateTimeInXml.Ticks));
        }

        /// <summary>
        /// Restores the two values written by SaveToXML. Defaults are set first, so a missing or
        /// empty element leaves x at 0 and the time at DateTime.MinValue. Any exception while
        /// reading ends the loop silently, keeping whatever was read before it.
        /// </summary>
        public override void LoadFromXML(XmlReader node_reader, RALROVO.EvaluationEngine.FBD.Evaluation engine)
        {
            m_mem_x.Initialize(0);
            m_LastDateTimeInXml = DateTime.MinValue;
            try
            {
                // Reads until IsTerminatingTagOfProperties reports the end of this node's
                // properties. Elements with other names are passed over without effect.
                while (Auxiliary.ReadAndMoveToContent(node_reader))
                {
                    if (node_reader.NodeType == System.Xml.XmlNodeType.Element && (!node_reader.IsEmptyElement))
                    {
                        // Both values are parsed with XmlConvert, the same formatting SaveToXML
                        // used to write them. A malformed value throws into the empty catch below.
                        if (node_reader.LocalName == "LastStateValue")
                            m_mem_x.Initialize(System.Xml.XmlConvert.ToDouble(node_reader.ReadString()));
                        if (node_reader.LocalName == "LastEnergeticTimeStamp")
                            m_LastDateTimeInXml = new DateTime(System.Xml.XmlConvert.ToInt64(node_reader.ReadString()));
                    }
                    if (IsTerminatingTagOfProperties(node_reader))
                        break;
                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Builds a fresh node with the given guid, and its constructor creates its own terminals.
        /// CopyTerminals is then called with that clone. This method copies none of the fields set
        /// in Initialize, so the clone needs its own Initialize before it is evaluated.
        /// </summary>
        public override RALROVO.EvaluationEngine.FBD.FunctionNode VirtualClone(Guid guid)
        {
            T41_GenericConsumptionMeterNode fn = new T41_GenericConsumptionMeterNode(guid);
            CopyTerminals(fn);
            return fn;
        }
    }
}
