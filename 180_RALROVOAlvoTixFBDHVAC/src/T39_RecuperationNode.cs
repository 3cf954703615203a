/*
 * Turns a signed demand and two temperatures into heating, cooling and heat-recovery percentages
 * for one function-block node. The constructor builds the input, output and parameter terminals
 * once, and the Inputs, Outputs and Parameters overrides expose them. Evaluate reads those
 * terminals by name. Each evaluation first updates two recovery-permission flags from the
 * exhaust-minus-outside temperature difference with hysteresis, reading their previous values back
 * from the output variables. It then clamps demand to -100..100 and splits it into percentages
 * that Set writes to the heat, cool and recup outputs.
 */
using System;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
    public class T39_RecuperationNode : FunctionNode
    {
        #region Creacion del componente.
        /// <summary>
        /// Built only by CreateTerminals, which the constructor calls, and returned by the Inputs,
        /// Outputs and Parameters overrides.
        /// </summary>
        TerminalCollection m_inputs;
        TerminalCollection m_outputs;
        TerminalCollection m_parameters;
        
        #region Creacion de Terminales.
		/// <summary>
		/// The demand input and every numeric parameter accept Double or Int64 variables. The
		/// defaults set the band edges that Evaluate uses: ±5 for the recovery offsets and ±40 for
		/// the valve thresholds.
		/// </summary>
		private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
			m_inputs.AddTerminal(new InputTerminal(
				TerminalParameters.CreateParameters(this, "demand", null, IVariable.CreateVariable(new DoubleVariable("demand", "", 0, this), "demand_default"), TerminalStatus.Required, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
		
            m_outputs = new TerminalCollection();
            DoubleVariable recup_Var = new DoubleVariable("recup", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(this, "recup", recup_Var, IVariable.CreateVariable(recup_Var, "recup_man_val"), TerminalStatus.Required, TerminalPresence.MandatoryInstance, typeof(DoubleVariable))));
            DoubleVariable heat_Var = new DoubleVariable("heat", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(this, "heat", heat_Var, IVariable.CreateVariable(heat_Var, "heat_man_val"), TerminalStatus.Required, TerminalPresence.MandatoryInstance, typeof(DoubleVariable))));
			DoubleVariable cool_Var = new DoubleVariable("cool", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(this, "cool", cool_Var, IVariable.CreateVariable(cool_Var, "cool_man_val"), TerminalStatus.Required, TerminalPresence.MandatoryInstance, typeof(DoubleVariable))));
			BoolVariable bHrecup_Var = new BoolVariable("bHrecup","", false, this);
			m_outputs.AddTerminal(new OutputTerminal(
				TerminalParameters.CreateParameters(this, "bHrecup",bHrecup_Var,IVariable.CreateVariable(bHrecup_Var,"bHrecup_man_val"),TerminalStatus.Forbidden,TerminalPresence.MandatoryInstance,typeof(BoolVariable))));
			BoolVariable bCrecup_Var = new BoolVariable("bCrecup","", false, this);
			m_outputs.AddTerminal(new OutputTerminal(
				TerminalParameters.CreateParameters(this, "bCrecup",bCrecup_Var,IVariable.CreateVariable(bCrecup_Var,"bCrecup_man_val"),TerminalStatus.Forbidden,TerminalPresence.MandatoryInstance,typeof(BoolVariable))));
            m_parameters = new TerminalCollection();
            DoubleVariable tout_Var = new DoubleVariable("tout", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "tout", tout_Var, IVariable.CreateVariable(tout_Var, "tout_default"), TerminalStatus.Required, TerminalPresence.MandatoryInstance, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable texh_Var = new DoubleVariable("texh", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "texh", texh_Var, IVariable.CreateVariable(texh_Var, "texh_default"), TerminalStatus.Required, TerminalPresence.MandatoryInstance, typeof(DoubleVariable), typeof(Int64Variable))));
			DoubleVariable DCrec_Var = new DoubleVariable("DCrec","", -5, this);
			m_parameters.AddTerminal(new ParameterTerminal(
				TerminalParameters.CreateParameters(this, "DCrec", DCrec_Var, IVariable.CreateVariable(DCrec_Var,"DCrec_default"), TerminalStatus.Forbidden, TerminalPresence.MandatoryInstance, typeof(DoubleVariable), typeof(Int64Variable))));
			DoubleVariable DCvlv_Var = new DoubleVariable("DCvlv", "", -40, this);
			m_parameters.AddTerminal(new ParameterTerminal(
				TerminalParameters.CreateParameters(this, "DCvlv", DCvlv_Var, IVariable.CreateVariable(DCvlv_Var, "DCvlv_default"), TerminalStatus.Forbidden, TerminalPresence.MandatoryInstance, typeof(DoubleVariable), typeof(Int64Variable))));
			DoubleVariable DHrec_Var = new DoubleVariable("DHrec","",5, this);
			m_parameters.AddTerminal(new ParameterTerminal(
				TerminalParameters.CreateParameters(this, "DHrec", DHrec_Var, IVariable.CreateVariable(DHrec_Var,"DHrec_default"), TerminalStatus.Forbidden, TerminalPresence.MandatoryInstance, typeof(DoubleVariable), typeof(Int64Variable))));
			DoubleVariable DHvlv_Var = new DoubleVariable("DHvlv", "",40, this);
			m_parameters.AddTerminal(new ParameterTerminal(
				TerminalParameters.CreateParameters(this, "DHvlv", DHvlv_Var, IVariable.CreateVariable(DHvlv_Var, "DHvlv_default"), TerminalStatus.Forbidden, TerminalPresence.MandatoryInstance, typeof(DoubleVariable), typeof(Int64Variable))));
			((OutputTerminal)m_outputs["bHrecup"]).Essential = true;
			((OutputTerminal)m_outputs["bCrecup"]).Essential = true;
        }
        #endregion
        /// <summary>
        /// Every constructed node gets its own fresh terminal set before any evaluation.
        /// </summary>
        public T39_RecuperationNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }
        /// <summary>
        /// A node built this way carries Guid.Empty as its id.
        /// </summary>
        public T39_RecuperationNode() : this(Guid.Empty) { }
        #endregion
		
        #region Funciones del ciclo de vida "Initialize", "Evaluated", "Finish", "Uninitialize"
        /// <summary>
        /// Nothing needs setup here, because the node keeps its state only in its output variables.
        /// </summary>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
        }
        #endregion Funciones del ciclo de vida "Initialize", "Evaluated", "Finish", "Uninitialize"
        #region Overrides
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
        #endregion Overrides
        #region Evaluated
        public override void Evaluate(Environment environment)
        {
			// A positive difference means the exhaust is warmer than outside; the hysteresis
			// checks below use a band of width delta around zero.
			double diff = ((Parameters["texh"].Variable).GetDoubleValue()-(Parameters["tout"].Variable).GetDoubleValue());
			
			double delta = 1;
			// The previous flag values are read back so that a difference inside a dead band
			// leaves them unchanged.
			bool bHrecup_analog = ((BoolVariable)(Outputs["bHrecup"].Variable)).GetBoolValue();
			bool bCrecup_analog = ((BoolVariable)(Outputs["bCrecup"].Variable)).GetBoolValue();
			
			// The heat-recovery flag clears at diff <= 0, sets at diff > 1, and holds its last
			// value for 0 < diff <= 1. For example, a diff of 0.5 keeps whatever the last
			// evaluation wrote.
			if( diff <= 0 )
				bHrecup_analog = false;
			
			if( diff > delta )
				bHrecup_analog = true;
	
			// The cool-recovery flag mirrors this: it sets at diff <= -1, clears at diff > 0, and
			// holds for -1 < diff <= 0.
			if( diff <= -delta )
				bCrecup_analog = true;
			
			if( diff > 0 )
				bCrecup_analog = false;
			
			((BoolVariable)(Outputs["bHrecup"].Variable)).SetBoolValue(bHrecup_analog, ValueAttributes.NowAndGood);
			((BoolVariable)(Outputs["bCrecup"].Variable)).SetBoolValue(bCrecup_analog, ValueAttributes.NowAndGood);

            // Demand is clamped to -100..100, and the percentage formulas below depend on that
            // range.
            double demand = Math.Max(-100, Math.Min(100, Inputs["demand"].Variable.GetDoubleValue()));
            double DH_vlv, DoffHrec, DC_vlv, DoffCrec;
            // A demand of exactly zero takes the cooling branch, where DoffCrec <= 0 sends it
            // straight to all-zero outputs.
            if (demand > 0)
            {
                DH_vlv = Math.Max(0, Math.Min(100, Parameters["DHvlv"].Variable.GetDoubleValue()));
                // The recovery offset is kept within 0..DH_vlv. Each denominator below is reached
                // only when it is positive, so no division by zero occurs.
                DoffHrec = Math.Max(0, Math.Min(DH_vlv, Parameters["DHrec"].Variable.GetDoubleValue()));
            	if (demand <= DoffHrec)
				{
					Set(0, 0, 0);
	                return;
				}
                // With the defaults (DHrec 5, DHvlv 40): demand 22.5 gives recup 100*17.5/35 = 50;
                // demand 70 gives recup 100 and heat 100*30/60 = 50. Without recovery, demand 52.5
                // gives heat 100*47.5/95 = 50 and recup 0.
                if (bHrecup_analog)
                {
                    if (demand <= DH_vlv)
                        Set(0, 0, 100 * (demand - DoffHrec) / (DH_vlv - DoffHrec));
                    else Set(0, 100 * (demand - DH_vlv) / (100 - DH_vlv), 100);
                }
                else Set(0, 100 * (demand - DoffHrec) / (100 - DoffHrec), 0);
            }
            else
            {
                DC_vlv = Math.Max(-100, Math.Min(0, Parameters["DCvlv"].Variable.GetDoubleValue()));
                // The cooling offset is kept between DC_vlv and 0, mirroring the heating clamps on
                // the negative side.
                DoffCrec = Math.Max(DC_vlv, Math.Min(0, Parameters["DCrec"].Variable.GetDoubleValue()));
            	if (demand >= DoffCrec)
				{
					Set(0, 0, 0);
	                return;
				}
                // With the defaults (DCrec -5, DCvlv -40): demand -22.5 gives recup 100*17.5/35 =
                // 50; demand -70 gives cool 100*30/60 = 50 with recup 100. Without recovery,
                // demand -52.5 gives cool 50.
                if (bCrecup_analog)
                {
                    if (demand >= DC_vlv)
                        Set(0, 0, 100 * (DoffCrec - demand) / (DoffCrec - DC_vlv));
                    else Set(100 * (DC_vlv - demand) / (DC_vlv + 100), 0, 100);
                }
                else Set(100 * (DoffCrec - demand) / (DoffCrec + 100), 0, 0);
            }
        }

        /// <summary>
        /// The argument order is cool, heat, recup, which differs from the order in which the
        /// outputs are written. All three are marked NowAndGood.
        /// </summary>
        private void Set(double cool, double heat, double recup)
        {
            ((DoubleVariable)(Outputs["heat"].Variable)).SetDoubleValue(heat, ValueAttributes.NowAndGood);
            ((DoubleVariable)(Outputs["cool"].Variable)).SetDoubleValue(cool, ValueAttributes.NowAndGood);
            ((DoubleVariable)(Outputs["recup"].Variable)).SetDoubleValue(recup, ValueAttributes.NowAndGood);
        }
        #endregion Evaluated
        #region Copy
        /// <summary>
        /// The clone's constructor creates its own terminals, and CopyTerminals then carries this
        /// node's terminal settings onto it under the given id.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            T39_RecuperationNode clone = new T39_RecuperationNode(guid);
            CopyTerminals(clone);
            return clone;
        }
        #endregion Copy
    }
}
