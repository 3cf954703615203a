/*
 * Selects one of two configured boolean parameters according to a boolean input and publishes the
 * choice together with its complement. The constructor builds the three terminal collections once.
 * Evaluate then reads input br and parameters B0 and B1 by name and writes outputs by and byn, so
 * those names must match the ones registered in CreateTerminals. When br is visible and true the
 * result is B1, otherwise B0; byn is always the negation of by.
 */
using System;


using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// BD11_DigitalSwitchNode implements FBD Functinal Block
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>
    ///     <term>Default Values</term>
    ///     <description>The first (B0) and the second (B1) binary outputs can be configured
    ///     by default values</description>
    /// </item>
    /// </list>
    /// </remarks>
	public class BD11_DigitalSwitchNode : FunctionNode
	{
        //  /------------------------------------
        //  -----Data---------------------------
        //  \---------------------------------
        TerminalCollection m_inputs;
        TerminalCollection m_outputs;
        TerminalCollection m_parameters;

        //  /------------------------------------
        //  -----Methods-------------------------
        //  \---------------------------------
        void CreateTerminals()
		{
            //  /------------------------------------
            //  -----Here create and init terminals--
            //  \---------------------------------
            // create input terminal br
            m_inputs = new TerminalCollection();

            //  --- Input
            BoolVariable br = new BoolVariable("br", "", false, this);
            // br has no own variable (null) and is backed only by a false default variable, so an
            // unconnected br reads false and selects B0.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "br", null, IVariable.CreateVariable(br, "br_default"), TerminalStatus.Visible, TerminalPresence.Required, typeof(BoolVariable))));

            // create output terminals by and byn
            m_outputs = new TerminalCollection();
            BoolVariable by = new BoolVariable("by", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "by", by, IVariable.CreateVariable(by, "by_man_val"), TerminalStatus.Visible, TerminalPresence.Required, typeof(BoolVariable))));
            BoolVariable byn = new BoolVariable("byn", "", true, this);
            // byn starts true, so it already complements by's initial false before the first
            // evaluation; it is hidden by default.
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "byn", byn, IVariable.CreateVariable(byn, "byn_man_val"), TerminalStatus.Hidden, TerminalPresence.Required, typeof(BoolVariable))));
            
            m_parameters = new TerminalCollection();
            BoolVariable B0 = new BoolVariable("B0", "", false, this);
            // B0 and B1 are parameter terminals, both false by default, so a fresh node gives by
            // false and byn true whatever br is.
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "B0", B0, IVariable.CreateVariable(B0, "B0_default"), TerminalStatus.Visible, TerminalPresence.Required, typeof(BoolVariable))));
            BoolVariable B1 = new BoolVariable("B1", "", false, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "B1", B1, IVariable.CreateVariable(B1, "B1_default"), TerminalStatus.Visible, TerminalPresence.Required, typeof(BoolVariable))));
        }

        #region IBaseNode interface Methods

		public BD11_DigitalSwitchNode( Guid guid ) : base( guid )
		{
			// Both constructors reach this call, so the three collections are set once
			// construction finishes.
			CreateTerminals();
		}
        
        /// <summary>
        /// Passes Guid.Empty on to the main constructor.
        /// </summary>
        public BD11_DigitalSwitchNode() : this(Guid.Empty)
		{
		}

        public override void Initialize(Environment environment, InitializationReason reason)
        {
            // Nothing to do here
        }

        #endregion

        #region IFunctionNode interface methods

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
        
		public override void Evaluate(Environment environment)
		{
            bool out_val;

            // A hidden br is not read at all; the node then always falls back to B0.
            if (Inputs["br"].Status == TerminalStatus.Visible)
            {
                if (Inputs["br"].Variable.GetBoolValue())
                {
                    // Example: br true, B0 false, B1 true gives by true and byn false.
                    out_val = Parameters["B1"].Variable.GetBoolValue();
                }
                else
                {
                    out_val = Parameters["B0"].Variable.GetBoolValue();
                }

            }
            else
            {
                out_val = Parameters["B0"].Variable.GetBoolValue();
            }

            // set the outputs
            Outputs["by"].Variable.SetBoolValue(out_val, ValueAttributes.NowAndGood);
            // Both outputs are written on every evaluation with NowAndGood, keeping byn the exact
            // inverse of by.
            Outputs["byn"].Variable.SetBoolValue(!out_val, ValueAttributes.NowAndGood);
        }

        public override FunctionNode VirtualClone( Guid guid )
		{
			BD11_DigitalSwitchNode clone = new BD11_DigitalSwitchNode(guid);

            // The clone already has its own terminals from its constructor before CopyTerminals is
            // applied to it.
            CopyTerminals(clone);

			return clone;
		}

        #endregion
	}
}
