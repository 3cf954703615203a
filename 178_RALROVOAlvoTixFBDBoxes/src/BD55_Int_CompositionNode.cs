using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
    public class BD55_Int_CompositionNode : FunctionNode
    {
        const int m_MaxOutputs = 4;

        TerminalCollection m_inputs;
        TerminalCollection m_outputs;
        TerminalCollection m_parameters;

        private void CreateTerminals()
        {
            TerminalStatus inputTerminalsStatus = TerminalStatus.Enabled;
            TerminalPresence inputTerminalsPresence = TerminalPresence.Mandatory;
            ///
            /// Construct input terminal collection required by the box shape
            ///
            m_inputs = new TerminalCollection();
            // The arrays are sized m_MaxOutputs + 1 because the loop indexes them from 1; slot 0
            // is never filled.
            Int64Variable[] integerVars = new Int64Variable[m_MaxOutputs + 1];
            DoubleVariable[] integerfVars = new DoubleVariable[m_MaxOutputs + 1];
            for (int i = 1; i <= m_MaxOutputs; i++)
            {
                // Pairs 3 and 4 are created disabled; pairs 1 and 2 start enabled.
                if (i == 3)
                    inputTerminalsStatus = TerminalStatus.Disabled;

                // The presence is switched to Optional before any terminal is added, so every
                // input pair is optional despite the Mandatory initial value.
                if (i == 1)
                    inputTerminalsPresence = TerminalPresence.Optional;
                //create the integer variables
                integerVars[i] = new Int64Variable("x" + i.ToString(), "", 0, this);
                // Each index gets an x and a dx terminal; Evaluate looks both up by name, so the
                // names here must match the strings built there.
                integerfVars[i] = new DoubleVariable("dx" + i.ToString(), "", 0, this);

                //create the input for the integer variables
                m_inputs.AddTerminal(new InputTerminal(
                    TerminalParameters.CreateParameters(this, "x" + i, null, IVariable.CreateVariable(integerVars[i],
                        "x" + i + "_default"),
                    inputTerminalsStatus,
                    inputTerminalsPresence,
                    new Type[] { typeof(Int64Variable) })));

                //create the input for the double variables
                m_inputs.AddTerminal(new InputTerminal(
                    TerminalParameters.CreateParameters(this, "dx" + i, null, IVariable.CreateVariable(integerfVars[i],
                        "dx" + i + "_default"),
                    inputTerminalsStatus,
                    inputTerminalsPresence,
                    new Type[] { typeof(DoubleVariable) })));

            }

            // The bs terminal starts disabled and its default is false.
            BoolVariable boolvar = new BoolVariable("bs", "", false, this);

            m_inputs.AddTerminal(new InputTerminal(
                  TerminalParameters.CreateParameters(this, "bs", boolvar, IVariable.CreateVariable(boolvar,
                  "bs_man_val"),
                  TerminalStatus.Disabled,
                  TerminalPresence.Optional,
                  new Type[] { typeof(BoolVariable) })));

            ///
            /// Construct the output terminal collection required by the box shape
            ///
            m_outputs = new TerminalCollection();
            // The output terminal reuses this local for its status, so it must be reset to Enabled
            // after the input loop left it Disabled.
            inputTerminalsStatus = TerminalStatus.Enabled;

            //create the destination for the output variable
            Int64Variable intvar = new Int64Variable("y", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(this, "y", intvar, IVariable.CreateVariable(intvar,
                    "y_man_val"),
                inputTerminalsStatus,
                TerminalPresence.Optional,
                new Type[] { typeof(Int64Variable) })));


            ///
            /// Construct the parameter terminal collection required by the box shape
            /// The parameters are the low and high bit positions of each input
            ///
            m_parameters = new TerminalCollection();

            Int64Variable intvarx = null;

            // Each input i has an inNlo and inNhi parameter, both defaulting to 1, which Evaluate
            // reads by the same names.
            for (int i = 1; i <= m_MaxOutputs; i++)
            {
                //create the variable for the low bit of the range
                intvarx = new Int64Variable("in" + i.ToString() + "lo", "", 1, this);
                m_parameters.AddTerminal(new ParameterTerminal(
                    TerminalParameters.CreateParameters(this,
                    "in" + i + "lo", intvarx, IVariable.CreateVariable(intvarx, "in" + i.ToString() + "lo_default"),
                    TerminalStatus.Disabled,
                    TerminalPresence.Optional,
                    new Type[] { typeof(Int64Variable) })));

                //create the variable for the high bit of the range
                intvarx = new Int64Variable("in" + i.ToString() + "hi", "", 1, this);
                m_parameters.AddTerminal(new ParameterTerminal(
                    TerminalParameters.CreateParameters(this,
                    "in" + i + "hi", intvarx, IVariable.CreateVariable(intvarx, "in" + i.ToString() + "hi_default"),
                    TerminalStatus.Disabled,
                    TerminalPresence.Optional,
                    new Type[] { typeof(Int64Variable) })));
            }
        }

        /// <summary>
        /// Create a new instance of this class given an arbitrary instance ID (Guid)
        /// </summary>
        /// <param name="guid"></param>
        public BD55_Int_CompositionNode(Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }

        /// <summary>
        /// Create a new instance of this class with an empty instance ID (Guid)
        /// </summary>
        public BD55_Int_CompositionNode()
            : this(Guid.Empty)
        {
        }

        public override void Initialize(Environment environment, InitializationReason reason)
        {
        }

        #region Implementation of ("abstract") methods
        /// <summary>
        /// The collection of input terminals of this instance
        /// </summary>
        public override TerminalCollection Inputs
        {
            get
            {
                return m_inputs;
            }
        }

        /// <summary>
        /// The collection of output terminals of this instance
        /// </summary>
        public override TerminalCollection Outputs
        {
            get
            {
                return m_outputs;
            }
        }

        /// <summary>
        /// The collection of parameter terminals of this instance
        /// </summary>
        public override TerminalCollection Parameters
        {
            get
            {
                return m_parameters;
            }
        }

        /// <summary>
        /// This method is invoked in the control system's evaluation context.
        /// This method must do all reading of inputs and writing of outputs
        /// for this instance.
        /// </summary>
        /// <param name="environment"></param>
        public override void Evaluate(Environment environment)
        {
            long res = 0;
            long lo_bit = 0;
            long hi_bit = 0;
            // Fields are ORed into res, so overlapping ranges merge their bits rather than
            // replacing each other.
            for (long i = 1; i <= m_MaxOutputs; i++)
            {
                long mask = 0;

                // Only enabled terminals are read; a disabled pair leaves the mask 0 and
                // contributes nothing.
                if (Inputs["x" + i.ToString()].Status == TerminalStatus.Enabled)
                    mask = Inputs["x" + i.ToString()].Variable.GetInt64Value();

                // The dx value is read as Int64 and ORed with the x value, so both inputs of a
                // pair contribute their bits before the range mask is applied.
                if (Inputs["dx" + i.ToString()].Status == TerminalStatus.Enabled)
                    mask = mask | Inputs["dx" + i.ToString()].Variable.GetInt64Value();

                // The lo and hi parameters are 1-based bit positions; subtracting 1 gives the
                // shift count.
                lo_bit = (Parameters["in" + i + "lo"].Variable.GetInt64Value()) - 1;
                hi_bit = (Parameters["in" + i + "hi"].Variable.GetInt64Value()) - 1;

                // Positions are clamped to 0..63 after the 1-based conversion, so 0 or negative
                // behaves like 1 and anything above 64 behaves like 64.
                lo_bit = lo_bit > 63 ? 63 : lo_bit < 0 ? 0 : lo_bit;
                hi_bit = hi_bit > 63 ? 63 : hi_bit < 0 ? 0 : hi_bit;

                // A range with hi below lo adds nothing; hi equal to lo keeps a one-bit field,
                // so with both range parameters at their default of 1 each input contributes
                // its lowest bit.
                if (hi_bit >= lo_bit)
                {
                    // The field keeps hi-lo+1 bits of the input, but it is shifted up by lo, not
                    // placed after the previous field; with lo=2, hi=5 it keeps 4 bits and shifts
                    // them left by 2, so the mask is 0b1111 and bits 2..5 of y are set.
                    mask &= (long)Math.Pow(2, (hi_bit - lo_bit + 1)) - 1;
                    res |= (mask << (int)lo_bit);
                }
            }

            // Negation happens only when bs is enabled and false; a disabled bs, or a true bs,
            // leaves the result positive.
            if ((Inputs["bs"].Status == TerminalStatus.Enabled) &&
               (!Inputs["bs"].Variable.GetBoolValue()))
                res = -res;

            Outputs["y"].Variable.SetInt64Value(res, ValueAttributes.NowAndGood);
        }

        /// <summary>
        /// The clone gets fresh terminals from the constructor, then has this instance's terminal
        /// state copied over them.
        /// </summary>
        public override RALROVO.EvaluationEngine.FBD.FunctionNode VirtualClone(Guid guid)
        {
            // Create a new instance of this class
            BD55_Int_CompositionNode newNode = new BD55_Int_CompositionNode(guid);
            // Copy the terminals of this class to the new instance
            base.CopyTerminals(newNode);
            // Return the new instance
            return newNode;
        }
        #endregion
    }
}
