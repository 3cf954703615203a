/*
 * Two-position controller with a hysteresis band that switches the bool output by, and its inverse
 * byn, by comparing x with the setpoint w plus the offset Of. The switching direction comes from
 * m_acting. That value is saved to and loaded from XML, reported as node state, changed by
 * ActivateSubfunction, compared in TypeEquals and carried into clones. The node keeps no separate
 * memory of its own: Evaluate reads the last by output back as the previous state, so inside the
 * band the output keeps its old value. IsObsoleteNode reports the node as obsolete.
 */
using System;
using System.Collections;
using System.Xml;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B30_to_B31_OnOffControlSequenceNode : FunctionNode
	{
		/// <summary>
		/// The capitalized names share the values 0 and 1 with the lower-case ones, so each pair
		/// names the same member.
		/// </summary>
		public enum ActingType { direct, reverse, Direct = direct, Reverse = reverse /* 179's names */ };
        private TerminalCollection m_inputs, m_outputs, m_parameters;
        private ActingType m_acting;

        private void CreateTerminals()
		{
			m_inputs = new TerminalCollection();

            // Enable defaults to true and is Optional, and Evaluate only tests it when its status
            // is Required.
            m_inputs.AddTerminal(new
                InputTerminal(TerminalParameters.CreateParameters(this, "enable", null, IVariable.CreateVariable(new BoolVariable ("enable", "", true, this), "enable_default"), TerminalStatus.Optional, TerminalPresence.Physical, typeof (BoolVariable))));

            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "w", null, IVariable.CreateVariable(new DoubleVariable ("w", "", 22, this), "w_default"), TerminalStatus.Required, TerminalPresence.Persistent, typeof(DoubleVariable), typeof(Int64Variable))));

            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, IVariable.CreateVariable(new DoubleVariable ("x", "", 0, this), "x_default"),TerminalStatus.Required, TerminalPresence.Persistent, typeof(DoubleVariable), typeof(Int64Variable))));

			m_outputs = new TerminalCollection();
            BoolVariable by_variable = new BoolVariable ("by", "", false, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "by", by_variable, IVariable.CreateVariable(by_variable, "by_man_val"), TerminalStatus.Required, TerminalPresence.Physical, typeof (BoolVariable))));
            BoolVariable byn_variable = new BoolVariable ("byn", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "byn", byn_variable, IVariable.CreateVariable(byn_variable, "byn_man_val"), TerminalStatus.Optional, TerminalPresence.Physical, typeof (BoolVariable))));

			m_parameters = new TerminalCollection();
            DoubleVariable xp_variable = new DoubleVariable ("Xp", "", 1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Xp", xp_variable, IVariable.CreateVariable(xp_variable, "Xp_default"), TerminalStatus.Optional, TerminalPresence.Physical, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable of_variable = new DoubleVariable ("Of", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Of", of_variable, IVariable.CreateVariable(of_variable, "Of_default"), TerminalStatus.Optional, TerminalPresence.Physical, typeof(DoubleVariable), typeof(Int64Variable))));

            m_acting = ActingType.direct;
		}

		public B30_to_B31_OnOffControlSequenceNode(Guid guid) : base(guid)
		{
			CreateTerminals();
		}
		public B30_to_B31_OnOffControlSequenceNode() : this(Guid.Empty)
		{}


        public ActingType Acting
        {
            get
            {
                return m_acting;
            }
            set
            {
                m_acting = value;
            }
        }


		public override void Initialize(Environment environment, InitializationReason reason)
        {
        }

		public override TerminalCollection Inputs
		{
			get
			{
				return m_inputs;
			}
		}
		public override TerminalCollection Outputs
		{
			get
			{
				return m_outputs;
			}
		}
		public override TerminalCollection Parameters
		{
			get
			{
				return m_parameters;
			}
		}

		public override void Evaluate(Environment environment)
		{
            // Negative Xp is clamped to 0, which collapses the band so by switches at a single
            // threshold.
            double Xp = Math.Max(0, Parameters["Xp"].Variable.GetDoubleValue());
            double x = Inputs["x"].Variable.GetDoubleValue();
            double w = Inputs["w"].Variable.GetDoubleValue() + Parameters["Of"].Variable.GetDoubleValue();
            // The previous output value is the hysteresis state, and it is kept when x falls
            // between the two thresholds.
            bool by = Outputs["by"].Variable.GetBoolValue();

            // A disabled node forces by false and byn true, then returns before the band logic
            // runs.
            if (Inputs["enable"].Status == TerminalStatus.Required && Inputs["enable"].Variable.GetBoolValue() == false)
            {
                Outputs["by"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["byn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                return;
            }

            if (m_acting == ActingType.direct)
            {
               // In direct mode the band sits above w + Of. For example, with w = 22, Of = 0 and
               // Xp = 1, by turns off at x <= 22 and on at x > 23.
               w += Xp; 
                if (x <= w - Xp)
                    by = false;
                if (x > w)
                    by = true;
            }
            else
            {
                // In reverse mode the band sits below w + Of. With the same numbers, by turns on
                // at x <= 21 and off at x > 22.
                if (x  <= w - Xp)
                     by = true;
                if (x  >  w)
  	                 by = false;
            }

        Outputs["by"].Variable.SetBoolValue(by, ValueAttributes.NowAndGood);
        Outputs["byn"].Variable.SetBoolValue(!by, ValueAttributes.NowAndGood);
        }
        /// <summary>
        /// Exposes the acting mode as its enum name under the single key "ActingType".
        /// </summary>
        public override System.Collections.IDictionary GetNodeStateProperties()
        {
            IDictionary props = new Hashtable();
            props.Add("ActingType", m_acting.ToString());
            return props;
        }
        public override void SaveToXML(XmlWriter writer)
        {
            writer.WriteElementString("ActingType", m_acting.ToString());
        }
        /// <summary>
        /// Reads elements until the node's properties end tag and takes only a non-empty ActingType
        /// element. An exception ends the loop without being rethrown, so m_acting keeps the last
        /// value it had.
        /// </summary>
        public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
        {
            try
            {
                while (Auxiliary.ReadAndMoveToContent(node_reader))
                {
                    if (node_reader.NodeType == XmlNodeType.Element && node_reader.IsEmptyElement == false && node_reader.LocalName == "ActingType")
                    {
                        m_acting = (ActingType)Auxiliary.EnumParse(typeof(ActingType),
                        node_reader.ReadString());
                    }
                    if (IsTerminatingTagOfProperties(node_reader))
                        break;
                }
            }
            catch
            { }
        }
        public override bool IsObsoleteNode()
        {
            return true;
        }

        public override void ActivateSubfunction(NodeActivation node_activation)
        {
            // The activation payload is cast to object[], and its first element is cast to
            // ActingType. Values other than direct or reverse leave m_acting unchanged.
            switch ((ActingType)((object[])node_activation.Parameters)[0])
            {
                case ActingType.direct:
                    m_acting = ActingType.direct;
                    break;
                case ActingType.reverse:
                    m_acting = ActingType.reverse;
                    break;
            }
        }

        /// <summary>
        /// Two nodes count as the same type only if the base comparison passes and both use the
        /// same acting mode.
        /// </summary>
        public override bool TypeEquals(FunctionNode other)
		{
			if (base.TypeEquals(other) == true)
			{
				B30_to_B31_OnOffControlSequenceNode node = other as B30_to_B31_OnOffControlSequenceNode;
				if (node != null)
				{
					return ((node.Acting == this.Acting));
				}
			}
			return false;
		}
        public override FunctionNode VirtualClone(Guid guid)
        {
            B30_to_B31_OnOffControlSequenceNode clone_node = new B30_to_B31_OnOffControlSequenceNode(guid);
            // Copies the acting mode, which CopyTerminals is not shown to carry over.
            clone_node.Acting = m_acting;
            CopyTerminals(clone_node);
        	return clone_node;
        }
    }
}
