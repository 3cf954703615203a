/*
 * Turns one numeric input into four switching states with hysteresis: a low limit, a high limit, a
 * low alarm and a high alarm, each published on a boolean output and on a negated twin.
 * CreateTerminals builds the input, output and parameter collections once per construction, and
 * Evaluate looks their terminals up by name on every pass. Each state is read back from its own
 * output variable before it is recomputed, so the outputs themselves carry the memory between
 * evaluations. Between a limit and its offset limit, an output keeps whatever it held on the
 * previous pass.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDHVAC
{
	/// <summary>
	/// A <see cref="FunctionNode"/> that switches boolean outputs at minimum, maximum and alarm limits with hysteresis
	/// </summary>
	public class T23_NEWMinMaxControllerNode : FunctionNode
	{
		#region member variables
		/// <summary>
		/// Holds the single input terminal x, created in CreateTerminals and returned by Inputs.
		/// </summary>
		TerminalCollection m_inputs; 
		/// <summary>
		/// Holds eight boolean outputs: bmin, bmax, balarmin, balarmax and their negations. The
		/// first four also serve as the stored switching state read at the start of each Evaluate.
		/// </summary>
		TerminalCollection m_outputs; 
		/// <summary>
		/// Holds the four limits and four hysteresis widths that Evaluate reads by name on every
		/// pass.
		/// </summary>
		TerminalCollection m_parameters; 
		#endregion member variables

		#region private methods
		/// <summary>
		/// Must run before any property or Evaluate call, since all three collections are only
		/// assigned here. The terminal names given here are the exact string keys Evaluate uses, so
		/// renaming one means changing both places.
		/// </summary>
		private void CreateTerminals()
		{
			m_inputs= new TerminalCollection(); 
			// x accepts either a Double or an Int64 variable type and is given a default variable
			// named x_default holding 0; Evaluate reads it with GetDoubleValue.
			m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"x" ,null,IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"),TerminalStatus.MUST,TerminalPresence.Optional,
				typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable)))); 
			
			m_outputs = new TerminalCollection() ; 
			// The four primary outputs start false, so a fresh node reports no limit or alarm
			// until an Evaluate sees x cross a threshold.
			BoolVariable bminVariable = new BoolVariable("bmin", "", false, this);
			m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"bmin" ,bminVariable,IVariable.CreateVariable(bminVariable, "bmin_man_val"),TerminalStatus.MUST,TerminalPresence.Recommended,typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable)))); 
			BoolVariable bmaxVariable = new BoolVariable("bmax", "", false, this);
			m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"bmax" ,bmaxVariable,IVariable.CreateVariable(bmaxVariable, "bmax_man_val"),TerminalStatus.MUST,TerminalPresence.Recommended,typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable)))); 
			BoolVariable balarminVariable = new BoolVariable("balarmin", "", false, this);
			m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"balarmin" ,balarminVariable,IVariable.CreateVariable(balarminVariable, "balarmin_man_val"),TerminalStatus.MUST,TerminalPresence.Recommended,typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable)))); 
			BoolVariable balarmaxVariable = new BoolVariable("balarmax", "", false, this);
			m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"balarmax" ,balarmaxVariable,IVariable.CreateVariable(balarmaxVariable, "balarmax_man_val"),TerminalStatus.MUST,TerminalPresence.Recommended,typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable)))); 
			// The negated outputs start true so each pair is consistent with its primary output
			// before the first evaluation; Evaluate keeps them as the exact complement afterwards.
			BoolVariable bminnVariable = new BoolVariable("bminn", "", true, this);
			m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"bminn" ,bminnVariable,IVariable.CreateVariable(bminnVariable, "bminn_man_val"),TerminalStatus.SHOULD,TerminalPresence.Recommended,typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable)))); 
			BoolVariable bmaxnVariable = new BoolVariable("bmaxn", "", true, this);
			m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"bmaxn" ,bmaxnVariable,IVariable.CreateVariable(bmaxnVariable, "bmaxn_man_val"),TerminalStatus.SHOULD,TerminalPresence.Recommended,typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable)))); 
			BoolVariable balarminnVariable = new BoolVariable("balarminn", "", true, this);
			m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"balarminn" ,balarminnVariable,IVariable.CreateVariable(balarminnVariable, "balarminn_man_val"),TerminalStatus.SHOULD,TerminalPresence.Recommended,typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable)))); 
			BoolVariable balarmaxnVariable = new BoolVariable("balarmaxn", "", true, this);
			m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"balarmaxn" ,balarmaxnVariable,IVariable.CreateVariable(balarmaxnVariable, "balarmaxn_man_val"),TerminalStatus.SHOULD,TerminalPresence.Recommended,typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable)))); 
			
			m_parameters = new TerminalCollection() ; 
			// Default limits are ordered walarmin 80 < wmin 120 < wmax 180 < walarmax 220. With
			// the default widths of 20, the bands are (80,100], (120,140], (160,180] and
			// (200,220], and none of them overlap.
			DoubleVariable wminVariable = new DoubleVariable("wmin", "", 120, this);
			m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"wmin" ,wminVariable,IVariable.CreateVariable(wminVariable, "wmin_default"),TerminalStatus.SHOULD,TerminalPresence.Recommended, 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable)))); 
			DoubleVariable wmaxVariable = new DoubleVariable("wmax", "", 180, this);
			m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"wmax" ,wmaxVariable,IVariable.CreateVariable(wmaxVariable, "wmax_default"),TerminalStatus.SHOULD,TerminalPresence.Recommended, 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable)))); 
			DoubleVariable walarminVariable = new DoubleVariable("walarmin", "", 80, this);
			m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"walarmin" ,walarminVariable,IVariable.CreateVariable(walarminVariable, "walarmin_default"),TerminalStatus.SHOULD,TerminalPresence.Recommended, 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable)))); 
			DoubleVariable walarmaxVariable = new DoubleVariable("walarmax", "", 220, this);
			m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"walarmax" ,walarmaxVariable,IVariable.CreateVariable(walarmaxVariable, "walarmax_default"),TerminalStatus.SHOULD,TerminalPresence.Recommended, 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable)))); 
			// These are the widths of the hysteresis bands. As Evaluate shows, the min-side bands
			// lie above their limit and the max-side bands lie below it.
			DoubleVariable xpminVariable = new DoubleVariable("Xpmin", "", 20, this);
			m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"Xpmin" ,xpminVariable,IVariable.CreateVariable(xpminVariable, "Xpmin_default"),TerminalStatus.SHOULD,TerminalPresence.Recommended, 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable)))); 
			DoubleVariable xpmaxVariable = new DoubleVariable("Xpmax", "", 20, this);
			m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"Xpmax" ,xpmaxVariable,IVariable.CreateVariable(xpmaxVariable, "Xpmax_default"),TerminalStatus.SHOULD,TerminalPresence.Recommended, 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable)))); 
			DoubleVariable xpalarminVariable = new DoubleVariable("Xpalarmin", "", 20, this);
			m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"Xpalarmin" ,xpalarminVariable,IVariable.CreateVariable(xpalarminVariable, "Xpalarmin_default"),TerminalStatus.SHOULD,TerminalPresence.Recommended, 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable)))); 
			DoubleVariable xpalarmaxVariable = new DoubleVariable("Xpalarmax", "", 20, this);
			m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this,"Xpalarmax" ,xpalarmaxVariable,IVariable.CreateVariable(xpalarmaxVariable, "Xpalarmax_default"),TerminalStatus.SHOULD,TerminalPresence.Recommended, 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable), 
				typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable)))); 
			
			((OutputTerminal) m_outputs["bmin"]).Essential=true; 
			((OutputTerminal) m_outputs["bmax"]).Essential=true; 
			((OutputTerminal) m_outputs["balarmin"]).Essential=true; 
			((OutputTerminal) m_outputs["balarmax"]).Essential=true; 
		}
		#endregion private methods

		#region Constructors
		/// <summary>
		/// Construct object
		/// </summary>
		/// <param name="guid"></param>		
		public T23_NEWMinMaxControllerNode(Guid guid) : base(guid)
		{
			// Both constructors end here, the parameterless one via Guid.Empty, so every instance
			// has its terminals before use.
			CreateTerminals();
		}

		/// <summary>
		/// Construct object
		/// </summary>
		public T23_NEWMinMaxControllerNode() : this(Guid.Empty) 
		{
		}
		#endregion Constructors


		/// <summary>
		/// The body is empty, so this node adds no work of its own at initialization and keeps no
		/// state outside its output variables.
		/// </summary>
		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment,InitializationReason reason)
		{
		}
	
		#region Inputs, Outputs, Parameters

		/// <summary>
		/// Gets a collection of input <see cref="Terminal"/>s
		/// </summary>
		public override TerminalCollection Inputs
		{
			get 
			{
				// Returns the collection built in CreateTerminals; Evaluate goes through this
				// property for its name lookups.
				return m_inputs;
			}
		}

		/// <summary>
		/// Gets a collection of output <see cref="Terminal"/>s
		/// </summary>
		public override TerminalCollection Outputs
		{
			get 
			{
				return m_outputs;
			}
		}

		/// <summary>
		/// Gets a collection of parameter <see cref="Terminal"/>s
		/// </summary>
		public override TerminalCollection Parameters
		{
			get 
			{
				return m_parameters;
			}
		}
		#endregion Inputs, Outputs, Parameters
	
		/// <summary>
		/// Perform evaluation.
		/// </summary>
		/// <param name="environment"></param>
		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
			// Negative widths are clamped to 0 so that in each block the set and reset tests can
			// never both hold. With Xpmin = -5 unclamped, x = 118 would satisfy both x <= 120 and
			// x > 115, and the later reset would win. With a width of 0 an output switches at a
			// single point with no band.
			double Xpmin=Math.Max(0,Parameters["Xpmin"].Variable.GetDoubleValue());
			double Xpmax=Math.Max(0,Parameters["Xpmax"].Variable.GetDoubleValue());
			double Xpalarmin=Math.Max(0,Parameters["Xpalarmin"].Variable.GetDoubleValue());
			double Xpalarmax=Math.Max(0,Parameters["Xpalarmax"].Variable.GetDoubleValue());

			// Limits are used exactly as set, with no check of their order relative to each other.
			double wmin=Parameters["wmin"].Variable.GetDoubleValue();
			double wmax=Parameters["wmax"].Variable.GetDoubleValue();
			double walarmin=Parameters["walarmin"].Variable.GetDoubleValue();
			double walarmax=Parameters["walarmax"].Variable.GetDoubleValue();
	
			// If x is NaN, every comparison below is false, so all outputs keep their previous
			// states.
			double x=Inputs["x"].Variable.GetDoubleValue();
	
			// Starting from the previous value is what gives the hysteresis: inside the band
			// neither test fires, and the old state is written back.
			bool boutlow=Outputs["bmin"].Variable.GetBoolValue();
			// Example with wmin 120 and Xpmin 20: x = 119 sets bmin, x = 130 leaves it unchanged,
			// and x = 141 clears it. x = 140 still counts as inside the band because the reset
			// test is strict.
			if (x<=wmin) {boutlow=true;}
			if (x>wmin+Xpmin) {boutlow=false;}
			Outputs["bmin"].Variable.SetBoolValue(boutlow,ValueAttributes.NowAndGood);
			// Written on every pass together with bmin, so the pair always complement each other
			// after an evaluation.
			Outputs["bminn"].Variable.SetBoolValue(!boutlow,ValueAttributes.NowAndGood);

			// The high side mirrors the low side with the band below the limit. With wmax 180 and
			// Xpmax 20, x = 181 sets bmax, x = 170 keeps it, and x = 160 clears it because the
			// reset test uses <=.
			bool bouthigh=Outputs["bmax"].Variable.GetBoolValue();
			if (x<=wmax-Xpmax) {bouthigh=false;}
			if (x>wmax) {bouthigh=true;}
			Outputs["bmax"].Variable.SetBoolValue(bouthigh,ValueAttributes.NowAndGood);
			Outputs["bmaxn"].Variable.SetBoolValue(!bouthigh,ValueAttributes.NowAndGood);

			// Applies the same rule as bmin to the alarm limit: with walarmin 80 and Xpalarmin 20,
			// it sets at x <= 80 and clears only once x exceeds 100.
			bool boutalarmlow=Outputs["balarmin"].Variable.GetBoolValue();
			if (x<=walarmin) {boutalarmlow=true;}
			if (x>walarmin+Xpalarmin) {boutalarmlow=false;}
			Outputs["balarmin"].Variable.SetBoolValue(boutalarmlow,ValueAttributes.NowAndGood);
			Outputs["balarminn"].Variable.SetBoolValue(!boutalarmlow,ValueAttributes.NowAndGood);

			// Applies the same rule as bmax to the alarm limit: with walarmax 220 and Xpalarmax
			// 20, it sets above 220 and clears at x <= 200.
			bool boutalarmhigh=Outputs["balarmax"].Variable.GetBoolValue();
			if (x<=walarmax-Xpalarmax) {boutalarmhigh=false;}
			if (x>walarmax) {boutalarmhigh=true;}
			Outputs["balarmax"].Variable.SetBoolValue(boutalarmhigh,ValueAttributes.NowAndGood);
			Outputs["balarmaxn"].Variable.SetBoolValue(!boutalarmhigh,ValueAttributes.NowAndGood);
		}
		/// <summary>
		/// Create a copy with a new guid
		/// </summary>
		/// <param name="newGuid"></param>
		/// <returns></returns>
		public override FunctionNode VirtualClone(Guid newGuid)
		{
			// Building through the guid constructor gives the copy its own fresh terminal
			// collections. CopyTerminals is then called on it before it is returned.
			T23_NEWMinMaxControllerNode newNode = new T23_NEWMinMaxControllerNode(newGuid); 
			CopyTerminals(newNode); 
			return newNode;
		}
	}
}
