/*
 * Maps an input value through a piecewise-linear curve built from up to ten enabled (X, Y)
 * parameter pairs, extends the curve linearly beyond its outermost points, and raises optional low
 * and high alarms on the input. Each Evaluate cycle first runs calibration, which on a rising
 * enable edge copies the live input into that point's X parameter. It then compares every X, Y and
 * E parameter with the cached m_pointArray and, only if something differs, rebuilds the sorted
 * array of enabled points and its slope table. CalculateInterpolation reads only the sorted array
 * and slopes, so those two are always rebuilt together. Initialize must run before the first
 * Evaluate, because it allocates the point cache and the edge memories that Evaluate uses.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

/*
 * Node implementing linear interpolation between the points taken from the parameters.
 * If fewer than two points are defined, the input value is returned unchanged.
 */
    
namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// Terminals are built once in the constructor. All runtime state lives in the fields below and
    /// is set up by Initialize.
    /// </summary>
    public class B80_LinearInterpolationNode : FunctionNode
    {
        // Number of linear interpolation points available in this component
        private const int PointCount = 10;

        // Structure for the linear interpolation points
        private struct Point
        {
            /// <summary>
            /// Breakpoint input coordinate, copied from parameter X(n) by CheckPointModification.
            /// </summary>
            public double x;
            /// <summary>
            /// Output value at that coordinate, copied from parameter Y(n).
            /// </summary>
            public double y;
            /// <summary>
            /// Mirrors parameter E(n). Only points with this flag set reach the sorted array, so
            /// only they take part in interpolation.
            /// </summary>
            public bool used;
        }

        // Create the terminal collections
        private void CreateTerminals()
        {
            // ----------------------
            // Create input terminals
            // ----------------------
            m_inputs = new TerminalCollection();

            // x
            DoubleVariable x = new DoubleVariable("x", "", 0, this);
            // The input accepts Double or Int64 variables. Evaluate always reads it with
            // GetDoubleValue, and ProcessCalibration copies that same kind of reading into an X
            // parameter.
            this.m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x",
                null, IVariable.CreateVariable(x, "x_default"),
                TerminalStatus.Mandatory, TerminalPresence.None,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));


            // ----------------------
            // Create output terminals
            // ----------------------
            m_outputs = new TerminalCollection();

            // y
            DoubleVariable y = new DoubleVariable("y", "", 0, this);
            // y is the only Mandatory output. The two alarm outputs below are Optional and also
            // accept Int64 targets.
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "y",
                y, IVariable.CreateVariable(y, "y_man_val"),
                TerminalStatus.Mandatory, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable) })));

            // x_min_alr
            BoolVariable x_min_alr = new BoolVariable("x_min_alr", "", 0, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "x_min_alr",
                x_min_alr, IVariable.CreateVariable(x_min_alr, "x_man_min_alr"),
                TerminalStatus.Optional, TerminalPresence.Present, 
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // x_max_alr
            BoolVariable x_max_alr = new BoolVariable("x_max_alr", "", 0, this);
            this.m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "x_max_alr",
                x_max_alr, IVariable.CreateVariable(x_max_alr, "x_man_max_alr"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));


            // ----------------------
            // Create parameter terminals
            // ----------------------
            m_parameters = new TerminalCollection();

            // X1
            DoubleVariable x1 = new DoubleVariable("X1", "", 0, this);
            // Each X, Y and E terminal name must match the string built as letter plus (i + 1) in
            // Initialize, ProcessCalibration and CheckPointModification, or those indexer lookups
            // break. Slot i of m_pointArray corresponds to X(i+1), Y(i+1) and E(i+1).
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "X1",
                x1, IVariable.CreateVariable(x1, "X1_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // Y1
            DoubleVariable y1 = new DoubleVariable("Y1", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Y1",
                y1, IVariable.CreateVariable(y1, "Y1_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));


            // X2
            DoubleVariable x2 = new DoubleVariable("X2", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "X2",
                x2, IVariable.CreateVariable(x2, "X2_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // Y2
            DoubleVariable y2 = new DoubleVariable("Y2", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Y2",
                y2, IVariable.CreateVariable(y2, "Y2_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));
            

            // X3
            DoubleVariable x3 = new DoubleVariable("X3", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "X3",
                x3, IVariable.CreateVariable(x3, "X3_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // Y3
            DoubleVariable y3 = new DoubleVariable("Y3", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Y3",
                y3, IVariable.CreateVariable(y3, "Y3_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            
            // X4
            DoubleVariable x4 = new DoubleVariable("X4", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "X4",
                x4, IVariable.CreateVariable(x4, "X4_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // Y4
            DoubleVariable y4 = new DoubleVariable("Y4", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Y4",
                y4, IVariable.CreateVariable(y4, "Y4_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            
            // X5
            DoubleVariable x5 = new DoubleVariable("X5", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "X5",
                x5, IVariable.CreateVariable(x5, "X5_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // Y5
            DoubleVariable y5 = new DoubleVariable("Y5", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Y5",
                y5, IVariable.CreateVariable(y5, "Y5_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            
            // X6
            DoubleVariable x6 = new DoubleVariable("X6", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "X6",
                x6, IVariable.CreateVariable(x6, "X6_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // Y6
            DoubleVariable y6 = new DoubleVariable("Y6", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Y6",
                y6, IVariable.CreateVariable(y6, "Y6_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            
            // X7
            DoubleVariable x7 = new DoubleVariable("X7", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "X7",
                x7, IVariable.CreateVariable(x7, "X7_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // Y7
            DoubleVariable y7 = new DoubleVariable("Y7", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Y7",
                y7, IVariable.CreateVariable(y7, "Y7_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));


            // X8
            DoubleVariable x8 = new DoubleVariable("X8", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "X8",
                x8, IVariable.CreateVariable(x8, "X8_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // Y8
            DoubleVariable y8 = new DoubleVariable("Y8", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Y8",
                y8, IVariable.CreateVariable(y8, "Y8_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            
            // X9
            DoubleVariable x9 = new DoubleVariable("X9", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "X9",
                x9, IVariable.CreateVariable(x9, "X9_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // Y9
            DoubleVariable y9 = new DoubleVariable("Y9", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Y9",
                y9, IVariable.CreateVariable(y9, "Y9_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));


            // X10
            DoubleVariable x10 = new DoubleVariable("X10", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "X10",
                x10, IVariable.CreateVariable(x10, "X10_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // Y10
            DoubleVariable y10 = new DoubleVariable("Y10", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Y10",
                y10, IVariable.CreateVariable(y10, "Y10_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));


            // E1
            BoolVariable e1 = new BoolVariable("E1", "", false, this);
            // E1 to E10 default to false. A fresh node therefore has no enabled points, and
            // CalculateInterpolation passes x through unchanged until at least two points are
            // enabled.
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "E1",
                e1, IVariable.CreateVariable(e1, "E1_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));
            
            // E2
            BoolVariable e2 = new BoolVariable("E2", "", false, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "E2",
                e2, IVariable.CreateVariable(e2, "E2_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));
            
            // E3
            BoolVariable e3 = new BoolVariable("E3", "", false, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "E3",
                e3, IVariable.CreateVariable(e3, "E3_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));
            
            // E4
            BoolVariable e4 = new BoolVariable("E4", "", false, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "E4",
                e4, IVariable.CreateVariable(e4, "E4_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));
            
            // E5
            BoolVariable e5 = new BoolVariable("E5", "", false, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "E5",
                e5, IVariable.CreateVariable(e5, "E5_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));

            // E6
            BoolVariable e6 = new BoolVariable("E6", "", false, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "E6",
                e6, IVariable.CreateVariable(e6, "E6_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));

            // E7
            BoolVariable e7 = new BoolVariable("E7", "", false, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "E7",
                e7, IVariable.CreateVariable(e7, "E7_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));

            // E8
            BoolVariable e8 = new BoolVariable("E8", "", false, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "E8",
                e8, IVariable.CreateVariable(e8, "E8_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));

            // E9
            BoolVariable e9 = new BoolVariable("E9", "", false, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "E9",
                e9, IVariable.CreateVariable(e9, "E9_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));

            // E10
            BoolVariable e10 = new BoolVariable("E10", "", false, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "E10",
                e10, IVariable.CreateVariable(e10, "E10_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));

            // e_min
            BoolVariable e_min = new BoolVariable("e_min", "", false, this);
            // e_min and e_max gate the two alarms and default to false, so x_min and x_max have no
            // effect unless their flag is set.
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "e_min",
                e_min, IVariable.CreateVariable(e_min, "e_min_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));

            // e_max
            BoolVariable e_max = new BoolVariable("e_max", "", false, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "e_max",
                e_max, IVariable.CreateVariable(e_max, "e_max_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));

            // x_max
            DoubleVariable x_max = new DoubleVariable("x_max", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "x_max",
                x_max, IVariable.CreateVariable(x_max, "x_max_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            // x_min
            DoubleVariable x_min = new DoubleVariable("x_min", "", 0, this);
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "x_min",
                x_min, IVariable.CreateVariable(x_min, "x_min_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.DoubleVariable), typeof(EvaluationEngine.FBD.Variables.Int64Variable) })));

            
            // calibration_mode
            BoolVariable calibration_mode = new BoolVariable("calibration_mode", "", true, this);
            // Unlike the other flags, calibration_mode defaults to true. A new node therefore
            // captures X values on E rising edges until this parameter is switched off.
            this.m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "calibration_mode",
                calibration_mode, IVariable.CreateVariable(calibration_mode, "calibration_mode_default"),
                TerminalStatus.Optional, TerminalPresence.Present,
                new Type[] { typeof(EvaluationEngine.FBD.Variables.BoolVariable) })));
        }

        // M E M B E R S ////////////////////////////////////////////////////////////////////////

        // Interpolation points. If point E* is enabled and point value is different from the current one, point will be redefined.
        private Point[] m_pointArray;
        /// <summary>
        /// Holds the enabled points only, in ascending X. It is null until the first detected
        /// change and is rebuilt whole by SortPoints. Because Point is a struct, the entries are
        /// copies, so later edits to m_pointArray only reach this array at the next rebuild.
        /// </summary>
        private Point[] m_pointArraySorted;
        /// <summary>
        /// m_slopes[i] is the gradient from sorted point i to i + 1, so it has one entry fewer than
        /// m_pointArraySorted. CalculateSlopes runs after every SortPoints so that the two lengths
        /// stay matched.
        /// </summary>
        double[] m_slopes;

        // Standard terminal collections
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        // Persistent memory with rising edge detection
        private BoolVariableMemory[] m_boolMem_E = new BoolVariableMemory[PointCount];

        // C O N S T R U C T O R S /////////////////////////////////////////////////////////////////////////////////
        public B80_LinearInterpolationNode(Guid guid)
            : base(guid)
        {
            // Terminals are created here rather than in Initialize, because Initialize already
            // reads the E parameters through the Parameters property.
            CreateTerminals();
        }
        /// <summary>
        /// Passes Guid.Empty to the Guid constructor, so the terminal set is the same.
        /// </summary>
        public B80_LinearInterpolationNode() : this(Guid.Empty) { }

        // O V E R R I D E S////////////////////////////////////////////////////////////////////////////////////////////////
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
            // Reset all points
            //
            m_pointArray = new Point[PointCount];
            // This loop writes through the array index, which changes the stored struct elements
            // in place. After it, every point is unused. On the next Evaluate, any enabled point,
            // or any nonzero X or Y, differs from the cache and triggers a rebuild of the sorted
            // array and slopes.
            for (int i = 0; i < m_pointArray.Length; i++)
            {
                m_pointArray[i].used = false;
                m_pointArray[i].x = 0;
                m_pointArray[i].y = 0;
            }

            for (int i = 0; i < PointCount; i++)
            {
                // Each slot gets a fresh memory object. Until this runs the array elements are
                // null, so ProcessCalibration depends on Initialize having been called first.
                m_boolMem_E[i] = new BoolVariableMemory();
                // The edge memory is seeded from the current enable values. A point whose E is
                // already true at start does not show a rising edge on the first calibration cycle.
                m_boolMem_E[i].Val = Parameters["E" + (i + 1)].Variable.GetBoolValue();
            }
        }

        // Terminal collections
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

        // Called cyclically while executing.
        // Performs the logic supported by this component.
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {

            // Calibration
            ProcessCalibration();

            // Check if there are changes in relevant parameters
            if (CheckPointModification())
            {
                // Sorting must come first, because CalculateSlopes indexes m_pointArraySorted by
                // position and assumes ascending X.
                SortPoints();
                CalculateSlopes();
            }

            // ProcessCalibration is placed before CheckPointModification, so an X written by
            // calibration is compared against the cache in the same Evaluate. The x read here
            // feeds both the alarms and the curve.
            double x = Inputs["x"].Variable.GetDoubleValue();
            double x_min = Parameters["x_min"].Variable.GetDoubleValue();
            double x_max = Parameters["x_max"].Variable.GetDoubleValue();
            
            // Alarms
            bool x_min_alarm = Parameters["e_min"].Variable.GetBoolValue() && x_min > x;
            // Both comparisons are strict. With e_min set and x_min = 0, x = -1 raises the low
            // alarm but x = 0 does not, and x equal to x_max is not a high alarm. Both alarms can
            // be true together when x_min is greater than x_max, for example x_min = 10, x_max =
            // 5, x = 7.
            bool x_max_alarm = Parameters["e_max"].Variable.GetBoolValue() && x_max < x;

            // Both alarm outputs are written every cycle, including false, so each clears as soon
            // as x is back within its limit.
            Outputs["x_min_alr"].Variable.SetBoolValue(x_min_alarm, ValueAttributes.NowAndGood);
            Outputs["x_max_alr"].Variable.SetBoolValue(x_max_alarm, ValueAttributes.NowAndGood);

            // While either alarm is active, y is not written on this cycle and the curve is not
            // evaluated for that x. With both e_min and e_max off, this branch is always taken.
            if (!x_min_alarm && !x_max_alarm)
            {
                Outputs["y"].Variable.SetDoubleValue(CalculateInterpolation(x), ValueAttributes.NowAndGood);
            }
        }

        // Process the calibration points if calibration mode is active
        //
        private void ProcessCalibration()
        {

            // Process the calibration
            if (Parameters["calibration_mode"].Variable.GetBoolValue())
            {
                // Edge memories are fed only while calibration mode is on. Enable changes made
                // while it is off reach the memories only at the next calibration cycle.
                for (int i = 0; i < PointCount; i++)
                {
                    m_boolMem_E[i].Val = Parameters["E" + (i + 1)].Variable.GetBoolValue();
                    // Only the X coordinate is captured; the matching Y parameter keeps its
                    // current value. The capture is triggered by switching on that point's own E
                    // parameter, so enabling the point and taking its X happen in the same step.
                    if (m_boolMem_E[i].IsRisingEdge)
                    {
                        Parameters["X" + (i + 1)].Variable.SetDoubleValue(Inputs["x"].Variable.GetDoubleValue(), ValueAttributes.NowAndGood);
                        Parameters["X" + (i + 1)].Variable.CommitValue(true, true);
                    }
                }
            }
        }

        // Calculate the interpolated value for a given x value using linear interpolation
        //
        private double CalculateInterpolation(double x)
        {

            // Check that there are at least two points defined
            if (m_pointArraySorted == null || m_pointArraySorted.Length <= 1)
            {
                // Return unmodified input x
                return x;
            }

            // Check for possible extrapolation
            // Value before first point
            //
            if (x < m_pointArraySorted[0].x)
            {
                // Extends the first segment's line to the left. With sorted points (0,0) and
                // (10,20), m_slopes[0] is 2, so x = -5 gives 0 - (5 * 2) = -10. If the first two
                // points share an X, that slope is 0 and the result stays flat at the first Y.
                return m_pointArraySorted[0].y - ((m_pointArraySorted[0].x - x) * m_slopes[0]);
            }

            // Value after last point
            //
            if (x > m_pointArraySorted[m_pointArraySorted.Length - 1].x)
            {
                int ultimoPunto = m_pointArraySorted.Length - 1;
                // Uses the last segment's slope, m_slopes[Length - 2]. With the same points, x =
                // 15 gives 20 + (5 * 2) = 30. If the last two points share an X, the slope is 0
                // and the output stays flat.
                return m_pointArraySorted[ultimoPunto].y + ((x - m_pointArraySorted[ultimoPunto].x) * m_slopes[ultimoPunto - 1]);
            }

            // Interpolation between points
            //
            for (int i = 0; i < m_pointArraySorted.Length - 1; i++)
            {
                // This check runs before the range test for each pair. Two adjacent sorted points
                // whose X values are within 0.00001 return the Y of the first of them only when x
                // lies within that pair; otherwise the search goes on to later segments.
                if (Math.Abs(m_pointArraySorted[i].x - m_pointArraySorted[i + 1].x) <= 0.00001 && x <= m_pointArraySorted[i + 1].x)
                {
                    // With sorted points (5,1), (5,3), (10,13), x = 5 returns 1 here. That is the
                    // Y of whichever of the two equal-X points SortPoints left first.
                    return m_pointArraySorted[i].y;
                }
                else if (x >= m_pointArraySorted[i].x && x <= m_pointArraySorted[i + 1].x)
                {
                    // The segment test is inclusive at both ends, so an x equal to an inner
                    // breakpoint takes the earlier segment, which gives that point's Y up to
                    // rounding. With (0,0) and (10,20), x = 4 gives 0 + 4 * 2 = 8.
                    return m_pointArraySorted[i].y + ((x - m_pointArraySorted[i].x) * m_slopes[i]);
                }
            }
            // Reached only when no branch above matched, for example when x is NaN: every
            // comparison with NaN is false, so the input comes back unchanged.
            return x;
        }

        // Calculate slopes
        //
        private void CalculateSlopes()
        {

            // There must be at least n-1 slopes to interpolate between n points
            //
            m_slopes = new double[Math.Max(0, m_pointArraySorted.Length - 1)];
            // Math.Max keeps the length at zero when no point is enabled, where Length - 1 would
            // be -1. With zero or one point this loop does not run and m_slopes stays empty.
            for (int i = 0; i < m_pointArraySorted.Length - 1; i++)
            {
                // We don't use NaN values for division by 0 because they are not recognised downstream
                //
                if (Math.Abs(m_pointArraySorted[i + 1].x - m_pointArraySorted[i].x) < (double)0.00001)
                {
                    // A pair whose X values differ by less than 0.00001 gets slope 0. When such a
                    // pair sits at either end of the curve, this also makes extrapolation flat.
                    m_slopes[i] = 0.0;
                    continue;
                }
                // The denominator is positive here because the array is sorted ascending and
                // near-equal X values were handled above. Example: sorted points (10,20) and
                // (20,60) give (60 - 20) / (20 - 10) = 4.
                m_slopes[i] = (m_pointArraySorted[i + 1].y - m_pointArraySorted[i].y) / (m_pointArraySorted[i + 1].x - m_pointArraySorted[i].x);
            }
        }

        // Sort points by X values
        //
        private void SortPoints()
        {
            // Count how many points are used
            //
            int usedPoints = 0;
            // The count sizes the sorted array exactly. With no enabled points it is zero, so the
            // array is empty rather than null, and CalculateInterpolation falls into its
            // pass-through case.
            for (int i = 0; i < m_pointArray.Length; i++)
            {
                if (m_pointArray[i].used == true)
                {
                    usedPoints++;
                }
            }

            // Create an array with only the used points
            //
            m_pointArraySorted = new Point[usedPoints];
            int j = 0;
            for (int i = 0; i < m_pointArray.Length; i++)
            {
                if (m_pointArray[i].used == true)
                {
                    // Enabled points are copied in parameter order, point 1 first. j never exceeds
                    // usedPoints because the same used test was applied in the counting loop.
                    m_pointArraySorted[j++] = m_pointArray[i];
                }
            }

            // Simple Sort by X value
            // If two equal values are found, these points are kept unsorted
            //
            for (int i = 0; i < m_pointArraySorted.Length - 1; i++)
            {
                // Selection sort: minVal stays -1, and point i remains the best candidate, until a
                // strictly smaller X is found. Because the test is strict, an equal X is never
                // swapped in. Swaps made for smaller points can still reorder equal ones, though:
                // X values 5, 5, 1 in points A, B, C end as C, B, A, with the two fives reversed.
                int minVal = -1;
                for (int k = i + 1; k < m_pointArraySorted.Length; k++)
                {
                    if (m_pointArraySorted[k].x < m_pointArraySorted[minVal >= 0 ? minVal : i].x)
                    {
                        minVal = k;
                    }
                }
                // No swap happens when point i already has the smallest X among the remaining
                // points.
                if (minVal >= 0)
                {
                    Point temp = m_pointArraySorted[minVal];
                    m_pointArraySorted[minVal] = m_pointArraySorted[i];
                    m_pointArraySorted[i] = temp;
                }
            }
        }

        // Check if there is any change in the point parameters
        private bool CheckPointModification()
        {
            bool modified = false;

            // Check which points have changed
            //
            for (int i = 0; i < m_pointArray.Length; i++)
            {
                // All ten points are read and compared, disabled ones included. Editing X or Y of
                // a disabled point therefore still triggers a resort and a slope recalculation,
                // even though that point is then filtered out.
                double X = m_parameters["X" + (i + 1)].Variable.GetDoubleValue();
                double Y = m_parameters["Y" + (i + 1)].Variable.GetDoubleValue();
                bool used = m_parameters["E" + (i + 1)].Variable.GetBoolValue();

                // If point is modified
                //
                if (m_pointArray[i].x != X ||
                    m_pointArray[i].y != Y ||
                    m_pointArray[i].used != used)
                {
                    // The cache is updated in place and the loop continues, so every changed point
                    // is absorbed in one pass. The comparison is exact, with no tolerance, and a
                    // NaN X or Y never equals its cached copy, so it makes every call report a
                    // change.
                    m_pointArray[i].x = X;
                    m_pointArray[i].y = Y;
                    m_pointArray[i].used = used;
                    modified = true;
                }
            }

            // True means the sorted array and slopes are stale, and Evaluate rebuilds both. False
            // leaves them as they are, which is still null if no change has ever been seen.
            return modified;
        }

        // C L O N E ////////////////////////////////////////////////////////////////////////////////////////////
        public override FunctionNode VirtualClone(Guid guid)
        {
            // The new node builds its own terminals in its constructor, and CopyTerminals is then
            // applied to it. The point cache, sorted array, slopes and edge memories are not
            // copied here, so the clone needs Initialize before it evaluates.
            B80_LinearInterpolationNode newNode = new B80_LinearInterpolationNode(guid);
            CopyTerminals(newNode);
            return newNode;
        }
    }
}
