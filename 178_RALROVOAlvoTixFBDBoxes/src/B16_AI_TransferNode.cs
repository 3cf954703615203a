using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Turns the real input x into three whole numbers each cycle: y is rounded, yfl is rounded
	/// down and ycl is rounded up. For example, x = -2.5 gives y = -2, yfl = -3 and ycl = -2.
	/// </summary>
	[FunctionNodeRegistryEntry( "Transfer Nodes", "Transfer function", "B16/B 16 Transfer function (double to DINT rounding)" )]
	public class B16_AI_TransferNode : FunctionNode
	{
		// Input terminals
        private TerminalCollection m_inputs;

		// Output terminals
		private TerminalCollection m_outputs;

		// Parameters
		private TerminalCollection m_parameters;
		
		// Create terminals
		private void CreateTerminals()
		{
			// Create input terminals
			m_inputs = new TerminalCollection();
			// The input also accepts an Int64Variable, because Evaluate reads it through
			// GetDoubleValue. A whole number then comes out unchanged on all three outputs.
			m_inputs.AddTerminal( new InputTerminal( TerminalParameters.CreateParameters(
				this,															// Parent function node
				"x",															// Name
				null,															// Visibility control variable
				IVariable.CreateVariable(new DoubleVariable( "x", "", 0,this),"x_default"),		// Default value
				TerminalStatus.SodStatus,									// Status
				TerminalPresence.AlwaysOn,										// Presence
				typeof(DoubleVariable), typeof(Int64Variable)													// Allowed variable types
			) ) );

            m_outputs = new TerminalCollection();
            Int64Variable Xy = new Int64Variable("y", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "y",															// Name
                Xy,																// Variable
                IVariable.CreateVariable( Xy, "y_man_val" ),		// Default value
                TerminalStatus.SodStatus,									// Status
                TerminalPresence.Optional,										// Presence
                typeof(Int64Variable)																				// Allowed variable types
            )));
            Int64Variable Xyfl = new Int64Variable("yfl", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "yfl",															// Name
                Xyfl,															// Variable
                IVariable.CreateVariable(Xyfl, "yfl_man_val"),		// Default value
                TerminalStatus.NormalStatus,									// Status
                TerminalPresence.Optional,										// Presence
                typeof(Int64Variable)													// Allowed variable types
            )));
            Int64Variable Xycl = new Int64Variable("ycl", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "ycl",															// Name
                Xycl,															// Variable
                IVariable.CreateVariable(Xycl, "ycl_man_val"),		// Default value
                TerminalStatus.NormalStatus,									// Status
                TerminalPresence.Optional,										// Presence
                typeof(Int64Variable)													// Allowed variable types
            )));


			// Create parameters
			m_parameters = new TerminalCollection();
		}

		// Constructor
		public B16_AI_TransferNode( Guid guid )
			: base( guid )
		{
			// Create terminals
			CreateTerminals();
		}

		// Constructor
		public B16_AI_TransferNode()
			: this( Guid.Empty )
		{
		}

		// Initialize this node
		public override void Initialize( RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason )
		{
		}

		// Input terminals
		public override TerminalCollection Inputs
		{
			get
			{
				return( m_inputs );
			}
		}

		// Output terminals
		public override TerminalCollection Outputs
		{
			get
			{
				return( m_outputs );
			}
		}

		// Parameters
		public override TerminalCollection Parameters
		{
			get
			{
				return( m_parameters );
			}
		}

		// Evaluate node
		public override void Evaluate( RALROVO.EvaluationEngine.FBD.Environment environment )
		{
			double x = Inputs["x"].Variable.GetDoubleValue();
            // Math.Round with no mode argument rounds halves to the even neighbour, so 2.5 gives 2
            // and 3.5 gives 4. The cast to Int64 is unchecked, so a NaN input or a value outside
            // the Int64 range gives an unspecified result instead of an exception.
            Outputs["y"].Variable.SetInt64Value((Int64)Math.Round(x), ValueAttributes.NowAndGood);
            // Math.Floor rounds toward negative infinity, not toward zero, so -1.2 gives -2 while
            // 1.2 gives 1.
            Outputs["yfl"].Variable.SetInt64Value((Int64)Math.Floor(x), ValueAttributes.NowAndGood);
            // Math.Ceiling rounds toward positive infinity, so -1.2 gives -1 and 1.2 gives 2.
            Outputs["ycl"].Variable.SetInt64Value((Int64)Math.Ceiling(x), ValueAttributes.NowAndGood);
		}

		// Virtual clone
		public override FunctionNode VirtualClone( Guid guid )
		{
			// Create the new node
			B16_AI_TransferNode node = new B16_AI_TransferNode( guid );
			// The new node already has its own terminals from its constructor. CopyTerminals
			// carries the terminal settings of this node across to it.
			base.CopyTerminals(node);									// Copy terminals
			return( node );
		}
	}
}
