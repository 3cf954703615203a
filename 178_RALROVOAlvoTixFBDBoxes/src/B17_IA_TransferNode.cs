using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;
using Terminals = RALROVO.EvaluationEngine.FBD.Terminals;
using Variables = RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Function block that passes an Int64 input straight through to a double output. It has no
	/// parameters and keeps no state between evaluations.
	/// </summary>
	public class B17_IA_TransferNode : FunctionNode
    {
        #region construction
        
        /// <summary>
        /// Creates the terminals this node has.
        /// </summary>
        private void CreateTerminals()
        {
            // x accepts only Int64 sources. Because it is optional, it reads as the x_default
            // value of 0 when nothing is wired, so y is then 0.
            m_inputs = new TerminalCollection();
            m_inputs.AddTerminal(new Terminals.InputTerminal(
                TerminalParameters.CreateParameters( this, "x", null,
                                                     IVariable.CreateVariable(  new Variables.Int64Variable("x", "", 0, this), "x_default"), 
                                                     TerminalStatus.Optional, 
                                                     TerminalPresence.Single, 
                                                     new System.Type[]{typeof(Variables.Int64Variable)}
                                                   )));
            // y accepts only double targets and may feed several connections.
            m_outputs = new TerminalCollection();
            Variables.DoubleVariable yVariable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable( "y", "", 0, this );
			m_outputs.AddTerminal( new Terminals.OutputTerminal( TerminalParameters.CreateParameters(
                this, "y",
                yVariable,
				IVariable.CreateVariable( yVariable, "y_man_val" ),
                TerminalStatus.Optional,
                TerminalPresence.Multiple,
                new System.Type[] { 
                    typeof(  Variables.DoubleVariable )
                }
                )));
            
            
            // The collection stays empty but is still created, so Parameters never returns null.
            m_parameters = new TerminalCollection();
        }

        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// Initializes a new instance of the B17_IA_TransferNode class.
        /// </summary>
        /// <param name="guid">The Guid that will identify this instance.</param>
        public B17_IA_TransferNode( Guid guid ) : base( guid )
        {
            CreateTerminals();
        }

        /// <summary>
        /// Initializes a new instance of the B17_IA_TransferNode class.
        /// </summary>
        public B17_IA_TransferNode() : this( Guid.Empty )
        {
        }
        #endregion

        #region FunctionNode overrides

        /// <summary>
        /// Initializes the FB so it can support evaluation. 
        /// </summary>
        /// <param name="environment">The evaluation environment in which this function node will function.</param>
        /// <param name="reason">The reason for initialization.</param>
        public override void Initialize( Environment environment, InitializationReason reason )
        {
        }

        /// <summary>
        /// Inputs this node accepts.
        /// </summary>
        public override TerminalCollection Inputs
        {
            get
            {
                return m_inputs;

            }
        }

        /// <summary>
        /// Outputs provided by this node.
        /// </summary>
        public override TerminalCollection Outputs
        {
            get
            {
                return m_outputs;
            }
        }
        
        /// <summary>
        /// Parameters used by this node.
        /// </summary>
        public override TerminalCollection Parameters
        {
            get
            {
                return m_parameters;
            }
        }

        /// <summary>
        /// Evaluates this node.
        /// The environment provides a list of essential information.
        /// 
        /// The code of this method should perform the duties for this node.
        /// It can retrieve its inputs' values and assign values to its outputs.
        /// </summary>
        /// <param name="environment">The evaluation environment in which this node will be evaluated.</param>
        public override void Evaluate( Environment environment )
        {
			// The Int64 value is read through GetDoubleValue, so the conversion to double happens
			// on the read. Values of magnitude above 2^53 may not survive it exactly. Each
			// evaluation marks y as current and good.
			Outputs["y"].Variable.SetDoubleValue( Inputs["x"].Variable.GetDoubleValue(), Variables.ValueAttributes.NowAndGood );
        }

        /// <summary>
        /// Returns a copy of this node.
        /// Use this.CopyTerminals(newNode) to create an identical copy having the new Guid.
        /// </summary>
        /// <param name="guid">The Guid that will identify the new node instance.</param>
        /// <returns>A copy of this node.</returns>
        public override FunctionNode VirtualClone( Guid guid )
        {
            // Only the terminals need copying, because this node has no other fields.
            B17_IA_TransferNode result = new B17_IA_TransferNode( guid );
            this.CopyTerminals( result );
            return result;
        }
        #endregion
    }
}
