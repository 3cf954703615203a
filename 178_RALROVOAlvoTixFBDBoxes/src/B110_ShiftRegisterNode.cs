/*
 * Shift register of 24 doubles. Each rising edge of the boolean input br moves the stored values
 * one place along, drops the oldest and puts the current x first. The values live in m_ymem, whose
 * element i-1 backs output yi, and Evaluate writes all 24 to the outputs on every cycle, edge or
 * not. On each shift, the output shiftime records the time in whole seconds since
 * RuntimeValueAttributes.m_epoch_start, and a save request is raised. Initialize reloads m_ymem
 * from whatever the outputs hold at that moment.
 */
using System;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B110_ShiftRegisterNode : FunctionNode
    {
        // At this instance, the limit value is hard coded.
        private const int max_n_of_outputs = 24;

        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        #region constructor
        private void CreateTerminals()
        {
            TerminalStatus status = TerminalStatus.Connected;

            m_inputs = new TerminalCollection();
            DoubleVariable x = new DoubleVariable("x", "", 0, this);
            // x accepts either a double or an Int64 variable; its value is read as a double when
            // shifted in.
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                    this,
                    "x",
                    null,
                    IVariable.CreateVariable(x, "x_default"),
                    TerminalStatus.Connected,
                    TerminalPresence.Hidden,
                    typeof(DoubleVariable),
                    typeof(Int64Variable))));
            BoolVariable br = new BoolVariable("br", "", false, this);
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                    this,
                    "br",
                    null,
                    IVariable.CreateVariable(br, "br_default"),
                    TerminalStatus.Connected,
                    TerminalPresence.Hidden,
                    typeof(BoolVariable))));

            m_outputs = new TerminalCollection();
            // status switches to Unconnected at y3 and stays so, leaving y1 and y2 as the outputs
            // that start Connected.
            status = TerminalStatus.Connected;
            // Index 0 is unused so that y[i] matches the name yi.
            DoubleVariable[] y = new DoubleVariable[max_n_of_outputs + 1];
            for (int i = 1; i <= max_n_of_outputs; i++)
            {
                if (i == 3)
                {
                    status = TerminalStatus.Unconnected;
                }
                y[i] = new DoubleVariable("y" + i.ToString(), "", 0, this);
                m_outputs.AddTerminal(new OutputTerminal(
                   TerminalParameters.CreateParameters(
                       this,
                       "y" + i.ToString(),
                       y[i],
                       IVariable.CreateVariable(y[i], "y" + i.ToString() + "_man_val"),
                       status,
                       TerminalPresence.Essential,
                       typeof(DoubleVariable))));
            }
            Int64Variable shiftime = new Int64Variable("shiftime", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(
               TerminalParameters.CreateParameters(
                   this,
                   "shiftime",
                   shiftime,
                   IVariable.CreateVariable(shiftime, "shiftime_man_val"),
                   TerminalStatus.Unconnected,
                   TerminalPresence.Essential,
                   typeof(Int64Variable))));

            m_parameters = new TerminalCollection();
            m_brmem = new BoolVariableMemory();
            // Zero-based unlike the outputs: m_ymem[0] backs y1 and m_ymem[23] backs y24.
            m_ymem = new double[max_n_of_outputs];
        }

        public B110_ShiftRegisterNode(Guid guid)
            : base(guid)
        {
            this.CreateTerminals();
        }

        public B110_ShiftRegisterNode()
            : this(Guid.Empty)
        {
        }
        #endregion constructor

        #region init_and_eval
        private BoolVariableMemory m_brmem;
        private double[] m_ymem;

        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            // Seeds the br memory with its present value, so the first Evaluate compares against
            // the start-up state.
            m_brmem.Initialize(Inputs["br"].Variable.GetBoolValue());

            for (int i = 1; i <= max_n_of_outputs; i++)
            {
                OutputTerminal t = m_outputs["y" + i.ToString()] as OutputTerminal;
                // A missing output or one without a variable leaves its slot unchanged: 0 on a new
                // node, or the last value on a repeated Initialize.
                if (t != null && t.Variable != null)
                {
                    m_ymem[i - 1] = m_outputs["y" + i.ToString()].Variable.GetDoubleValue();
                }
            }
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

        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            m_brmem.Val = Inputs["br"].Variable.GetBoolValue();

            if (m_brmem.IsRisingEdge)
            {
                // Runs from the top down so each slot is copied before it is overwritten; running
                // upward would spread m_ymem[0] into every slot. The old m_ymem[23] is dropped.
                for (int i = max_n_of_outputs - 1; i >= 1; i--)
                {
                    m_ymem[i] = m_ymem[i - 1];
                }
                // Example: with y1 to y3 at 4, 7 and 9 and x at 2, the shift gives y1 to y4 as 2,
                // 4, 7 and 9.
                m_ymem[0] = Inputs["x"].Variable.GetDoubleValue();

                // Example: a shift 90.6 s after the epoch start gives shiftime 91.
                TimeSpan currentTimeSpan = environment.CurrentUtcTime - RuntimeValueAttributes.m_epoch_start;
                Outputs["shiftime"].Variable.SetInt64Value(
                        (long)Math.Round(currentTimeSpan.TotalSeconds), ValueAttributes.NowAndGood);

                // A save is requested only when the register actually shifts, not on every cycle.
                environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
            }

            // Rewritten every cycle, even without an edge, so each output reflects m_ymem after
            // every Evaluate.
            for (int i = 1; i <= max_n_of_outputs; i++)
            {
                Outputs["y" + i.ToString()].Variable.SetDoubleValue(m_ymem[i - 1], ValueAttributes.NowAndGood);
            }
        }
        #endregion init_and_eval

        #region virtual_clone
        public override FunctionNode VirtualClone(Guid guid)
        {
            // The new node builds its own terminals and its own zeroed m_ymem before CopyTerminals
            // is applied to it.
            B110_ShiftRegisterNode answer = new B110_ShiftRegisterNode(guid);
            CopyTerminals(answer);

            return answer;
        }
        #endregion virtual_clone

    }
}
