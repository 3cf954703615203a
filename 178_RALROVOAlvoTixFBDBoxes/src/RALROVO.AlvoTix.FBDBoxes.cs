/*
 * Two function-block nodes for the FBD evaluation engine. Each builds its input and output
 * terminals in CreateTerminals when constructed and computes its outputs in Evaluate.
 * BD12_MultiplexerNode uses the integer sel input to pick one of sixteen boolean inputs, copies it
 * to the by output and its inverse to byn, and keeps the last accepted choice in the validsel
 * output, so an invalid sel keeps the earlier routing. B97_DateTimeToTotalSecConversionNode
 * replaces out-of-range date and time parts with defaults and builds a DateTime. It outputs that
 * DateTime's seconds since RuntimeValueAttributes.m_epoch_start and its day of week.
 */
using System;
using Node = RALROVO.EvaluationEngine.FBD.FunctionNode; // the name BD12 gives its owner node

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;  // this pulls in the "epoch_start" value

namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// The input list holds sel at index 0 and bx1 to bx16 at indices 1 to 16, so a selector value
    /// can be used directly as a TerminalsList index.
    /// </summary>
    public class BD12_MultiplexerNode : RALROVO.EvaluationEngine.FBD.FunctionNode
    {
        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_inputs;

        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_outputs;

        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_parameters;

        private void CreateTerminals()
        {
            TerminalStatus stat_required = TerminalStatus.Required;
            TerminalPresence pres_forced = TerminalPresence.Forced;

            m_inputs = new TerminalCollection();
            // The selector defaults to 1, which picks bx1.
            Int64Variable sel1 = new Int64Variable("sel", "", 1, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
                "sel", null, IVariable.CreateVariable(sel1, "sel_default"), stat_required, pres_forced, typeof(Int64Variable))));

            TerminalStatus stat_ref = TerminalStatus.Required;
            TerminalPresence pres_ref = TerminalPresence.Forced;

            // stat_ref becomes Optional from i == 3 on and pres_ref becomes ManuallyEnterable from
            // i == 2 on, and neither is ever reset. So bx1 is Required and Forced, bx2 is Required
            // and ManuallyEnterable, and bx3 to bx16 are Optional and ManuallyEnterable.
            for (int i = 1; i <= 16; i++)
            {
                if (i == 3)
                {
                    stat_ref = TerminalStatus.Optional;
                }
                if (i == 2)
                {
                    pres_ref = TerminalPresence.ManuallyEnterable;
                }

                // Every data input defaults to false.
                BoolVariable bx = new BoolVariable("bx" + i.ToString(), "", false, this);
                TerminalCollection p = m_inputs;
                Node n = this;
                String a = "bx" + i.ToString();
                IVariable v = IVariable.CreateVariable(bx, "bx" + i.ToString() + "_default");
                TerminalStatus s = stat_ref;
                TerminalPresence ext = pres_ref;
                Type[] t = { typeof(BoolVariable) };
                // Terminals are added in loop order right after sel, which is what puts bx i at
                // index i.
                p.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(n, a, null, v, s, ext, t)));
            }

            m_outputs = new TerminalCollection();

            // by starts false and byn starts true, so the pair begins as inverses, the same
            // relation Evaluate keeps.
            BoolVariable by = new BoolVariable("by", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,
                "by", by, IVariable.CreateVariable(by, "by_man_val"), TerminalStatus.Required, TerminalPresence.ManuallyEnterable, typeof(BoolVariable))));

            BoolVariable byn = new BoolVariable("byn", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,
                "byn", byn, IVariable.CreateVariable(byn, "byn_man_val"), TerminalStatus.Optional, TerminalPresence.ManuallyEnterable, typeof(BoolVariable))));

            // validsel starts at 1, matching the default of the sel input.
            Int64Variable validsel = new Int64Variable("validsel", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,
                "validsel", validsel, IVariable.CreateVariable(validsel, "validsel_man_val"), TerminalStatus.Required, TerminalPresence.ManuallyEnterable, typeof(Int64Variable))));

            m_parameters = new TerminalCollection();
            ((this.m_outputs["validsel"]) as OutputTerminal).Essential = true;
        }

        /// <summary>
        /// Terminals must exist before the base class or the engine reads Inputs, Outputs or
        /// Parameters. The parameterless constructor passes Guid.Empty here.
        /// </summary>
        public BD12_MultiplexerNode(Guid guid)
            : base(guid)
        {
            this.CreateTerminals();
        }

        public BD12_MultiplexerNode()
            : this(Guid.Empty)
        {
        }
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, RALROVO.EvaluationEngine.FBD.InitializationReason reason)
        {
            // Checks the stored selection with the same test Evaluate uses. A value outside 1 to
            // 16, or one that points at a terminal whose status is not Required, is reset to 1.
            // For example, a stored 5 while bx5 is Optional becomes 1.
            long sel = this.Outputs["validsel"].Variable.GetInt64Value();

            if (sel >= 1 && sel <= 16 && (this.Inputs.TerminalsList[(int) sel] as RALROVO.EvaluationEngine.FBD.Terminals.Terminal).Status == TerminalStatus.Required)
            {
                this.Outputs["validsel"].Variable.SetInt64Value(sel, ValueAttributes.NowAndGood);
            }
            else
            {
                this.Outputs["validsel"].Variable.SetInt64Value(1, ValueAttributes.NowAndGood);
            }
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
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            long sel = this.Inputs["sel"].Variable.GetInt64Value();
            bool b;

            // sel is accepted only if it lies in 1 to 16 and the chosen bx terminal currently
            // reports Required status. With the statuses set in CreateTerminals, only 1 and 2 pass
            // unless a terminal's status changes. The range test runs first, so the int cast and
            // the index always stay in bounds.
            if (sel >= 1 && sel <= 16 && (this.Inputs.TerminalsList[(int) sel] as RALROVO.EvaluationEngine.FBD.Terminals.Terminal).Status == TerminalStatus.Required)
            {
                // Recording the accepted choice lets later invalid selections fall back to it.
                this.Outputs["validsel"].Variable.SetInt64Value(sel, ValueAttributes.NowAndGood);

                b = (this.Inputs.TerminalsList[(int) sel] as RALROVO.EvaluationEngine.FBD.Terminals.Terminal).Variable.GetBoolValue();
                this.Outputs["by"].Variable.SetBoolValue(b, ValueAttributes.NowAndGood);
                // byn is always the negation of by, whichever branch runs.
                this.Outputs["byn"].Variable.SetBoolValue(!b, ValueAttributes.NowAndGood);
            }
            else
            {
                // Fallback path that reuses the last accepted selection. For example, sel 2
                // followed by sel 0 leaves validsel at 2, so by keeps following bx2.
                long validsel = this.Outputs["validsel"].Variable.GetInt64Value();
                b = (this.Inputs.TerminalsList[(int) validsel] as RALROVO.EvaluationEngine.FBD.Terminals.Terminal).Variable.GetBoolValue();
                this.Outputs["by"].Variable.SetBoolValue(b, ValueAttributes.NowAndGood);
                this.Outputs["byn"].Variable.SetBoolValue(!b, ValueAttributes.NowAndGood);
            }
        }


        /// <summary>
        /// Builds a fresh node with its own terminals under the given Guid, then hands it to
        /// CopyTerminals.
        /// </summary>
        public override RALROVO.EvaluationEngine.FBD.FunctionNode VirtualClone(Guid guid)
        {
            BD12_MultiplexerNode bD12_MultiplexerNode = new BD12_MultiplexerNode(guid);
            this.CopyTerminals(bD12_MultiplexerNode);
            return bD12_MultiplexerNode;
        }
    }
}

namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// Turns separate date and time fields into a count of seconds since the runtime epoch, plus a
    /// weekday number.
    /// </summary>
    public class B97_DateTimeToTotalSecConversionNode : RALROVO.EvaluationEngine.FBD.FunctionNode
    {
        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_inputs;

        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_outputs;

        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_parameters;

        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            // Terminal defaults are 0 for sec, min and hour, 1 for day and mon, and 2005 for year.
            // As built, every input is Required and ManuallyEnterable.
            Int64Variable sec = new Int64Variable("sec", "s", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
                "sec", null, IVariable.CreateVariable(sec, "sec_default"), TerminalStatus.Required, TerminalPresence.ManuallyEnterable, typeof(Int64Variable))));
            Int64Variable minute = new Int64Variable("min", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
                "min", null, IVariable.CreateVariable(minute, "min_default"), TerminalStatus.Required, TerminalPresence.ManuallyEnterable, typeof(Int64Variable))));
            Int64Variable hour = new Int64Variable("hour", "", 0, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
                "hour", null, IVariable.CreateVariable(hour, "hour_default"), TerminalStatus.Required, TerminalPresence.ManuallyEnterable, typeof(Int64Variable))));
            Int64Variable day = new Int64Variable("day", "", 1, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
                "day", null, IVariable.CreateVariable(day, "day_default"), TerminalStatus.Required, TerminalPresence.ManuallyEnterable, typeof(Int64Variable))));
            Int64Variable month = new Int64Variable("mon", "", 1, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
                "mon", null, IVariable.CreateVariable(month, "mon_default"), TerminalStatus.Required, TerminalPresence.ManuallyEnterable, typeof(Int64Variable))));
            Int64Variable year = new Int64Variable("year", "", 2005, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
                "year", null, IVariable.CreateVariable(year, "year_default"), TerminalStatus.Required, TerminalPresence.ManuallyEnterable, typeof(Int64Variable))));
            m_outputs = new TerminalCollection();
            // tot is the Required seconds result. wday is an Optional output whose default is 1.
            Int64Variable tot_sec = new Int64Variable("tot", "s", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,
                "tot", tot_sec, IVariable.CreateVariable(tot_sec, "tot_man_val"), TerminalStatus.Required, TerminalPresence.ManuallyEnterable, typeof(Int64Variable))));
            Int64Variable wday = new Int64Variable("wday", "", 1, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,
                "wday", wday, IVariable.CreateVariable(wday, "wday_man_val"), TerminalStatus.Optional, TerminalPresence.ManuallyEnterable, typeof(Int64Variable))));
            m_parameters = new TerminalCollection();
        }

        public B97_DateTimeToTotalSecConversionNode(Guid guid)
            : base(guid)
        {
            this.CreateTerminals();
        }

        public B97_DateTimeToTotalSecConversionNode()
            : this(Guid.Empty)
        {
        }
        /// <summary>
        /// Nothing to prepare here, because Evaluate keeps no state between calls.
        /// </summary>
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, RALROVO.EvaluationEngine.FBD.InitializationReason reason)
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
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            // Each part starts from the value used when its input is not Required. An input
            // outside its range is replaced by that value, not clamped. For example, min 75
            // becomes 0, not 59.
            long sec = 0;

            if (this.Inputs["sec"].Status == TerminalStatus.Required)
            {
                sec = this.Inputs["sec"].Variable.GetInt64Value();
                if (sec < 0 || sec > 59)
                    sec = 0;
            }

            long min = 0;
            if (this.Inputs["min"].Status == TerminalStatus.Required)
            {
                min = this.Inputs["min"].Variable.GetInt64Value();
                if (min < 0 || min > 59)
                    min = 0;
            }

            long hour = 0;
            if (this.Inputs["hour"].Status == TerminalStatus.Required)
            {
                hour = this.Inputs["hour"].Variable.GetInt64Value();
                if (hour < 0 || hour > 23)
                    hour = 0;
            }

            // The month is settled before the day, because the day check depends on it.
            long mon = 1;
            if (this.Inputs["mon"].Status == TerminalStatus.Required)
            {
                mon = this.Inputs["mon"].Variable.GetInt64Value();
                if (mon < 1 || mon > 12)
                    mon = 1;
            }

            // This fallback of 1970 differs from the terminal default of 2005. It applies whenever
            // the year input is not Required.
            long year = 1970;
            
            if (this.Inputs["year"].Status == TerminalStatus.Required)
            {
                year = this.Inputs["year"].Variable.GetInt64Value();
                // Earlier years are moved up to 1970; years above DateTime's limit also become 1970.
                if (year < 1970 || year > DateTime.MaxValue.Year)
                    year = 1970;
            }
            
            long day = 1;

            if (this.Inputs["day"].Status == TerminalStatus.Required)
            {
                day = this.Inputs["day"].Variable.GetInt64Value();
                // A day below 1 becomes 1. A day beyond the month's length also becomes 1 rather
                // than the last day: mon 4 with day 31 gives day 1.
                if (day < 1)
                    day = 1;

                if(mon == 4 || mon == 6 || mon == 9 || mon == 11)
                {
                    if(day > 30)
                        day = 1;
                }
                
                if(mon == 1 || mon == 3 || mon == 5 || mon == 7 || mon == 8 || mon == 10 || mon == 12)
                {
                    if(day > 31)
                        day = 1;
                }

                if(mon == 2)
                {
                    // February's limit comes from the already-checked year. In 2024, day 29 is
                    // kept; in 2023, day 29 becomes 1.
                    if(DateTime.IsLeapYear( (int)year))
                        {
                            if(day > 29)
                                day = 1;
                        }
                        else
                        {
                            if(day > 28)
                                day = 1;
                        }
                }
            }

            // Months and years are validated before the day because the day limit depends on both.
            // Every field has been forced into its range by this point, so the constructor gets a
            // valid date for any year input.
            DateTime dtTest = new DateTime( (int)year, (int) mon, (int) day, (int) hour, (int) min, (int) sec);
            // Subtracting gives a TimeSpan whose sign depends on whether dtTest falls before or
            // after the epoch value.
            TimeSpan tx = dtTest - RuntimeValueAttributes.m_epoch_start;

            // DayOfWeek numbers Sunday as 0 through Saturday as 6. For example, 1 January 1970
            // gives 4 for Thursday.
            this.Outputs["wday"].Variable.SetInt64Value((long) dtTest.DayOfWeek
                , ValueAttributes.NowAndGood);

            // dtTest always has whole seconds, so any fractional part can only come from
            // m_epoch_start. Math.Round, in its default form, rounds a value exactly halfway to
            // the even neighbour before the cast to long.
            this.Outputs["tot"].Variable.SetInt64Value((long) (Math.Round(tx.TotalSeconds))
                , ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Same cloning pattern as the multiplexer: build a fresh node under the given Guid, then
        /// pass it to CopyTerminals.
        /// </summary>
        public override RALROVO.EvaluationEngine.FBD.FunctionNode VirtualClone(Guid guid)
        {
            B97_DateTimeToTotalSecConversionNode bD12_MultiplexerNode = new B97_DateTimeToTotalSecConversionNode(guid);
            this.CopyTerminals(bD12_MultiplexerNode);
            return bD12_MultiplexerNode;
        }
    }
}
