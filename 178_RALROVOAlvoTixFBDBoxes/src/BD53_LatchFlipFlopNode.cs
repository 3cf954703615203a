using System;
using System.Xml.Serialization;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Sixteen-channel latch: outputs follow inputs only while bena is true, and keep their last
	/// values while it is false.
	/// </summary>
	public class BD53_LatchFlipFlopNode : FunctionNode
	{
		TerminalCollection m_inputs;
		TerminalCollection m_outputs;
		TerminalCollection m_parameters;

		void CreateTerminals()
		{
			m_inputs = new TerminalCollection();
			// Creates inputs bx1 to bx16. Only bx1 is connectable and always visible; the rest are
			// editable and auto-visible.
			for (int i = 1; i <= 16; i++)
			{
				BoolVariable bx = new BoolVariable("bx" + i.ToString(), "", false, this);
				m_inputs.AddTerminal(
					new InputTerminal(
					TerminalParameters.CreateParameters(
					this,
					"bx" + i.ToString(),
					null,
					IVariable.CreateVariable(bx, "bx" + i.ToString() + "_default"),
					(i == 1 ? TerminalStatus.CanConnect : TerminalStatus.CanEdit),
					(i < 2 ? TerminalPresence.AlwaysVisible : TerminalPresence.AutoVisible),
					new Type[] { typeof(BoolVariable) })));
			}
			BoolVariable bena = new BoolVariable("bena", "", false, this);
			m_inputs.AddTerminal(
				new InputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"bena",
				null,
				IVariable.CreateVariable(bena, "bena_default"),
				TerminalStatus.CanConnect,
				TerminalPresence.AlwaysVisible,
				new Type[] { typeof(BoolVariable) })));

			m_outputs = new TerminalCollection();
			// Outputs by1 to by16 pair with bx1 to bx16 by index. Evaluate builds names from the
			// same 1-based numbers, so renaming here breaks the lookup there.
			for (int i = 1; i <= 16; i++)
			{
				BoolVariable by = new BoolVariable("by" + i.ToString(), "", false, this);
				m_outputs.AddTerminal(
					new OutputTerminal(
					TerminalParameters.CreateParameters(
					this,
					"by" + i.ToString(),
					by,
					IVariable.CreateVariable(by, "by" + i.ToString() + "_man_val"),
					(i == 1 ? TerminalStatus.CanConnect : TerminalStatus.CanEdit),
					(i < 2 ? TerminalPresence.AlwaysVisible : TerminalPresence.AutoVisible),
					new Type[] { typeof(BoolVariable) })));
			}

			// This block has no parameters, but the collection is still created so Parameters
			// never returns null.
			m_parameters = new TerminalCollection();
		}

		public BD53_LatchFlipFlopNode(Guid guid)
			: base(guid)
		{
			CreateTerminals();
		}

		public BD53_LatchFlipFlopNode()
			: this(Guid.Empty)
		{
		}

		/// <summary>
		/// Left empty on purpose: the held output values themselves are the latch state, so there
		/// is nothing else to reset.
		/// </summary>
		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
		{
		}

		/// <summary>
		/// Input terminals of this function node.
		/// </summary>
		/// <seealso cref="RALROVO.EvaluationEngine.FBD.FunctionNode.Inputs" />
		public override TerminalCollection Inputs
		{
			get { return m_inputs; }
		}

		/// <summary>
		/// Output terminals of this function node
		/// </summary>
		/// <seealso cref="RALROVO.EvaluationEngine.FBD.FunctionNode.Outputs" />
		public override TerminalCollection Outputs
		{
			get { return m_outputs; }
		}

		/// <summary>
		/// Parameters terminals of this function node.
		/// </summary>
		/// <seealso cref="RALROVO.EvaluationEngine.FBD.FunctionNode.Parameters" />
		public override TerminalCollection Parameters
		{
			get { return m_parameters; }
		}

		/// <summary>
		/// Do some processing, and set output value(s).
		/// This is the heart of a function block, since it's what does the actual work.
		/// </summary>
		/// <param name="environment">The environment for this object instance.</param>
		/// <seealso cref="RALROVO.EvaluationEngine.FBD.FunctionNode.Evaluate" />
		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
			bool bena = Inputs["bena"].Variable.GetBoolValue();
			// When disabled, the outputs are not written at all, so they hold whatever was copied
			// on the last enabled scan.
			if (bena == true)
			{
				for (int i = 1; i <= 16; i++)
				{
					bool lmemvalue = Inputs["bx" + i.ToString()].Variable.GetBoolValue();
					Outputs["by" + i.ToString()].Variable.SetBoolValue(lmemvalue, ValueAttributes.NowAndGood);
				}
			}
		}

		/// <summary>
		/// Used to make copies of this function node.
		/// Overriden by classes derived from BuildingBlock.
		/// </summary>
		/// <param name="guid">The guid of the new instance</param>
		/// <returns>A new instance of this building block</returns>
		/// <seealso cref="BuildingBlock.Clone" />
		public override FunctionNode VirtualClone(Guid guid)
		{
			BD53_LatchFlipFlopNode newnode = new BD53_LatchFlipFlopNode(guid);
			CopyTerminals(newnode);
			return newnode;
		}
	}
}
