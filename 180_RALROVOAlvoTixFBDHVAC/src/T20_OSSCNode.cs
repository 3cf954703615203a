/*
 * Drives a boolean output from a time program input. The output switches on a start advance before
 * the program's next step, and off a stop advance before it, both in minutes. Initialize and a
 * disabled evaluation both reset the output to the program's current value through
 * SetDefaultOutput, which also records that value. Evaluate compares the program's current value
 * with the value recorded on the previous pass. A change is followed at once; otherwise the
 * advance for the current state decides whether to flip early.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.FBDHVAC
{
    public class T20_OSSCNode : FunctionNode
    {
        static DateTime m_unix_time_begin = new DateTime(1970, 1, 1);
        /// <summary>
        /// Tick count of the last evaluation in UTC; Evaluate skips a pass whose tick equals it.
        /// </summary>
        long m_last_evaluation_time = 100;
        TerminalCollection m_inputs;
        TerminalCollection m_outputs;
        TerminalCollection m_parameters;
        /// <summary>
        /// Program value seen on the previous pass, used to tell a real program step from a steady
        /// state in which an early switch may be held.
        /// </summary>
        bool m_last_value_required_by_tpg;

        /// <summary>
        /// Terminals are built here so every instance, including clones, owns its own collections.
        /// </summary>
        public T20_OSSCNode(Guid guid) : base(guid) { CreateTerminals(); }
        public T20_OSSCNode() : this(Guid.Empty) { }

        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            SetDefaultOutput(environment);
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

        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            // enable defaults to true and is optional, while tpg, startadv and stopadv are all
            // required.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "enable", null, IVariable.CreateVariable(new BoolVariable("enable", "", true, this), "enable_default"), TerminalStatus.Optional, TerminalPresence.VariableOnly, typeof(BoolVariable))));
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "tpg", null, IVariable.CreateVariable(new TPGVariable("tpg", "", null, this), "tpg_default"), TerminalStatus.Required, TerminalPresence.VariableOrConstant, typeof(TPGVariable))));
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "startadv", null, IVariable.CreateVariable(new DoubleVariable("startadv", "min", 0, this), "startadv_default"), TerminalStatus.Required, TerminalPresence.VariableOrConstant, typeof(DoubleVariable))));
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "stopadv", null, IVariable.CreateVariable(new DoubleVariable("stopadv", "min", 0, this), "stopadv_default"), TerminalStatus.Required, TerminalPresence.VariableOrConstant, typeof(DoubleVariable))));

            m_outputs = new TerminalCollection();
            BoolVariable by = new BoolVariable("by", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "by", by, IVariable.CreateVariable(by, "by_man_val"), TerminalStatus.Required, TerminalPresence.VariableOnly, typeof(BoolVariable))));

            m_parameters = new TerminalCollection();
        }

        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            // The early exit happens only when enable's status is Required and its value is false;
            // the output is then forced back to the program value.
            if (Inputs["enable"].Status == TerminalStatus.Required && !Inputs["enable"].Variable.GetBoolValue())
            {
                SetDefaultOutput(environment);
                return;
            }

            bool is_dst;
            DateTime now_utc = DateTime.UtcNow;

            // Stops a second evaluation within the same UTC tick from running the switching logic
            // again.
            if (m_last_evaluation_time == now_utc.Ticks)
                return;
            
            m_last_evaluation_time = now_utc.Ticks;
            DateTime now = environment.TimeTransformations.GetLocalTime(now_utc, out is_dst);

            TPGValue tpg = ((TPGVariable)Inputs["tpg"].Variable).GetTPGValue();
            double start_adv = ((DoubleVariable)Inputs["startadv"].Variable).GetDoubleValue();
            double stop_adv = ((DoubleVariable)Inputs["stopadv"].Variable).GetDoubleValue();

            DateTime next_transition = tpg.FindNextStep(now);
            // Minutes from local now to the program's next step; for example, a step due at 07:00
            // evaluated at 06:40 gives 20.
            double minutes_to_next_transition = new TimeSpan(next_transition.Ticks - now.Ticks).TotalMinutes;
           
            tpg.SetCurrentValues(now);
            bool current_state = tpg.CurrentValues.BoolValue;
            // Starts from the output's present value, so an early switch made on an earlier pass
            // is kept while the program state holds.
            bool output_value = Outputs["by"].Variable.GetBoolValue();

            if(m_last_value_required_by_tpg != current_state) // Intervention! Always go with the new state
            {
                output_value = current_state;
            }
            else if (!current_state) // and we are OFF
            {
                // With startadv 30 and the step 20 minutes away, 30 >= 20, so the output turns on
                // before the program does; when the program then steps on, the branch above keeps
                // it on.
                if (start_adv >= minutes_to_next_transition)
                    output_value = true;
            }
            else // and we are ON
            {
                // Same rule for stopadv: the output goes off once the next step is no further away
                // than stopadv minutes.
                if (stop_adv >= minutes_to_next_transition)
                    output_value = false;
            }

            // Recorded after the decision so the next pass can detect a program step.
            m_last_value_required_by_tpg = current_state;
            Outputs["by"].Variable.SetBoolValue(output_value, ValueAttributes.NowAndGood);
        }

        private void SetDefaultOutput(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            bool is_dst;
            DateTime now_utc = DateTime.UtcNow;
            ((TPGVariable)Inputs["tpg"].Variable).SetCurrentValues(environment.TimeTransformations.GetLocalTime(now_utc, out is_dst));

            bool tpg_value = Inputs["tpg"].Variable.GetBoolValue();
            m_last_value_required_by_tpg = tpg_value;
            Outputs["by"].Variable.SetBoolValue(tpg_value, ValueAttributes.NowAndGood);
            // Committed straight away, unlike the value written at the end of Evaluate.
            Outputs["by"].Variable.CommitValue(true, true);
        }
        
        public override FunctionNode VirtualClone(Guid guid)
        {
            T20_OSSCNode clone = new T20_OSSCNode(guid);
            // Copies terminal settings onto the clone; the clone's last program value is not
            // copied and starts false.
            CopyTerminals(clone);
            return clone;
        }
    }
}
