/*
 * Reduces up to sixteen numeric inputs to their minimum, maximum or average. The mode that picks
 * among these is saved to XML, reported as node state and switched by subfunction activation.
 * Initialize counts the inputs whose status is YES. Evaluate scans the same inputs in order, seeds
 * the result from the first active one and folds in the rest. Two opposite Boolean outputs report
 * the sign of the result y. The average divides by the count from the last Initialize, so
 * Initialize must run before Evaluate and again after input statuses change.
 */
using System;
using System.Collections;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.Xml;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B50_to_B52_MinMaxAverageValueNode : FunctionNode
    {
        TerminalCollection m_inputs;
        TerminalCollection m_outputs;
        TerminalCollection m_parameters;

        /// <summary>
        /// The aliases share their values with min and max, so either spelling means the same mode,
        /// and ToString may return either name for it.
        /// </summary>
        public enum ModeType
        {
            min,
            max,
            average,
            minimum = min, maximum = max // 179's names
        };

        /// <summary>
        /// Number of inputs with status YES, set by Initialize and used only as the divisor in
        /// average mode.
        /// </summary>
        int number_of_inputs;

        ModeType m_mode;
        public ModeType Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        private void CreateTerminals()
        {
            TerminalStatus realized_on_schema = TerminalStatus.YES;
            TerminalPresence is_fixed_var = TerminalPresence.NO;
            m_inputs = new TerminalCollection();
            realized_on_schema = TerminalStatus.YES;
            // Index 0 is left unused so that the array index matches the terminal number.
            DoubleVariable[] tmp = new DoubleVariable[17];
            // Status and presence change once, at x3, and keep that setting to the end of the
            // loop. x1 and x2 get status YES and presence NO, while x3 to x16 get status NO and
            // presence YES.
            for (int i = 1; i <= 16; i++)
            {
                if (i == 3)
                    realized_on_schema = TerminalStatus.NO;
                if (i == 3)
                    is_fixed_var = TerminalPresence.YES;
                tmp[i] = new DoubleVariable("x" + i.ToString(), "", 0, this);
                // Each input accepts a DoubleVariable or an Int64Variable. Inputs are added in the
                // order x1 to x16, and Initialize and Evaluate rely on that order when they index
                // TerminalsList with i - 1.
                m_inputs.AddTerminal(
                    new InputTerminal(
                    TerminalParameters.CreateParameters(
                    this,
                    "x" + i.ToString(),
                    null, // no ownership for this terminal
                    IVariable.CreateVariable(tmp[i], "x" + i.ToString() + "_default"),
                    realized_on_schema,
                    is_fixed_var,
                    tmp[i].GetType(),typeof(Int64Variable)
                    )
                    )
                    );
            }
            m_outputs = new TerminalCollection();
            // bs and bsn are added with status NO, unlike y, which has status YES.
            BoolVariable bs = new BoolVariable("bs", "", (bool)true, this);
            m_outputs.AddTerminal
                (
                new OutputTerminal
                (
                TerminalParameters.CreateParameters
                (
                this,
                "bs",
                bs, // ownership
                IVariable.CreateVariable(bs, "bs_man_val"),
                TerminalStatus.NO,
                TerminalPresence.YES,
                bs.GetType() // selection list
                )
                )
                );
            BoolVariable bsn = new BoolVariable("bsn", "", (bool)false, this);
            m_outputs.AddTerminal
                (
                new OutputTerminal
                (
                TerminalParameters.CreateParameters
                (
                this,
                "bsn",
                bsn, // ownership
                IVariable.CreateVariable(bsn, "bsn_man_val"),
                TerminalStatus.NO,
                TerminalPresence.YES,
                bsn.GetType() // selection list
                )
                )
                );
            DoubleVariable y = new DoubleVariable("y", "", 0, this);
            m_outputs.AddTerminal
                (
                new OutputTerminal
                (
                TerminalParameters.CreateParameters
                (
                this,
                "y",
                y, // ownership
                IVariable.CreateVariable(y, "y_man_val"),
                TerminalStatus.YES,
                TerminalPresence.YES,
                y.GetType() // selection list
                )
                )
                );
            m_parameters = new TerminalCollection();
            // Every new node, clones included, starts in min mode.
            m_mode = ModeType.min;
        }

        public B50_to_B52_MinMaxAverageValueNode(Guid guid) : base(guid) { CreateTerminals(); }
        public B50_to_B52_MinMaxAverageValueNode() : this(Guid.Empty) { }

        public override void Initialize(Environment environment, InitializationReason reason)
        {
            // The count is reset and rebuilt on each call, so it reflects the statuses at the last
            // initialization. Example: with only x1 and x2 at status YES, the count is 2.
            number_of_inputs = 0;
            for (int i = 1; i <= 16; i++)
            {
                Terminal term = Inputs.TerminalsList[i - 1] as Terminal;
                if (term.Status == TerminalStatus.YES)
                    number_of_inputs++;
            }
        }

        public override TerminalCollection Inputs { get { return m_inputs; } }
        public override TerminalCollection Outputs { get { return m_outputs; } }
        public override TerminalCollection Parameters { get { return m_parameters; } }
            
        public override void Evaluate(Environment environment)
        {
            // If no input has status YES, value stays 0 and start stays 1. The mode loops then add
            // nothing, so min and max give y = 0 and bs true.
            double value = 0;
            int start = 1;
            for (int i = 1; i <= 16; i++)
            {
                Terminal term = Inputs.TerminalsList[i - 1] as Terminal;
                if (term.Status == TerminalStatus.YES)
                {
                    value = term.Variable.GetDoubleValue();
                    start = i;
                    break;
                }
            }

            // Example with x1 = 5 and x2 = -3 active: the seed is 5, min gives -3, max gives 5,
            // and average sums to 2 and divides by 2 to give 1.
            switch (m_mode)
            {
                    case ModeType.average:
                        for (int i = start+1; i <= 16; i++)
                        {
                            Terminal term = Inputs.TerminalsList[i - 1] as Terminal;
                            if(term.Status==TerminalStatus.YES)
                                value += term.Variable.GetDoubleValue();
                        }

                        // The divisor is the count from Initialize, not the number of terms summed
                        // here, so the two match only while statuses are unchanged since
                        // Initialize.
                        value /= number_of_inputs;
                        break;

                    case ModeType.min:
                        for (int i = start+1; i <= 16; i++)
                        {
                            Terminal term = Inputs.TerminalsList[i - 1] as Terminal;
                            if (term.Status == TerminalStatus.YES)
                                value = Math.Min(value, term.Variable.GetDoubleValue());
                        }
                        break;

                    case ModeType.max:
                        for (int i = start+1; i <= 16; i++)
                        {
                            Terminal term = Inputs.TerminalsList[i - 1] as Terminal;
                            if (term.Status == TerminalStatus.YES)
                                value = Math.Max(value, term.Variable.GetDoubleValue());
                        }
                        break;
            }

            // Zero counts as non-negative. For value >= 0, bs is true and bsn false, and for a
            // negative value the two are swapped, so bs and bsn are set opposite on each
            // evaluation.
            if (value >= 0) {
                Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            else
            {
                Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }
            Outputs["y"].Variable.SetDoubleValue(value, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// Reports the mode under the key ModeType, the same name used for the XML element.
        /// </summary>
        public override IDictionary GetNodeStateProperties()
        {
            IDictionary props = new Hashtable();
            props.Add("ModeType", m_mode.ToString());
            return props;
        }

        public override void SaveToXML(XmlWriter writer)
        {
            writer.WriteElementString("ModeType", m_mode.ToString());
        }

        public override void LoadFromXML(XmlReader node_reader, RALROVO.EvaluationEngine.FBD.Evaluation engine)
        {
            // Reads elements until the terminating tag of the properties and takes the mode from a
            // non-empty ModeType element. Any exception is caught and dropped, so m_mode keeps
            // whatever value it had when reading stopped.
            try
            {
                while (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(node_reader))
                {
                    if (node_reader.NodeType == XmlNodeType.Element && node_reader.IsEmptyElement == false
                        && node_reader.LocalName == "ModeType")
                        m_mode = (ModeType)RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.EnumParse(typeof(ModeType), node_reader.ReadString());

                    if (FunctionNode.IsTerminatingTagOfProperties(node_reader))
                        break;
                }
            }
            catch
            {
            }
        }

        public override void ActivateSubfunction(NodeActivation node_activation)
        {
            // The first element of the activation parameters must be a boxed ModeType. A value
            // matching none of the three cases leaves the mode unchanged.
            switch ((ModeType)((object[])node_activation.Parameters)[0])
            {
                case ModeType.min:
                    m_mode = ModeType.min;
                    break;
                case ModeType.max:
                    m_mode = ModeType.max;
                    break;
                case ModeType.average:
                    m_mode = ModeType.average;
                    break;
            }
        }

            /// <summary>
            /// Two nodes count as the same type only if the base comparison passes and their modes
            /// match, so a min node and a max node differ.
            /// </summary>
            public override bool TypeEquals(FunctionNode other)
        {
            if (base.TypeEquals(other))
            {
                B50_to_B52_MinMaxAverageValueNode other2 = other as B50_to_B52_MinMaxAverageValueNode;
                if(other2 != null)
                    return other2.Mode == this.Mode;
            }
            return false;
        }

        public override FunctionNode VirtualClone(Guid guid)
        {
            B50_to_B52_MinMaxAverageValueNode clone = new B50_to_B52_MinMaxAverageValueNode(guid);
            // The mode is copied explicitly because the constructor resets it to min.
            clone.Mode = this.Mode;
            CopyTerminals(clone);
            return clone;
        }

    }
}
