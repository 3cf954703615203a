/*
 * Simulates a plant as a transport delay followed by a linear ODE of order zero to three, as a
 * function-block node. Each Evaluate pushes input x into a time-stamped ring buffer, reads it back
 * tau seconds late, and publishes that as xlag. It then feeds xlag into a fixed-step Runge-Kutta
 * solver whose state gives output y. Initialize must run before Evaluate, since it seeds the
 * solver from the current y and forces the delay buffer to reset on the next SetTau.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.XMath;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDAdvancedControl
{
	public class C1_SystemSimulationNode : FunctionNode 
	{
		public struct TimeVal
		{
			public double time;
			public double val;
		}
		
		/// <summary>
		/// Ring buffer where beginning indexes the oldest sample and n counts samples. "Last" names
		/// refer to the oldest end and Youngest to the newest.
		/// </summary>
		private class TimeValArray
		{
			const int p_max_length = 19000;
			const double minimal_dt = 0.005;

			TimeVal[] p;
			int beginning, n, p_length;
			double tau, default_output, spacing;

			double buffer, buffer_t;
			long buffer_count;

			public TimeValArray()
			{
				p_length = 0;
				default_output = tau = 0.0;
				Clear();
			}

			public void Clear()
			{
				beginning = n = 0;
				buffer = buffer_t = 0.0;
				buffer_count = 0;
			}

			/// <summary>
			/// Setting tau to -1 makes the next SetTau see a change, so the buffer is cleared even
			/// when tau itself is unchanged.
			/// </summary>
			public void Initialize()
			{
				tau = -1.0;
			}
			/// <summary>
			/// Acts only when tau differs from the stored value. Every change discards all samples,
			/// and default_output is returned until the new delay has filled. For tau=10,
			/// spacing=max(0.005, 10/19000)=0.005 and length=min(19000, 2000)+10=2010. For tau=200,
			/// spacing≈0.0105 and length=19010.
			/// </summary>
			public void SetTau(double tau, double default_output)
			{
				if (this.tau != tau)
				{
					Clear();
					this.default_output = default_output;
					if (tau <= 1e-8)
					{
						this.tau = 0.0;
					}
					else
					{
						this.tau = tau;
						spacing = Math.Max(minimal_dt, tau/p_max_length);
						int required_length = (int)Math.Min((double)p_max_length,tau/minimal_dt) + 10;
						// The array is only reallocated to grow, so a smaller tau reuses the
						// larger array.
						if (required_length > p_length) // vytvarime nove prvky jen, pokud se zmenila velikost tau; pokud se zmensila perioda,
							p= new TimeVal[p_length = required_length];
					}
				}
			}
			public double PutAndGetLaggedValue(double t, double input)
			{
				if (tau <= 1e-8) // specialni pripad, kdy se nezpozdujeme vubec, vystup je stejny jako vstup
				{
					return input;
				}
				// Drops the oldest sample only while the second oldest is also older than tau.
				// This keeps one point at or before t-tau so that the interpolation has a left
				// bracket.
				while (n>0 && (t-LastItem.time>tau && t-LastButOneItem.time>tau)) //vyhazuju prvky, ktere jsou starsi nez tau
				{
					DeleteLast();
				}
				// The first sample after a clear is stored directly so that YoungestItem exists
				// for the spacing test below.
				if (n==0)
				{
					Add(t, input);
					return default_output;
				}

				// Samples whose average lies less than the spacing after the youngest stored point are
				// averaged into one stored point. With a 0.001 s step, about five samples become
				// one point, so the ring holds roughly tau/minimal_dt entries.
				buffer_t += t;
				buffer += input;
				buffer_count ++;
				if (Math.Abs(buffer_t / buffer_count - YoungestItem.time) >= spacing)
				{
					Add(buffer_t / buffer_count, buffer / buffer_count);
					buffer = buffer_t = 0.0;
					buffer_count = 0;
				}
				// Reads the buffer at t-tau, which lies between the two oldest stored points.
				return GetLinearInterpolation(t-tau);
			}

			/// <summary>
			/// Writes after the youngest item. Nothing checks n against p_length, so capacity
			/// relies on the sizing in SetTau.
			/// </summary>
			private void Add(double t, double input)
			{
				n++;
				int index = RestrictIndex(beginning+n-1);
				p[index] .time = t;
				p[index] .val = input;
			}
			private void DeleteLast()
			{
				if (n>0)
				{
					beginning = RestrictIndex(beginning+1);
					n--;
				}
			}
			private TimeVal YoungestItem
			{
				get {return p[RestrictIndex(beginning+n-1)];}
			}
			private TimeVal LastButOneItem
			{
				get {return p[RestrictIndex(beginning+1)];}
			}
			private TimeVal LastItem
			{
				get {return p[RestrictIndex(beginning)];}
			}
			/// <summary>
			/// Wraps any index into 0..p_length-1. For example, with p_length 2010, an index of
			/// 2012 becomes 2.
			/// </summary>
			private int RestrictIndex(int i)
			{
				int ret = i;
				while (ret>p_length-1)
					ret -= p_length;
				while (ret<0)
					ret += p_length;
				return ret;
			}
			/// <summary>
			/// Returns default_output while fewer than two points exist or while t is not yet past
			/// the oldest time, meaning the delay has not elapsed. For oldest (1.0, 2) and next
			/// (1.01, 4) at t=1.005, it gives (4·0.005 + 2·0.005)/0.01 = 3.
			/// </summary>
			private double GetLinearInterpolation(double t)
			{
				if (n<=1)
				{
					return default_output;
				}
				if (t <= LastItem.time) // predstira tau, starutko se ukryva na p[beg]
				{
					return default_output;
				}
				if (t > LastButOneItem.time)
					throw new Exception("nema nikdy nastat"); // zatim neni treba, kdyby se vsak zmensil tau, nebo kdyby se nejaky prvek dostal mimo, tak by se to mohlo stat

				double den = LastButOneItem.time - LastItem.time;
				return (LastButOneItem.val*(t-LastItem.time) + LastItem.val*(LastButOneItem.time-t) ) / den;
			}
		}

		/// <summary>
		/// Integrates (T1·s+1)(T2·s+1)(T3·s+1)·y = K·x + y0 in state form. Element 1 of the state
		/// vector is y and the higher elements are its successive derivatives. XVector indices here
		/// start at 1.
		/// </summary>
		class RungeKuttaSolver
		{
			const double m_minimal_time_step = 5.0E-4;

			XVector m_solution, m_K1, m_K2, m_K3, m_K4;
			double m_K, m_y0;
			ODEOrder m_order;
			double m_T1, m_T2, m_T3;

			public double K {set {m_K = value;}}
			public double y0 {set {m_y0 = value;}}

			enum ODEOrder {ZeroOrder=0, FirstOrder=1, SecondOrder=2, ThirdOrder=3}

			public RungeKuttaSolver()
			{
				m_order = ODEOrder.FirstOrder;
				m_solution = new XVector(1);
				m_K1 = new XVector(1);
				m_K2 = new XVector(1);
				m_K3 = new XVector(1);
				m_K4 = new XVector(1);
			}

			/// <summary>
			/// The order equals the number of time constants above 1e-8. The positive constants are
			/// packed into m_T1, m_T2, m_T3 in their original order, so T1=0, T2=2, T3=3 solves as
			/// second order with m_T1=2 and m_T2=3.
			/// </summary>
			public void Initialize(double T1, double T2, double T3, double y_init)
			{
				ODEOrder order = ODEOrder.ZeroOrder;
				m_T1 = m_T2 = m_T3 = 0.0;

				// The single-pass for loop exists only so that each matched case can break out of
				// it.
				for(int i=0; i<1; i++)									//postupne se testuje, jestli T1, T2 a T3 jsou vetsi nez nula
																		//ten "for" je jen, aby sem mohly padat breaky
				{										
					if (T1<=1e-8 && T2<=1e-8 && T3<=1e-8)
					{								
						order = ODEOrder.ZeroOrder;
						break;
					}
				
					if (T1>1e-8 && T2<=1e-8 && T3<=1e-8)
					{
						m_T1 = T1;
						order = ODEOrder.FirstOrder;
						break;
					}
				
					if (T1<=1e-8 && T2>1e-8 && T3<=1e-8)
					{
						m_T1 = T2;
						order = ODEOrder.FirstOrder;
						break;
					}
				
					if (T1<=1e-8 && T2<=1e-8 && T3>1e-8)
					{
						m_T1 = T3;
						order = ODEOrder.FirstOrder;
						break;
					}
				
					if (T1<=1e-8 && T2>1e-8 && T3>1e-8)
					{
						m_T1 = T2;
						m_T2 = T3;
						order = ODEOrder.SecondOrder;
						break;
					}
				
					if (T1>1e-8 && T2<=1e-8 && T3>1e-8)
					{
						m_T1 = T1;
						m_T2 = T3;
						order = ODEOrder.SecondOrder;
						break;
					}
				
					if (T1>1e-8 && T2>1e-8 && T3<=1e-8)
					{
						m_T1 = T1;
						m_T2 = T2;
						order = ODEOrder.SecondOrder;
						break;
					}
				
					m_T1 = T1;
					m_T2 = T2;
					m_T3 = T3;
					order = ODEOrder.ThirdOrder;			
				}// konec cyklu for

				// State vectors are reallocated only when the order changes. Either way, y
				// restarts at y_init and all derivatives restart at zero.
				if (m_order!=order)
				{
					m_order = order;
					m_solution = new XVector((long)m_order);
					m_K1 = new XVector((long)m_order);
					m_K2 = new XVector((long)m_order);
					m_K3 = new XVector((long)m_order);
					m_K4 = new XVector((long)m_order);
				}	

				if (m_order != ODEOrder.ZeroOrder)
					m_solution[1] = y_init;
				for (int i=2; i<=m_solution.Getn(); i++) // initial conditions set to 0
					m_solution[i] = 0.0;
			}

			public double Solve(double delta_t, double x)
			{
				// At order zero the block is a pure static gain with no dynamics.
				if ((int)m_order == 0)
					return m_K*x + m_y0;

				// Splits the step into equal substeps no longer than 5e-4 s. delta_t=0.01 gives
				// n=20 and h=0.0005, while delta_t=0.0012 gives n=3 and h=0.0004. With delta_t=0,
				// n is 0, the loop is skipped and the stored y is returned.
				long n = (long)Math.Ceiling(delta_t/m_minimal_time_step); 
				double h = delta_t/n;
				
				for (long i=1; i<=n; i++)
				{
					m_K1 = GetF(m_solution, x);
					m_K2 = GetF(m_solution + 0.5*h*m_K1, x);
					m_K3 = GetF(m_solution + 0.5*h*m_K2, x);
					m_K4 = GetF(m_solution+h*m_K3, x);
					m_solution = m_solution + h/6.0*(m_K1 + 2.0*(m_K2+m_K3) + m_K4);
				}
				return m_solution[1];
			}

			/// <summary>
			/// Returns the state derivative. Lower elements shift the derivatives down, and the top
			/// element solves the ODE for the highest derivative.
			/// </summary>
			private XVector GetF(XVector solution, double x)
			{
				if (m_order == ODEOrder.FirstOrder)
					return new XVector((-solution[1] + m_K*x + m_y0) / m_T1);

				if (m_order == ODEOrder.SecondOrder)
					return new XVector(solution[2], (-solution[1] - (m_T1+m_T2)*solution[2] + m_K*x + m_y0) / m_T1 / m_T2);

				if (m_order == ODEOrder.ThirdOrder)
					return new XVector(solution[2], solution[3], (-solution[1] - (m_T1+m_T2+m_T3)*solution[2] 
						- (m_T1*m_T2 + m_T2*m_T3 + m_T1*m_T3)*solution[3]
						+ m_K*x + m_y0) / m_T1 / m_T2 / m_T3);

				throw new Exception("RungeKuttaSolver.GetF: this place should never be reached!");
			}
		}

		TimeValArray m_timevalarray;
		RungeKuttaSolver m_solver;

		/// <summary>
		/// The memories hold values between evaluations. The T memories are compared each step to
		/// detect time-constant changes.
		/// </summary>
		private DoubleVariableMemory y_mem, xlag_mem, T1_mem, T2_mem, T3_mem;  
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;
		
		/// <summary>
		/// Declares input x, outputs y and xlag, and parameters tau, K, y0, T1, T2, T3. T1 defaults
		/// to 6 and K to 1, so an unconfigured node is a first-order lag with unit gain and no
		/// delay.
		/// </summary>
		private void CreateTerminals()
		{
			m_inputs = new TerminalCollection();
			DoubleVariable xx = new DoubleVariable("x", "", 0, this);
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null,
				IVariable.CreateVariable(xx, "x_default"),
				TerminalStatus.RequiredNotExternal, TerminalPresence.MainTerminal,
				new Type[] {typeof(DoubleVariable), typeof(Int64Variable)})));

			m_outputs = new TerminalCollection();
			DoubleVariable yy = new DoubleVariable("y", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y", yy,
				IVariable.CreateVariable(yy, "y_man_val"),
				TerminalStatus.RequiredNotExternal, TerminalPresence.SecondaryTerminal,
				new Type[] {typeof(DoubleVariable)})));
			DoubleVariable xlag = new DoubleVariable("xlag", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "xlag", xlag,
				IVariable.CreateVariable(xlag, "xlag_man_val"),
				TerminalStatus.NotRequired, TerminalPresence.SecondaryTerminal,
				new Type[] {typeof(DoubleVariable)})));


			m_parameters = new TerminalCollection();
			DoubleVariable tau = new DoubleVariable("tau", "s", 0, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "tau", tau,
				IVariable.CreateVariable(tau, "tau_default"),
				TerminalStatus.NotRequired, TerminalPresence.SecondaryTerminal,
				new Type[] {typeof(DoubleVariable), typeof(Int64Variable)})));
			DoubleVariable KK = new DoubleVariable("K", "", 1, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "K", KK,
				IVariable.CreateVariable(KK, "K_default"),
				TerminalStatus.NotRequired, TerminalPresence.SecondaryTerminal,
				new Type[] {typeof(DoubleVariable), typeof(Int64Variable)})));
			DoubleVariable y0 = new DoubleVariable("y0", "", 0, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "y0", y0,
				IVariable.CreateVariable(y0, "y0_default"),
				TerminalStatus.NotRequired, TerminalPresence.SecondaryTerminal,
				new Type[] {typeof(DoubleVariable), typeof(Int64Variable)})));
			DoubleVariable T1 = new DoubleVariable("T1", "s", 6, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "T1", T1,
				IVariable.CreateVariable(T1, "T1_default"),
				TerminalStatus.NotRequired, TerminalPresence.SecondaryTerminal,
				new Type[] {typeof(DoubleVariable), typeof(Int64Variable)})));
			DoubleVariable T2 = new DoubleVariable("T2", "s", 0, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "T2", T2,
				IVariable.CreateVariable(T2, "T2_default"),
				TerminalStatus.NotRequired, TerminalPresence.SecondaryTerminal,
				new Type[] {typeof(DoubleVariable), typeof(Int64Variable)})));
			DoubleVariable T3 = new DoubleVariable("T3", "s", 0, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "T3", T3,
				IVariable.CreateVariable(T3, "T3_default"),
				TerminalStatus.NotRequired, TerminalPresence.SecondaryTerminal,
				new Type[] {typeof(DoubleVariable), typeof(Int64Variable)})));
			

			// and lets also create memory
			y_mem = new DoubleVariableMemory();
			xlag_mem = new DoubleVariableMemory();
			T1_mem = new DoubleVariableMemory();
			T2_mem = new DoubleVariableMemory();
			T3_mem = new DoubleVariableMemory();
		}

		public C1_SystemSimulationNode(Guid guid) : base(guid)
		{
			CreateTerminals();

			m_timevalarray = new TimeValArray();
			m_solver = new RungeKuttaSolver();
		}

		public C1_SystemSimulationNode() : this(Guid.Empty)
		{
		}

		/// <summary>
		/// Seeds xlag with the input that would hold the current y at steady state, (y-y0)/K. When
		/// K is near zero it uses y-y0 to avoid dividing by zero. This value becomes the delay's
		/// default output until tau seconds of history exist.
		/// </summary>
		public override void Initialize(Environment environment, InitializationReason reason)
		{
			T1_mem.Initialize(Parameters["T1"].Variable.GetDoubleValue());
			T2_mem.Initialize(Parameters["T2"].Variable.GetDoubleValue());
			T3_mem.Initialize(Parameters["T3"].Variable.GetDoubleValue());
						
			y_mem.Initialize(Outputs["y"].Variable.GetDoubleValue());

			double K = Parameters["K"].Variable.GetDoubleValue(); 
			double y0 = Parameters["y0"].Variable.GetDoubleValue();
			if (Math.Abs(K)<=1e-8)
			{
				xlag_mem.Initialize(y_mem.Val - y0);
			}
			else
			{
				xlag_mem.Initialize((y_mem.Val - y0) / K); // approximation at the beginning
			}
			
			m_timevalarray.Initialize();
			// The solver starts at the current y output with zero derivatives, so the simulation
			// begins from rest at that level.
			m_solver.Initialize(T1_mem.Val, T2_mem.Val, T3_mem.Val, y_mem.Val);
		}

		public override TerminalCollection Inputs
		{
			get {return m_inputs;}
		}
        public override TerminalCollection Outputs
		{
			get {return m_outputs;}
		}
		public override TerminalCollection Parameters
		{
			get {return m_parameters;}
		}

		/// <summary>
		/// The order matters: the delay runs first, and its output xlag is the ODE input for this
		/// same step.
		/// </summary>
		public override void Evaluate(Environment environment)
		{
			// The previous xlag is passed as the default, so after a tau change the output holds
			// its last value while the buffer refills.
			m_timevalarray.SetTau(Parameters["tau"].Variable.GetDoubleValue(), xlag_mem.Val);
			xlag_mem.Val = m_timevalarray.PutAndGetLaggedValue(environment.CurrentSimulationTime, Inputs["x"].Variable.GetDoubleValue());
			Outputs["xlag"].Variable.SetDoubleValue(xlag_mem.Val, ValueAttributes.NowAndGood);

  
			// zjistujeme, jestli se jeste zmenily parametry ODE ...

			m_solver.K = Parameters["K"].Variable.GetDoubleValue();
			m_solver.y0 = Parameters["y0"].Variable.GetDoubleValue();

			T1_mem.Val = Parameters["T1"].Variable.GetDoubleValue();
			T2_mem.Val = Parameters["T2"].Variable.GetDoubleValue();
			T3_mem.Val = Parameters["T3"].Variable.GetDoubleValue();

			// A change in any time constant restarts the solver from the current y and discards
			// the derivative state. K and y0 take effect without a restart.
			if (T1_mem.IsChanged || T2_mem.IsChanged || T3_mem.IsChanged)
			{
				m_solver.Initialize(T1_mem.Val, T2_mem.Val, T3_mem.Val, y_mem.Val);
			}

			// ... a pocitame obycejnou diferencialni rovnici aktualni metodou Runge-Kutta 
			y_mem.Val = m_solver.Solve(environment.SimulationDeltaT, xlag_mem.Val); 
			Outputs["y"].Variable.SetDoubleValue(y_mem.Val, ValueAttributes.NowAndGood);
		}
		/// <summary>
		/// The clone gets a fresh delay buffer and solver from the constructor. Only what
		/// CopyTerminals carries over is copied.
		/// </summary>
		public override FunctionNode VirtualClone(Guid guid)
		{
			C1_SystemSimulationNode clone = new C1_SystemSimulationNode(guid);
			CopyTerminals(clone);
			return clone;
		}
	}
}
