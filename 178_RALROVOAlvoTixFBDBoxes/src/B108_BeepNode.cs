/*
 * Sounds a tone through the Windows Beep function each time the boolean input x rises while no
 * tone is playing. Evaluate tracks x in an edge memory and hands the sound to a thread-pool
 * callback. That callback reads the freq and deltat parameters, plays the tone and clears the busy
 * flag that Evaluate checks, so rising edges during a tone are dropped rather than queued.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B108_BeepNode : FunctionNode
	{
		/// <summary>
		/// Kernel32 Beep takes a frequency in hertz and a duration in milliseconds and returns only
		/// after the tone ends, which is why it is called off the evaluation thread.
		/// </summary>
		[DllImport("Kernel32.dll")]
		private static extern bool Beep(uint dwFreq,uint dwDuration);

		TerminalCollection m_inputs;		
		TerminalCollection m_outputs;		
		TerminalCollection m_parameters;		
		FunctionNode.BoolVariableMemory mx;

		private void CreateTerminals()
		{
			m_inputs = new TerminalCollection();
			BoolVariable bx = new BoolVariable("x","",false,this);
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,"x",null,IVariable.CreateVariable(bx,"x_default"),TerminalStatus.Visible,TerminalPresence.Mandatory,
				typeof(BoolVariable))));

			m_outputs = new TerminalCollection();

			m_parameters = new TerminalCollection();
			DoubleVariable freq = new DoubleVariable("freq","Hz",200,this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this,"freq",freq,IVariable.CreateVariable(freq,"freq_default"),TerminalStatus.Invisible,TerminalPresence.Fixed,
				typeof(DoubleVariable),typeof(Int64Variable))));

			DoubleVariable dt = new DoubleVariable("deltat","s",1,this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this,"deltat",dt,IVariable.CreateVariable(dt,"deltat_default"),TerminalStatus.Invisible,TerminalPresence.Fixed,
				typeof(DoubleVariable),typeof(Int64Variable))));

			mx = new FunctionNode.BoolVariableMemory();
		}

		public B108_BeepNode(Guid guid) : base(guid)
		{
			CreateTerminals(); 
		}

		public B108_BeepNode() : this(Guid.Empty){}

		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment,InitializationReason reason)
		{
			// Seeds the edge memory with the input's current value and clears the busy flag, so a
			// re-initialization starts with no tone counted as running.
			mx.Initialize(Inputs["x"].Variable.GetBoolValue());
			m_beep_running = false;
		}

		public override TerminalCollection Inputs
		{
			get	{	return m_inputs;	}
		}

		public override TerminalCollection Outputs
		{
			get	{	return m_outputs;	}
		}

		public override TerminalCollection Parameters
		{
			get	{	return m_parameters;	}
		}
		 
		/// <summary>
		/// Written by the thread-pool callback and read in Evaluate; volatile keeps the write from
		/// the other thread visible to Evaluate.
		/// </summary>
		private volatile bool m_beep_running = false;

		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
			mx.Val = Inputs["x"].Variable.GetBoolValue();

			if(m_beep_running == false && mx.IsRisingEdge == true)
			{
				m_beep_running = true;
				ThreadPool.QueueUserWorkItem(new WaitCallback(MyBeep));
			}
		}
		
		public void MyBeep(object state)
		{
			// Example: freq 200 and deltat 1 give 200 Hz for 1000 ms; a deltat of 0.0004 rounds to
			// 0 ms, so no tone plays but the flag is still cleared.
			int hz = (int)Math.Round(Parameters["freq"].Variable.GetDoubleValue());
			int ms = (int)Math.Round(1000*Parameters["deltat"].Variable.GetDoubleValue());

			if(hz > 0 && ms > 0)
				Beep((uint)hz,(uint)ms);
	
			m_beep_running = false;
		}

		//This FB has been marked as obsolete. New computers don't have a physical PC speaker.
		public override bool IsObsoleteNode()
		{
			return true;		
		}

		public override FunctionNode VirtualClone(Guid guid)
		{
			B108_BeepNode clone = new B108_BeepNode(guid);
			CopyTerminals(clone);			
			return clone;
		}
	}
}
