/*
 * Compares one numeric input against four thresholds and drives four boolean outputs with
 * hysteresis, each paired with an output that always carries the opposite value. CreateTerminals
 * builds every input, output and parameter once per instance. Evaluate reads the parameters and
 * the input on each call, takes each output's current value as its latch state, applies that
 * output's set and reset tests, and then writes the output and its inverse together. The only
 * state kept between evaluations is the values held in the output variables.
 */
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using System;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
    public class T23_MinMaxControllerNode : FunctionNode
    {
        /// <summary>
        /// Filled by CreateTerminals and returned by the Inputs, Outputs and Parameters overrides;
        /// Evaluate looks up entries in them by the names given here, so renaming a terminal means
        /// changing both places.
        /// </summary>
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            DoubleVariable bx;
            // The single input "x" defaults to 0, must be connected, and accepts either a double
            // or a 64-bit integer variable; Evaluate always reads it as a double.
            m_inputs.AddTerminal(new InputTerminal(
            TerminalParameters.CreateParameters(this,
            "x",
            null,IVariable.CreateVariable(bx = new DoubleVariable("x",string.Empty,0,this),"x_default"),
            TerminalStatus.Configurable,
            TerminalPresence.Necessary,
            typeof(DoubleVariable),typeof(Int64Variable))));


            m_outputs = new TerminalCollection();
            // Each latched output passes its own variable both as the terminal variable and as the
            // source of its "_man_val" variable, so both refer to the same object.
            BoolVariable bb = new BoolVariable("bmin",string.Empty,false,this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(this,
            "bmin",
            bb,IVariable.CreateVariable(bb,"bmin_man_val"),
            TerminalStatus.Configurable,
            TerminalPresence.Optional,
            typeof(BoolVariable))));

            BoolVariable bmax = new BoolVariable("bmax",string.Empty,false,this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(this,
            "bmax",
            bmax,IVariable.CreateVariable(bmax,"bmax_man_val"),
            TerminalStatus.Configurable,
            TerminalPresence.Optional,
            typeof(BoolVariable))));

            BoolVariable bcrashmin = new BoolVariable("bcrashmin",string.Empty,false,this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(this,
            "bcrashmin",
            bcrashmin,IVariable.CreateVariable(bcrashmin,"bcrashmin_man_val"),
            TerminalStatus.Configurable,
            TerminalPresence.Optional,
            typeof(BoolVariable))));

            BoolVariable bcrashmax = new BoolVariable("bcrashmax",string.Empty,false,this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(this,
            "bcrashmax",
            bcrashmax,IVariable.CreateVariable(bcrashmax,"bcrashmax_man_val"),
            TerminalStatus.Configurable,
            TerminalPresence.Optional,
            typeof(BoolVariable))));

            // The inverted outputs start at true so that, before the first Evaluate, they already
            // complement the false defaults of bmin, bmax, bcrashmin and bcrashmax.
            BoolVariable bminn = new BoolVariable("bminn",string.Empty,true,this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(this,
            "bminn",
            bminn,IVariable.CreateVariable(bminn,"bminn_man_val"),
            TerminalStatus.Normal,
            TerminalPresence.Optional,
            typeof(BoolVariable))));

            BoolVariable bmaxn = new BoolVariable("bmaxn",string.Empty,true,this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(this,
            "bmaxn",
            bmaxn,IVariable.CreateVariable(bmaxn,"bmaxn_man_val"),
            TerminalStatus.Normal,
            TerminalPresence.Optional,
            typeof(BoolVariable))));

            BoolVariable bcrashminn = new BoolVariable("bcrashminn",string.Empty,true,this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(this,
            "bcrashminn",
            bcrashminn,IVariable.CreateVariable(bcrashminn,"bcrashminn_man_val"),
            TerminalStatus.Normal,
            TerminalPresence.Optional,
            typeof(BoolVariable))));

            BoolVariable bcrashmaxn = new BoolVariable("bcrashmaxn",string.Empty,true,this);
            m_outputs.AddTerminal(new OutputTerminal(
            TerminalParameters.CreateParameters(this,
            "bcrashmaxn",
             bcrashmaxn,IVariable.CreateVariable(bcrashmaxn,"bcrashmaxn_man_val"),
            TerminalStatus.Normal,
            TerminalPresence.Optional,
            typeof(BoolVariable))));



            // Defaults: low threshold 120, high 180, crash-low 80, crash-high 220, and a band
            // width of 20 for each. Nothing checks their relative order, so each pair of outputs
            // works independently of the others.
            m_parameters = new TerminalCollection();
            DoubleVariable dbmin, dbmax, dcrashmin, dcrashmax, Xpmin, Xpmax, Xpcrashmin, Xpcrashmax;


            dbmin = new DoubleVariable("wmin",string.Empty,120,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "wmin",
                    dbmin,IVariable.CreateVariable(dbmin,"wmin_default"),
                    TerminalStatus.Normal,
                    TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));

            dbmax = new DoubleVariable("wmax",string.Empty,180,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "wmax",
                    dbmax,IVariable.CreateVariable(dbmax,"wmax_default"),
                    TerminalStatus.Normal,
                    TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));

            dcrashmin = new DoubleVariable("wcrashmin",string.Empty,80,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "wcrashmin",
                    dcrashmin,IVariable.CreateVariable(dcrashmin,"wcrashmin_default"),
                    TerminalStatus.Normal,
                    TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));

            dcrashmax = new DoubleVariable("wcrashmax",string.Empty,220,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "wcrashmax",
                    dcrashmax,IVariable.CreateVariable(dcrashmax,"wcrashmax_default"),
                    TerminalStatus.Normal,
                    TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));

            Xpmin = new DoubleVariable("Xpmin",string.Empty,20,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "Xpmin",
                    Xpmin,IVariable.CreateVariable(Xpmin,"Xpmin_default"),
                    TerminalStatus.Normal,
                    TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));

            Xpmax = new DoubleVariable("Xpmax",string.Empty,20,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "Xpmax",
                    Xpmax,IVariable.CreateVariable(Xpmax,"Xpmax_default"),
                    TerminalStatus.Normal,
                    TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));

            Xpcrashmin = new DoubleVariable("Xpcrashmin",string.Empty,20,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "Xpcrashmin",
                    Xpcrashmin,IVariable.CreateVariable(Xpcrashmin,"Xpcrashmin_default"),
                    TerminalStatus.Normal,
                    TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));

            Xpcrashmax = new DoubleVariable("Xpcrashmax",string.Empty,20,this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "Xpcrashmax",
                    Xpcrashmax,IVariable.CreateVariable(Xpcrashmax,"Xpcrashmax_default"),
                    TerminalStatus.Normal,
                    TerminalPresence.Optional, typeof(DoubleVariable), typeof(Int64Variable))));
        }

        /// <summary>
        /// Each instance builds its own terminals and variables, so latch state is never shared
        /// between nodes.
        /// </summary>
        public T23_MinMaxControllerNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }
        /// <summary>
        /// Gives the node Guid.Empty when no identifier is supplied.
        /// </summary>
        public T23_MinMaxControllerNode()
            : this(Guid.Empty)
        {
        }

        #region Overwritten methods for FunctionNode, for evaluation purposes

        /// <summary>
        /// Resets nothing, so the outputs keep whatever values they already hold; the first
        /// evaluation latches from the construction defaults.
        /// </summary>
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

            // Band widths are clamped to at least 0. With a negative width, a value could meet
            // both the set test and the reset test in the same call. Clamping keeps the two tests
            // mutually exclusive, so their order cannot change the result. Thresholds are not
            // clamped.
            double Xpl = Math.Max(0, Parameters["Xpmin"].Variable.GetDoubleValue());
            double Xpu = Math.Max(0, Parameters["Xpmax"].Variable.GetDoubleValue());
            double Xpcrashl = Math.Max(0, Parameters["Xpcrashmin"].Variable.GetDoubleValue());
            double Xpcrashu = Math.Max(0, Parameters["Xpcrashmax"].Variable.GetDoubleValue());
            double wl = Parameters["wmin"].Variable.GetDoubleValue();
            double wu = Parameters["wmax"].Variable.GetDoubleValue();
            double wcrashl = Parameters["wcrashmin"].Variable.GetDoubleValue();
            double wcrashu = Parameters["wcrashmax"].Variable.GetDoubleValue();
            double x = Inputs["x"].Variable.GetDoubleValue();
            // The latch is the value written on the previous call. When neither test below
            // matches, that value is written back unchanged, which is what gives the hysteresis.
            bool latched = Outputs["bmin"].Variable.GetBoolValue();

            // Low latch: it sets at or below wl and clears only once x rises above wl + Xpl. With
            // the defaults (120, 20), x = 115 sets it, x = 130 leaves it set, and x = 141 clears
            // it. x = 130 would also leave a cleared latch cleared.
            if (x <= wl)
            {
                latched = true;
            }

            if (x > wl + Xpl)
            {
                latched = false;
            }

            // Both outputs of a pair are written in the same call with ValueAttributes.NowAndGood,
            // so readers never see them agree.
            Outputs["bmin"].Variable.SetBoolValue(latched, ValueAttributes.NowAndGood);
            Outputs["bminn"].Variable.SetBoolValue(!latched, ValueAttributes.NowAndGood);

            // High latch mirrors the low one: it sets above wu and clears only at or below wu -
            // Xpu. With the defaults (180, 20), x = 185 sets it, x = 170 keeps it, and x = 160
            // clears it. Here the reset test comes first, but the clamped width keeps the two
            // tests exclusive.
            latched = Outputs["bmax"].Variable.GetBoolValue();

            if (x <= (wu - Xpu))
            {
                latched = false;
            }

            if (x > wu)
            {
                latched = true;
            }

            Outputs["bmax"].Variable.SetBoolValue(latched, ValueAttributes.NowAndGood);
            Outputs["bmaxn"].Variable.SetBoolValue(!latched, ValueAttributes.NowAndGood);

            // Same rule as the low latch, applied to the crash-low threshold. With the defaults,
            // it sets at or below 80 and clears above 100.
            latched = Outputs["bcrashmin"].Variable.GetBoolValue();

            if (x <= wcrashl)
            {
                latched = true;
            }

            if (x > wcrashl + Xpcrashl)
            {
                latched = false;
            }

            Outputs["bcrashmin"].Variable.SetBoolValue(latched, ValueAttributes.NowAndGood);
            Outputs["bcrashminn"].Variable.SetBoolValue(!latched, ValueAttributes.NowAndGood);

            // Same rule as the high latch, applied to the crash-high threshold. With the defaults,
            // it sets above 220 and clears at or below 200.
            latched = Outputs["bcrashmax"].Variable.GetBoolValue();

            if (x <= (wcrashu - Xpcrashu))
            {
                latched = false;
            }

            if (x > wcrashu)
            {
                latched = true;
            }

            Outputs["bcrashmax"].Variable.SetBoolValue(latched, ValueAttributes.NowAndGood);
            Outputs["bcrashmaxn"].Variable.SetBoolValue(!latched, ValueAttributes.NowAndGood);


        }

        /// <summary>
        /// Always reports this node type as obsolete to any caller that asks.
        /// </summary>
        public override bool IsObsoleteNode()
        {
            return true;
        }

        /// <summary>
        /// The clone gets fresh terminals and variables from the constructor under the new guid,
        /// and is then handed to base.CopyTerminals together with this node.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            T23_MinMaxControllerNode node = new T23_MinMaxControllerNode(guid);
            base.CopyTerminals(node);
            return node;
        }
        
        #endregion
    }

}
