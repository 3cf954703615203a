/*
 * Drives a three-point (open/close) actuator toward a 0–100 setpoint, timing each move from the
 * running-time parameter instead of watching the feedback continuously. Evaluate clamps the
 * setpoint, and when it differs from the remembered target by more than dx, Set compares feedback
 * with the target, raises open or close with its inverted pair, and stores a deadline proportional
 * to the distance. Once simulation time passes that deadline, Evaluate stops the outputs unless
 * RegulationProlonged finds the setpoint has moved further in the current direction, in which case
 * Set restarts the timing. m_desired_val and m_t_find_val_finite carry this state between calls,
 * and Initialize calls Stop so the block starts idle with its target equal to the feedback.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.Linq;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDHVAC
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// Three Point Control - The direct control of a template which has an open and close command output and
    /// a feedback signal that is compared to a desired value (setpoint).
    /// </summary>
    /// -----------------------------------------------------------------------------
    public class T4_ThreePointControlWithFeedbackNode : FunctionNode
    {
        /// <summary>
        /// Built once in CreateTerminals and returned by the overridden properties; every other
        /// method looks terminals up by name, so the names given there must match those lookups.
        /// </summary>
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;

        /// <summary>
        /// Simulation time by which the current move is expected to finish; Stop sets it to the
        /// current time, so while idle it never lies ahead of the clock.
        /// </summary>
        private double m_t_find_val_finite;
        /// <summary>
        /// Target of the running move, or the feedback captured by Stop; new setpoints are compared
        /// against it using the dx deadband.
        /// </summary>
        private double m_desired_val;
        /// <summary>
        /// Refreshed from the dx parameter on each Evaluate and clamped to be non-negative.
        /// </summary>
        private double dx;

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Creates the terminals.
        /// </summary>
        /// -----------------------------------------------------------------------------
        private void CreateTerminals()
        {
            // Create input terminals
            m_inputs = new TerminalCollection();
            // Setpoint input, mandatory, accepting a double or 64-bit integer variable with
            // default 0; Evaluate clamps it to 0–100 before use.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "x", null, 
                IVariable.CreateVariable(new DoubleVariable("x", "", 0, this), "x_default"), 
                TerminalStatus.Editable, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
            // Feedback input, compared directly against the clamped setpoint in Set and copied as
            // the target in Stop.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "fbk", null, IVariable.CreateVariable(new DoubleVariable("fbk", "", 0, this), "fbk_default"), TerminalStatus.Editable, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
            // Create output terminals
            m_outputs = new TerminalCollection();
            // The same variable object is passed both as the output value and as the manual value
            // variable; close and open start false, so the block starts with no motion.
            BoolVariable close = new BoolVariable("close", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "close", close, IVariable.CreateVariable(close, "close_man_val"), TerminalStatus.Editable, TerminalPresence.Optional, typeof(BoolVariable))));
            BoolVariable open = new BoolVariable("open", "", false, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "open", open, IVariable.CreateVariable(open, "open_man_val"), TerminalStatus.Editable, TerminalPresence.Optional, typeof(BoolVariable))));
            // nclose and nopen start true and are always written as the inverse of close and open;
            // they are hidden by default.
            BoolVariable nclose = new BoolVariable("nclose", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "nclose", nclose, IVariable.CreateVariable(nclose, "nclose_man_val"), TerminalStatus.Hidden, TerminalPresence.Optional, typeof(BoolVariable))));
            BoolVariable nopen = new BoolVariable("nopen", "", true, this);
            m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "nopen", nopen, IVariable.CreateVariable(nopen, "nopen_man_val"), TerminalStatus.Hidden, TerminalPresence.Optional, typeof(BoolVariable))));
            // Create parameters
            m_parameters = new TerminalCollection();
            // Overrun time in seconds, added to the deadline only when the target sits at either
            // end of the 0–100 range.
            DoubleVariable tover = new DoubleVariable("Tover", "s", 1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Tover", 
                tover, IVariable.CreateVariable(tover, "Tover_default"), 
                TerminalStatus.Hidden, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
            // Full-stroke running time in seconds; a move's delay is this value scaled by the
            // percentage distance between feedback and target.
            DoubleVariable trun = new DoubleVariable("Trun", "s", 10, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "Trun", trun, 
                IVariable.CreateVariable(trun, "Trun_default"), 
                TerminalStatus.Hidden, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
            // Deadband for setpoint changes; Evaluate starts a new move only when the setpoint
            // moves strictly more than this away from m_desired_val.
            DoubleVariable dxVariable = new DoubleVariable("dx", "", 1, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "dx", dxVariable, 
                IVariable.CreateVariable(dxVariable, "dx_default"), 
                TerminalStatus.Hidden, TerminalPresence.Mandatory, typeof(DoubleVariable), typeof(Int64Variable))));
            // Stays 0 until Initialize replaces it with the simulation clock.
            m_t_find_val_finite = 0;
            
            ((m_outputs["open"] as OutputTerminal)).Essential = true;
            ((m_outputs["close"] as OutputTerminal)).Essential = true;
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        /// -----------------------------------------------------------------------------
        public T4_ThreePointControlWithFeedbackNode(Guid guid)
            : base(guid)
        {
            // Terminals must exist before the properties or any evaluation can use them.
            this.CreateTerminals();
        }
        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        /// -----------------------------------------------------------------------------
        public T4_ThreePointControlWithFeedbackNode()
            : this(Guid.Empty)
        {
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Initialize.
        /// </summary>
        /// -----------------------------------------------------------------------------
        public override void Initialize(Environment environment, InitializationReason reason)
        {
            // Stop sets the same value again and also resets the target and outputs, so after
            // initialization the block is idle.
            m_t_find_val_finite = environment.CurrentSimulationTime;
            Stop(environment); 
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Input terminals.
        /// </summary>
        /// <value>The inputs.</value>
        /// -----------------------------------------------------------------------------
        public override TerminalCollection Inputs
        {
            get { return m_inputs; }
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Output terminals.
        /// </summary>
        /// <value>The outputs.</value>
        /// -----------------------------------------------------------------------------
        public override TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Parameters.
        /// </summary>
        /// <value>The parameters.</value>
        /// -----------------------------------------------------------------------------
        public override TerminalCollection Parameters
        {
            get { return m_parameters; }
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Evaluate.
        /// </summary>
        /// -----------------------------------------------------------------------------
        public override void Evaluate(Environment environment)
        {   double desired_val;
            //  1. Validations    ------------------------------------------------------
            desired_val = Math.Max(0, Math.Min(100, Inputs["x"].Variable.GetDoubleValue()));
            // A negative dx becomes 0, so any setpoint change at all then starts a new move.
            dx = Math.Max(0, Parameters["dx"].Variable.GetDoubleValue());
            
            // Evaluate running time parameter
            if (Parameters["Trun"].Variable.GetDoubleValue() < 0)
            {
                // A negative running time cannot yield a meaningful delay, so motion is switched
                // off instead.
                Stop(environment);
                // Returning here skips both the setpoint comparison and the deadline check, so a
                // negative Trun holds the outputs off on every evaluation.
                return;
            }

            // Evaluate change in setpoint
            if (Math.Abs(desired_val - m_desired_val) > dx)
            { Set(desired_val, environment); }
            // Evaluate regulation 
            if (environment.CurrentSimulationTime > m_t_find_val_finite && IsRegulating() && RegulationProlonged(environment) == false)
            { Stop (environment); }
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Set.
        /// </summary>
        /// -----------------------------------------------------------------------------
        private bool Set(double desired_val, Environment environment)
        {
            // Passes false, so the early-return branch in the three-argument overload is not taken
            // and this call returns true.
            return Set(desired_val, environment, false);
        }
 
        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Set.
        /// </summary>
        /// -----------------------------------------------------------------------------
        private bool Set(double desired_val, Environment environment, Boolean regulation_prolong)
        {
            double t_run, fbk, t_delay;
            //  1. Validations    ------------------------------------------------------
            m_desired_val = desired_val;
            // Calculate time delay 
            t_run = Parameters["Trun"].Variable.GetDoubleValue();
            // Feedback is read once when the move starts; later changes in it do not shorten the
            // running move.
            fbk =  Inputs["fbk"].Variable.GetDoubleValue();
            // Example: fbk 20, target 70, Trun 10 gives 0.01 × 50 × 10 = 5 seconds; when feedback
            // equals the target, the delay is 0.
            t_delay = 0.01 * Math.Abs(fbk - desired_val) * t_run;
            // The deadline is absolute simulation time, which Evaluate compares against the clock.
            m_t_find_val_finite = environment.CurrentSimulationTime + t_delay;
            // Only a call passing true can leave here, after m_desired_val and the deadline have
            // been updated but before the outputs change.
            if (regulation_prolong && t_delay < environment.CurrentSimulationTime)
            { return false; }

            // Targets within 0.001 of either end count as end positions, where the overrun time is
            // added to drive fully against the stop.
            if (desired_val < 0.001 || desired_val > 99.999)
            {
                // Overshoot 
                if (Parameters["Tover"].Variable.GetDoubleValue() > 0)
                { 
                    // Example: target 100, fbk 80, Trun 10, Tover 1 gives a 2 second delay plus 1,
                    // so the move runs for 3 seconds.
                    m_t_find_val_finite += Parameters["Tover"].Variable.GetDoubleValue();
                }
            }
            // Feedback above the target means closing; equal feedback falls through to the opening
            // branch with a zero delay.
            if (fbk > desired_val)
            {
                // Exactly one of close and open is raised, and each inverted output is written as
                // the opposite of its pair.
                Outputs["close"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                Outputs["open"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["nclose"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["nopen"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }
            else
            {
                // Opening: open and nclose true, close and nopen false.
                Outputs["close"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["open"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                Outputs["nclose"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                Outputs["nopen"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            // Reached by every call that does not take the early return.
            return true; 
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Stop.
        /// </summary>
        /// -----------------------------------------------------------------------------
        private void Stop(Environment environment)
        {
            // Taking the feedback as the target means the next setpoint change is measured against
            // where the actuator actually is.
            m_desired_val = Inputs["fbk"].Variable.GetDoubleValue();
            // Clearing the deadline to now keeps the deadline check from acting until Set starts a
            // new move.
            m_t_find_val_finite = environment.CurrentSimulationTime;
            // Both motion outputs go false and both inverted outputs true, the idle state that
            // IsRegulating reports as not regulating.
            Outputs["close"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["open"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            Outputs["nclose"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            Outputs["nopen"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);

        }
        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Is it regulated.
        /// </summary>
        /// -----------------------------------------------------------------------------
        private bool IsRegulating()
        {
            // Evaluate asks this only after the deadline has passed; because of short-circuiting,
            // RegulationProlonged, which may call Set, runs only when this returns true.
            if ((Outputs["close"].Variable.GetBoolValue() || Outputs["open"].Variable.GetBoolValue()))
            { return true; }
            return false;
        }
        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Evaluate whether it is regulation prolonged.
        /// </summary>
        /// -----------------------------------------------------------------------------
        private bool RegulationProlonged(Environment environment)
        {
            // This reads the input with the same 0–100 clamp that Evaluate applies, so it is
            // compared and passed to Set clamped.
            double desired_val = Math.Max(0, Math.Min(100, Inputs["x"].Variable.GetDoubleValue()));

            // Left arrow 
            if (IsLeftRegulating() && desired_val < m_desired_val)
            { return Set (desired_val, environment); }
            // Example: opening toward 60 with dx 1, a setpoint of 60.5 is too small a change for
            // Evaluate to start a move, but after the deadline it is above the target, so Set
            // restarts timing from the current feedback and returns true.
            if (IsRightRegulating() && desired_val > m_desired_val)
            { return Set (desired_val, environment); }
            // False makes Evaluate stop the outputs, which happens when the setpoint is unchanged
            // or has moved back against the current direction by no more than dx.
            return false;
        }
        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Test whether it is regulating in left direction.
        /// </summary>
        /// -----------------------------------------------------------------------------
        private bool IsLeftRegulating()
        {
            // Closing counts only when close is true and open is false; both raised counts as
            // neither direction.
            if (Outputs["close"].Variable.GetBoolValue() && !Outputs["open"].Variable.GetBoolValue())
            { return true; }
            return false;
        }
        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Test whether it is regulating in right direction.
        /// </summary>
        /// -----------------------------------------------------------------------------
        private bool IsRightRegulating()
        {
            // Mirror of the closing test for opening.
            if (!Outputs["close"].Variable.GetBoolValue() && Outputs["open"].Variable.GetBoolValue())
            { return true; }
            return false;
        }
        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Gets a copy of this instance.
        /// </summary>
        /// -----------------------------------------------------------------------------
        public override FunctionNode VirtualClone(Guid guid)
        {
            // The Guid constructor builds fresh terminal collections before the base copies
            // terminal settings onto the clone; m_desired_val and m_t_find_val_finite are not set
            // here.
            T4_ThreePointControlWithFeedbackNode clone = new T4_ThreePointControlWithFeedbackNode(guid);
            base.CopyTerminals(clone);
            return clone;
        }
    }
}
