/*
 * Holds sixteen boolean channels, copying inputs bx1..bx16 to outputs by1..by16 on a rising edge
 * of br or a falling edge of bf. When both br and bf have status NotThere, each channel instead
 * outputs its input delayed by two Evaluate calls, using help_array as a two-slot history.
 * Initialize sets the outputs from the binit and binitval parameters and seeds the history and
 * edge levels; Evaluate then runs one of the two modes. Channels are matched by position in
 * TerminalsList, so they depend on the order in which terminals are created.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class BD51_DigitalMemoryNode : RALROVO.EvaluationEngine.FBD.FunctionNode
	{
        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_inputs;
        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_outputs;
        private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_parameters;
        /// <summary>
        /// Levels of br and bf from the previous Evaluate, used for edge detection; in Evaluate
        /// each is updated only while its input's status is Required.
        /// </summary>
        private bool m_br_previous;
        private bool m_bf_previous;
        private bool m_br;
        private bool m_bf;
		/// <summary>
		/// Per-channel history for the delay mode: column 0 holds the newest input, column 1 the
		/// one before, and column 1 is what gets output.
		/// </summary>
		bool[,] help_array;

		void CreateTerminals()
		{
			// status and presence carry over between loop passes: channel 1 gets Required and
			// NotPresent, and from channel 2 on they switch to NoMatter and Required and stay
			// there.
			RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus status = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required;
			RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence presence = RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.NotPresent;
			// Create the inputs
			m_inputs  = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
           
                status = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required;
                BoolVariable[] bx_input = new BoolVariable[17];
                // These sixteen inputs must be added first, because Initialize and Evaluate
                // address channel i as TerminalsList[i - 1]; a terminal inserted before them would
                // shift every channel.
                for (int i = 1; i <= 16; i++)
                {
                    if (i == 2) status = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.NoMatter;
                    if (i == 2) presence = RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required;
                    bx_input[i] = new BoolVariable("bx" + i.ToString(), "", false, this);
                    m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
                        "bx" + i.ToString(),
                        null,
                        RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(bx_input[i], "bx" + i.ToString() + "_default"),
                        status,
                        presence,
                        new Type[] { typeof(BoolVariable) })));
                }
            // br and bf come after the sixteen channels and are reached by name; br has status
            // Required, bf NoMatter.
            BoolVariable br = new BoolVariable("br", "", false, this);
            m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
                "br",
                null,
                RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(br, "br_default"),
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required,
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required,
                new Type[] { typeof(BoolVariable) })));
            BoolVariable bf = new BoolVariable("bf", "", false, this);
            m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
                "bf",
                null,
               RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(bf, "bf_default"),
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.NoMatter,
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required,
                new Type[] { typeof(BoolVariable) })));


			// Create the outputs
            m_outputs = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
                status = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required;
                BoolVariable[] by_output = new BoolVariable[17];
                // Outputs by1..by16 are likewise the first sixteen entries of their collection;
                // by1 is Required, the rest NoMatter.
                for (int i = 1; i <= 16; i++)
                {
                    if(i == 2) status = RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.NoMatter;
                    by_output[i] = new BoolVariable("by" + i.ToString(), "", false, this);
                    m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
                        "by" + i.ToString(),
                        (BoolVariable)by_output[i],
                        RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(by_output[i], "by" + i.ToString() + "_man_val"),
                        status,
                        RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required,
                        new Type[] { typeof(BoolVariable) })));                 
                }
			// Create the parameters
            m_parameters = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();
            // binit defaults to true and binitval to false; Initialize uses them to choose between
            // keeping each output's value and forcing every output to binitval.
            BoolVariable binit = new BoolVariable("binit", "", true, this);
            m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
                "binit", (BoolVariable)binit, 
                RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(binit, "binit_default"),
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.NoMatter,
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required,
                new Type[] { typeof(BoolVariable) })));
            BoolVariable binitval = new BoolVariable("binitval", "", false, this);
            m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,
                "binitval",                
                (BoolVariable)binitval,
                RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(binitval, "binitval_default"),
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.NoMatter,
                RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Required,
                new Type[] { typeof(BoolVariable) })));


            m_br_previous = m_bf_previous = false;

			// Set help array
			help_array = new bool[16,2];
		}

		
		public BD51_DigitalMemoryNode(Guid guid) : base(guid)
		{
			CreateTerminals();
		}
		public BD51_DigitalMemoryNode() : this (Guid.Empty)
		{}
		
		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, RALROVO.EvaluationEngine.FBD.InitializationReason reason)
		{
			// With binit false every output is forced to binitval and marked NowAndGood; with
			// binit true each output is rewritten with the value and attributes it already has.
			bool b1 = Parameters["binit"].Variable.GetBoolValue();
			bool b2 = Parameters["binitval"].Variable.GetBoolValue();
			for (int i = 1; i <= 16; i++)
			{
                Terminal OUT = Outputs.TerminalsList[i - 1] as Terminal;
				if (b1 == false)
				{
					OUT.Variable.SetBoolValue(b2, ValueAttributes.NowAndGood);
				}
				else
				{
					ValueAttributes attr;
					b2 = OUT.Variable.GetBoolValue(out attr);
					OUT.Variable.SetBoolValue(b2, attr);
				}
			}		
			// In delay mode both history slots of each channel start at that output's value, so
			// the first two Evaluate calls emit the initial output before real inputs come
			// through.
			if (Inputs["bf"].Status == TerminalStatus.NotThere && Inputs["br"].Status == TerminalStatus.NotThere)
			{
				for (int i = 1; i <= 16; i++)
				{
                    Terminal OUT = Outputs.TerminalsList[i - 1] as Terminal;
					help_array[i-1,1] = help_array[i-1,0] = OUT.Variable.GetBoolValue();
				}
			}
            // Seeded from current levels so a br already high or a bf already low is not taken as
            // an edge on the first Evaluate; these are read whatever each input's status is.
            m_br_previous = Inputs["br"].Variable.GetBoolValue();
            m_bf_previous = Inputs["bf"].Variable.GetBoolValue();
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
			int i;
            Terminal X, Y;
			// Delay mode: each Required channel outputs the input from two calls earlier. Example:
			// history starts at o; inputs a, b, c on three calls give outputs o, o, a. Channels
			// whose input is not Required are left as they are, and no save request is made.
			if (Inputs["bf"].Status == TerminalStatus.NotThere && Inputs["br"].Status == TerminalStatus.NotThere)
			{
				for (i = 1; i <= 16; i++)
				{
                    X = Inputs.TerminalsList[i - 1] as Terminal;
                    Y = Outputs.TerminalsList[i - 1] as Terminal;
					if (X.Status == TerminalStatus.Required)
					{
                        // The output is written before the shift so it takes the oldest slot;
                        // reversing the order would shorten the delay to one call.
                        Y.Variable.SetBoolValue(help_array[i - 1, 1], ValueAttributes.NowAndGood);
					help_array[i-1,1] = help_array[i-1,0];
					help_array[i-1,0] = X.Variable.GetBoolValue();
					}
				}
				return;
			}
			// app turns true on a false-to-true change of br or a true-to-false change of bf; an
			// input whose status is not Required neither triggers nor updates its previous level.
			bool app = false;
            if (Inputs["br"].Status == TerminalStatus.Required)
			{
				m_br = Inputs["br"].Variable.GetBoolValue();
				if (m_br_previous == false && m_br == true) app = true;
				m_br_previous = m_br;
			}
			
            if (Inputs["bf"].Status == TerminalStatus.Required)
			{
				m_bf = Inputs["bf"].Variable.GetBoolValue();
				if (m_bf_previous == true && m_bf == false) app = true;
				m_bf_previous = m_bf;
			}
			// On a trigger each Required channel copies its input to its output once and a save is
			// requested; between triggers the outputs keep their last values, which is the memory.
			if (app == true)
			{
				environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
				for (i = 1; i <= 16; i++){
                    X = Inputs.TerminalsList[i - 1] as Terminal;
                    Y = Outputs.TerminalsList[i - 1] as Terminal;
                    if (X.Status == TerminalStatus.Required)
					{
                        Y.Variable.SetBoolValue(X.Variable.GetBoolValue() , ValueAttributes.NowAndGood);
					}
				}
			}
			return;
		}

		/// <summary>
		/// The copy builds its own terminals in its constructor before CopyTerminals is applied to
		/// it.
		/// </summary>
		public override RALROVO.EvaluationEngine.FBD.FunctionNode VirtualClone(Guid guid)
		{
			BD51_DigitalMemoryNode box = new BD51_DigitalMemoryNode(guid);
			this.CopyTerminals(box);
			return box;
		}

    
    
		
	}
}
