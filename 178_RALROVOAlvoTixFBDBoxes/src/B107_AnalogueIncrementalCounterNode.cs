/*
 * Counts up an analogue value across wrap-arounds: each evaluation reads input x, and whenever x
 * drops sharply it adds a correction to an accumulated offset held in the add output. The result y
 * is x minus a captured start value x0 plus that offset, and Ky rescales it as K*y + Ky0. A rising
 * edge on bset zeroes the offset and overflow count and captures the current x as x0. The offset
 * lives in the add output and the boverfl start time in a field. The last x is persisted through
 * SaveToXML and LoadFromXML, so a drop is still detected after a reload.
 */
using System;
using System.Xml;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B107_AnalogueIncrementalCounterNode : FunctionNode
    {
        private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;
        private void CreateTerminals()
        {
            // Input x accepts double or Int64 sources and defaults to 0 when unconnected; bset is
            // the reset/capture trigger.
            m_inputs = new TerminalCollection();
		
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null,
						IVariable.CreateVariable(new DoubleVariable("x", "", (object)0, this), "x_default"),
						TerminalStatus.Active, TerminalPresence.Optional,
						typeof(DoubleVariable), typeof(Int64Variable))));
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "bset", null,
						IVariable.CreateVariable(new BoolVariable("bset", "", (object)false, this), "bset_default"),
						TerminalStatus.Inactive, TerminalPresence.Required,
						typeof(BoolVariable))));


            // Each output is built around its own variable, so reading an output back, as Evaluate
            // does for add, x0, boverfl and noverfl, returns what this node last wrote.
            m_outputs = new TerminalCollection();
			
			DoubleVariable yVariable = new DoubleVariable("y", "", (object)0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", yVariable,
						IVariable.CreateVariable(yVariable, "y_man_val"),
						TerminalStatus.Active, TerminalPresence.Required,
						typeof(DoubleVariable))));
			DoubleVariable kyVariable = new DoubleVariable("Ky", "", (object)0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "Ky", kyVariable,
						IVariable.CreateVariable(kyVariable, "Ky_man_val"),
						TerminalStatus.Active, TerminalPresence.Required,
						typeof(DoubleVariable))));
			DoubleVariable addVariable = new DoubleVariable("add", "", (object)0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "add", addVariable,
						IVariable.CreateVariable(addVariable, "add_man_val"),
						TerminalStatus.Inactive, TerminalPresence.Required,
						typeof(DoubleVariable))));
			DoubleVariable x0Variable = new DoubleVariable("x0", "", (object)0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "x0", x0Variable,
						IVariable.CreateVariable(x0Variable, "x0_man_val"),
						TerminalStatus.Inactive, TerminalPresence.Required,
						typeof(DoubleVariable))));
			BoolVariable boverflVariable = new BoolVariable("boverfl", "", (object)false, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "boverfl", boverflVariable,
						IVariable.CreateVariable(boverflVariable, "boverfl_man_val"),
						TerminalStatus.Inactive, TerminalPresence.Required,
						typeof(BoolVariable))));
			Int64Variable noverflVariable = new Int64Variable("noverfl", "", (object)0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "noverfl", noverflVariable,
						IVariable.CreateVariable(noverflVariable, "noverfl_man_val"),
						TerminalStatus.Inactive, TerminalPresence.Required,
						typeof(Int64Variable))));


            // Defaults give a neutral setup: insens 1, overfl 0 (meaning the correction is derived
            // from x itself), K 1 and Ky0 0, so Ky equals y.
            m_parameters = new TerminalCollection();
			
			DoubleVariable insensVariable = new DoubleVariable("insens", "", (object)1, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "insens", insensVariable,
						IVariable.CreateVariable(insensVariable, "insens_default"),
						TerminalStatus.Inactive, TerminalPresence.Required,
						typeof(DoubleVariable), typeof(Int64Variable))));
			DoubleVariable overflVariable = new DoubleVariable("overfl", "", (object)0, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "overfl", overflVariable,
						IVariable.CreateVariable(overflVariable, "overfl_default"),
						TerminalStatus.Inactive, TerminalPresence.Required,
						typeof(DoubleVariable), typeof(Int64Variable))));
			DoubleVariable kVariable = new DoubleVariable("K", "", (object)1, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "K", kVariable,
						IVariable.CreateVariable(kVariable, "K_default"),
						TerminalStatus.Inactive, TerminalPresence.Required,
						typeof(DoubleVariable), typeof(Int64Variable))));
			DoubleVariable ky0Variable = new DoubleVariable("Ky0", "", (object)0, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Ky0", ky0Variable,
						IVariable.CreateVariable(ky0Variable, "Ky0_default"),
						TerminalStatus.Inactive, TerminalPresence.Required,
						typeof(DoubleVariable), typeof(Int64Variable))));

			// The memories keep the previous x and bset between evaluations; they are created here
			// so the constructor leaves the node usable before Initialize.
			mx = new DoubleVariableMemory();
			mbset = new BoolVariableMemory();
			m__add = 0.0;
			boverfl_tstart = 0.0;
		}
        public B107_AnalogueIncrementalCounterNode(Guid guid) : base(guid) { CreateTerminals(); }
        /// <summary>
        /// A node built this way has Guid.Empty as its identity.
        /// </summary>
        public B107_AnalogueIncrementalCounterNode() : this(Guid.Empty) { }
        
        
        DoubleVariableMemory mx;
        BoolVariableMemory mbset;
        double m__add;


        double boverfl_tstart;

        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            // Seeds the bset memory with the input's current value before any Evaluate; mx is not
            // touched here and keeps whatever LoadFromXML or its constructor gave it.
            mbset.Initialize(Inputs["bset"].Variable.GetBoolValue());
        }
        public override TerminalCollection Inputs { get { return m_inputs; } }
        public override TerminalCollection Outputs { get { return m_outputs; } }
        public override TerminalCollection Parameters { get { return m_parameters; } }
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            mx.Val = Inputs["x"].Variable.GetDoubleValue();
            mbset.Val = Inputs["bset"].Variable.GetBoolValue();
            // The running offset is taken back from the add output each step rather than trusting
            // the field alone.
            m__add = Outputs["add"].Variable.GetDoubleValue();

            double overfl = Parameters["overfl"].Variable.GetDoubleValue();
            // The absolute value is used, so a negative insens behaves like its positive
            // counterpart.
            double insens = Math.Abs( Parameters["insens"].Variable.GetDoubleValue() );

            // A drop steeper than five times insens counts as a wrap-around. Example: LastVal 98,
            // Val 2, insens 1, overfl 0 gives add += 98 + 1 - 2 = 97; with overfl 100, add += 100
            // instead.
            if( mx.Difference < - 5.0 * insens ) {
                // Any overfl at or below this tiny threshold, negative values included, is treated
                // as unset.
                if( overfl <= 0.0000001 )
                    m__add += mx.LastVal + insens - mx.Val;
                else
                    m__add += overfl;
                // saving boverfl, to reset it back to 0
                if (!Outputs["boverfl"].Variable.GetBoolValue())
                    boverfl_tstart = environment.CurrentSimulationTime;
                Outputs["boverfl"].Variable.SetBoolValue( true, ValueAttributes.NowAndGood );
                // Each detected wrap-around adds one to noverfl until the next bset rising edge.
                Outputs["noverfl"].Variable.SetInt64Value( Outputs["noverfl"].Variable.GetInt64Value()+1, ValueAttributes.NowAndGood );
            }

            // Runs every step, after the block above. A fresh flag is not cleared at once because
            // its start time was just set to now. A flag still true from a wrap-around at least
            // 1.0 time units earlier is cleared even if another wrap-around occurred this step.
            if (environment.CurrentSimulationTime - boverfl_tstart >= 1.0)
                Outputs["boverfl"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

            // Placed after the wrap-around block, so a reset in the same step discards that step's
            // correction and count.
            if( mbset.IsRisingEdge ) {
                m__add = 0.0;
                Outputs["x0"].Variable.SetDoubleValue( mx.Val, ValueAttributes.NowAndGood );
                Outputs["noverfl"].Variable.SetInt64Value( 0, ValueAttributes.NowAndGood );
            }

            double Tx0 = Outputs["x0"].Variable.GetDoubleValue();
            // Example: x 2, x0 10, add 97 gives y 89; with K 2 and Ky0 1, Ky becomes 179.
            double y = mx.Val - Tx0 + m__add;
            Outputs["y"].Variable.SetDoubleValue( y, ValueAttributes.NowAndGood );
            Outputs["Ky"].Variable.SetDoubleValue( Parameters["K"].Variable.GetDoubleValue() * y + Parameters["Ky0"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood );
            Outputs["add"].Variable.SetDoubleValue( m__add, ValueAttributes.NowAndGood );
            // Asks the environment for a save after the default delay, so the latest x reaches
            // SaveToXML.
            environment.SetSaveRequest(DefaultFunctionNodeSaveDelay);
        }
        public override void SaveToXML(XmlWriter writer)
        {
            // The current x is written under the name mx.LastVal because after a reload it serves
            // as the previous value for the next drop test.
            writer.WriteElementString( "mx.LastVal", XmlConvert.ToString( mx.Val ) );
        }
		public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
		{
			try
			{
				// Reads forward until the properties' closing tag or the end of content, ignoring
				// unrecognised elements.
				while (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(node_reader))
				{
					if (node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement && node_reader.LocalName == "mx.LastVal")
						mx.Initialize( XmlConvert.ToDouble( node_reader.ReadString() ) );
					if (IsTerminatingTagOfProperties(node_reader))
						break;
				}
			}
			catch {
                // Any failure while reading leaves the previous x at 0.0.
                mx.Initialize( 0.0 );
            }
		}
        public override bool IsObsoleteNode()
        {
            // Marks this node type as obsolete.
            return true;
        }
        public override FunctionNode VirtualClone(Guid guid)
        {
            B107_AnalogueIncrementalCounterNode clone = new B107_AnalogueIncrementalCounterNode(guid);
            // Terminal settings are copied. The clone's memories, add field and boverfl start time
            // come fresh from its constructor.
            CopyTerminals(clone);
            return clone;
        }
    }
}
