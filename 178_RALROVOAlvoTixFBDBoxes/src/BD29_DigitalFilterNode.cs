/*
 * Passes a boolean input to by, and its inverse to byn, while forcing at least T seconds of
 * simulation time between two changes of the output. m_tstart records when the output last
 * changed, and mby holds the current output. Initialize seeds both from the input, and each
 * Evaluate compares the elapsed time with T before letting by follow bx. An input change that
 * reverts before the hold time ends never reaches the output. Tres reports how long the current
 * hold still lasts.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
namespace RALROVO.AlvoTix.FBDBoxes
{
    [FunctionNodeRegistryEntry("Filters and delay nodes", "Digital filter", "BD29/Form BD 29 filter (pass to output Get has been changed one after another during time T)")]
    public class BD29_DigitalFilterNode : FunctionNode
    {
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// Simulation time of the last output change, or a start time seeded by Initialize; the
        /// next change is allowed only once the current time exceeds m_tstart + T.
        /// </summary>
        private double m_tstart;
        bool Xbx;
        /// <summary>
        /// mby is the value last written to by and is compared with the input to detect a pending
        /// change; Xbx holds the input value read most recently.
        /// </summary>
        bool mby;              // private member variables


        private void CreateTerminals()
        {
            // Create input terminals
            m_inputs = new TerminalCollection();
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "bx",// Name
                null,															// Visibility control variable
                IVariable.CreateVariable( new BoolVariable("bx", "", false,this),"bx_default"),		// Default value
                TerminalStatus.SodStatus,									// Status
                TerminalPresence.AlwaysOn,										// Presence
                typeof(BoolVariable)													// Allowed variable types
            )));
            // Create output terminals
            m_outputs = new TerminalCollection();
            BoolVariable Xby = new BoolVariable("by", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "by",															// Name
                Xby,															// Variable
                IVariable.CreateVariable( Xby,"by_man_val"),		// Default value
                TerminalStatus.SodStatus,									// Status
                TerminalPresence.Optional,										// Presence
                typeof(BoolVariable)													// Allowed variable types
            )));
            // byn starts true, so it is already the complement of by's initial false.
            BoolVariable Xbyn = new BoolVariable("byn", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "byn",															// Name
                Xbyn,															// Variable
                IVariable.CreateVariable( Xbyn,"byn_man_val"),		// Default value
                TerminalStatus.NormalStatus,									// Status
                TerminalPresence.Optional,										// Presence
                typeof(BoolVariable)													// Allowed variable types
            )));
            DoubleVariable XTres = new DoubleVariable("Tres", "s", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "Tres",															// Name
                XTres,															// Variable
                IVariable.CreateVariable( XTres, "Tres_man_val" ),		// Default value
                TerminalStatus.NormalStatus,									// Status
                TerminalPresence.Optional,										// Presence
                typeof(DoubleVariable)													// Allowed variable types
            )));
            // Create parameters
            m_parameters = new TerminalCollection();
            // Hold time T defaults to 5 seconds and may be bound to a double or an integer
            // variable.
            DoubleVariable XT = new DoubleVariable("T", "s", 5, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "T",															// Name
                XT,																// Variable
                IVariable.CreateVariable( XT, "T_default" ),		// Default value
                TerminalStatus.NormalStatus,									// Status
                TerminalPresence.Optional,										// Presence
                typeof(DoubleVariable), typeof(Int64Variable)													// Allowed variable types
            )));


            // These are starting values only; Initialize overwrites them from the input and the
            // simulation clock.
            m_tstart = 0;
            Xbx = false;
        }

        // Constructor
        public BD29_DigitalFilterNode(Guid guid)
            : base(guid)
        {
            // Create terminals
            CreateTerminals();
        }

        // Constructor
        public BD29_DigitalFilterNode()
            : this(Guid.Empty)
        {
        }

        // Initialize this node
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            mby = Xbx = Inputs["bx"].Variable.GetBoolValue();
            Outputs["by"].Variable.SetBoolValue(mby, ValueAttributes.NowAndGood);
            Outputs["byn"].Variable.SetBoolValue(!mby, ValueAttributes.NowAndGood);
            // With a true input the hold starts now, so a drop to false waits T seconds. With a
            // false input m_tstart is set T+1 seconds in the past, so a rise passes at once: T=5
            // at time 100 gives 94, and 100 > 99.
            if (Xbx)
                m_tstart = environment.CurrentSimulationTime;
            else
                m_tstart = environment.CurrentSimulationTime - Parameters["T"].Variable.GetDoubleValue() - 1;
        }

        // Input terminals
        public override TerminalCollection Inputs
        {
            get
            {
                return (m_inputs);
            }
        }

        // Output terminals
        public override TerminalCollection Outputs
        {
            get
            {
                return (m_outputs);
            }
        }

        // Parameters
        public override TerminalCollection Parameters
        {
            get
            {
                return (m_parameters);
            }
        }

        // Evaluate node
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            double dt = Parameters["T"].Variable.GetDoubleValue();
            Xbx = Inputs["bx"].Variable.GetBoolValue();
            // The hold time must have strictly passed and the input must differ from the output.
            // Example: with T=5, a last change at 10 and the output false, bx true at 12 is held
            // because 12 > 15 fails, then passes at 15.5. If bx had returned to false at 14, the
            // output would never change.
            if ((environment.CurrentSimulationTime > m_tstart + dt) && (mby != Xbx))
            {
                // Restarting the hold at the moment of each change is what keeps output changes at
                // least T apart.
                m_tstart = environment.CurrentSimulationTime;
                mby = Xbx;
                Outputs["by"].Variable.SetBoolValue(mby, ValueAttributes.NowAndGood);
                Outputs["byn"].Variable.SetBoolValue(!mby, ValueAttributes.NowAndGood);
            };
            // Remaining hold time, clamped at 0 once the window has passed. Example: last change
            // at 10, T=5, evaluated at 12 gives 3.
            Outputs["Tres"].Variable.SetDoubleValue(Math.Max(0, m_tstart + dt - environment.CurrentSimulationTime), ValueAttributes.NowAndGood);
        }

        // Virtual clone
        public override FunctionNode VirtualClone(Guid guid)
        {
            // Create the new node
            BD29_DigitalFilterNode node = new BD29_DigitalFilterNode(guid);
            // Only terminals are copied; the clone's m_tstart, Xbx and mby keep their constructor
            // values until Initialize runs on it.
            base.CopyTerminals(node);									// Copy terminals
            return (node);
        }



    }
}
