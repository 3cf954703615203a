/*
 * Computes the integer quotient of input x by parameter A on each evaluation, and also writes the
 * remainder to mod, a sign pair bs/bsn and an error flag err. CreateTerminals registers every
 * input, output and parameter by name. Evaluate looks each of them up again by those exact names,
 * so a renamed terminal must be renamed in both places. Division by zero never throws: it sets err
 * and writes either errval or Int64.MaxValue to y. VirtualClone builds a fresh node with its own
 * terminals and then copies this node's terminal values into it.
 */
using System;

using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;


namespace RALROVO.AlvoTix.FBDBoxes
{
    /// <summary>
    /// IntegerDivNode class implements integer division.
    /// </summary>
    public class B77_IntegerDivNode : EvaluationEngine.FBD.FunctionNode
    {
        #region Node State

        /// <summary>
        /// These three collections are the node's only fields; the Inputs, Outputs and Parameters
        /// overrides expose them to the engine.
        /// </summary>
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        #endregion


        #region Helper Methods

        /// <summary>
        /// Runs once per constructor call and replaces all three collections, so a node never
        /// shares terminal objects with another node.
        /// </summary>
        private void CreateTerminals()
        {
            // Allocate input terminal collection
            m_inputs = new TerminalCollection();

            Int64Variable inputVar0 =
                new Int64Variable("x", "", 0, this);

            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
                this,
                "x",
                null,
                IVariable.CreateVariable(inputVar0, "x_default"), // Default value.
                TerminalStatus.Visible, // Presence.
                TerminalPresence.Optional, // Usage.
                typeof(Int64Variable)))); // Supported data types.

            // errval is mandatory but starts Invisible, and Evaluate reads it only while its
            // terminal status is Visible.
            Int64Variable inputVar1 =
                new Int64Variable("errval", "", 0, this);
          
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
                this,
                "errval",
                null,
                IVariable.CreateVariable(inputVar1, "errval_default"), // Default value.
                TerminalStatus.Invisible, // Presence.
                TerminalPresence.Mandatory, // Usage.
                typeof(Int64Variable)))); // Supported data types.

            // Allocate output terminal collection
            m_outputs = new TerminalCollection();

            Int64Variable outputVar0 =
                new Int64Variable("y", "", 0, this);

            // Output terminals receive their own variable as the value holder, whereas input
            // terminals pass null and rely on the default variable.
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,
                "y",
                outputVar0,
                IVariable.CreateVariable(outputVar0, "y_man_val"),
                TerminalStatus.Visible, // Presence.
                TerminalPresence.Mandatory, // Usage.
                typeof(Int64Variable)))); // Data type.

            // bs starts true and bsn starts false, which matches what Evaluate writes for a zero
            // or positive quotient.
            BoolVariable outputVar1 =
                new BoolVariable("bs", "", (Boolean)true, this);
            
          m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,
                "bs",
                outputVar1,
                IVariable.CreateVariable(outputVar1, "bs_man_val"),
                TerminalStatus.Invisible, // Presence.
                TerminalPresence.Mandatory, // Usage.
                typeof(BoolVariable)))); // Data type.

            BoolVariable outputVar4 =
                new BoolVariable("bsn", "", (Boolean)false, this);
            
          m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,
                "bsn",
                outputVar4,
                IVariable.CreateVariable(outputVar4, "bsn_man_val"),
                TerminalStatus.Invisible, // Presence.
                TerminalPresence.Mandatory, // Usage.
                typeof(BoolVariable)))); // Data type.

            Int64Variable outputVar2 =
                new Int64Variable("mod", "", 0, this);
            
          m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,
                "mod",
                outputVar2,
                IVariable.CreateVariable(outputVar2, "mod_man_val"),
                TerminalStatus.Invisible, // Presence.
                TerminalPresence.Mandatory, // Usage.
                typeof(Int64Variable)))); // Data type.

            BoolVariable outputVar3 =
                new BoolVariable("err", "", (Boolean)false, this);

          m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                this,
                "err",
                outputVar3,
                IVariable.CreateVariable(outputVar3, "err_man_val"),
                TerminalStatus.Visible, // Presence.
                TerminalPresence.Mandatory, // Usage.
                typeof(BoolVariable)))); // Data type.

            // Allocate parameter terminal collection
            m_parameters = new TerminalCollection();

            // A defaults to 1, so an unconfigured node passes x through unchanged with mod 0.
            Int64Variable paramVar0 =
                new Int64Variable("A", "", 1, this);

            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this,
                "A",
                paramVar0,
                IVariable.CreateVariable(paramVar0, "A_default"), // Default value.
                TerminalStatus.Visible, // Presence.
                TerminalPresence.Mandatory, // Usage.
                typeof(Int64Variable)))); // Default data type, supported data types.
        }

        public B77_IntegerDivNode(System.Guid guid)
            : base(guid)
        {
            CreateTerminals();
        }

        /// <summary>
        /// Delegates with Guid.Empty so that terminals are still created by the guid constructor.
        /// </summary>
        public B77_IntegerDivNode()
            : this(System.Guid.Empty)
        {
        }

        #endregion /* Node Construction */

        #region FunctionNode Interface

        /// <summary>
        /// Left empty because the result depends only on the current inputs and A, with nothing
        /// carried between evaluations.
        /// </summary>
        public override void Initialize(
            EvaluationEngine.FBD.Environment environment,
            EvaluationEngine.FBD.InitializationReason reason)
        {
        }

        public override TerminalCollection Inputs { get { return m_inputs; } }
        public override TerminalCollection Outputs { get { return m_outputs; } }
        public override TerminalCollection Parameters { get { return m_parameters; } }

        public override void Evaluate(EvaluationEngine.FBD.Environment environment)
        {
            // Read inputs.
            Int64 A = Parameters["A"].Variable.GetInt64Value();

            // The zero check comes first so that neither x / A nor x % A can ever run with A equal
            // to 0.
            if (A == 0)
            {
              // Only the terminal's Status is tested here. While errval stays Invisible, its value
              // is ignored and y falls back to Int64.MaxValue.
              if (Inputs["errval"].Status == TerminalStatus.Visible)
              {
                  Outputs["y"].Variable.SetInt64Value(Inputs["errval"].Variable.GetInt64Value(), ValueAttributes.NowAndGood);
                    
              }
              else
              {
                  Outputs["y"].Variable.SetInt64Value(Int64.MaxValue, ValueAttributes.NowAndGood);
              }

              // The error branch writes every output, not just y, so no output keeps a value from
              // a previous evaluation.
              Outputs["mod"].Variable.SetInt64Value(0, ValueAttributes.NowAndGood);
              Outputs["err"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

              Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
              Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            else
            {
              Int64 x = Inputs["x"].Variable.GetInt64Value();
              
                // A == -1 is handled by negation because by the C# spec Int64.MinValue / -1
                // overflows and may throw. unchecked(-Int64.MinValue) instead yields
                // Int64.MinValue again. Other divisors truncate toward zero, for example x = -7
                // and A = 2 give y = -3.
                Int64 y = (A == -1) ? unchecked(-x) : x / A;

              Outputs["y"].Variable.SetInt64Value(y, ValueAttributes.NowAndGood);
              // The remainder takes the sign of x, for example x = -7 and A = 2 give mod = -1.
              // With A == -1 the remainder is always 0, which also avoids Int64.MinValue % -1.
              Outputs["mod"].Variable.SetInt64Value((A == -1) ? 0 : x % A, ValueAttributes.NowAndGood);
              Outputs["err"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);

              // bs is true for a zero or positive quotient and bsn is always its opposite. For
              // example, x = 7 and A = -1 give y = -7, so bs is false and bsn is true.
              if (y >= 0)
              {
                Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);              
                Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
              }
              else
              {
                Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);              
                Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
              }

            }
        }

        /// <summary>
        /// The terminals built by the guid constructor are only defaults; CopyTerminals then
        /// carries over this node's current terminal values.
        /// </summary>
        public override EvaluationEngine.FBD.FunctionNode VirtualClone(System.Guid guid)
        {
            // Create a new instance of B77_IntegerDivNode with a given guid.
            B77_IntegerDivNode guidnode = new B77_IntegerDivNode(guid);

            // Create clones of itself's terminals & get set values
            CopyTerminals(guidnode);

            return guidnode;
        }

        #endregion /* FunctionNode Interface */
    }
}
