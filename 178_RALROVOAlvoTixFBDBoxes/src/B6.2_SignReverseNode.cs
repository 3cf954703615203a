/*
 * Negates a numeric input and reports the sign of the result. CreateTerminals builds one required
 * input x, the outputs y, bs and bsn, and an empty parameter set. Evaluate reads x, writes its
 * negation to y and sets bs and bsn as complementary flags. The constructors must run
 * CreateTerminals before the Inputs, Outputs and Parameters properties hold anything. VirtualClone
 * goes through the same constructor before copying terminals.
 */
using System;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Размещение обратного сигнала регулятора.
	/// </summary>
	public class B62_SignReverseNode : FunctionNode
	{
		/// <summary>
		/// Filled once by CreateTerminals and looked up by name in Evaluate, so the names
		/// registered here must match the strings used there.
		/// </summary>
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;
		
		private void CreateTerminals()
		{
			// входные параметры
			m_inputs = new TerminalCollection();

			// Выход репулятора
			DoubleVariable defX = new DoubleVariable ("x", "", 0, (FunctionNode)this);
			// x is Required and accepts DoubleVariable or Int64Variable sources; Evaluate reads it
			// through GetDoubleValue in both cases.
			m_inputs.AddTerminal
				(
				new InputTerminal(TerminalParameters.CreateParameters ( this, 
				"x", null,
				IVariable.CreateVariable (defX, "x_default"),
				TerminalStatus.actual, TerminalPresence.Required,
				typeof(DoubleVariable), typeof(Int64Variable) 
				) ) 
				);

			// выходные параметры
			m_outputs = new TerminalCollection();

			// Выход луп.сист.=-выход рег.
			DoubleVariable defOutputY = new DoubleVariable ("y", "", 0, (FunctionNode)this);
			m_outputs.AddTerminal
				(
				new OutputTerminal(TerminalParameters.CreateParameters ( this, 
				"y", defOutputY,
				IVariable.CreateVariable (defOutputY, "y_man_val"),
				TerminalStatus.actual, TerminalPresence.Ignored,
				typeof(DoubleVariable)
				) ) 
				);

			// bs
			BoolVariable defBS = new BoolVariable ("bs", "", true, (FunctionNode)this);
			m_outputs.AddTerminal
				(
				new OutputTerminal(TerminalParameters.CreateParameters ( this, 
				"bs", defBS, 
				IVariable.CreateVariable (defBS, "bs_man_val"), 
				TerminalStatus.notdefined, TerminalPresence.Ignored,
				typeof(BoolVariable)
				) ) 
				);

			// bsn
			BoolVariable defBSN = new BoolVariable ("bsn", "", false, (FunctionNode)this);
			m_outputs.AddTerminal
				(
				new OutputTerminal(TerminalParameters.CreateParameters ( this, 
				"bsn", defBSN, 
                IVariable.CreateVariable(defBSN, "bsn_man_val"), 
				TerminalStatus.notdefined, TerminalPresence.Ignored,
				typeof(BoolVariable)
				) ) 
				);	

            // Параметры
            m_parameters = new TerminalCollection();
		}

		public B62_SignReverseNode(Guid guid) : base (guid)
		{
			CreateTerminals();
		}

		/// <summary>
		/// Uses Guid.Empty as the identity; VirtualClone passes a real guid to the other
		/// constructor instead.
		/// </summary>
		public B62_SignReverseNode () : this(Guid.Empty) 
		{
		}

		public override void Initialize(Environment environment, InitializationReason reason)
		{
		}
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
			// считали входные параметры
			double x = -Inputs["x"].Variable.GetDoubleValue();

			// An input of 0 negates to -0.0, which still compares >= 0, so a zero input gives bs
			// true and bsn false.
			if (x >= 0)
			{
				Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
			}
			else
			{
				Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
				Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
			}

			Outputs["y"].Variable.SetDoubleValue(x , ValueAttributes.NowAndGood);
		}
		
		public override FunctionNode VirtualClone(Guid guid)
		{
			B62_SignReverseNode node = new B62_SignReverseNode(guid);
			// The clone has already built its own terminals in its constructor, so the base copy
			// step works on a fully populated node.
			base.CopyTerminals(node);
			return node;
		}


	}

}
