/*
 * Latches up to sixteen boolean alarm inputs, tracks whether each latched alarm has been
 * acknowledged, and reports a summary both as boolean outputs and as bit flags in an alarm-state
 * output. CreateTerminals fixes the terminal order that Initialize and Evaluate rely on by
 * position: inputs bx1..bx16 sit at indexes 0–15, outputs by1..by16 at 0–15 and bac1..bac16 at
 * 16–31. Initialize clears every latch and seeds the edge-detection fields. Each Evaluate then
 * latches active inputs, applies reset and then acknowledge on rising edges of brst and backn or
 * on flags read from alr_status, and rewrites the summary flags.
 */
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using System;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class BD50_AlarmMemoryNode : FunctionNode
    {

        private TerminalCollection m_inputs = null;     //bx1-bx16, brst, backn
        private TerminalCollection m_outputs = null;    //by1-by16, bac1-bac16, bmem, bmemn, alr_status
        private TerminalCollection m_parameters = null;

        /// <summary>
        /// Current and previous-cycle levels of brst; comparing the two lets Evaluate act only on a
        /// change from false to true.
        /// </summary>
        bool mrst = false;
        bool mrst_prev = false;
        /// <summary>
        /// Current and previous-cycle levels of backn, used for the same rising-edge check on
        /// acknowledge.
        /// </summary>
        bool mackn = false;
        bool mackn_prev = false;

        private void CreateTerminals()
        {

            //inputs
            m_inputs = new TerminalCollection();
            // Only bx1 starts Used, because status turns Unused from bx2 on. presence becomes
            // Mandatory at i == 1 and is never changed back, so every bx input is Mandatory.
            TerminalStatus status = TerminalStatus.Used;
            TerminalPresence presence = TerminalPresence.Optional;
            for (int i = 1; i <= 16; i++)
            {
                if (i == 2) status = TerminalStatus.Unused;

                if (i == 1) presence = TerminalPresence.Mandatory;

                BoolVariable bx_default_variable = new BoolVariable("bx" + i.ToString(), "", false, this);
                m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
                    this, "bx" + i.ToString(), null,
                    IVariable.CreateVariable(bx_default_variable, "bx" + i.ToString() + "_default"), status, presence, typeof(BoolVariable))));
            }
            BoolVariable brst_default_variable = new BoolVariable("brst", "", false, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "brst", null,
                IVariable.CreateVariable(brst_default_variable, "brst_default"), TerminalStatus.Used, TerminalPresence.Mandatory, typeof(BoolVariable))));
            BoolVariable backn_default_variable = new BoolVariable("backn", "", false, this);
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "backn", null,
                IVariable.CreateVariable(backn_default_variable, "backn_default"), TerminalStatus.Used, TerminalPresence.Mandatory, typeof(BoolVariable))));

            //outputs
            m_outputs = new TerminalCollection();
            // Only by1 starts Used; by2 through by16 are Unused.
            TerminalStatus ostatus = TerminalStatus.Used;
            BoolVariable[] byn = new BoolVariable[16 + 1];
            for (int i = 1; i <= 16; i++)
            {
                if (i == 2) ostatus = TerminalStatus.Unused;

                byn[i] = new BoolVariable("by" + i.ToString(), "", false, this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "by" + i.ToString(), byn[i],
                    IVariable.CreateVariable(byn[i], "by" + i.ToString() + "_man_val"), ostatus, TerminalPresence.Mandatory, typeof(BoolVariable))));
            }

            // status is set back to Used here but switches to Unused at i == 1, so every bac
            // output starts Unused.
            ostatus = TerminalStatus.Used;
            BoolVariable[] bac = new BoolVariable[16 + 1];
            for (int i = 1; i <= 16; i++)
            {
                if (i == 1) ostatus = TerminalStatus.Unused;

                bac[i] = new BoolVariable("bac" + i.ToString(), "", false, this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bac" + i.ToString(), bac[i],
                    IVariable.CreateVariable(bac[i], "bac" + i.ToString() + "_man_val"), ostatus, TerminalPresence.Mandatory, typeof(BoolVariable))));
            }

            BoolVariable bmem = new BoolVariable("bmem", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bmem", bmem,
                    IVariable.CreateVariable(bmem, "bmem_man_val"), TerminalStatus.Used, TerminalPresence.Mandatory, typeof(BoolVariable))));
            // bmemn defaults to true, the inverse of bmem's false default.
            BoolVariable bmemn = new BoolVariable("bmemn", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "bmemn", bmemn,
                    IVariable.CreateVariable(bmemn, "bmemn_man_val"), TerminalStatus.Unused, TerminalPresence.Mandatory, typeof(BoolVariable))));

            m_parameters = new TerminalCollection();

            // alr_status is added after bmemn, so it follows the 32 by/bac outputs, bmem and bmemn
            // in the output list.
            AlarmStateVariable alr_status_default_variable = new AlarmStateVariable("alr_status", Guid.Empty, 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "alr_status", alr_status_default_variable,
                IVariable.CreateVariable("alr_status_man_val", "", Guid.Empty, typeof(Int64), 0), TerminalStatus.Unused, TerminalPresence.Mandatory, typeof(AlarmStateVariable))));
            (m_outputs["alr_status"] as OutputTerminal).Essential = true;

            mrst = mrst_prev = false;
            mackn = mackn_prev = false;

            // Marks the first sixteen outputs, by1..by16, as Essential; the bac outputs are not
            // marked.
            for (int i = 1; i <= 16; i++)
            {
                (Outputs.TerminalsList[i - 1] as OutputTerminal).Essential = true;
            }
        }

        public BD50_AlarmMemoryNode(Guid guid) : base(guid) { CreateTerminals(); }
        public BD50_AlarmMemoryNode() : this(Guid.Empty) { }

        #region FunctionNode Members

        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            // Clears every by latch (index i-1) and its bac flag (index i-1+16) whatever their
            // status.
            for (int i = 1; i <= 16; i++)
            {
                Terminal t1 = Outputs.TerminalsList[i - 1] as Terminal;
                Terminal t2 = Outputs.TerminalsList[i - 1 + 16] as Terminal;
                t1.Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                t2.Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }

            // Seeding the previous levels with the current ones means an input that is already
            // high at initialization is not taken as a rising edge on the first Evaluate.
            mrst_prev = mrst = Inputs["brst"].Variable.GetBoolValue();
            mackn_prev = mackn = Inputs["backn"].Variable.GetBoolValue();
        }

        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Inputs
        {
            get { return (m_inputs); }
        }
        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Outputs
        {
            get { return (m_outputs); }
        }
        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Parameters
        {
            get { return (m_parameters); }
        }

        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            AlarmStateVariable alr_status = (Outputs["alr_status"].Variable as AlarmStateVariable);

            // The flag word is read once, before any processing. Bits 1 and 2 of this snapshot act
            // as acknowledge and reset requests, and the same value, with bits 256, 512 and 1024
            // recomputed, is written back at the end.
            Int64 alr_status_value = alr_status.GetInt64Value();

            // Latch step: a used input that is true sets its by output. Nothing in this loop
            // clears by, so it stays true after the input drops.
            for (int i = 1; i <= 16; i++)
            {
                Terminal t1 = Inputs.TerminalsList[i - 1] as Terminal;
                Terminal t2 = Outputs.TerminalsList[i - 1] as Terminal;

                if (t1.Status == TerminalStatus.Used && t1.Variable.GetBoolValue() == true)
                {
                    t2.Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                }
            }
            
            mrst = Inputs["brst"].Variable.GetBoolValue();
            mackn = Inputs["backn"].Variable.GetBoolValue();

            // Reset runs on a brst rising edge or when flag bit 2 is set. It clears by and bac
            // only for used channels whose input is now false, so an alarm that is still active
            // stays latched. If brst is held true, only the first cycle counts as a reset.
            if ((mrst_prev == false && mrst == true) || (alr_status_value & 2L) == 2L)
            {
                for (int i = 1; i <= 16; i++)
                {
                    Terminal t1 = Inputs.TerminalsList[i - 1] as Terminal;
                    Terminal t2 = Outputs.TerminalsList[i - 1] as Terminal;
                    Terminal t3 = Outputs.TerminalsList[i - 1 + 16] as Terminal;

                    if (t1.Status == TerminalStatus.Used && t1.Variable.GetBoolValue() == false)
                    {
                        t2.Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                        t3.Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                    }
                }
            }
            // Acknowledge runs after reset. When both happen in one cycle, a channel that reset
            // just cleared is not acknowledged, while a channel that is still latched gets its bac
            // set.
            if ((mackn_prev == false && mackn == true) || (alr_status_value & 1L) == 1L)
            {
                for (int i = 1; i <= 16; i++)
                {
                    Terminal t1 = Inputs.TerminalsList[i - 1] as Terminal;
                    Terminal t2 = Outputs.TerminalsList[i - 1] as Terminal;
                    Terminal t3 = Outputs.TerminalsList[i - 1 + 16] as Terminal;

                    if (t1.Status == TerminalStatus.Used && t2.Variable.GetBoolValue() == true)
                    {
                        t3.Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                    }
                }
            }

            // Clears the three summary bits so they describe only this cycle; every other bit
            // passes through as read.
            alr_status_value &= ~(256L | 512L | 1024L);

            // Over used channels only: 256 is set if any input is active, 512 if any channel is
            // acknowledged, and 1024 plus bmem if any channel is latched. For example, an active
            // bx1 that has not been acknowledged adds 256 | 1024 = 1280.
            bool output_memory = false;
            for (int i = 1; i <= 16; i++)
            {
                Terminal tbx = Inputs.TerminalsList[i - 1] as Terminal;
                Terminal tby = Outputs.TerminalsList[i - 1] as Terminal;
                Terminal tbac = Outputs.TerminalsList[i - 1 + 16] as Terminal;

                if (tbx.Status == TerminalStatus.Used)
                {
                    if (tbx.Variable.GetBoolValue() == true)
                        alr_status_value |= 256L;

                    if (tbac.Variable.GetBoolValue() == true)
                    {
                        alr_status_value |= 512L;
                    }

                    if (tby.Variable.GetBoolValue() == true)
                    {
                        output_memory = true;
                        alr_status_value |= 1024L;
                    }
                }
            }

            alr_status.ForceValue(alr_status_value, ValueAttributes.NowAndGood);

            // Saved after both edge checks, so the next call compares against this cycle's levels.
            mrst_prev = mrst;
            mackn_prev = mackn;

            // bmem and bmemn are always written as complements of each other.
            Outputs["bmem"].Variable.SetBoolValue(output_memory, ValueAttributes.NowAndGood);
            Outputs["bmemn"].Variable.SetBoolValue(!output_memory, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// The clone's constructor rebuilds terminals and resets the edge fields to false before
        /// CopyTerminals is applied.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            BD50_AlarmMemoryNode ip = new BD50_AlarmMemoryNode(guid);
            CopyTerminals(ip);
            return ip;
        }

        #endregion FunctionNode Members
    }
}
