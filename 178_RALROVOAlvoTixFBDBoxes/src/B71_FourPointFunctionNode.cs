/*
 * Evaluates a piecewise-linear function of one input through four configurable (X, Y) points and
 * reports its value and sign. CreateTerminals builds one double input, three outputs and eight
 * point parameters at construction time. Each Evaluate reads the input and all eight parameters,
 * passes the points through the T1B71Array for its sorting step, reads them back by row and
 * column, and derives three segment slopes. The value comes from a single absolute-value formula
 * rather than a segment search, and the sign of the result drives the two complementary bool
 * outputs.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class B71_FourPointFunctionNode : FunctionNode
    {
        /// <summary>
        /// Working copies of the point coordinates; they are zeroed at construction and overwritten
        /// on every Evaluate, so they carry nothing between calls.
        /// </summary>
        private double X1, X2, X3, X4, Y1, Y2, Y3, Y4;
        /// <summary>
        /// Receives the eight coordinates on each Evaluate and is read back afterwards; Get(row,
        /// column) is used with rows 1 to 4 and column 1 for X, column 2 for Y.
        /// </summary>
        private T1B71Array m_array;

        private TerminalCollection m_inputs, m_outputs, m_parameters;

        /// <summary>
        /// Terminal names given here are the keys that Evaluate looks up, so renaming one here
        /// means changing the matching Inputs, Outputs or Parameters lookup.
        /// </summary>
        private void CreateTerminals()
        {
            m_inputs = new TerminalCollection();
            // The input accepts either double or Int64 variables; Evaluate reads it through
            // GetDoubleValue in both cases.
            DoubleVariable variable = new DoubleVariable("x", "", 0, this);
            m_inputs.AddTerminal(
                new InputTerminal(
                TerminalParameters.CreateParameters(this, "x",
                null,
                IVariable.CreateVariable(variable, "x_default"),
                TerminalStatus.Required,
                TerminalPresence.Mandatory,
                typeof(DoubleVariable), typeof(Int64Variable))));
            
            m_outputs = new TerminalCollection();
            DoubleVariable y = new DoubleVariable("y", "", 0, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                TerminalParameters.CreateParameters(this, "y",
                y,IVariable.CreateVariable(y, "y_man_val"), TerminalStatus.Required, TerminalPresence.Optional, typeof(DoubleVariable))));

            // bs starts true and bsn false, matching the non-negative branch of Evaluate.
            BoolVariable bs = new BoolVariable("bs", "", true, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(this, "bs",
                        bs, IVariable.CreateVariable(bs, "bs_man_val"), TerminalStatus.NoStatus, TerminalPresence.Optional, typeof(BoolVariable))));

            BoolVariable bsn = new BoolVariable("bsn", "", false, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(this, "bsn",
                        bsn, IVariable.CreateVariable(bsn, "bsn_man_val"), TerminalStatus.NoStatus, TerminalPresence.Optional, typeof(BoolVariable))));




            // The created values give the points (-15, 75), (-5, 65), (0, 55), (15, 35), already
            // in ascending X order.
            m_parameters = new TerminalCollection();
            DoubleVariable pX1 = new DoubleVariable("X1", "", -15, this);
            m_parameters.AddTerminal(
            new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "X1",
                    pX1, IVariable.CreateVariable(pX1, "X1_default"), TerminalStatus.NoStatus, TerminalPresence.Optional,
                    typeof(DoubleVariable), typeof(Int64Variable))));

            DoubleVariable pY1 = new DoubleVariable("Y1", "", 75, this);
            m_parameters.AddTerminal(
            new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "Y1",
                    pY1, IVariable.CreateVariable(pY1, "Y1_default"), TerminalStatus.NoStatus, TerminalPresence.Optional,
                    typeof(DoubleVariable), typeof(Int64Variable))));

            DoubleVariable pX2 = new DoubleVariable("X2", "", -5, this);
            m_parameters.AddTerminal(
            new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "X2",
                    pX2, IVariable.CreateVariable(pX2, "X2_default"), TerminalStatus.NoStatus, TerminalPresence.Optional,
                    typeof(DoubleVariable), typeof(Int64Variable))));

            DoubleVariable pY2 = new DoubleVariable("Y2", "", 65, this);
            m_parameters.AddTerminal(
            new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "Y2",
                    pY2, IVariable.CreateVariable(pY2, "Y2_default"), TerminalStatus.NoStatus, TerminalPresence.Optional,
                    typeof(DoubleVariable), typeof(Int64Variable))));

            DoubleVariable pX3 = new DoubleVariable("X3", "", 0, this);
            m_parameters.AddTerminal(
            new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "X3",
                    pX3, IVariable.CreateVariable(pX3, "X3_default"), TerminalStatus.NoStatus, TerminalPresence.Optional,
                    typeof(DoubleVariable), typeof(Int64Variable))));

            DoubleVariable pY3 = new DoubleVariable("Y3", "", 55, this);
            m_parameters.AddTerminal(
            new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "Y3",
                    pY3, IVariable.CreateVariable(pY3, "Y3_default"), TerminalStatus.NoStatus, TerminalPresence.Optional,
                    typeof(DoubleVariable), typeof(Int64Variable))));

           

            DoubleVariable pX4 = new DoubleVariable("X4", "", 15, this);
            m_parameters.AddTerminal(
            new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "X4",
                    pX4, IVariable.CreateVariable(pX4, "X4_default"), TerminalStatus.NoStatus, TerminalPresence.Optional,
                    typeof(DoubleVariable), typeof(Int64Variable))));

            DoubleVariable pY4 = new DoubleVariable("Y4", "", 35, this);
            m_parameters.AddTerminal(
            new ParameterTerminal(
                TerminalParameters.CreateParameters(this, "Y4",
                    pY4, IVariable.CreateVariable(pY4, "Y4_default"), TerminalStatus.NoStatus, TerminalPresence.Optional,
                    typeof(DoubleVariable), typeof(Int64Variable))));

            X1 = X2 = X3 = X4 = Y1 = Y2 = Y3 = Y4 = 0;
            m_array = new T1B71Array();
        }

        /// <summary>
        /// Terminals and the array are created per instance, so every node and clone owns separate
        /// collections.
        /// </summary>
        public B71_FourPointFunctionNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();            
        }

        /// <summary>
        /// A node made this way carries Guid.Empty as its identifier.
        /// </summary>
        public B71_FourPointFunctionNode() : this(System.Guid.Empty)
        {
        }

        /// <summary>
        /// Nothing is prepared here because Evaluate re-reads every input and parameter and refills
        /// the array on each call.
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

        /// <summary>
        /// x, y and m hold the slopes of the three segments, not coordinates; x0 is the actual
        /// input value.
        /// </summary>
        public override void Evaluate(Environment environment)
        {

            double x, y, m, f1;
            double x0 = Inputs["x"].Variable.GetDoubleValue();

            X1 = Parameters["X1"].Variable.GetDoubleValue();
            X2 = Parameters["X2"].Variable.GetDoubleValue();
            X3 = Parameters["X3"].Variable.GetDoubleValue();
            X4 = Parameters["X4"].Variable.GetDoubleValue();
            Y1 = Parameters["Y1"].Variable.GetDoubleValue();
            Y2 = Parameters["Y2"].Variable.GetDoubleValue();
            Y3 = Parameters["Y3"].Variable.GetDoubleValue();
            Y4 = Parameters["Y4"].Variable.GetDoubleValue();

            // Points are passed as X1..X4 then Y1..Y4, and after the array step they are read back
            // by row, so the X and Y fields may no longer match the parameter order.
            m_array.Put(X1,X2,X3,X4,Y1,Y2,Y3,Y4);
            m_array.SortANDDeleteDuplicitiesANDAddPointsIfNecessary();

            X1 = m_array.Get(1,1);
            Y1 = m_array.Get(1, 2);
            X2 = m_array.Get(2, 1);
            Y2 = m_array.Get(2, 2);
            X3 = m_array.Get(3, 1);
            Y3 = m_array.Get(3, 2);
            X4 = m_array.Get(4, 1);
            Y4 = m_array.Get(4, 2);



            // Each slope divides by the gap between consecutive X values, so the formula needs
            // four distinct X values in ascending order.
            x = ((Y2 - Y1) / (X2 - X1));
            y = ((Y3 - Y2) / (X3 - X2));
            m = ((Y4 - Y3) / (X4 - X3));

            // Below X1 the x0 terms cancel and f1 equals Y1; above X4 it equals Y4; between them
            // it interpolates linearly. With the created values the slopes are -1, -2 and -4/3, so
            // x0 = -10 gives 0.5*(-5 - 5 + 6.67 + 33.33 + 110) = 70, midway between 75 and 65, and
            // x0 = 0 gives 55.
            f1 = 0.5 * (x * Math.Abs(x0 - X1) + (y - x) * Math.Abs(x0 - X2) + (m - y) * Math.Abs(x0 - X3) - m * Math.Abs(x0 - X4) + Y1 + Y4);

            // Zero counts as non-negative; a NaN result fails this test and so sets bs false and
            // bsn true.
            if (f1 >= 0)
            {
                Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            else
            {
                Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }

            // The numeric result is written after the bool outputs, each with the NowAndGood
            // attribute.
            Outputs["y"].Variable.SetDoubleValue(f1, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// The new node builds its own terminals and array through the constructor before
        /// CopyTerminals is applied to it.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            B71_FourPointFunctionNode node = new B71_FourPointFunctionNode(guid);
            CopyTerminals(node);
            return node;
        }
    }
}
