/*
 * Outputs the absolute value of numeric input x on output y, working out the result again on each
 * evaluation with no state kept between cycles or parameters.
 */
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B57_AbsNode : RALROVO.EvaluationEngine.FBD.FunctionNode
	{
		private TerminalCollection m_inputs = null;
		private TerminalCollection m_outputs = null;
		private TerminalCollection m_parameters = null;

        private void CreateTerminals()
		{
			// Create inputs
			m_inputs = new TerminalCollection();

			// Input x
			DoubleVariable i_x = new DoubleVariable("x", "", 0, this);
			// Accepts Double or Int64 sources. Either is read as a double, so the output is always
			// a double.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x",
				null, IVariable.CreateVariable(i_x, "x_default"), TerminalStatus.Mandatory,
				TerminalPresence.Strong, typeof(DoubleVariable), typeof(Int64Variable))));
            
			// Create outputs
			m_outputs = new TerminalCollection();

			// Output y
			DoubleVariable o_y = new DoubleVariable("y", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y",
				o_y, IVariable.CreateVariable(o_y, "y_man_val"), TerminalStatus.Mandatory,
				TerminalPresence.Forced, typeof(DoubleVariable))));

            // Create parameters
			m_parameters = new TerminalCollection();
						
		}
        
		public B57_AbsNode(System.Guid guid)
			: base(guid)
		{
			CreateTerminals();
		}
        
		public B57_AbsNode()
			: this(System.Guid.Empty)
		{
		}
		#region Overrides

		/// <summary>
		/// Nothing to reset, because Evaluate depends only on the current input.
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
				// System.Math.Abs maps -2.5 to 2.5, leaves 3 as 3 and returns NaN for NaN.
				Outputs["y"].Variable.SetDoubleValue
					(
					System.Math.Abs(Inputs["x"].Variable.GetDoubleValue()),
					ValueAttributes.NowAndGood
					);
        }
		
		/// <summary>
		/// Builds a node with the given guid and copies this node's terminal settings onto it.
		/// </summary>
		public override FunctionNode VirtualClone(System.Guid guid)
		{
			B57_AbsNode clone = new B57_AbsNode(guid);
			base.CopyTerminals(clone);
			return clone;
		}
		#endregion
	}
}
