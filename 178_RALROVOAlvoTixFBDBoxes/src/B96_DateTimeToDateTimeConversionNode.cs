/*
 * Splits a date-time input into integer outputs for second, minute, hour, day, weekday, month and
 * year, plus a whole-second count measured from RuntimeValueAttributes.m_epoch_start. The
 * constructor calls CreateTerminals to build one input terminal, eight output terminals and an
 * empty parameter collection, and the Inputs, Outputs and Parameters properties hand those
 * collections to the engine. Evaluate reads the input only when its status is Provided and
 * otherwise uses the local clock, then writes every output with NowAndGood attributes.
 * VirtualClone builds a fresh node under the given guid and copies terminals into it.
 */
using RALROVO.EvaluationEngine.FBD;
using RALROVO.AlvoTix.FBDBoxes;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B96_DateTimeToDateTimeConversionNode : FunctionNode
    {
        #region Private Variables
        /// <summary>
        /// These collections are filled once by CreateTerminals during construction and returned
        /// unchanged by the property overrides, so they are not null once the constructor has run.
        /// </summary>
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;
        #endregion

        #region Private Methods
		private void CreateTerminals()
		{
			m_inputs = new TerminalCollection();
			// The input defaults to DateTime.MinValue, but Evaluate does not read that default; it
			// falls back to DateTime.Now whenever the terminal status is not Provided.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "datetime", null, IVariable.CreateVariable(new DateTimeVariable("datetime", "", DateTime.MinValue, this), "datetime_default"), TerminalStatus.Required, TerminalPresence.Mandatory, typeof(DateTimeVariable))));
			m_outputs = new TerminalCollection();
			// Each output owns a new Int64Variable that is passed both as the terminal's variable
			// and to IVariable.CreateVariable. Day, month, wday and tot are created with 1, year
			// with 1970, and the rest with 0.
			Int64Variable sec = new Int64Variable("sec", "s", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "sec", sec, IVariable.CreateVariable(sec, "sec_man_val"), TerminalStatus.Required, TerminalPresence.Mandatory, typeof(Int64Variable))));
			Int64Variable min = new Int64Variable("min", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "min", min, IVariable.CreateVariable(min, "min_man_val"), TerminalStatus.Required, TerminalPresence.Mandatory, typeof(Int64Variable))));
			Int64Variable hour = new Int64Variable("hour", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "hour", hour, IVariable.CreateVariable(hour, "hour_man_val"), TerminalStatus.Required, TerminalPresence.Mandatory, typeof(Int64Variable))));
			Int64Variable day = new Int64Variable("day", "", 1, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "day", day, IVariable.CreateVariable(day, "day_man_val"), TerminalStatus.Required, TerminalPresence.Mandatory, typeof(Int64Variable))));
			Int64Variable mon = new Int64Variable("mon", "", 1, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "mon", mon, IVariable.CreateVariable(mon, "mon_man_val"), TerminalStatus.Required, TerminalPresence.Mandatory, typeof(Int64Variable))));
			Int64Variable year = new Int64Variable("year", "", 1970, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "year", year, IVariable.CreateVariable(year, "year_man_val"), TerminalStatus.Required, TerminalPresence.Mandatory, typeof(Int64Variable))));
			Int64Variable wday = new Int64Variable("wday", "", 1, this);
			// wday and tot are the only outputs marked Optional; the other six are Required.
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "wday", wday, IVariable.CreateVariable(wday, "wday_man_val"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(Int64Variable))));
			Int64Variable tot = new Int64Variable("tot", "", 1, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "tot", tot, IVariable.CreateVariable(tot, "tot_man_val"), TerminalStatus.Optional, TerminalPresence.Mandatory, typeof(Int64Variable))));
			// No parameters exist, but the collection is still created so that Parameters does not
			// return null.
			m_parameters = new TerminalCollection();
		}
		#endregion

        #region Constructor
        public B96_DateTimeToDateTimeConversionNode(System.Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }

        /// <summary>
        /// The parameterless form uses Guid.Empty as the node's identity.
        /// </summary>
        public B96_DateTimeToDateTimeConversionNode()
            : this(System.Guid.Empty)
        {
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Nothing is prepared here, because the terminals are built in the constructor and
        /// Evaluate keeps no state between runs.
        /// </summary>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
        }

        public override TerminalCollection Inputs
        {
            get
            {
                return m_inputs;
            }
        }

        public override TerminalCollection Outputs
        {
            get
            {
                return m_outputs;
            }
        }

        public override TerminalCollection Parameters
        {
            get
            {
                return m_parameters;
            }
        }

        public override void Evaluate(Environment environment)
        {
            // Get value of the input
            DateTime datetime = DateTime.Now;
            // Only the Provided status counts. Any other status leaves the local time in place, so
            // the outputs then follow the clock.
            if (Inputs["datetime"].Status == TerminalStatus.Provided)
            {
                datetime = (DateTime)Inputs["datetime"].Variable.GetValue();
            }
            // Each output is looked up by a name string, which must match the name given to that
            // terminal in CreateTerminals.
            Outputs["sec"].Variable.SetInt64Value(datetime.Second, ValueAttributes.NowAndGood);
            Outputs["min"].Variable.SetInt64Value(datetime.Minute, ValueAttributes.NowAndGood);
            Outputs["hour"].Variable.SetInt64Value(datetime.Hour, ValueAttributes.NowAndGood);
            Outputs["day"].Variable.SetInt64Value(datetime.Day, ValueAttributes.NowAndGood);
            // DayOfWeek casts to 0 for Sunday through 6 for Saturday, so a Sunday input yields 0,
            // not 7.
            Outputs["wday"].Variable.SetInt64Value((Int64)datetime.DayOfWeek, ValueAttributes.NowAndGood);
            Outputs["mon"].Variable.SetInt64Value(datetime.Month, ValueAttributes.NowAndGood);
            Outputs["year"].Variable.SetInt64Value(datetime.Year, ValueAttributes.NowAndGood);
            // The elapsed seconds since RuntimeValueAttributes.m_epoch_start are cut toward zero
            // by the Int64 cast. For example, 90.7 seconds gives 90.
            Outputs["tot"].Variable.SetInt64Value((Int64)new TimeSpan(datetime.Ticks - RuntimeValueAttributes.m_epoch_start.Ticks).TotalSeconds, ValueAttributes.NowAndGood);
        }

        public override FunctionNode VirtualClone(System.Guid guid)
        {
            // The new node's constructor already builds its own terminal collections, and
            // CopyTerminals is then called with that populated node.
            B96_DateTimeToDateTimeConversionNode node = new B96_DateTimeToDateTimeConversionNode(guid);
            CopyTerminals(node);
            return node;
        }
        #endregion
    }
}
