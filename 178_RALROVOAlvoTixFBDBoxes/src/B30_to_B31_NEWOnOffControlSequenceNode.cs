using System;
using System.Collections;
using System.Xml;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// ON/OFF control block with hysteresis.
	/// </summary>
	public class B30_to_B31_NEWOnOffControlSequenceNode : FunctionNode
	{
		/// <summary>
		/// Collection of input terminals.
		/// </summary>
		private TerminalCollection m_inputs;

		/// <summary>
		/// Collection of output terminals.
		/// </summary>
		private TerminalCollection m_outputs;

		/// <summary>
		/// Collection of parameters.
		/// </summary>
		private TerminalCollection m_parameters;
		/// <summary>
		/// 正動と逆動の制御を決めるフラグ<br/>
		/// </summary>
		private ActingType m_acting;

		/// <summary>
		/// take value for m_acting.
		/// </summary>
		public ActingType Acting
		{
			get{return m_acting;}
			set{m_acting=value;}
		}

		/// <summary>
		/// Creation of all terminals.
		/// </summary>
		private void CreateTerminals()
		{
			m_inputs = new TerminalCollection();
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
				"enable", null, IVariable.CreateVariable(new BoolVariable("enable", "", true, this), "enable_default"),
				TerminalStatus.OPTIONAL, TerminalPresence.OBLIGATED, new Type[]{typeof(BoolVariable)})));
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
				"x", null, IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"),
				TerminalStatus.MANDATORY, TerminalPresence.RESERVED, new Type[]{typeof(DoubleVariable), typeof(Int64Variable)})));

			m_outputs = new TerminalCollection();
			BoolVariable by = new BoolVariable("by", "", false, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,
				"by", by, IVariable.CreateVariable(by, "by_man_val"), TerminalStatus.MANDATORY, TerminalPresence.OBLIGATED, new Type[]{typeof(BoolVariable)})));
			// Starts true so that byn is the inverse of by, which starts false, before the first
			// evaluation.
			BoolVariable byn = new BoolVariable("byn", "", true, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this,
				"byn", byn, IVariable.CreateVariable(byn, "byn_man_val"), TerminalStatus.OPTIONAL, TerminalPresence.OBLIGATED, new Type[]{typeof(BoolVariable)})));

			m_parameters = new TerminalCollection();
			DoubleVariable w = new DoubleVariable("w", "", 22, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this,
				"w", w, IVariable.CreateVariable(w, "w_default"),
				TerminalStatus.MANDATORY, TerminalPresence.OBLIGATED, new Type[]{typeof(DoubleVariable), typeof(Int64Variable)})));
			DoubleVariable xp = new DoubleVariable("Xp", "", 1, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this,
				"Xp", xp, IVariable.CreateVariable(xp, "Xp_default"),
				TerminalStatus.OPTIONAL, TerminalPresence.OBLIGATED, new Type[]{typeof(DoubleVariable), typeof(Int64Variable)})));
			DoubleVariable of = new DoubleVariable("Of", "", 0, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this,
				"Of", of, IVariable.CreateVariable(of, "Of_default"),
				TerminalStatus.OPTIONAL, TerminalPresence.OBLIGATED, new Type[]{typeof(DoubleVariable), typeof(Int64Variable)})));

			// New nodes default to direct acting. Loading or activation may change this later.
			m_acting = ActingType.direct;
			(m_outputs["by"] as OutputTerminal).Essential = true;
		}

		/// <summary>
		/// Constructor with GUID parameter.
		/// </summary>
		/// <param name="guid">Box GUID.</param>
		public B30_to_B31_NEWOnOffControlSequenceNode(Guid guid) : base(guid)
		{
			CreateTerminals();
		}

		/// <summary>
		/// Constructor without any parameter.
		/// </summary>
		public B30_to_B31_NEWOnOffControlSequenceNode() : this(Guid.Empty)
		{
		}

		/// <summary>
		/// 初期化処理です。
		/// </summary>
		/// <param name="environment">評価環境情報</param>
		/// <param name="reason">リセットが発生した理由</param>
		public override void Initialize(Environment environment, InitializationReason reason)
		{
		}
		#region Input/Output nodes

		/// <summary>
		/// Returns a collection of input terminals.
		/// </summary>
		public override TerminalCollection Inputs
		{
			get{return m_inputs;}
		}

		/// <summary>
		/// Returns a collection of output terminals.
		/// </summary>
		public override TerminalCollection Outputs
		{
			get{return m_outputs;}
		}
		#endregion

		#region Parameters nodes

		/// <summary>
		/// Returns a collection of parameters.
		/// </summary>
		public override TerminalCollection Parameters
		{
			get{return m_parameters;}
		}
		#endregion

		/// <summary>
		/// Performs node evaluation. Evaluate and make result assignment to all necessary variables.
		/// </summary>
		/// <param name="environment">Environment information.</param>
		public override void Evaluate(Environment environment)
		{
			// ヒステリシス幅
			double Xp = Math.Max(0, Parameters["Xp"].Variable.GetDoubleValue());
			// 入力値
			double x = Inputs["x"].Variable.GetDoubleValue();
			// 設定値とオフセットの和
			double w = Parameters["w"].Variable.GetDoubleValue() + Parameters["Of"].Variable.GetDoubleValue();
			// 前回値
			bool by = Outputs["by"].Variable.GetBoolValue();
			
			// enableがオフになっていたら動作禁止
			if(Inputs["enable"].Status == TerminalStatus.MANDATORY && !Inputs["enable"].Variable.GetBoolValue())
			{
				// Disabling forces off and clears the stored state. After re-enabling with x
				// inside the band, the output therefore stays off until the upper switching edge
				// is crossed.
				Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
				Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
				return;
			}
			if(m_acting == ActingType.direct){
				// Only the direct branch shifts w up by Xp. Both branches then share the same two
				// tests.
				w += Xp;
				if(x <= w - Xp){
					by = false;
				}
				// In direct mode the band is [w, w+Xp]: the output switches off at x <= w and on
				// at x > w+Xp, and any x between them keeps the previous state. For example, with
				// w=22, Of=0 and Xp=1, the output goes off at x <= 22 and on at x > 23.
				if(x > w){
					by = true;
				}
			}else{
				// In reverse mode the band is [w-Xp, w] and the output is turned on at the low
				// edge instead. With w=22 and Xp=1, the output goes on at x <= 21 and off at x >
				// 22. Between those values it holds its state.
				if(x <= w - Xp){
					by = true;
				}
				if(x > w){
					by = false;
				}
			}
			Outputs["by"].Variable.SetBoolValue(by, ValueAttributes.NowAndGood);
			Outputs["byn"].Variable.SetBoolValue(!by, ValueAttributes.NowAndGood);
		}
		#region Miscellaneous functions

		/// <summary>
		/// This is called only in JIT environment for obtaining a list of properties reflecting the current state of engine.
		/// </summary>
		/// <returns>Current state of properties.</returns>
		public override IDictionary GetNodeStateProperties()
		{
			IDictionary result = new Hashtable();
			result.Add("ActingType", m_acting.ToString());
			return result;
		}

		/// <summary>
		/// This is called only in JIT environment for saving the database.
		/// </summary>
		/// <param name="writer">Writer of XML object.</param>
		public override void SaveToXML(XmlWriter writer)
		{
			// This element name must match the one checked in LoadFromXML.
			writer.WriteElementString("ActingType", m_acting.ToString());
		}

		/// <summary>
		/// This is called only in JIT environment for loading the database.
		/// </summary>
		/// <param name="node_reader">Reader of XML object.</param>
		/// <param name="engine">Engine object.</param>
		public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
		{
			try
			{
				while(Auxiliary.ReadAndMoveToContent(node_reader))
				{
					if(node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement && node_reader.LocalName == "ActingType")
					{
						// The element text must be an ActingType name. It is read in the same form
						// that SaveToXML writes.
						m_acting = (ActingType) Auxiliary.EnumParse(typeof(ActingType), node_reader.ReadString());
					}
					// Reading stops at the end of this node's properties. Any elements that follow
					// belong to other nodes.
					if(FunctionNode.IsTerminatingTagOfProperties(node_reader)) return;
				}
			}
			catch{}
		}

		/// <summary>
		/// This is called only in JIT environment for loading the database.
		/// </summary>
		/// <param name="node_activation">Node activation object.</param>
		public override void ActivateSubfunction(NodeActivation node_activation)
		{
			// The first parameter must be boxed as an ActingType. Any other value of that enum
			// leaves the mode unchanged.
			ActingType acting = (ActingType) (((object[]) node_activation.Parameters)[0]);
			switch(acting)
			{
				case ActingType.direct:
					m_acting = ActingType.direct;
					return;

				case ActingType.reverse:
					m_acting = ActingType.reverse;
					return;
			}
		}

		/// <summary>
		/// Check the type of node.
		/// </summary>
		/// <param name="other">Node to be checked.</param>
		/// <returns>Returns true if these nodes have the same type.</returns>
		public override bool TypeEquals(FunctionNode other)
		{
			if(base.TypeEquals(other))
			{
				B30_to_B31_NEWOnOffControlSequenceNode loop = other as B30_to_B31_NEWOnOffControlSequenceNode;
				// The acting mode counts as part of the node type, so direct and reverse nodes
				// never compare equal.
				if(loop != null)	return loop.Acting == Acting;
			}
			return false;
		}

		/// <summary>
		/// Create a copy of this node.
		/// </summary>
		/// <param name="guid">GUID of new node.</param>
		/// <returns>Newly created node.</returns>
		public override FunctionNode VirtualClone(Guid guid)
		{
			B30_to_B31_NEWOnOffControlSequenceNode result = new B30_to_B31_NEWOnOffControlSequenceNode(guid);
			// The acting mode is not a terminal, so it is copied separately from CopyTerminals.
			result.Acting = m_acting;
			CopyTerminals(result);
			return result;
		}
		#endregion
		/// <summary>
		/// 正動逆動の制御タイプです
		/// </summary>
		public enum ActingType : int {direct, reverse, DIRECT = direct, REVERSE = reverse /* 179's names */}
	}
}
