/*
 * Clamps a numeric input between optional lower and upper limits and reports the sign of the
 * result. CreateTerminals registers one required input x and the outputs y, bs and bsn. It also
 * adds four parameters: MAX and MIN, with defaults 1 and 0, and the switches MAXon and MINon, both
 * true by default. Evaluate reads these by name on each call and picks a limit mode from the two
 * switches. It then writes the limited value to y and sets bs and bsn as complementary sign flags.
 * The constructors must run CreateTerminals before the collection properties are used.
 */
using System;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Ограничение по уровню выхода.
	/// </summary>
	public class B72_UpperAndLowerLimitNode : FunctionNode
	{
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;

		private void CreateTerminals()
		{
			// входные параметры
			m_inputs = new TerminalCollection();

			// Сигнал от регулирующего органа
			DoubleVariable defX = new DoubleVariable ("x", "", 0, (FunctionNode)this);
			// x accepts Double or Int64 sources, and Evaluate always reads it as a double.
			m_inputs.AddTerminal
			(
				new InputTerminal(TerminalParameters.CreateParameters ( this, 
				"x", null,
                IVariable.CreateVariable (defX, "x_default"),
                TerminalStatus.actual, TerminalPresence.Required,
				typeof(DoubleVariable), typeof(Int64Variable) 
				) ) 
			);

			// выходные параметры
			m_outputs = new TerminalCollection();
            
            // OUTPUT вывод значения Ну = x

            DoubleVariable defOutputY = new DoubleVariable ("y", "", 0, (FunctionNode)this);
			m_outputs.AddTerminal
			(
				new OutputTerminal(TerminalParameters.CreateParameters ( this, 
				"y", defOutputY,
				IVariable.CreateVariable (defOutputY, "y_man_val"),
				TerminalStatus.actual, TerminalPresence.Ignored,
				typeof(DoubleVariable)
				) ) 
			);

            // bs
            BoolVariable defBS = new BoolVariable("bs", "", true, (FunctionNode)this);

			m_outputs.AddTerminal
				(
				new OutputTerminal(TerminalParameters.CreateParameters(this,
				"bs", defBS,
                IVariable.CreateVariable(defBS, "bs_man_val"),
                TerminalStatus.notdefined, TerminalPresence.Ignored,
                typeof(BoolVariable)
				))
				);

            // bsn
            BoolVariable defBSN = new BoolVariable("bsn", "", false, (FunctionNode)this);

			m_outputs.AddTerminal
                (
                new OutputTerminal(TerminalParameters.CreateParameters(this,
                "bsn", defBSN,
                IVariable.CreateVariable(defBSN, "bsn_man_val"),
                TerminalStatus.notdefined, TerminalPresence.Ignored,
                typeof(BoolVariable)
                ))
                );


            // Параметры
            m_parameters = new TerminalCollection();

            // MAX - Ограничение по уровню максимальное
            DoubleVariable defMAX = new DoubleVariable("MAX", "", 1, (FunctionNode)this);
            // MAX and MIN accept Double or Int64 values; Evaluate reads both through
            // GetDoubleValue.
            m_parameters.AddTerminal
                (
                new ParameterTerminal(TerminalParameters.CreateParameters(this,
                "MAX", defMAX,
                IVariable.CreateVariable(defMAX, "MAX_default"),
                TerminalStatus.notdefined, TerminalPresence.Ignored,
                typeof(DoubleVariable), typeof(Int64Variable)
                ))
                );

            // MIN - Ограничение по уровню минимальное
            DoubleVariable defMIN = new DoubleVariable("MIN", "", 0, (FunctionNode)this);
            m_parameters.AddTerminal
                (
                new ParameterTerminal(TerminalParameters.CreateParameters(this,
                "MIN", defMIN,
                IVariable.CreateVariable(defMIN, "MIN_default"),
                TerminalStatus.notdefined, TerminalPresence.Ignored,
                typeof(DoubleVariable), typeof(Int64Variable)
                ))
                );


            // MINon and MAXon switch each limit independently. Evaluate maps their four
            // combinations to both limits, upper only, lower only, or no limit at all.
            BoolVariable defMINon = new BoolVariable("MINon", "", true, (FunctionNode)this);
            m_parameters.AddTerminal
                (
                new ParameterTerminal(TerminalParameters.CreateParameters(this,
                "MINon", defMINon,
                IVariable.CreateVariable(defMINon, "MINon_default"),
                TerminalStatus.notdefined, TerminalPresence.Ignored,
                typeof(BoolVariable)
                ))
                );


            BoolVariable defMAXon = new BoolVariable("MAXon", "", true, (FunctionNode)this);
			m_parameters.AddTerminal
				(
				new ParameterTerminal(TerminalParameters.CreateParameters(this,
				"MAXon", defMAXon,
                IVariable.CreateVariable(defMAXon, "MAXon_default"),
                TerminalStatus.notdefined, TerminalPresence.Ignored,
                typeof(BoolVariable)
				))
				);
		}

		public B72_UpperAndLowerLimitNode(Guid guid) : base (guid)
		{
			CreateTerminals();
		}

		public B72_UpperAndLowerLimitNode () : this(Guid.Empty) 
		{
		}
		
		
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
			// считали входные параметры
			double x = Inputs["x"].Variable.GetDoubleValue();
			double min = Parameters["MIN"].Variable.GetDoubleValue();
			double max = Parameters["MAX"].Variable.GetDoubleValue();
            bool minon = Parameters["MINon"].Variable.GetBoolValue();
            bool maxon = Parameters["MAXon"].Variable.GetBoolValue();

            // переход на одно ограничение
            if (minon)
            {
                if (maxon)
                {
                    // With both limits on and MIN above MAX the range is empty, so y is forced to
                    // MAX and the method returns early. bs and bsn are not written on this path
                    // and keep their previous values. Example: MIN 2, MAX 1 and x 5 give y = 1.
                    if (min > max)
                    {
                        Outputs["y"].Variable.SetDoubleValue(max, ValueAttributes.NowAndGood);
                        return;
                    }
                    // Taking Min first and then Max clamps into [min, max]. With min 0 and max 1,
                    // an x of 1.5 becomes 1 and an x of -0.2 becomes 0.
                    x = Math.Max(Math.Min(x, max), min);
                }
            }

            // Upper limit only: with max 3, an x of 4 becomes 3, while any x at or below 3 passes
            // through unchanged.
            if (!minon) if (maxon)
            {
                x = Math.Min(x, max);
            }

            // Lower limit only. When neither switch is on, none of the three branches applies and
            // x reaches y unchanged.
            if ((minon) && (!maxon))
            {
                x = Math.Max(x, min);
            }

            // The sign is tested after limiting, so a negative input raised to MIN 0 reports bs
            // true and bsn false.
            if (x >= 0)
            {
                Outputs["bs"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
            }
            else
            {
                Outputs["bs"].Variable.SetBoolValue(false, ValueAttributes.NowAndGood);
                Outputs["bsn"].Variable.SetBoolValue(true, ValueAttributes.NowAndGood);
            }

			Outputs["y"].Variable.SetDoubleValue(x , ValueAttributes.NowAndGood);
		}

		public override FunctionNode VirtualClone(Guid guid)
		{
			// The clone builds its own input, output and parameter collections first, so
			// CopyTerminals runs on a fully populated node.
			B72_UpperAndLowerLimitNode node = new B72_UpperAndLowerLimitNode(guid);
			base.CopyTerminals(node);
			return node;
		}
	}
}
