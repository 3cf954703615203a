/*
 * A function-block box that, each time it is evaluated, reads the environment's current time and
 * publishes its parts on separate outputs. The "local" parameter decides whether that time is
 * local or UTC. CreateTerminals, run from the constructor, builds no inputs, eleven outputs and
 * one parameter. Evaluate then overwrites every output each cycle with NowAndGood attributes.
 * Clones are built through the Guid constructor, so each gets its own new terminal collections.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B99_PCTimeNode : FunctionNode
    {
        /// <summary>
        /// Stays an empty collection, so the box has no wired inputs and takes all its data from
        /// the environment.
        /// </summary>
        private TerminalCollection m_inputs;            // input terminals
        private TerminalCollection m_outputs;           // output terminals   
        private TerminalCollection m_parameters;        // parameters  

        /// <summary>
        /// Epoch that "tot" is measured from; subtraction ignores DateTimeKind, so "tot" counts
        /// from 1970 on whichever clock d follows, including the local offset in local mode.
        /// </summary>
        private DateTime t1970 ;


        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            m_outputs = new TerminalCollection();
            // Output
            Int64Variable v1 = new Int64Variable("tot", "s", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tot", v1, IVariable.CreateVariable(v1, "tot_man_val"), TerminalStatus.Optional, TerminalPresence.NotUsed, typeof(Int64Variable))));

            Int64Variable v2 = new Int64Variable("msec", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "msec", v2, IVariable.CreateVariable(v2, "msec_man_val"), TerminalStatus.Optional, TerminalPresence.NotUsed, typeof(Int64Variable))));
            
            Int64Variable v3 = new Int64Variable("sec", "s", 0, this);
            // "sec", "min", "hour", "day", "mon" and "year" are created with
            // TerminalStatus.NotSent, while "tot", "msec", "wday", "remainday" and "daylight" use
            // Optional.
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "sec", v3, IVariable.CreateVariable(v3, "sec_man_val"), TerminalStatus.NotSent, TerminalPresence.NotUsed, typeof(Int64Variable))));
            
            Int64Variable v4 = new Int64Variable("min", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "min", v4, IVariable.CreateVariable(v4, "min_man_val"), TerminalStatus.NotSent, TerminalPresence.NotUsed, typeof(Int64Variable))));
            
            Int64Variable v5 = new Int64Variable("hour", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "hour", v5, IVariable.CreateVariable(v5, "hour_man_val"), TerminalStatus.NotSent, TerminalPresence.NotUsed, typeof(Int64Variable))));
            
            // "day", "mon" and "year" start at 1, 1 and 1970, so before the first evaluation these
            // outputs show the same date as t1970.
            Int64Variable v6 = new Int64Variable("day", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "day", v6, IVariable.CreateVariable(v6, "day_man_val"), TerminalStatus.NotSent, TerminalPresence.NotUsed, typeof(Int64Variable))));
            
            Int64Variable v7 = new Int64Variable("mon", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "mon", v7, IVariable.CreateVariable(v7, "mon_man_val"), TerminalStatus.NotSent, TerminalPresence.NotUsed, typeof(Int64Variable))));
            
            Int64Variable v8 = new Int64Variable("year", "", 1970, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "year", v8, IVariable.CreateVariable(v8, "year_man_val"), TerminalStatus.NotSent, TerminalPresence.NotUsed, typeof(Int64Variable))));

            Int64Variable v9 = new Int64Variable("wday", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "wday", v9, IVariable.CreateVariable(v9, "wday_man_val"), TerminalStatus.Optional, TerminalPresence.NotUsed, typeof(Int64Variable))));

            Int64Variable v10 = new Int64Variable("remainday", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "remainday", v10, IVariable.CreateVariable(v10, "remainday_man_val"), TerminalStatus.Optional, TerminalPresence.NotUsed, typeof(Int64Variable))));

            BoolVariable v11 = new BoolVariable("daylight", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "daylight", v11, IVariable.CreateVariable(v11, "daylight_man_val"), TerminalStatus.Optional, TerminalPresence.NotUsed, typeof(BoolVariable))));

            // Parameters
            m_parameters = new TerminalCollection();
            // Defaults to true, so a new box reports local time unless this parameter is cleared.
            BoolVariable v12 = new BoolVariable("local", "", true, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "local", v12, IVariable.CreateVariable(v12, "local_default"), TerminalStatus.Optional, TerminalPresence.NotUsed, typeof(BoolVariable))));
            t1970 = new DateTime(1970, 1, 1);
        }

        // constructor
        public B99_PCTimeNode(Guid guid)
            : base(guid)
        {
            // Terminals must exist before the Inputs, Outputs or Parameters properties are read;
            // the parameterless constructor also reaches here, with Guid.Empty.
            CreateTerminals();
        }

        // constructor
        public B99_PCTimeNode()
            : this(Guid.Empty)
        {
        }


        // initialize the state variables
        public override void Initialize(Environment environment, InitializationReason reason)
        {

        }


        public override TerminalCollection Inputs
        {
            get { return m_inputs; }
        }

        public override TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        public override TerminalCollection Parameters
        {
            get { return m_parameters; }
        }

        // evaluate the box
        public override void Evaluate(Environment environment)
        {
            DateTime d;
            bool daylight = false;

            // Read on every evaluation, so a change to the parameter takes effect on the next
            // cycle.
            if (Parameters["local"].Variable.GetBoolValue()) // local time
            {
                bool isDayLightSaving;
                // Only the first out value feeds the "daylight" output; isDayLightSaving is
                // discarded. In the UTC branch daylight stays false.
                d = environment.TimeTransformations.GetLocalTime(environment.CurrentUtcTime, out daylight, out isDayLightSaving);
            }
            else
                // UTC time
            {
                d = environment.CurrentUtcTime;
            }




            // Every output below is taken from the single value d, so all fields describe the same
            // instant within one evaluation.
            Outputs["msec"].Variable.SetInt64Value(d.Millisecond, ValueAttributes.NowAndGood);

            Outputs["sec"].Variable.SetInt64Value(d.Second, ValueAttributes.NowAndGood);

            Outputs["min"].Variable.SetInt64Value(d.Minute, ValueAttributes.NowAndGood);

            Outputs["hour"].Variable.SetInt64Value(d.Hour, ValueAttributes.NowAndGood);

            Outputs["day"].Variable.SetInt64Value(d.Day, ValueAttributes.NowAndGood);

            // DayOfWeek numbers Sunday as 0 through Saturday as 6, so "wday" ranges 0 to 6 once
            // evaluated, unlike its initial default of 1.
            Outputs["wday"].Variable.SetInt64Value((Int64) (int) d.DayOfWeek, ValueAttributes.NowAndGood);

            Outputs["mon"].Variable.SetInt64Value(d.Month, ValueAttributes.NowAndGood);

            Outputs["year"].Variable.SetInt64Value(d.Year, ValueAttributes.NowAndGood);

            Outputs["daylight"].Variable.SetBoolValue(daylight, ValueAttributes.NowAndGood);

            // Days left in the month after today: on 27 February 2024, 29 - 27 = 2; on the last
            // day of any month the result is 0.
            Outputs["remainday"].Variable.SetInt64Value((Int64) DateTime.DaysInMonth(d.Year, d.Month) - d.Day,
                                                        ValueAttributes.NowAndGood);


            // Negative when d falls before 1970, which makes "tot" negative as well.
            TimeSpan span = d - t1970;

            // Math.Round uses round-half-to-even by default: 00:00:10.500 gives 10 while
            // 00:00:11.500 gives 12, and any other fraction rounds to the nearer second.
            Outputs["tot"].Variable.SetInt64Value((Int64) Math.Round(span.TotalSeconds), ValueAttributes.NowAndGood);
        }


        // create a clone
        public override FunctionNode VirtualClone(Guid guid)
        {
            B99_PCTimeNode clone = new B99_PCTimeNode(guid);
            // The constructor has already given the clone its own new terminals, so CopyTerminals
            // works on collections the clone does not share with this node.
            CopyTerminals(clone);
            return clone;
        }
    }
}
