/*
 * Evaluates a time program held in the mandatory TPG parameter and publishes its boolean state on
 * by, its inverse on byn, and the program value itself on tpgout. The time used is the current UTC
 * clock or, when the f_time input is connected, f_time seconds counted from 1970-01-01. That time
 * is converted to local time with daylight saving taken into account and pushed into the program
 * before its value is read. Terminals are built in the constructor, and Evaluate does nothing when
 * called again within the same clock tick.
 */
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using System;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
    public class T17_BoolTPGNode : RALROVO.EvaluationEngine.FBD.FunctionNode
    {
        /******** terminals creation ***********/

        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// The TPG parameter is added through the Parameters property, which returns m_parameters,
        /// so it can only be added after m_parameters has been created earlier in this method.
        /// </summary>
        private void CreateTerminals()
        {
            /*Inputs*/
            m_inputs = new TerminalCollection();
            // f_time starts out Specified, and Evaluate reads it only when its status is
            // UseProvisional; it is read as whole seconds.
            m_inputs.AddTerminal(
                new InputTerminal(
                    TerminalParameters.CreateParameters(
                        this, "f_time", null,
                        IVariable.CreateVariable(new Int64Variable("f_time", "s", 0, this), "f_time_default"),
                        TerminalStatus.Specified, TerminalPresence.Optional,
                        typeof(Int64Variable)
                    )
                )
            );
            /*Outputs*/
            m_outputs = new TerminalCollection();
            // by starts false and byn starts true, so the two outputs are already complementary
            // before the first evaluation.
            BoolVariable by = new BoolVariable("by", "", false, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                        this, "by", by, IVariable.CreateVariable(by, "by_man_val"),
                        TerminalStatus.UseProvisional, TerminalPresence.Optional,
                        typeof(BoolVariable)
                    )
                )
            );
            BoolVariable byn = new BoolVariable("byn", "", true, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                        this, "byn", byn, IVariable.CreateVariable(byn, "byn_man_val"),
                        TerminalStatus.Specified, TerminalPresence.Optional,
                        typeof(BoolVariable)
                    )
                )
            );
            TPGVariable tpgout = new TPGVariable("tpgout", "", null, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                        this, "tpgout", tpgout, IVariable.CreateVariable(tpgout, "tpgout_man_val"),
                        TerminalStatus.UseProvisional, TerminalPresence.Optional,
                        typeof(TPGVariable)
                    )
                )
            );
            /*Parameters*/
            m_parameters = new TerminalCollection();
            StringVariable inner_string = new StringVariable("inner_string", "", "<X><TP>BOOL</TP><T><N>OFF</N><V>FALSE</V><C>-13726889</C></T><T><N>ON</N><V>TRUE</V><C>-65536</C></T></X>", this);
            m_parameters.AddTerminal(
                new ParameterTerminal(
                    TerminalParameters.CreateParameters(
                        this, "inner_string", inner_string,
                        IVariable.CreateVariable(inner_string, "inner_string_default"),
                        TerminalStatus.Specified, TerminalPresence.Optional,
                        typeof(StringVariable)
                    )
                )
            );
            // A tick value of 100 differs from any current clock reading, so the first Evaluate
            // call always passes the tick check and computes the outputs.
            m_last_evaluation_time = 100; // time stamp of the previous evaluation
            TPGVariable tpg = new TPGVariable("TPG", "", null, this);
            Parameters.AddTerminal(
                new ParameterTerminal(
                    TerminalParameters.CreateParameters(
                        this, "TPG", tpg,
                        IVariable.CreateVariable(tpg, "TPG_default"),
                        TerminalStatus.Specified, TerminalPresence.Mandatory,
                        typeof(TPGVariable)
                    )
                )
            );
        }

        /********** constructors ***********/
        private long m_last_evaluation_time = 100; // time stamp of the previous evaluation

        public T17_BoolTPGNode(Guid guid) : base(guid)
        {
            CreateTerminals();
        }

        public T17_BoolTPGNode() : this(Guid.Empty) { }

        /**************** initialization ******************/

        public override void Initialize(Environment environment, InitializationReason reason)
        {
        }

        /***************** Properties ******************/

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

        /***************** evaluation ******************/

        public override void Evaluate(Environment environment)
        {
            bool dst;
            DateTime cur_time = DateTime.UtcNow;
            // The gate compares real clock ticks even when f_time supplies the time, so a second
            // call that reads the same UtcNow.Ticks leaves every output at its previous value.
            if (m_last_evaluation_time != cur_time.Ticks)
            {
                m_last_evaluation_time = cur_time.Ticks;
                if (m_inputs["f_time"].Status == TerminalStatus.UseProvisional)
                {
                    // Example: f_time = 86400 gives 1970-01-02 00:00, which replaces the clock
                    // reading for this evaluation only.
                    cur_time = m_unix_time_begin.AddSeconds(m_inputs["f_time"].Variable.GetInt64Value());
                }
                // converted the input time (UTC) to local time, by taking DST into account

                ((TPGVariable)Parameters["TPG"].Variable).SetCurrentValues(
                    environment.TimeTransformations.GetLocalTime(
                    cur_time, out dst));

                // This read depends on SetCurrentValues having run just above, so the value
                // matches the current local time rather than the previous evaluation.
                bool b_enInt = Parameters["TPG"].Variable.GetBoolValue();

                // Both outputs are written with the same NowAndGood attributes, so byn is always
                // the exact inverse of by.
                Outputs["by"].Variable.SetBoolValue(b_enInt, ValueAttributes.NowAndGood);
                Outputs["byn"].Variable.SetBoolValue(!b_enInt, ValueAttributes.NowAndGood);
                ((TPGVariable)Outputs["tpgout"].Variable).SetTPGValue(
                    ((TPGVariable)Parameters["TPG"].Variable).GetTPGValue(),
                    ValueAttributes.NowAndGood);
            }
        }

        /********************** cloning ********************/

        public override FunctionNode VirtualClone(Guid guid)
        {
            // The new node builds fresh terminals in its constructor and starts with its own tick
            // value of 100, so it evaluates on its first call even if this node has already run.
            T17_BoolTPGNode node = new T17_BoolTPGNode(guid);
            this.CopyTerminals(node);
            return node;
        }
        /// <summary>
        /// Zero point for f_time; its Kind is left unspecified.
        /// </summary>
        private static DateTime m_unix_time_begin = new DateTime(1970, 1, 1);
    }
}
