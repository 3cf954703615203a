/*
 * Estimates how many minutes ahead heating should start and stop to reach a comfort temperature.
 * It also learns the heating and cooling rates behind those estimates from observed temperature
 * changes. CreateTerminals builds the input, output and parameter collections once per instance,
 * and the Inputs, Outputs and Parameters properties hand those same collections to the engine.
 * Each Evaluate call reads the terminals and turns the gap to the comfort value into start and
 * stop advances. When learning is enabled it times each heating or cooling phase and blends the
 * measured rate into the ton and toff outputs, whose stored values become the next call's starting
 * point.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;


using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDHVAC
{
	/// <summary>
	/// Function block whose only per-instance memory beyond its terminal collections is the
	/// learning state declared above Evaluate.
	/// </summary>
	public class T21_DynamicsIdentification : RALROVO.EvaluationEngine.FBD.FunctionNode
	{

		#region Declarations

		/// <summary>
		/// Built once by CreateTerminals; Evaluate looks inputs up by name, so the names given
		/// there must match the strings used in Evaluate.
		/// </summary>
		RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_inputs;
		RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_outputs;
		RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_parameters;

		#endregion Declarations

		#region Constructors

		/// <summary>
		/// Fills all three collections; the constructor calls it, so the properties are never null
		/// after construction. Each block pairs a variable carrying the unit and initial value with
		/// a terminal marked Required/Permanent or Optional/Optional.
		/// </summary>
		private void CreateTerminals()
		{

			// Inputs

			m_inputs = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();

			{
				// Heating mode flag, default false; a change of this value between evaluations is
				// what starts a learning phase.
				RALROVO.EvaluationEngine.FBD.Variables.BoolVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("heating", "", false, this);
				m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "heating", null, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "heating_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable))));
			}

			{
				// Measured room temperature; optional, so an unwired terminal falls back to its
				// initial value of 0.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("x", "°C", 0, this);
				m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "x", null, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "x_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Optional, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Optional, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				// Comfort target, default 22 °C, used both for the advances and as the end of a
				// heating phase.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("comf", "°C", 22, this);
				m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "comf", null, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "comf_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Optional, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Optional, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				// Setback temperature, default 19 °C, only used to decide when a cooling phase
				// starts and ends.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("setback", "°C", 19, this);
				m_inputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.InputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "setback", null, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "setback_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			// Outputs

			m_outputs = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();

			{
				// Output variables are passed as the terminal's own variable, so values Evaluate
				// writes here are what downstream blocks read.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("startadv", "min", 0, this);
				m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "startadv", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "startadv_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Optional, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Optional, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("stopadv", "min", 0, this);
				m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "stopadv", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "stopadv_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Optional, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Optional, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				// Also read back by Evaluate as the current heating rate when usedef is false, so
				// it serves as persistent storage of the learned value.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("ton", "K/h", 1, this);
				m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "ton", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "ton_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				// Same role as ton, for the cooling rate used by stopadv.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("toff", "K/h", 1, this);
				m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "toff", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "toff_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("lrntime", "min", 0, this);
				m_outputs.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "lrntime", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "lrntime_man_val"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			// Parameters

			m_parameters = new RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection();

			{
				// Default true, so a new block uses the fixed tondef/toffdef rates and does no
				// learning until this is switched off.
				RALROVO.EvaluationEngine.FBD.Variables.BoolVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("usedef", "", true, this);
				m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "usedef", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "usedef_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable))));
			}

			{
				// Fallback heating rate, also used whenever the working rate leaves the 0.1–100
				// K/h window in Evaluate.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("tondef", "K/h", 1, this);
				m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "tondef", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "tondef_man_val"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("toffdef", "K/h", 1, this);
				m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "toffdef", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "toffdef_man_val"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				// A phase shorter than this many minutes is discarded instead of updating the
				// rate.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("min_time", "min", 10, this);
				m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "min_time", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "min_time_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				// Heating phase ends once x rises above comf minus this offset.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("comfof", "K", 0.5, this);
				m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "comfof", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "comfof_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				// Cooling phase ends once x drops below setback plus this offset.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("setbackof", "K", 0.5, this);
				m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "setbackof", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "setbackof_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}

			{
				// Weight of a new measurement in the rate blend; Evaluate clamps it to 0.01–1.
				RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable variable = new RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable("filter", "", 0.3, this);
				m_parameters.AddTerminal(new RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal(RALROVO.EvaluationEngine.FBD.Terminals.TerminalParameters.CreateParameters(this, "filter", variable, RALROVO.EvaluationEngine.FBD.Variables.IVariable.CreateVariable(variable, "filter_default"), RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Required, RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.Permanent, typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))));
			}
		}

		/// <summary>
		/// Terminals must exist before the engine touches Inputs, Outputs or Parameters, hence the
		/// call here.
		/// </summary>
		public T21_DynamicsIdentification(Guid guid) : base(guid)
		{
			CreateTerminals();
		}

		/// <summary>
		/// Parameterless form delegates with Guid.Empty.
		/// </summary>
		public T21_DynamicsIdentification() : this(Guid.Empty)
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Leaves the learning fields untouched, so phase timing and mode history carry over across
		/// initialization calls.
		/// </summary>
		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
		{
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// Returns the collection built in the constructor rather than a copy.
		/// </summary>
		public override TerminalCollection Inputs
		{
			get
			{
				return m_inputs;
			}
		}

		public override TerminalCollection Outputs
		{
			get
			{
				return m_outputs;
			}
		}

		public override TerminalCollection Parameters
		{
			get
			{
				return m_parameters;
			}
		}

		#endregion Properties

		#region Evaluation

		/// <summary>
		/// Heating flag seen on the previous Evaluate; starts false, so a first call with heating
		/// true opens a phase while a first call with heating false does not.
		/// </summary>
		private bool m_last_mode;
		/// <summary>
		/// Start of the current phase; until a phase opens it stays at DateTime.MinValue, making
		/// elapsed times huge.
		/// </summary>
		private DateTime learnig_beg_time = DateTime.MinValue;
		/// <summary>
		/// Temperature at phase start, the reference for the measured rate.
		/// </summary>
		private double learnig_beg_temp = Double.NaN;
		/// <summary>
		/// True while a heating phase is in progress and still eligible to produce a rate.
		/// </summary>
		private bool learning_heating;
		private bool learning_cooling;

        /// <summary>
        /// Reads every value fresh on each call, derives advances, optionally learns rates, and
        /// finally records the heating flag for the next call's change detection.
        /// </summary>
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
            // Wall-clock UTC time, so learned rates depend on real elapsed time between calls, not
            // on a step counter.
            DateTime now = DateTime.UtcNow;
			bool heating = ((BoolVariable)Inputs["heating"].Variable).GetBoolValue();
			double x = ((DoubleVariable)Inputs["x"].Variable).GetDoubleValue();
			double comf = ((DoubleVariable)Inputs["comf"].Variable).GetDoubleValue();
			double sb = ((DoubleVariable)Inputs["setback"].Variable).GetDoubleValue();
			double tmin = ((DoubleVariable)Parameters["min_time"].Variable).GetDoubleValue();
			double comfof = ((DoubleVariable)Parameters["comfof"].Variable).GetDoubleValue();
			double sbof = ((DoubleVariable)Parameters["setbackof"].Variable).GetDoubleValue();
			bool use_default = ((BoolVariable)Parameters["usedef"].Variable).GetBoolValue();
			double filter = ((DoubleVariable)Parameters["filter"].Variable).GetDoubleValue();

			// With learning on, the previous output value is the working rate, so each learned
			// update builds on the last one.
			double tref_on = use_default ? ((DoubleVariable)Parameters["tondef"].Variable).GetDoubleValue() : ((DoubleVariable)Outputs["ton"].Variable).GetDoubleValue();
			double tref_off = use_default ? ((DoubleVariable)Parameters["toffdef"].Variable).GetDoubleValue() : ((DoubleVariable)Outputs["toff"].Variable).GetDoubleValue();

            double min_tref_val = 0.1;
			double max_tref_val = 100;
			// Rates outside 0.1–100 K/h fall back to the default parameter; a NaN passes through
			// because both comparisons are false for NaN.
			if (tref_on < min_tref_val || tref_on > max_tref_val)
			{
				tref_on = ((DoubleVariable)Parameters["tondef"].Variable).GetDoubleValue();
			}

			if (tref_off < min_tref_val || tref_off > max_tref_val)
			{
				tref_off = ((DoubleVariable)Parameters["toffdef"].Variable).GetDoubleValue();
			}

			// Keeps the blend weight in 0.01–1 so each measurement has some effect and the blend
			// never extrapolates.
			filter = Math.Max(0.01, Math.Min(filter, 1));

			// Estimation
			double stadv = -1;
			// -1 marks "not applicable": below comfort only stadv is computed, above only spadv,
			// and at exactly comf both stay -1.
			double spadv = -1;

			if (x < comf)
			{
				// Divides the gap in K by the rate in K/min. Example: comf 22, x 20, rate 3 K/h
				// gives 2 / 0.05 = 40 minutes.
				stadv = (comf - x) / (tref_on / 60);
			}
			if (x > comf)
			{
				// Example: x 23, comf 22, toff 1.5 K/h gives 1 / 0.025 = 40 minutes.
				spadv = (x - comf) / (tref_off / 60);
			}

			Outputs["startadv"].Variable.SetDoubleValue(stadv, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
			Outputs["stopadv"].Variable.SetDoubleValue(spadv, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);

			// Default mode republishes the fixed rates, so turning learning on later starts from
			// the defaults already stored in ton and toff.
			if (use_default)
			{
				Outputs["ton"].Variable.SetDoubleValue(tref_on, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
				Outputs["toff"].Variable.SetDoubleValue(tref_off, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
				// Reports tmin - 1, the same idle value used when no phase is running in learning
				// mode.
				Outputs["lrntime"].Variable.SetDoubleValue(tmin - 1, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
			}
			else
			{
                // A phase opens only on a change of the heating flag, so staying in one mode never
                // restarts timing.
                if (m_last_mode != heating)
				{
					learnig_beg_time = now;
					learnig_beg_temp = x;

					// Heating is learned only if it starts below comfort, and cooling only if it
					// starts above setback; otherwise there is nothing to measure.
					learning_heating = heating && x < comf;
					learning_cooling = !heating && x > sb;
				}

				// Elapsed time since the phase opened, reused for the minimum-duration check and
				// the rate.
				TimeSpan ls_time = new TimeSpan(now.Ticks - learnig_beg_time.Ticks);

				// Ends the heating phase once x is within comfof of comfort. Example: comf 22,
				// comfof 0.5 ends it above 21.5.
				if (learning_heating && x > (comf - comfof))
				{
					if (ls_time.TotalMinutes > tmin)
					{
						// Rise in K over elapsed hours. Example: 19 to 21.6 in 60 minutes gives
						// 2.6 K/h; with filter 0.3 and rate 1 the blend is 0.78 + 0.7 = 1.48 K/h.
						double lton = (x - learnig_beg_temp) / ls_time.TotalHours;
						tref_on = ((lton * filter) + (1 - filter) * tref_on);
						Outputs["ton"].Variable.SetDoubleValue(tref_on, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
					}

					// Cleared even when the phase was too short, so one phase yields at most one
					// update.
					learning_heating = false;
				}

				// Mirror of the heating case: ends once x falls within setbackof of setback.
				if (learning_cooling && x < (sb + sbof))
				{
					if (ls_time.TotalMinutes > tmin)
					{
						// Drop in K over elapsed hours, blended into toff the same way as ton.
						double ltoff = (learnig_beg_temp - x) / ls_time.TotalHours;
						tref_off = (ltoff * filter) + (1 - filter) * tref_off;
						Outputs["toff"].Variable.SetDoubleValue(tref_off, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
					}

					learning_cooling = false;
				}

                // While a phase runs this is elapsed minutes minus tmin, negative until the
                // minimum time is reached (4 minutes in with tmin 10 gives -6). When no phase runs
                // it is tmin - 1.
                double remTime = learning_heating || learning_cooling ? (new TimeSpan(now.Ticks - learnig_beg_time.Ticks).TotalMinutes - tmin) : (tmin - 1);
				Outputs["lrntime"].Variable.SetDoubleValue(remTime, RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood);
			}

			// Must come after the change check above, or a mode change would never be detected.
			m_last_mode = heating;		
		}

		#endregion Evaluation

		#region VirtualClone

		/// <summary>
		/// Builds a new instance with the given id and passes it to CopyTerminals before returning
		/// it.
		/// </summary>
		public override FunctionNode VirtualClone(Guid guid)
		{
			T21_DynamicsIdentification clone = new T21_DynamicsIdentification(guid);
			CopyTerminals(clone);
			return clone;
		}
		#endregion VirtualClone
	}

}
