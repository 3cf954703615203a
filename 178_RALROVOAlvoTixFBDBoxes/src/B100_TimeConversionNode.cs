/*
 * Converts a duration given as seconds, minutes, hours, days, months and years into one total of
 * seconds, then splits that total back into calendar-style units. Evaluate adds up only the
 * enabled inputs, scaling each to seconds and clamping each term at zero. It then walks the
 * outputs from years down to seconds. Each enabled output takes the whole count of its unit and
 * passes the remainder on. A disabled output leaves its share in the remainder, so it is counted
 * by the next smaller enabled unit. Months count as 30 days and years as 365.25 days, both on the
 * way in and on the way out.
 */
namespace RALROVO.AlvoTix.FBDBoxes
{
	using System;

	using RALROVO.EvaluationEngine.FBD;
	using RALROVO.EvaluationEngine.FBD.Terminals;
	using RALROVO.EvaluationEngine.FBD.Variables;
	using Environment = RALROVO.EvaluationEngine.FBD.Environment;

	public class B100_TimeConversionNode : FunctionNode
	{
		// Collections of inputs and outputs
		private TerminalCollection m_inputs;
		/// <summary>
		/// These three collections are filled once by CreateTerminals from the constructor, and the
		/// overridden properties return them unchanged.
		/// </summary>
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;

		private void CreateTerminals()
		{
			//
			// Inputs
			//
			m_inputs = new TerminalCollection();
			// Each input defaults to a zero Int64Variable. Only hour, day and mon start Enabled;
			// sec, min and year start Disabled, and Evaluate ignores a disabled input.
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "sec", null, IVariable.CreateVariable(new Int64Variable("sec", "s", 0, this), "sec_default"), TerminalStatus.Disabled, TerminalPresence.Present, typeof(Int64Variable))));
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "min", null, IVariable.CreateVariable(new Int64Variable("min", "", 0, this), "min_default"), TerminalStatus.Disabled, TerminalPresence.Present, typeof(Int64Variable))));
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "hour", null, IVariable.CreateVariable(new Int64Variable("hour", "", 0, this), "hour_default"), TerminalStatus.Enabled, TerminalPresence.Present, typeof(Int64Variable))));
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "day", null, IVariable.CreateVariable(new Int64Variable("day", "", 0, this), "day_default"), TerminalStatus.Enabled, TerminalPresence.Present, typeof(Int64Variable))));
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "mon", null, IVariable.CreateVariable(new Int64Variable("mon", "", 0, this), "mon_default"), TerminalStatus.Enabled, TerminalPresence.Present, typeof(Int64Variable))));
			m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this, "year", null, IVariable.CreateVariable(new Int64Variable("year", "", 0, this), "year_default"), TerminalStatus.Disabled, TerminalPresence.Present, typeof(Int64Variable))));

			//
			// Outputs
			//
			m_outputs = new TerminalCollection();
			// The same Int64Variable is used both as the output's live variable and as the source
			// of its manual value. Only ysec starts Enabled, so by default the node outputs the
			// plain total in seconds.
			Int64Variable ysec = new Int64Variable("ysec", "s", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "ysec", ysec, IVariable.CreateVariable(ysec, "ysec_man_val"), TerminalStatus.Enabled, TerminalPresence.Present, typeof(Int64Variable))));
			Int64Variable ymin = new Int64Variable("ymin", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "ymin", ymin, IVariable.CreateVariable(ymin, "ymin_man_val"), TerminalStatus.Disabled, TerminalPresence.Present, typeof(Int64Variable))));
			Int64Variable yhour = new Int64Variable("yhour", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "yhour", yhour, IVariable.CreateVariable(yhour, "yhour_man_val"), TerminalStatus.Disabled, TerminalPresence.Present, typeof(Int64Variable))));
			Int64Variable yday = new Int64Variable("yday", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "yday", yday, IVariable.CreateVariable(yday, "yday_man_val"), TerminalStatus.Disabled, TerminalPresence.Present, typeof(Int64Variable))));
			Int64Variable ymon = new Int64Variable("ymon", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "ymon", ymon, IVariable.CreateVariable(ymon, "ymon_man_val"), TerminalStatus.Disabled, TerminalPresence.Present, typeof(Int64Variable))));
			Int64Variable yyear = new Int64Variable("yyear", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "yyear", yyear, IVariable.CreateVariable(yyear, "yyear_man_val"), TerminalStatus.Disabled, TerminalPresence.Present, typeof(Int64Variable))));

			//
			// Parameters
			//
			m_parameters = new TerminalCollection();
		}

		/// <summary>
		/// Every terminal is created here, so a node is usable right after construction.
		/// </summary>
		public B100_TimeConversionNode(System.Guid guid) : base(guid)
		{
			CreateTerminals();
		}

		/// <summary>
		/// Uses Guid.Empty as the identity.
		/// </summary>
		public B100_TimeConversionNode() : this(Guid.Empty)
		{
		}

		// Initialize this function node
		public override void Initialize(Environment environment, InitializationReason reason)
		{
		}

		public override TerminalCollection Inputs
		{
			get {return m_inputs;}
		}

		public override TerminalCollection Outputs
		{
			get { return m_outputs;}
		}

		public override TerminalCollection Parameters
		{
			get { return m_parameters; }
		}

		// Evaluate
		public override void Evaluate(Environment environment)
		{
			// Execute time conversion in seconds
			long sec = 0;
			
			// Check the second input
			if (Inputs["sec"].Status == TerminalStatus.Enabled)
			{
				// Each term is clamped with Math.Max after scaling, so a negative input adds
				// nothing instead of reducing the total. For example, hour = -2 with day = 1 gives
				// 86400, not 79200.
				sec += Math.Max(0, Inputs["sec"].Variable.GetInt64Value());
			}
			
			// Check the minut input
			if (Inputs["min"].Status == TerminalStatus.Enabled)
			{
				sec += Math.Max(0, 60 * Inputs["min"].Variable.GetInt64Value());
			}
			
			// Check the hour input
			if (Inputs["hour"].Status == TerminalStatus.Enabled)
			{
				sec += Math.Max(0, 3600 * Inputs["hour"].Variable.GetInt64Value());
			}
			
			// Check the day input
			if (Inputs["day"].Status == TerminalStatus.Enabled)
			{
				sec += Math.Max(0, 86400 * Inputs["day"].Variable.GetInt64Value());
			}

			// Check the month input
			if (Inputs["mon"].Status == TerminalStatus.Enabled)
			{
				// A month is taken as 30 days: 30 * 86400 = 2592000 seconds.
				sec += Math.Max(0, 2592000 * Inputs["mon"].Variable.GetInt64Value());
			}
			
			// Check the year input
			if (Inputs["year"].Status == TerminalStatus.Enabled)
			{
				// A year is taken as 365.25 days: 365.25 * 86400 = 31557600 seconds.
				sec += Math.Max(0, 31557600 * Inputs["year"].Variable.GetInt64Value());
			}
			
			// Each enabled output's block overwrites sum with its own quotient. Only sec carries
			// state from one unit to the next.
			long sum = 0;

			// Calculate the output - year
			if (Outputs["yyear"].Status == TerminalStatus.Enabled)
			{
				sum = sec / 31557600;
				// 1461 * 6 * 3600 equals 31557600, so this removes exactly the whole years counted
				// in sum. For example, 40000000 s gives yyear = 1 and leaves 8442400 s for the
				// smaller units.
				sec = sec - (sum * 1461 * 6 * 3600);
				Outputs["yyear"].Variable.SetInt64Value(sum, ValueAttributes.NowAndGood);
			}
			
			// Calculate the output - month 
			if (Outputs["ymon"].Status == TerminalStatus.Enabled)
			{
				// This runs on whatever the year step left over, or on the full total if yyear is
				// disabled. For example, 8442400 s gives ymon = 3 with 666400 s remaining.
				sum = sec / 2592000;
				sec = sec - (sum * 30 * 24 * 3600);
				Outputs["ymon"].Variable.SetInt64Value(sum, ValueAttributes.NowAndGood);
			}
			
			// Calculate the output - day 
			if (Outputs["yday"].Status == TerminalStatus.Enabled)
			{
				// For example, 666400 s gives yday = 7 with 61600 s remaining. If yday were
				// disabled, those 7 days would pass into yhour as 168 extra hours.
				sum = sec / 86400;
				sec = sec - (sum * 24 * 3600);
				Outputs["yday"].Variable.SetInt64Value(sum, ValueAttributes.NowAndGood);
			}

			// Calculate the output - hour 
			if (Outputs["yhour"].Status == TerminalStatus.Enabled)
			{
				// For example, 61600 s gives yhour = 17 with 400 s remaining.
				sum = sec / 3600;
				sec = sec - (sum * 3600);
				Outputs["yhour"].Variable.SetInt64Value(sum, ValueAttributes.NowAndGood);
			}
			
			// Calculate the output - minute 
			if (Outputs["ymin"].Status == TerminalStatus.Enabled)
			{
				// For example, 400 s gives ymin = 6 with 40 s remaining.
				sum = sec / 60;
				sec = sec - (sum * 60);
				Outputs["ymin"].Variable.SetInt64Value(sum, ValueAttributes.NowAndGood);
			}
			
			// Calculate the output - second 
			if (Outputs["ysec"].Status == TerminalStatus.Enabled)
			{
				// ysec receives the remainder left after every enabled larger unit. A disabled
				// output is not written on this pass and keeps whatever value it already held.
				Outputs["ysec"].Variable.SetInt64Value(sec, ValueAttributes.NowAndGood);
			}
		}

		/// <summary>
		/// Builds a fresh node with its own terminal collections under the given guid, then passes
		/// it to CopyTerminals.
		/// </summary>
		public override FunctionNode VirtualClone(Guid guid)
		{
			B100_TimeConversionNode clone = new B100_TimeConversionNode(guid);
			CopyTerminals(clone);
			return clone;
		}
	}
}
