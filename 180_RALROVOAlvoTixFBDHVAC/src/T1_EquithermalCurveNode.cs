/*
 * Maps the numeric x input to the y output along a continuous piecewise-linear curve through four
 * (X, Y) points. Two point sets are held as parameters: FX/FY with vertical offset FDY, and TX/TY
 * with offset TDY. The boolean br input chooses which set is used on each evaluation. Evaluate
 * copies the chosen points into working fields, passes them through m_array and reads them back,
 * then computes three segment slopes and combines them in one absolute-value formula.
 * CreateTerminals runs from the constructor, so every terminal exists before Inputs, Outputs,
 * Parameters or Evaluate are used.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDHVAC
{
    public class T1_EquithermalCurveNode : FunctionNode
    {
        /// <summary>
        /// Built once in CreateTerminals and exposed through the overriding Inputs, Outputs and
        /// Parameters properties; Evaluate looks terminals up in them by name.
        /// </summary>
        TerminalCollection m_inputs, m_outputs, m_parameters;

        /// <summary>
        /// Working copies of the four curve points. Evaluate overwrites them all before use, so no
        /// value carries over from one evaluation to the next.
        /// </summary>
        double X1;
        double X2;
        double X3;
        double X4;
        double Y1;
        double Y2;
        double Y3;
        double Y4;

        /// <summary>
        /// Receives the eight point values in Evaluate and hands them back by (row, column), where
        /// rows 1 to 4 are the points, column 1 is X and column 2 is Y.
        /// </summary>
        T1B71Array m_array;

        /// <summary>
        /// Creates the inputs br and x, the output y, and two groups of nine parameters each: four
        /// X values, four Y values and one Y offset.
        /// </summary>
        private void CreateTerminals()
        {
            // Inputs
            m_inputs = new TerminalCollection();
            // br is optional and defaults to false; Evaluate checks this terminal's status before
            // it reads the value.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
                this, "br", null, IVariable.CreateVariable(new BoolVariable("br", "", false, this), "br_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(BoolVariable))));
            // x must be connected and accepts Double or Int64 variables; Evaluate always reads it
            // as a double.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
                this, "x", null, IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"), TerminalStatus.VariableMustBeUpToDate, TerminalPresence.MustBeConnected, typeof(DoubleVariable), typeof(Int64Variable))));

            // Outputs
            m_outputs = new TerminalCollection();
            // The same yVariable backs both the output terminal and its "y_man_val" variable.
            DoubleVariable yVariable = new DoubleVariable("y", "", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this, "y", yVariable, IVariable.CreateVariable(yVariable, "y_man_val"), TerminalStatus.VariableMustBeUpToDate, TerminalPresence.OptionallyConnected, typeof(DoubleVariable))));

            // Parameters
            m_parameters = new TerminalCollection();
            // F defaults are the points (-15,75), (-5,65), (0,55) and (15,35). With FDY at -10,
            // the Y values used are 65, 55, 45 and 25.
            DoubleVariable fx1Variable = new DoubleVariable("FX1", "", -15, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "FX1", fx1Variable, IVariable.CreateVariable(fx1Variable, "FX1_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable fy1Variable = new DoubleVariable("FY1", "", 75, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "FY1", fy1Variable, IVariable.CreateVariable(fy1Variable, "FY1_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable fx2Variable = new DoubleVariable("FX2", "", -5, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "FX2", fx2Variable, IVariable.CreateVariable(fx2Variable, "FX2_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable fy2Variable = new DoubleVariable("FY2", "", 65, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "FY2", fy2Variable, IVariable.CreateVariable(fy2Variable, "FY2_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable fx3Variable = new DoubleVariable("FX3", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "FX3", fx3Variable, IVariable.CreateVariable(fx3Variable, "FX3_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable fy3Variable = new DoubleVariable("FY3", "", 55, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "FY3", fy3Variable, IVariable.CreateVariable(fy3Variable, "FY3_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable fx4Variable = new DoubleVariable("FX4", "", 15, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "FX4", fx4Variable, IVariable.CreateVariable(fx4Variable, "FX4_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable fy4Variable = new DoubleVariable("FY4", "", 35, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "FY4", fy4Variable, IVariable.CreateVariable(fy4Variable, "FY4_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable fdyVariable = new DoubleVariable("FDY", "", -10, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "FDY", fdyVariable, IVariable.CreateVariable(fdyVariable, "FDY_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));

            // T defaults share the F X values, but TY3 is 50 and TDY is 0, so the Y values used
            // are 75, 65, 50 and 35.
            DoubleVariable tx1Variable = new DoubleVariable("TX1", "", -15, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "TX1", tx1Variable, IVariable.CreateVariable(tx1Variable, "TX1_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable ty1Variable = new DoubleVariable("TY1", "", 75, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "TY1", ty1Variable, IVariable.CreateVariable(ty1Variable, "TY1_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable tx2Variable = new DoubleVariable("TX2", "", -5, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "TX2", tx2Variable, IVariable.CreateVariable(tx2Variable, "TX2_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable ty2Variable = new DoubleVariable("TY2", "", 65, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "TY2", ty2Variable, IVariable.CreateVariable(ty2Variable, "TY2_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable tx3Variable = new DoubleVariable("TX3", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "TX3", tx3Variable, IVariable.CreateVariable(tx3Variable, "TX3_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable ty3Variable = new DoubleVariable("TY3", "", 50, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "TY3", ty3Variable, IVariable.CreateVariable(ty3Variable, "TY3_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable tx4Variable = new DoubleVariable("TX4", "", 15, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "TX4", tx4Variable, IVariable.CreateVariable(tx4Variable, "TX4_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable ty4Variable = new DoubleVariable("TY4", "", 35, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "TY4", ty4Variable, IVariable.CreateVariable(ty4Variable, "TY4_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));
            DoubleVariable tdyVariable = new DoubleVariable("TDY", "", 0, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this, "TDY", tdyVariable, IVariable.CreateVariable(tdyVariable, "TDY_default"), TerminalStatus.EvaluationDependsOnVariable, TerminalPresence.OptionallyConnected, typeof(DoubleVariable), typeof(Int64Variable))));

            X1 = X2 = X3 = X4 = Y1 = Y2 = Y3 = Y4 = 0.0;

            m_array = new T1B71Array();
        }

        /// <summary>
        /// Calling CreateTerminals here gives every instance its own terminal collections and
        /// variables.
        /// </summary>
        public T1_EquithermalCurveNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }

        /// <summary>
        /// Creates a node whose identifier is Guid.Empty.
        /// </summary>
        public T1_EquithermalCurveNode()
            : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Left empty, because Evaluate reads every input and parameter it needs at call time.
        /// </summary>
        public override void Initialize(
            RALROVO.EvaluationEngine.FBD.Environment environment,
            InitializationReason reason)
        {
        }

        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Inputs
        {
            get { return m_inputs; }
        }

        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        public override RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection Parameters
        {
            get { return m_parameters; }
        }

        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            double a, b, c;
            // x is read before the point set is chosen; both sets apply the same curve formula to
            // it.
            double x = Inputs["x"].Variable.GetDoubleValue();
            // The value of br is read only when this status is VariableMustBeUpToDate. With any
            // other status, including the EvaluationDependsOnVariable status br is created with,
            // the F set is used.
            if (Inputs["br"].Status == TerminalStatus.VariableMustBeUpToDate)
            {
                if (Inputs["br"].Variable.GetBoolValue() == true)
                {
                    X1 = Parameters["TX1"].Variable.GetDoubleValue();
                    X2 = Parameters["TX2"].Variable.GetDoubleValue();
                    X3 = Parameters["TX3"].Variable.GetDoubleValue();
                    X4 = Parameters["TX4"].Variable.GetDoubleValue();
                    // The offset is added to every Y, which shifts the whole curve vertically and
                    // leaves the slopes unchanged.
                    Y1 = Parameters["TY1"].Variable.GetDoubleValue() + Parameters["TDY"].Variable.GetDoubleValue();
                    Y2 = Parameters["TY2"].Variable.GetDoubleValue() + Parameters["TDY"].Variable.GetDoubleValue();
                    Y3 = Parameters["TY3"].Variable.GetDoubleValue() + Parameters["TDY"].Variable.GetDoubleValue();
                    Y4 = Parameters["TY4"].Variable.GetDoubleValue() + Parameters["TDY"].Variable.GetDoubleValue();
                }
                else
                {
                    // br false selects the F set, the same points the outer else branch loads.
                    X1 = Parameters["FX1"].Variable.GetDoubleValue();
                    X2 = Parameters["FX2"].Variable.GetDoubleValue();
                    X3 = Parameters["FX3"].Variable.GetDoubleValue();
                    X4 = Parameters["FX4"].Variable.GetDoubleValue();
                    Y1 = Parameters["FY1"].Variable.GetDoubleValue() + Parameters["FDY"].Variable.GetDoubleValue();
                    Y2 = Parameters["FY2"].Variable.GetDoubleValue() + Parameters["FDY"].Variable.GetDoubleValue();
                    Y3 = Parameters["FY3"].Variable.GetDoubleValue() + Parameters["FDY"].Variable.GetDoubleValue();
                    Y4 = Parameters["FY4"].Variable.GetDoubleValue() + Parameters["FDY"].Variable.GetDoubleValue();
                }
            }
            else
            {
                X1 = Parameters["FX1"].Variable.GetDoubleValue();
                X2 = Parameters["FX2"].Variable.GetDoubleValue();
                X3 = Parameters["FX3"].Variable.GetDoubleValue();
                X4 = Parameters["FX4"].Variable.GetDoubleValue();
                Y1 = Parameters["FY1"].Variable.GetDoubleValue() + Parameters["FDY"].Variable.GetDoubleValue();
                Y2 = Parameters["FY2"].Variable.GetDoubleValue() + Parameters["FDY"].Variable.GetDoubleValue();
                Y3 = Parameters["FY3"].Variable.GetDoubleValue() + Parameters["FDY"].Variable.GetDoubleValue();
                Y4 = Parameters["FY4"].Variable.GetDoubleValue() + Parameters["FDY"].Variable.GetDoubleValue();
            }
            // Points go in as X1..X4 then Y1..Y4 and are read back row by row. The formula below
            // gives the intended curve only when the X values read back are strictly increasing.
            m_array.Put(X1, X2, X3, X4, Y1, Y2, Y3, Y4);
            m_array.SortANDDeleteDuplicitiesANDAddPointsIfNecessary();
            X1 = m_array.Get(1, 1);
            Y1 = m_array.Get(1, 2);
            X2 = m_array.Get(2, 1);
            Y2 = m_array.Get(2, 2);
            X3 = m_array.Get(3, 1);
            Y3 = m_array.Get(3, 2);
            X4 = m_array.Get(4, 1);
            Y4 = m_array.Get(4, 2);
            // Slopes of the three segments. Each one divides by the gap between two neighbouring X
            // values.
            a = (Y2 - Y1) / (X2 - X1);
            b = (Y3 - Y2) / (X3 - X2);
            c = (Y4 - Y3) / (X4 - X3);
            // Sum of absolute values: below X1 the terms cancel to a constant Y1, between
            // breakpoints the slope is a, b or c, and above X4 it is a constant Y4. Example with F
            // defaults: a=-1, b=-2, c=-4/3. At x=-10 the terms are 0.5*(-5 - 5 + 6.667 + 33.333 +
            // 90) = 60, midway between 65 and 55. At x=-20 the result is 65.
            double y = 0.5 * (a * Math.Abs(x - X1) + (b - a) * Math.Abs(x - X2) + (c - b) * Math.Abs(x - X3) - c * Math.Abs(x - X4) + Y1 + Y4);
            // y is written with the NowAndGood attribute on every evaluation, whichever point set
            // was used.
            Outputs["y"].Variable.SetDoubleValue(y, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// The constructor gives the copy its own fresh terminals; CopyTerminals is then called on
        /// it before it is returned.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            T1_EquithermalCurveNode copy = new T1_EquithermalCurveNode(guid);
            CopyTerminals(copy);
            return copy;
        }
    }
}
