/*
 * Computes the enthalpy of humid air from a temperature and a relative-humidity parameter and an
 * optional pressure input. The constructor builds every terminal collection. Evaluate then clamps
 * the parameters and derives the saturation water vapour pressure with a piecewise exponential
 * fit. From that it gets the moisture ratio and finally the enthalpy, writing all three to
 * outputs. No state is kept between evaluations apart from the terminals themselves, and
 * VirtualClone rebuilds the same terminal layout under a new Guid.
 */
using System;

using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
    /// <summary>
    /// T29 enthalpy of humid air
    /// H [kJ/kg] = 1.01*(T t[°C] - 0 °C) + (2500 + 1.872*(T t[°C] - 0 °C))*r [kg/kg]
    /// </summary>
    public class T29_EnthalpyNode : FunctionNode
    {
        /// <summary>
        /// Terminals are created in the constructor so Inputs, Outputs and Parameters are never
        /// null when Evaluate, VirtualClone or the parameterless constructor's callers use them.
        /// </summary>
        public T29_EnthalpyNode(Guid guid) : base(guid) { CreateTerminals(); }
        public T29_EnthalpyNode() : this(Guid.Empty) { }

        #region Initialization

        /// <summary>
        /// Left empty because Evaluate recomputes everything from the current terminal values on
        /// each call and caches nothing.
        /// </summary>
        public override void Initialize(Environment environment, InitializationReason reason)
        {
        }

        #endregion

        #region Terminals

        private void CreateTerminals()
        {
            // Inputs

            m_inputs = new TerminalCollection();

            // The pressure input defaults to 101325 Pa and accepts either a double or an Int64
            // variable, matching the fallback used in Evaluate.
            DoubleVariable pVariable = new DoubleVariable("p", "Pa", 101325, this);
            m_inputs.AddTerminal(new InputTerminal(
                TerminalParameters.CreateParameters(
                this,
                "p",
                null,
                IVariable.CreateVariable(pVariable, "p_default"),
                TerminalStatus.Editable,
                TerminalPresence.Optional,
                typeof(DoubleVariable), typeof(Int64Variable)
                )));

            // Outputs

            m_outputs = new TerminalCollection();

            // The pwater and r outputs are created with System status, while H uses Editable; each
            // output starts at 0 until the first Evaluate writes it.
            DoubleVariable pwaterVariable = new DoubleVariable("pwater", "Pa", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this,
                "pwater",
                pwaterVariable,
                IVariable.CreateVariable(pwaterVariable, "pwater_man_val"),
                TerminalStatus.System,
                TerminalPresence.Optional,
                typeof(DoubleVariable)
                )));

            DoubleVariable rVariable = new DoubleVariable("r", "-", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this,
                "r",
                rVariable,
                IVariable.CreateVariable(rVariable, "r_man_val"),
                TerminalStatus.System,
                TerminalPresence.Optional,
                typeof(DoubleVariable)
                )));

            DoubleVariable hVariable = new DoubleVariable("H", "kJ/kg", 0, this);
            m_outputs.AddTerminal(new OutputTerminal(
                TerminalParameters.CreateParameters(
                this,
                "H",
                hVariable,
                IVariable.CreateVariable(hVariable, "H_man_val"),
                TerminalStatus.Editable,
                TerminalPresence.Optional,
                typeof(DoubleVariable)
                )));
            
            // Parameters

            m_parameters = new TerminalCollection();

            // The parameters default to 22 °C and 70 % RH, so an unwired node still produces a
            // result of about 51.6 kJ/kg at standard pressure.
            DoubleVariable tempVariable = new DoubleVariable("temp", "°C", 22, this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(
                this,
                "temp",
                tempVariable,
                IVariable.CreateVariable(tempVariable, "temp_default"),
                TerminalStatus.Editable,
                TerminalPresence.Optional,
                typeof(DoubleVariable), typeof(Int64Variable)
                )));

            DoubleVariable rhVariable = new DoubleVariable("RH", "%", 70, this);
            m_parameters.AddTerminal(new ParameterTerminal(
                TerminalParameters.CreateParameters(
                this,
                "RH",
                rhVariable,
                IVariable.CreateVariable(rhVariable, "RH_default"),
                TerminalStatus.Editable,
                TerminalPresence.Optional,
                typeof(DoubleVariable), typeof(Int64Variable)
                )));
        }

        #endregion

        #region Inputs and Outputs

        public override TerminalCollection Inputs { get { return m_inputs; } }
        public override TerminalCollection Outputs { get { return m_outputs; } }
        public override TerminalCollection Parameters { get { return m_parameters; } }

        #endregion

        #region Evaluate

        public override void Evaluate(Environment environment)
        {
            // Pressure is optional
            // If not specified we assume default p = 101325
            double P = 101325;  // p ambient pressure in Pa
            // The input value is read only when the terminal's status is Editable; in any other
            // status the local 101325 Pa is used whatever the input variable holds.
            if (Inputs["p"].Status == TerminalStatus.Editable)
            {
                // Get Pressure input [Pa]
                P = Inputs["p"].Variable.GetDoubleValue();
            }

            // Get RH input [0-1]
            double phi = Math.Min(100, Math.Max(0, Parameters["RH"].Variable.GetDoubleValue())) / 100.0;
            // Get Temperature input [°C]
            double T = Math.Max(-230, Parameters["temp"].Variable.GetDoubleValue());

            // Water vapor pressure in Pa, t temperature in °C
            // t<0°C:  Ps(t) = exp(28.557 - 5951.38855/(268.78 + t))
            // t>=0°C: Ps(t) = exp(23.58 - 4044.6/(235.628 + t))

            // Calc water vapor pressure PWater in Pa
            double PWater = 1.0;
            // By this point RH has been clamped to 0..100 and scaled to 0..1, and T has been
            // floored at -230 °C. That floor keeps the freezing-branch denominator 268.78 + T at
            // 38.78 or more, so it stays positive.
            if (T < 0)
            {
                // Below 0 °C the fit with constants 28.557 and 5951.38855 is used; at -10 °C the
                // denominator is 258.78.
                PWater = Math.Exp(28.557 - 5951.38855 / (268.78 + T));
            }
            else
            {
                // Worked example for the defaults: 4044.6 / 257.628 ≈ 15.70, so Ps = exp(7.88) ≈
                // 2645 Pa. With φ = 0.7, the product φ·Ps ≈ 1852, giving r ≈ 0.622·1852 / 99473 ≈
                // 0.0116 kg/kg. H ≈ 22.22 + 2541.2·0.0116 ≈ 51.6 kJ/kg.
                PWater = Math.Exp(23.58 - 4044.6 / (235.628 + T));
            }

            // Formula for moisture ratio:
            // r [kg/kg] = 0.622 * φ * Ps(t) / (p - φ * Ps(t))

            // Calc moisture ratio for given p temp Tf
            double r = 0.622 * phi * PWater / (P - phi * PWater);

            // Calc enthalpy 
            double H = 1.01 * T + (2500 + 1.872 * T) * r;

            // Assign Output water vapor pressure
            Outputs["pwater"].Variable.SetDoubleValue(PWater, ValueAttributes.NowAndGood);

            // Assign Output moisture ratio
            Outputs["r"].Variable.SetDoubleValue(r, ValueAttributes.NowAndGood);

            // Assign Output enthalpy
            Outputs["H"].Variable.SetDoubleValue(H, ValueAttributes.NowAndGood);
        }

        #endregion

        #region VirtualClone - Create a copy of this node in a different environment

        /// <summary>
        /// The clone gets fresh terminals from the constructor first, and only then is passed to
        /// CopyTerminals. The target terminals must exist before anything is copied onto them.
        /// </summary>
        public override FunctionNode VirtualClone(Guid guid)
        {
            T29_EnthalpyNode node = new T29_EnthalpyNode(guid);

            CopyTerminals(node);
            return node;
        }

        #endregion

        #region Variables

        /// <summary>
        /// Assigned only in CreateTerminals and exposed through the read-only overrides; Evaluate
        /// looks terminals up in them by name ("p", "RH", "temp", "pwater", "r", "H").
        /// </summary>
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        #endregion
    }
}
