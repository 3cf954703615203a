/*
 * Computes a clamped controller output from a measured value x and a setpoint w as a block in a
 * function-block evaluation engine, using proportional, integral and derivative parts according to
 * the selected regulator type. CreateTerminals builds one input, output and parameter set for each
 * regulator type, and the Inputs, Outputs and Parameters properties pick a set by the current
 * regulator. Evaluate runs once per step and keeps the integral, previous error and previous
 * output in fields, while a nested Derivation object tracks the slope of the error over simulation
 * time. Initialize resets the integral and seeds the previous output from the y terminal. The
 * regulator and acting direction are kept through XML, activation parameters and cloning.
 */
using System;
using System.Collections;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B32_to_B37_PIDNode: FunctionNode
	{
		/// <summary>
		/// Estimates the time slope of a signal from the last two samples that are more than 0.07
		/// time units apart.
		/// </summary>
		public class Derivation
		{
			private double t_prev;
			private double y_prev;
			private double derivation;
			private bool first_run;

			public double Val
			{
				get	{ return derivation;}
			}

			public Derivation()
			{
				t_prev = y_prev = derivation = 0;
				first_run = true;
			}

			/// <summary>
			/// Unlike the constructor, y_prev is kept, but first_run makes the next accepted sample
			/// only a baseline. Because t_prev becomes 0, a sample taken within 0.07 of time zero
			/// is ignored.
			/// </summary>
			public void Initialize()
			{
				first_run = true;
				derivation = 0;
				t_prev = 0;
			}

			/// <summary>
			/// Samples closer than 0.07 to the last accepted time are dropped and leave the slope
			/// unchanged. Example: after (1.0, 2) is accepted, Put(1.1, 2.5) sets the slope to
			/// 0.5/0.1 = 5. The first accepted sample only stores the point.
			/// </summary>
			public void Put(double t, double y)
			{
				if( Math.Abs( t - t_prev ) > 0.07 )
				{
					if(first_run)
						first_run = false;
					else
						derivation = (y - y_prev)/(t - t_prev); 

					t_prev = t;
					y_prev = y;
				}
			}
		}

		/// <summary>
		/// The three names that end in WindUps share the values of P, PI and PID, so each pair is
		/// the same value.
		/// </summary>
		public enum RegulatorType
		{
			P,
			PI,
			PID,
			// 179's names (its B32..B37 pictures: P, PI, PID)
			PIDnoWindUps = P, PIwindUps = PI, PIDwindUps = PID
		}

		public enum ActingType
		{
			direct,
			reverse
		}

		/// <summary>
		/// The three sets share the same terminal objects. The P set has no bp input, and only the
		/// PID set has a Td parameter.
		/// </summary>
		private TerminalCollection m_inputs_P;
		private TerminalCollection m_inputs_PI;
		private TerminalCollection m_inputs_PID;

		private TerminalCollection m_outputs_P;
		private TerminalCollection m_outputs_PI;
		private TerminalCollection m_outputs_PID;

		private TerminalCollection m_parameters_P;
		private TerminalCollection m_parameters_PI;
		private TerminalCollection m_parameters_PID;

		/// <summary>
		/// Integral part in output units. Evaluate clamps it so that the proportional part plus the
		/// integral stays within MIN and MAX.
		/// </summary>
		private double integral;
		private double e_prev;
		private double Xp;
		private double Ti;
		private double Td;
		private double y;
		/// <summary>
		/// Output from the last full evaluation. The integral anti-windup check uses it to tell
		/// whether the output was at a bound.
		/// </summary>
		private double y_prev;

		private Derivation m_derivative;

		private RegulatorType m_regulator;
		private ActingType m_acting;

		public RegulatorType Regulator
		{
			set	{ m_regulator = value; }
			get { return m_regulator; }
		}

		public ActingType Acting
		{
			set { m_acting = value; }
			get	{ return m_acting; }
		}
		
		private void CreateTerminals()
		{
			m_inputs_P  = new TerminalCollection();
			m_inputs_PI  = new TerminalCollection();
			m_inputs_PID = new TerminalCollection();

			Terminal t;
			DoubleVariable v;

			// Each terminal object is added to every set that needs it, so a value on a shared
			// terminal appears in each of those sets.
			t = new InputTerminal(TerminalParameters.CreateParameters(this,
				"enable", null,
				IVariable.CreateVariable(new BoolVariable( "enable", "", true, this), "enable_default"), 
				TerminalStatus.Irrelevant,
				TerminalPresence.Permitted, typeof(BoolVariable)
				));
			m_inputs_P.AddTerminal(t);
			m_inputs_PI.AddTerminal(t);
			m_inputs_PID.AddTerminal(t);

			t = new InputTerminal(TerminalParameters.CreateParameters(this,
				"bp", null,
				IVariable.CreateVariable(new BoolVariable( "bp", "", false, this), "bp_default"), 
				TerminalStatus.Irrelevant,
				TerminalPresence.Permitted, typeof(BoolVariable)
				));
			m_inputs_PI.AddTerminal(t);
			m_inputs_PID.AddTerminal(t);
			
			t = new InputTerminal(TerminalParameters.CreateParameters(this,
				"x", null,
				IVariable.CreateVariable(new DoubleVariable( "x", "", 0, this), "x_default"),
				TerminalStatus.Relevant,
				TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable)
				));
			m_inputs_P.AddTerminal(t);
			m_inputs_PI.AddTerminal(t);
			m_inputs_PID.AddTerminal(t);

			t = new InputTerminal(TerminalParameters.CreateParameters(this,
				"w", null,
				IVariable.CreateVariable(new DoubleVariable( "w", "", 0, this), "w_default"), 
				TerminalStatus.Relevant,
				TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable)
				));
			m_inputs_P.AddTerminal(t);
			m_inputs_PI.AddTerminal(t);
			m_inputs_PID.AddTerminal(t);

			m_outputs_P = new TerminalCollection();
			m_outputs_PI = new TerminalCollection();
			m_outputs_PID = new TerminalCollection();

			v = new DoubleVariable( "y", "", 0, this);
			t = new OutputTerminal(TerminalParameters.CreateParameters(this, "y", 
				v, 
				IVariable.CreateVariable(v, "y_man_val"),
				TerminalStatus.Relevant, 
				TerminalPresence.Permitted, typeof(DoubleVariable)
				));
			m_outputs_P.AddTerminal(t);
			m_outputs_PI.AddTerminal(t);
			m_outputs_PID.AddTerminal(t);
			
			v = new DoubleVariable( "P_Factor", "", 0, this);
			t = new OutputTerminal(TerminalParameters.CreateParameters(this, "P_Factor", 
				v, 
				IVariable.CreateVariable(v, "P_Factor_man_val"), 
				TerminalStatus.Irrelevant,
				TerminalPresence.Permitted, typeof(DoubleVariable)
				));
			m_outputs_P.AddTerminal(t);
			m_outputs_PI.AddTerminal(t);
			m_outputs_PID.AddTerminal(t);

			v = new DoubleVariable( "I_Factor", "", 0, this);
			t = new OutputTerminal(TerminalParameters.CreateParameters(this, "I_Factor", 
				v, 
				IVariable.CreateVariable(v, "I_Factor_man_val"), 
				TerminalStatus.Irrelevant,
				TerminalPresence.Permitted, typeof(DoubleVariable)
				));
			m_outputs_P.AddTerminal(t);
			m_outputs_PI.AddTerminal(t);
			m_outputs_PID.AddTerminal(t);

			v = new DoubleVariable( "D_Factor", "", 0, this);
			t = new OutputTerminal(TerminalParameters.CreateParameters(this, "D_Factor", 
				v, 
				IVariable.CreateVariable(v, "D_Factor_man_val"), 
				TerminalStatus.Irrelevant,
				TerminalPresence.Permitted, typeof(DoubleVariable)
				));
			m_outputs_P.AddTerminal(t);
			m_outputs_PI.AddTerminal(t);
			m_outputs_PID.AddTerminal(t);

			m_parameters_P = new TerminalCollection();
			m_parameters_PI = new TerminalCollection();
			m_parameters_PID = new TerminalCollection();

			// MAX and MIN bound the output. The defaults 100 and 0 also set the scale that the
			// proportional band Xp refers to.
			v = new DoubleVariable( "MAX", "", 100, this);
			t = new ParameterTerminal(TerminalParameters.CreateParameters(this, 				
				"MAX", 
				v, 
				IVariable.CreateVariable(v, "MAX_default"), 
				TerminalStatus.Irrelevant,
				TerminalPresence.Permitted,
				typeof(DoubleVariable), typeof(Int64Variable) 			
				));
			m_parameters_P.AddTerminal(t);
			m_parameters_PI.AddTerminal(t);
			m_parameters_PID.AddTerminal(t);

			v = new DoubleVariable("MIN", "", 0, this);
			t = new ParameterTerminal(TerminalParameters.CreateParameters(this, 				
				"MIN", 
				v, 
				IVariable.CreateVariable(v, "MIN_default"), 
				TerminalStatus.Irrelevant,
				TerminalPresence.Permitted,
				typeof(DoubleVariable), typeof(Int64Variable) 			
				));
			m_parameters_P.AddTerminal(t);
			m_parameters_PI.AddTerminal(t);
			m_parameters_PID.AddTerminal(t);					
	
			v = new DoubleVariable("Td", "s", 1, this);
			t = new ParameterTerminal(TerminalParameters.CreateParameters(this, 				
				"Td", 
				v, 
				IVariable.CreateVariable(v, "Td_default"),
				TerminalStatus.Irrelevant, 
				TerminalPresence.Permitted,
				typeof(DoubleVariable), typeof(Int64Variable) 			
				));
			m_parameters_PID.AddTerminal(t);

			v = new DoubleVariable("Ti", "s", 120, this);
			t = new ParameterTerminal(TerminalParameters.CreateParameters(this, 				
				 "Ti", v, 
				 IVariable.CreateVariable(v, "Ti_default"), 
				 TerminalStatus.Irrelevant,
				 TerminalPresence.Permitted,
				 typeof(DoubleVariable), typeof(Int64Variable) 			
				 ));
			m_parameters_PI.AddTerminal(t);
			m_parameters_PID.AddTerminal(t);

			// Proportional band. The gain is 100/Xp, and a value of 0 or less switches Evaluate to
			// relay mode.
			v = new DoubleVariable("Xp", "", 30, this);
			t = new ParameterTerminal(TerminalParameters.CreateParameters(this, 					
				"Xp", 
				v, 
				IVariable.CreateVariable(v, "Xp_default"), 
				TerminalStatus.Irrelevant,
				TerminalPresence.Permitted,
				typeof(DoubleVariable), typeof(Int64Variable) 			
				));
			m_parameters_P.AddTerminal(t);
			m_parameters_PI.AddTerminal(t);
			m_parameters_PID.AddTerminal(t);
			
			v = new DoubleVariable("Of", "", 0, this);
			t = new ParameterTerminal(TerminalParameters.CreateParameters(this, 				
				 "Of", 
				 v, 
				 IVariable.CreateVariable(v, "Of_default"), 
				 TerminalStatus.Irrelevant,
				 TerminalPresence.Permitted,
				 typeof(DoubleVariable), typeof(Int64Variable) 			
				 ));
			m_parameters_P.AddTerminal(t);
			m_parameters_PI.AddTerminal(t);
			m_parameters_PID.AddTerminal(t);
			
			// Value written to y while the enable input is connected and false.
			v = new DoubleVariable("disval", "", 0, this);
			t = new ParameterTerminal(TerminalParameters.CreateParameters(this, 			
				"disval", 
				v, 
				 IVariable.CreateVariable(v, "disval_default"), 
				 TerminalStatus.Irrelevant,
				TerminalPresence.Permitted,
				typeof(DoubleVariable), typeof(Int64Variable) 			
				));
			m_parameters_P.AddTerminal(t);
			m_parameters_PI.AddTerminal(t);
			m_parameters_PID.AddTerminal(t);
		}

		public B32_to_B37_PIDNode() : this(Guid.Empty)
		{
		}

		/// <summary>
		/// Defaults to a direct-acting P regulator. Ti here is only a starting value, because
		/// Evaluate reads Ti from its parameter before using it.
		/// </summary>
		public B32_to_B37_PIDNode(Guid guid): base(guid)
		{					
			CreateTerminals();

			m_regulator = RegulatorType.P;
			m_acting = ActingType.direct;
			
			Xp = Td = integral = e_prev = y = y_prev = 0;

			Ti = 1;
			m_derivative = new Derivation();
			((OutputTerminal)m_outputs_P["y"]).Essential = true;
			((OutputTerminal)m_outputs_PI["y"]).Essential = true;
			((OutputTerminal)m_outputs_PID["y"]).Essential = true;
		}

		/// <summary>
		/// Seeds y and y_prev from the current y value, so that the anti-windup check on the first
		/// step sees the output the block already has. The derivative tracker is reset only in PID
		/// mode.
		/// </summary>
		public override void Initialize( Environment environment, InitializationReason reason)
		{
			y = y_prev = Outputs["y"].Variable.GetDoubleValue();
			integral = 0;
			if( m_regulator == RegulatorType.PID )
				m_derivative.Initialize();
		}

		/// <summary>
		/// Any regulator value other than P, PI or PID throws here. The same holds for Outputs and
		/// Parameters.
		/// </summary>
		public override TerminalCollection Inputs 
		{
			get 
			{ 
				if( m_regulator == RegulatorType.P )
					return m_inputs_P;
				else if( m_regulator == RegulatorType.PI )
					return m_inputs_PI;
				else if( m_regulator == RegulatorType.PID )
					return m_inputs_PID;
				
				throw new Exception("B32_to_B37_PIDNode.Inputs: This point in the source code should never be reached!");
			}
		}

		public override TerminalCollection Outputs 
		{ 
			get 
			{				
				if( m_regulator == RegulatorType.P )
					return m_outputs_P;
				else if( m_regulator == RegulatorType.PI )
					return m_outputs_PI;
				else if( m_regulator == RegulatorType.PID )
					return m_outputs_PID;
				
				throw new Exception("B32_to_B37_PIDNode.Outputs: This point in the source code should never be reached!");
			}
		}

		public override TerminalCollection Parameters 
		{ 
			get 
			{ 
				if( m_regulator == RegulatorType.P )
					return m_parameters_P;
				else if( m_regulator == RegulatorType.PI )
					return m_parameters_PI;
				else if( m_regulator == RegulatorType.PID )
					return m_parameters_PID;
				
				throw new Exception("B32_to_B37_PIDNode.Parameters: This point in the source code should never be reached!");
			}
		}

		/// <summary>
		/// The error is w - x, and it is negated for direct acting, so in that mode a rising x
		/// raises the output. The error goes into the derivative tracker before any early return,
		/// so the slope stays current even while the block is disabled or in relay mode.
		/// </summary>
		public override void Evaluate( Environment environment)
		{
			double x = Inputs["x"].Variable.GetDoubleValue();
			double w = Inputs["w"].Variable.GetDoubleValue();

			double Of = Parameters["Of"].Variable.GetDoubleValue();

			double e = w-x;

			if( m_acting == ActingType.direct )
				e = -e;

			if( m_regulator == RegulatorType.PID )
				m_derivative.Put(environment.CurrentSimulationTime, e);

			double MIN = Parameters["MIN"].Variable.GetDoubleValue();
			double MAX = Parameters["MAX"].Variable.GetDoubleValue();
			
			// A range narrower than 1e-8 leaves nothing to control, so the output is fixed at MAX.
			if( MAX < MIN + 1e-8)
			{
				Outputs["y"].Variable.SetDoubleValue(MAX, ValueAttributes.NowAndGood);
				e_prev = e;
				return;
			}

			Xp = Parameters["Xp"].Variable.GetDoubleValue();

			// Relay mode with Xp <= 0 compares x to w + Of. Direct acting gives MIN at or below
			// that threshold and MAX above it, and reverse acting gives the opposite. A connected
			// and false enable skips this branch, and the disable branch further down then writes
			// disval. That branch comes before any division by Xp.
			if( Xp <= 0 && !(Inputs["enable"].Status == TerminalStatus.Relevant && !Inputs["enable"].Variable.GetBoolValue()) ) //amplification of the relay
			{				
				if( m_acting == ActingType.direct && x <= w + Of)
					Outputs["y"].Variable.SetDoubleValue(MIN, ValueAttributes.NowAndGood);
				if( m_acting == ActingType.direct && x >  w + Of)
					Outputs["y"].Variable.SetDoubleValue(MAX, ValueAttributes.NowAndGood);
				if( m_acting == ActingType.reverse && x <= w + Of)
					Outputs["y"].Variable.SetDoubleValue(MAX, ValueAttributes.NowAndGood);
				if( m_acting == ActingType.reverse && x >  w + Of)
					Outputs["y"].Variable.SetDoubleValue(MIN, ValueAttributes.NowAndGood);

				e_prev = e;
				return;
			}

			bool I = false;
			bool D = false;

			// A Ti of 0 or less turns the integral part off and clears it, so turning the integral
			// back on later starts it from zero.
			if( m_regulator == RegulatorType.PI || m_regulator == RegulatorType.PID )
			{
				I = true;
				Ti = Parameters["Ti"].Variable.GetDoubleValue();
				if( Ti <= 0 )
				{
					integral = 0;
					I = false;
				}
			}
			
			if( m_regulator == RegulatorType.PID )
			{
				D = true;
				Td = Parameters["Td"].Variable.GetDoubleValue();
				if( Td <= 0 )
					D = false;
			}
			
			// Disabling writes disval without clamping it to MIN and MAX, and it clears the
			// integral. e_prev is still updated, so the trapezoid step stays valid when the block
			// is enabled again.
			if( Inputs["enable"].Status == TerminalStatus.Relevant && !Inputs["enable"].Variable.GetBoolValue() )
			{
				Outputs["y"].Variable.SetDoubleValue( Parameters["disval"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood  );
				integral = 0;

				e_prev = e;
				return;
			}

			if( m_regulator == RegulatorType.PI || m_regulator == RegulatorType.PID )
			{
				// A connected and true bp input turns off both the integral and derivative parts
				// and clears the integral for this step, which leaves a pure proportional output.
				if( Inputs["bp"].Status == TerminalStatus.Relevant && Inputs["bp"].Variable.GetBoolValue()  )
				{
					I = D = false;
					integral = 0;
				}
			}

			// Proportional part, shifted by the offset Of and based at MIN. Example: Xp=30, e=6,
			// Of=0 and MIN=0 give (100/30)*6 = 20.
			if(m_acting == ActingType.direct)
				y =  (100/Xp)*(e - Of) + MIN;
			else 
				y =  (100/Xp)*(e + Of) + MIN;

			y = Math.Min(MAX, Math.Max(MIN, y));

			double y_p = y;
			double y_D = 0;

			// The error is integrated by the trapezoid rule over SimulationDeltaT. Example: dt=1
			// and e_prev=e=6 give a correction of 6, and with Xp=30 and Ti=120 the integral grows
			// by (100/30)/120*6 ≈ 0.167.
			if( I ) //integral part wont change over bounds!
			{
				double integral_corr = environment.SimulationDeltaT*(e_prev + e)/2;

				// Anti-windup rule. The integral grows only if the last output was strictly inside
				// the range, or sat at MIN and the correction pushes up, or sat at MAX and the
				// correction pushes down.
				if( (y_prev < MIN + 1e-8 && integral_corr > 0) 
					|| ( y_prev >= MAX - 1e-8 && integral_corr < 0) 
					|| ( y_prev > MIN + 1e-8 && y_prev < MAX - 1e-8) )
					integral +=  (100/Xp)/Ti*integral_corr;

				//limit of integral part
				if(y + integral > MAX)
					integral = MAX - y;
				// Keeping the integral within these limits means the proportional part plus the
				// integral never leaves MIN and MAX. It also avoids a build-up that would have to
				// unwind before the output could move again.
				if(y + integral < MIN)
					integral = MIN - y;

				y = y + integral;
			}

			if(D)
			{
				// Derivative part: the gain 100/Xp times Td times the error slope measured by the
				// Derivation object.
				y_D = (100/Xp)*Td*m_derivative.Val;
				y = y + y_D;
			}

			// The derivative part can push the sum past a bound, so the result is clamped again.
			// P_Factor reports the clamped proportional part before the integral and derivative
			// parts are added.
			y = Math.Min(MAX, Math.Max(MIN, y));
			Outputs["y"].Variable.SetDoubleValue(y, ValueAttributes.NowAndGood);

			Outputs["P_Factor"].Variable.SetDoubleValue(y_p, ValueAttributes.NowAndGood);
			Outputs["I_Factor"].Variable.SetDoubleValue(integral, ValueAttributes.NowAndGood);
			Outputs["D_Factor"].Variable.SetDoubleValue(y_D, ValueAttributes.NowAndGood);

			// These are saved only on a full evaluation, so they feed the next step's trapezoid
			// and anti-windup check.
			y_prev = y;
			e_prev = e;
		}

		public override IDictionary GetNodeStateProperties()
		{
			IDictionary node_properties = new Hashtable();
			node_properties.Add( "RegulatorType", m_regulator.ToString() );
			node_properties.Add( "ActingType", m_acting.ToString() );
			return node_properties;
		}

		public override void SaveToXML(System.Xml.XmlWriter writer)
		{
			writer.WriteElementString( "RegulatorType", m_regulator.ToString() );
			writer.WriteElementString( "ActingType", m_acting.ToString() );
		}

		/// <summary>
		/// Reads child elements until the end tag of the node's properties. Any exception ends the
		/// read and keeps the values already loaded.
		/// </summary>
		public override void LoadFromXML(System.Xml.XmlReader node_reader, Evaluation engine)
		{
			try
			{
				while (JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(node_reader))
				{
					//Load node specif properties
					if (node_reader.NodeType == System.Xml.XmlNodeType.Element && !node_reader.IsEmptyElement)
					{
						if (node_reader.LocalName == "RegulatorType")
							m_regulator = (RegulatorType) JalmeDor.SCADA.Runtime.Shared.Auxiliary.EnumParse(typeof(RegulatorType), node_reader.ReadString() );

						if ( node_reader.LocalName == "ActingType")
							m_acting = (ActingType) JalmeDor.SCADA.Runtime.Shared.Auxiliary.EnumParse(typeof(ActingType), node_reader.ReadString() );
					}
					
					//Check if we reached end of node
					if (FunctionNode.IsTerminatingTagOfProperties(node_reader))
						break;
				}
			}
			catch 
			{
			}
		}

		/// <summary>
		/// Parameters is taken as an object array with the regulator type at index 0 and the acting
		/// type at index 1. A value that matches no case leaves that field unchanged.
		/// </summary>
		public override void ActivateSubfunction(NodeActivation node_activation)
		{
			switch((RegulatorType) ((object[])node_activation.Parameters)[0])
			{
				case RegulatorType.P:   m_regulator = RegulatorType.P; break;
				case RegulatorType.PI:  m_regulator = RegulatorType.PI; break;
				case RegulatorType.PID: m_regulator = RegulatorType.PID; break;
			}

			switch((ActingType) ((object[])node_activation.Parameters)[1])
			{
				case ActingType.direct:  m_acting = ActingType.direct; break;
				case ActingType.reverse: m_acting = ActingType.reverse; break;
			}
		}

		/// <summary>
		/// Two nodes are the same type only if they also share the regulator and acting type,
		/// because these decide the terminal sets and the control law.
		/// </summary>
		public override bool TypeEquals( FunctionNode other )
		{
			if( base.TypeEquals(other) )
			{
				B32_to_B37_PIDNode o = other as B32_to_B37_PIDNode;
				if ( o != null)
					return o.Regulator == this.Regulator && o.Acting == this.Acting;
			}
			return false;
		}

		public override FunctionNode VirtualClone(Guid guid)
		{
			// The regulator and acting type are set before the terminals are copied, so the new
			// node's Inputs, Outputs and Parameters already return the same terminal sets as this
			// node.
			B32_to_B37_PIDNode new_node = new B32_to_B37_PIDNode(guid);
			new_node.Regulator = m_regulator;
			new_node.Acting = m_acting;
			CopyTerminals(new_node);
			return new_node;
		}
	}
}
