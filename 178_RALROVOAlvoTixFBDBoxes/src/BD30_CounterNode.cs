/*
 * Implements an up/down counter function block whose Int64 output y stays within the MIN..MAX
 * parameter range. Evaluate counts one step per detected edge. Rising edges on bx and falling
 * edges on bxf add one, while rising edges on bxd and falling edges on bxdf subtract one. The
 * count is then wrapped or clamped according to the bring parameter, and the br reset is applied
 * last. Edge detection relies on per-input previous-value fields that CreateTerminals clears and
 * Initialize seeds from the current inputs, and a changed count asks the environment for a save.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	#region BD30

	public class BD30_CounterNode : FunctionNode
	{
		#region Terminal Declarations

		/// <summary>
		/// Built once by CreateTerminals and exposed through the Inputs, Outputs and Parameters
		/// overrides, which the rest of the class indexes by terminal name.
		/// </summary>
		TerminalCollection			   m_inputs;
		TerminalCollection			   m_outputs;
		TerminalCollection			   m_parameters;
		
		#region Terminal Definitions

		private void CreateTerminals()
		{
			#region Inputs
			
			m_inputs = new TerminalCollection();

			// Only bx starts with status Used; the other count inputs and br start as None, and
			// Evaluate ignores any input whose status is not Used.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this
				, "bx"
				, null
				, IVariable.CreateVariable(new BoolVariable("bx", string.Empty, false, this), "bx_default")
				, TerminalStatus.Used
				, TerminalPresence.Explicit
				, typeof(BoolVariable)
				)));

			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this
				, "bxf"
				, null
				, IVariable.CreateVariable(new BoolVariable("bxf", string.Empty, false, this), "bxf_default")
				, TerminalStatus.None
				, TerminalPresence.Explicit
				, typeof(BoolVariable)
				)));

			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this
				, "bxd"
				, null
				, IVariable.CreateVariable(new BoolVariable("bxd", string.Empty, false, this), "bxd_default")
				, TerminalStatus.None
				, TerminalPresence.Explicit
				, typeof(BoolVariable)
				)));

			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this
				, "bxdf"
				, null
				, IVariable.CreateVariable(new BoolVariable("bxdf", string.Empty, false, this), "bxdf_default")
				, TerminalStatus.None
				, TerminalPresence.Explicit
				, typeof(BoolVariable)
				)));

			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this
				, "br"
				, null
				, IVariable.CreateVariable(new BoolVariable("br", string.Empty, false, this), "br_default")
				, TerminalStatus.None
				, TerminalPresence.Explicit
				, typeof(BoolVariable)
				)));

			#endregion

			#region Outputs

			m_outputs = new TerminalCollection();

			Int64Variable y;
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this 
				, "y"
				, y = new Int64Variable("y", string.Empty, 0, this)
				, IVariable.CreateVariable(y, "y_man_val")
				, TerminalStatus.Used
				, TerminalPresence.Explicit
				, typeof(Int64Variable)
				)));

			#endregion

			#region Parameters

			m_parameters = new TerminalCollection();

			Int64Variable lower;
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this 
				, "MAX"
				, lower = new Int64Variable("MAX", string.Empty, 10000, this)
				, IVariable.CreateVariable(lower, "MAX_default")
				, TerminalStatus.None
				, TerminalPresence.Explicit
				, typeof(Int64Variable)
				)));

			Int64Variable higher;
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this 
				, "MIN"
				, higher = new Int64Variable("MIN", string.Empty, 0, this)
				, IVariable.CreateVariable(higher, "MIN_default")
				, TerminalStatus.None
				, TerminalPresence.Explicit
				, typeof(Int64Variable)
				)));

			BoolVariable bring;
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this 
				, "bring"
				, bring = new BoolVariable("bring", string.Empty, false, this)
				, IVariable.CreateVariable(bring, "bring_default")
				, TerminalStatus.None
				, TerminalPresence.Explicit
				, typeof(BoolVariable)
				)));

			#endregion

			// Starts a freshly created node as if every input had been false with a count of zero;
			// Initialize may overwrite these.
			m_bx_previous = m_bxf_previous = m_bxd_previous = m_bxdf_previous = false;
			m_y = m_y_previous = 0;

			(m_outputs["y"] as OutputTerminal).Essential = true;
		}

		#endregion

		#endregion

		#region Constructors
		
		public BD30_CounterNode(System.Guid guid) : base(guid)
		{
			CreateTerminals();
		}

		public BD30_CounterNode() : this(System.Guid.Empty)
		{
		}

		#endregion

		#region Initialize

		public override void Initialize(Environment environment, InitializationReason reason)
		{
			// Seeding the previous value with the current one means an input that is already true
			// at start is not read as a rising edge by the first Evaluate.
			if (Inputs["bx"].Status == TerminalStatus.Used)
				m_bx = m_bx_previous = Inputs["bx"].Variable.GetBoolValue();
			
			if (Inputs["bxf"].Status == TerminalStatus.Used)
				m_bxf = m_bxf_previous = Inputs["bxf"].Variable.GetBoolValue();
			
			if (Inputs["bxd"].Status == TerminalStatus.Used)
				m_bxd = m_bxd_previous = Inputs["bxd"].Variable.GetBoolValue();
			
			if (Inputs["bxdf"].Status == TerminalStatus.Used)
				m_bxdf = m_bxdf_previous = Inputs["bxdf"].Variable.GetBoolValue();
			
			m_y = Outputs["y"].Variable.GetInt64Value();
			// Restores the count from the output's stored value clamped into range; with MIN=0,
			// MAX=10000 and a stored 12000 it becomes 10000.
			m_y = Math.Max(Parameters["MIN"].Variable.GetInt64Value(), Math.Min(Parameters["MAX"].Variable.GetInt64Value(), m_y));
			m_y_previous  = m_y;
		}

		#endregion

		#region Properties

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

		#endregion

		#region Evaluation Method

		/// <summary>
		/// Last-seen input values for edge detection, plus the working count and the count at the
		/// end of the previous Evaluate, used to decide whether to request a save.
		/// </summary>
		bool m_bx_previous, m_bxf_previous, m_bxd_previous, m_bxdf_previous;
		bool m_bx, m_bxf, m_bxd, m_bxdf;
		long m_y, m_y_previous;

		public override void Evaluate(Environment environment)
		{
			long minValue = Parameters["MIN"].Variable.GetInt64Value();
			long maxValue = Parameters["MAX"].Variable.GetInt64Value();
	
			// When MAX is not above MIN, the output is pinned to MAX and counting is skipped; edge
			// fields and m_y_previous are left as they were, so the next valid cycle compares
			// against the older values.
			if(maxValue <= minValue)
			{
				Outputs["y"].Variable.SetInt64Value(m_y = maxValue, ValueAttributes.NowAndGood);
				return;
			}
            
            // Each active input changes the count by at most one per call, so edges on several
            // inputs in the same cycle can cancel or add up before range handling.
            if (Inputs["bx"].Status == TerminalStatus.Used)
			{
				m_bx = Inputs["bx"].Variable.GetBoolValue();
				if(m_bx_previous==false && m_bx==true)
					m_y++;
				m_bx_previous=m_bx;
			}

            if (Inputs["bxf"].Status == TerminalStatus.Used)
			{
				m_bxf = Inputs["bxf"].Variable.GetBoolValue();
				if(m_bxf_previous==true && m_bxf==false)
					m_y++;
				m_bxf_previous=m_bxf;
			}
             
			if (Inputs["bxd"].Status == TerminalStatus.Used)
			{
				m_bxd = Inputs["bxd"].Variable.GetBoolValue();
				if(m_bxd_previous==false && m_bxd==true)
					m_y--;
				m_bxd_previous=m_bxd;
			}

			if (Inputs["bxdf"].Status == TerminalStatus.Used)
			{
				m_bxdf = Inputs["bxdf"].Variable.GetBoolValue();
				if(m_bxdf_previous==true && m_bxdf==false)
					m_y--;
				m_bxdf_previous=m_bxdf;
			}

			// With bring set, the count wraps by the range width MAX-MIN+1; for MIN=0 and MAX=9,
			// 10 becomes 0 and -1 becomes 9. The width is at least 2 because MAX>MIN was checked
			// above, so each loop ends.
			if (Parameters["bring"].Variable.GetBoolValue())
			{
				while(m_y<minValue)
					m_y+=maxValue-minValue+1;
				while(m_y>maxValue)
					m_y-=maxValue-minValue+1;
			}
			else
			{
				m_y = Math.Max(minValue, Math.Min(maxValue, m_y));
			}

			// The reset comes after wrapping or clamping, so a true br forces MIN for this cycle
			// whatever edges were counted.
			if (Inputs["br"].Status == TerminalStatus.Used)
			{
				if(Inputs["br"].Variable.GetBoolValue())
					m_y = minValue;
			}
			
			Outputs["y"].Variable.SetDoubleValue(m_y, ValueAttributes.NowAndGood);
			
			// A save is requested only when the final count differs from the one at the end of the
			// previous Evaluate, so cycles without a net change cause no saves.
			if(m_y_previous != m_y)
				environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
			m_y_previous = m_y;
		}
		
		/// <summary>
		/// The constructor gives the new node fresh terminals and cleared counter fields, and only
		/// terminal settings are copied across here.
		/// </summary>
		public override FunctionNode VirtualClone(System.Guid guid)
	    {
		    // Create a virtual clone FunctionNode
		    BD30_CounterNode functionNode = new BD30_CounterNode(guid);

		    //Copy Terminals
		    CopyTerminals(functionNode);

		    return functionNode;
	    }

		#endregion
	}

	#endregion
}
