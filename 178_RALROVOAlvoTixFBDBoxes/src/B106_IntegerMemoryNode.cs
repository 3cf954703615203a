/*
 * Sixteen-channel integer memory that copies Int64 inputs x1..x16 to outputs y1..y16 in one of two
 * modes, picked each evaluation from the status of br and bf. When both have Optional status,
 * every Required input passes through a two-slot buffer in help_array and reaches its output two
 * evaluations later. Otherwise a rising edge on br or a falling edge on bf latches all Required
 * inputs to their outputs and requests a save. Initialize sets the outputs from the parameters,
 * primes the buffer and records the br and bf levels before Evaluate runs.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B106_IntegerMemoryNode : FunctionNode
	{
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;

		/// <summary>
		/// Terminal order matters: x1..x16 fill input indexes 0..15 ahead of br and bf, and y1..y16
		/// fill output indexes 0..15, so index i-1 pairs xi with yi in Initialize and Evaluate.
		/// </summary>
		private void CreateTerminals()
		{
			TerminalStatus status = TerminalStatus.Required;
			TerminalPresence presence = TerminalPresence.Permitted;

			m_inputs = new TerminalCollection();

			status = TerminalStatus.Required;
			Int64Variable[] x_ = new Int64Variable[1 + 16];				
			for(int i = 1; i <= 16 ; i++)
			{
				// Status switches once at i == 2, so only x1 is Required and x2..x16 are Optional.
				if(i == 2) status = TerminalStatus.Optional;
				if(i == 1) presence = TerminalPresence.Defined;
				x_ [i] = new Int64Variable("x" + i .ToString(),"", 0, this);
				m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x" + i .ToString(), null, IVariable.CreateVariable(x_ [i], "x" + i .ToString() + "_default"), status, presence, typeof(Int64Variable))));
			}

			BoolVariable br = new BoolVariable("br", "", false, this);                        
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "br", null, IVariable.CreateVariable(br, "br_default"), TerminalStatus.Required, TerminalPresence.Defined, typeof(BoolVariable))));
			BoolVariable bf = new BoolVariable("bf", "", false, this);                        
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bf", null, IVariable.CreateVariable(bf, "bf_default"), TerminalStatus.Optional, TerminalPresence.Defined, typeof(BoolVariable))));


			m_outputs = new TerminalCollection();

			status = TerminalStatus.Required;
			Int64Variable[] y_ = new Int64Variable[1 + 16];				
			for(int i = 1; i <= 16 ; i++)
			{
				if(i == 2) status = TerminalStatus.Optional;
				y_ [i] = new Int64Variable("y" + i .ToString(),"", 0, this);
				m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y" + i .ToString(), y_ [i], IVariable.CreateVariable(y_ [i], "y" + i .ToString() + "_man_val"), status, TerminalPresence.Defined, typeof(Int64Variable))));
			}

			m_parameters = new TerminalCollection();

			// binit defaults to true, which makes Initialize keep the outputs' existing values
			// instead of writing initval.
			BoolVariable binit = new BoolVariable("binit", "", true, this);                        
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "binit", binit, IVariable.CreateVariable(binit, "binit_default"), TerminalStatus.Optional, TerminalPresence.Defined, typeof(BoolVariable))));
			Int64Variable initval = new Int64Variable("initval", "", 0, this);                        
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "initval", initval, IVariable.CreateVariable(initval, "initval_default"), TerminalStatus.Optional, TerminalPresence.Defined, typeof(Int64Variable))));

			m_br_previous = m_bf_previous = false;
			// Row i-1 buffers channel i: column 0 holds the newest input and column 1 the value
			// due out next.
			help_array = new long[16, 2];
		}

		public B106_IntegerMemoryNode(Guid guid)
			: base(guid)
		{
			CreateTerminals();
		}

		public B106_IntegerMemoryNode()
			: this(Guid.Empty)
		{
		}

		public override void Initialize(Environment environment, InitializationReason reason)
		{
			bool binit = Parameters["binit"].Variable.GetBoolValue();
			long initval = Parameters["initval"].Variable.GetInt64Value();
			for (int i = 1; i <= 16; i++)
			{
				Terminal o = Outputs.TerminalsList[i - 1] as Terminal;					
				if (!binit) o.Variable.SetInt64Value(initval, ValueAttributes.NowAndGood);
				else
				{
					// With binit set, each output is rewritten with its own current value and
					// attributes, so both are kept rather than replaced.
					ValueAttributes attr;
					initval = o.Variable.GetInt64Value(out attr);
					o.Variable.SetInt64Value(initval, attr);					
				}
			}
			
			// In delay mode both slots start at the output's current value, so the first two
			// evaluations repeat it.
			if (Inputs["bf"].Status == TerminalStatus.Optional && Inputs["br"].Status == TerminalStatus.Optional)
				for (int i = 1; i <= 16; i++)
				{
					Terminal o = Outputs.TerminalsList[i - 1] as Terminal;
					help_array [i - 1, 0] = help_array [i - 1, 1] = o.Variable.GetInt64Value();
				}
			
			// Recording the present levels keeps a br already high or bf already low at start from
			// counting as an edge on the first evaluation.
			m_br_previous = Inputs["br"].Variable.GetBoolValue();
			m_bf_previous = Inputs["bf"].Variable.GetBoolValue();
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

		private bool m_br_previous, m_bf_previous;
		private bool m_br, m_bf;
		private long[,] help_array;

		public override void Evaluate(Environment environment)
		{
			if (Inputs["bf"].Status == TerminalStatus.Optional && Inputs["br"].Status == TerminalStatus.Optional)
			{
				for (int i = 1; i <= 16; i++)
				{
					Terminal ix = Inputs.TerminalsList[i - 1] as Terminal;
					Terminal o = Outputs.TerminalsList[i - 1] as Terminal;
					// Channels whose input status is not Required leave their output and buffer
					// untouched.
					if (ix.Status == TerminalStatus.Required)
					{
						// Trace: outputs start at 5 and inputs 7, 8, 9 arrive; the outputs read 5,
						// 5, 7.
						o.Variable.SetInt64Value(help_array [i - 1, 1], ValueAttributes.NowAndGood);
						help_array [i - 1, 1] = help_array [i - 1, 0];
						help_array [i - 1, 0] = ix.Variable.GetInt64Value();
					}					
				}
			}
			else
			{
				bool help = false;
				if (Inputs["br"].Status == TerminalStatus.Required)
				{
					m_br = Inputs["br"].Variable.GetBoolValue();
					// Rising edge: br was false last evaluation and is true now.
					if (!m_br_previous && m_br) help = true;
					m_br_previous = m_br;
				}
				
				if (Inputs["bf"].Status == TerminalStatus.Required)
				{
					m_bf = Inputs["bf"].Variable.GetBoolValue();
					// Falling edge: bf was true last evaluation and is false now; either edge
					// alone is enough to latch.
					if (m_bf_previous && !m_bf) help = true;
					m_bf_previous = m_bf;
				}
				
				if (help)
				{
					// A save is requested only when a latch happens, using
					// DefaultFunctionNodeSaveDelay.
					environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
					for (int i = 1; i <= 16; i++)
					{
						Terminal ix = Inputs.TerminalsList[i - 1] as Terminal;
						Terminal o = Outputs.TerminalsList[i - 1] as Terminal;			
						if (ix.Status == TerminalStatus.Required) o.Variable.SetInt64Value(ix.Variable.GetInt64Value(), ValueAttributes.NowAndGood);
					}
				}
			}
		}

		public override FunctionNode VirtualClone(Guid guid)
		{
			// The constructor builds fresh terminals, buffer and edge flags before CopyTerminals
			// is applied.
			B106_IntegerMemoryNode newObj = new B106_IntegerMemoryNode(guid);
			CopyTerminals(newObj);
			return newObj;
		}
	}
}
