/*
 * Takes a count of seconds on the optional "tot" input and breaks the resulting date into calendar
 * fields. The constructor calls CreateTerminals, which builds one input, nine outputs and an empty
 * parameter set. Each cycle, Evaluate reads the input, raises negative values to zero and adds the
 * seconds to RuntimeValueAttributes.m_epoch_start. It then writes second, minute, hour, day,
 * weekday, month, year, days left in the month and raw ticks, each marked NowAndGood. VirtualClone
 * builds a fresh node and copies this node's terminals into it.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;


namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B98_TotalSecToDateTimeConversionNode : FunctionNode
    {
        //definitions of inputs terminals for this node
        private TerminalCollection m_inputs;
        /// <summary>
        /// Fills all three terminal collections. The Inputs, Outputs and Parameters properties
        /// return null until this has run. Evaluate looks terminals up by the names given here, so
        /// a rename must be made in both places.
        /// </summary>
        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            Int64Variable totVar = new Int64Variable("tot", "s", 0, this);
            // The input has no bound variable, only the "tot_default" built from totVar, and is
            // Optional. When it is left unconnected, Evaluate falls back to zero seconds.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tot", (IVariable)null,
                IVariable.CreateVariable(totVar, "tot_default"), TerminalStatus.Evaluated, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) })));

            m_outputs = new TerminalCollection();

            // The initial output values of 0 s, 0 min, 0 h, day 1, month 1 and year 1970 read as
            // midnight on 1 January 1970 before the first evaluation.
            Int64Variable secVar = new Int64Variable("sec", "s", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "sec", secVar,
                IVariable.CreateVariable(secVar, "sec_man_val"), TerminalStatus.Evaluated, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) })));

            Int64Variable minVar = new Int64Variable("min", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "min", minVar,
                IVariable.CreateVariable(minVar, "min_man_val"), TerminalStatus.Evaluated, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) })));

            Int64Variable hourVar = new Int64Variable("hour", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "hour", hourVar,
                IVariable.CreateVariable(hourVar, "hour_man_val"), TerminalStatus.Evaluated, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) })));

            Int64Variable dayVar = new Int64Variable("day", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "day", dayVar,
                IVariable.CreateVariable(dayVar, "day_man_val"), TerminalStatus.Evaluated, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) })));

            Int64Variable monVar = new Int64Variable("mon", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "mon", monVar,
                IVariable.CreateVariable(monVar, "mon_man_val"), TerminalStatus.Evaluated, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) })));

            Int64Variable yearVar = new Int64Variable("year", "", 1970, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "year", yearVar,
                IVariable.CreateVariable(yearVar, "year_man_val"), TerminalStatus.Evaluated, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) })));

            // The wday, remainday and datetime outputs start NotEvaluated, unlike the outputs
            // above, but Evaluate writes all of them on every cycle.
            Int64Variable wdayVar = new Int64Variable("wday", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "wday", wdayVar,
                IVariable.CreateVariable(wdayVar, "wday_man_val"), TerminalStatus.NotEvaluated, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) })));

            Int64Variable remaindayVar = new Int64Variable("remainday", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "remainday", remaindayVar,
                IVariable.CreateVariable(remaindayVar, "remainday_man_val"), TerminalStatus.NotEvaluated, TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) })));

            // This is the only output typed DateTimeVariable and it starts at DateTime.MinValue.
            // Evaluate fills it through SetInt64Value with a tick count.
            DateTimeVariable datetimeVar = new DateTimeVariable("datetime", "", DateTime.MinValue, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "datetime", datetimeVar,
                IVariable.CreateVariable(datetimeVar, "datetime_man_val"), TerminalStatus.NotEvaluated, TerminalPresence.Optional,
                new Type[] { typeof(DateTimeVariable) })));

            // The node takes no parameters, so Parameters returns this empty collection rather
            // than null.
            m_parameters = new TerminalCollection();
        }
        //definitions of outputs terminals for this node
        private TerminalCollection m_outputs;
        //definitions of parameters terminals for this node
        private TerminalCollection m_parameters;

        public B98_TotalSecToDateTimeConversionNode(Guid guid)
            : base(guid)
        {
            this.CreateTerminals();
        }

        /// <summary>
        /// The parameterless constructor passes Guid.Empty to the Guid constructor, so it also
        /// builds the terminals.
        /// </summary>
        public B98_TotalSecToDateTimeConversionNode()
            : this(Guid.Empty)
        {
        }

        //called at the first evaluation and used to initialize the node
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
        }

        //input terminals
        public override TerminalCollection Inputs
        {
            get { return this.m_inputs; }
        }
        //output terminals
        public override TerminalCollection Outputs
        {
            get { return this.m_outputs; }
        }
        //parameters terminals
        public override TerminalCollection Parameters
        {
            get { return this.m_parameters; }
        }

        //called at every evaluation
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            // Stays 0 when "tot" is not Evaluated, so the outputs then describe the epoch start
            // itself.
            Int64 sourcevalue = 0;
            // verify that there is a source value to convert
            if (Inputs["tot"].Status == TerminalStatus.Evaluated)
            {
                sourcevalue = Inputs["tot"].Variable.GetInt64Value();
                // Negative counts are clamped, so an input of -5 gives the same result as 0 and no
                // date comes before the epoch start.
                if (sourcevalue < 0)
                {
                    sourcevalue = 0;
                }
            }
            //convert seconds since 1/1/1970 to Windows DateTime format
            DateTime dt = RuntimeValueAttributes.m_epoch_start;
            // Example: 90061 seconds is 1 day, 1 hour, 1 minute and 1 second. From midnight on 1
            // January 1970 that gives day 2, hour 1, minute 1 and second 1.
            dt = dt + TimeSpan.FromSeconds((double)sourcevalue);
            //set output values
            Outputs["sec"].Variable.SetInt64Value((Int64)dt.Second, ValueAttributes.NowAndGood);
            Outputs["min"].Variable.SetInt64Value((Int64)dt.Minute, ValueAttributes.NowAndGood);
            Outputs["hour"].Variable.SetInt64Value((Int64)dt.Hour, ValueAttributes.NowAndGood);
            Outputs["day"].Variable.SetInt64Value((Int64)dt.Day, ValueAttributes.NowAndGood);
            // DayOfWeek casts to 0 for Sunday through 6 for Saturday.
            Outputs["wday"].Variable.SetInt64Value((Int64)dt.DayOfWeek, ValueAttributes.NowAndGood);
            Outputs["mon"].Variable.SetInt64Value((Int64)dt.Month, ValueAttributes.NowAndGood);
            Outputs["year"].Variable.SetInt64Value((Int64)dt.Year, ValueAttributes.NowAndGood);
            // This is the number of days after today in the same month. For example, 28 February
            // 2023 gives 28 - 28 = 0, and 1 January gives 31 - 1 = 30.
            Outputs["remainday"].Variable.SetInt64Value((Int64)(DateTime.DaysInMonth(dt.Year, dt.Month) - dt.Day), ValueAttributes.NowAndGood);
            // Ticks count 100-nanosecond intervals since 1 January 0001, so this output carries
            // the full instant as a single Int64.
            Outputs["datetime"].Variable.SetInt64Value(dt.Ticks, ValueAttributes.NowAndGood);
        }

        // Always  declare this method. This method is used to instanciate a new function node
        public override FunctionNode VirtualClone(Guid guid)
        {
            // Input, Output and Parameters terminals are cloned into the new instance
            B98_TotalSecToDateTimeConversionNode newXX = new B98_TotalSecToDateTimeConversionNode(guid);
            // The new node already built its own terminals in its constructor, and this call
            // carries this node's terminal contents across into them.
            this.CopyTerminals(newXX);
            // return the cloned node
            return newXX;
        }
    }
}
