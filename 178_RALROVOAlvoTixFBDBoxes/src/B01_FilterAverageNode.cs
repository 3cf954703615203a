/*
 * Computes a filtered average of up to sixteen numeric inputs. CreateTerminals builds sixteen
 * inputs, five outputs and a tolerance parameter. Evaluate reads only the inputs whose status is
 * Used. With a non-positive tolerance or at most two values it outputs the plain mean. Otherwise
 * it fills the shared B59_MedianVector, takes the median, and averages only the values lying
 * within tol of it, reporting accepted and rejected counts through SetOutput.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B59_SmartAverageNode : FunctionNode
	{
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;
		private int	number_of_inputs;
		/// <summary>
		/// One buffer per node, reused by every evaluation; Evaluate clears it with Delete before
		/// refilling it.
		/// </summary>
		private B59_MedianVector med;

      private void CreateTerminals()
      {
			//clear rights statuses
			TerminalStatus status = TerminalStatus.NotUsed;
			TerminalPresence presence = TerminalPresence.NotPresent;
     		//-------------------- INPUSTS CREATION  --------------------
			m_inputs = new TerminalCollection();
			//first two inputs used, others are not
			status = TerminalStatus.Used;
			// Terminals x1..x16 are added in this order, and Evaluate relies on it when indexing
			// TerminalsList by position. Status turns NotUsed from x3 on, and presence turns
			// Present from x2 on, so x1 is the only input created NotPresent.
			for (int i = 1; i <= 16; i++)
			{
				if (i == 3) status =  TerminalStatus.NotUsed;
				if (i == 2) presence = TerminalPresence.Present;
				DoubleVariable x = new DoubleVariable("x" + i, "", 0, this);
				m_inputs.AddTerminal(
					new InputTerminal(
							TerminalParameters.CreateParameters(
								this,
								"x" + i,
								null,
								IVariable.CreateVariable(x, "x" + i + "_default"), 
								status,
								presence,
								typeof(DoubleVariable), typeof(Int64Variable))));
			}

			//-------------------- OUTPUTS CREATION  --------------------
			m_outputs = new TerminalCollection();

			BoolVariable bo = new BoolVariable("bs", "", true, this);
			m_outputs.AddTerminal(
				new OutputTerminal(
					TerminalParameters.CreateParameters(
					this,
					"bs",
					bo,
					IVariable.CreateVariable(bo, "bs_man_val"), 
					TerminalStatus.NotUsed,
					TerminalPresence.Present,
					typeof(BoolVariable))));

			bo = new BoolVariable("bsn", "",false, this);
			m_outputs.AddTerminal(
				new OutputTerminal(
					TerminalParameters.CreateParameters(
					this,
					"bsn",
					bo,
					IVariable.CreateVariable(bo, "bsn_man_val"), 
					TerminalStatus.NotUsed,
					TerminalPresence.Present,
					typeof(BoolVariable))));

			DoubleVariable dv = new DoubleVariable("y", "", 0, this);
			m_outputs.AddTerminal(
				new OutputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"y",
				dv,
				IVariable.CreateVariable(dv, "y_man_val"), 
				TerminalStatus.Used, 
				TerminalPresence.Present,
				typeof(DoubleVariable))));

			Int64Variable v = new Int64Variable("val", "", 0, this);
			m_outputs.AddTerminal(
				new OutputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"val",
				v,
				IVariable.CreateVariable(v, "val_man_val"), 
				TerminalStatus.NotUsed, 
				TerminalPresence.Present,
				typeof(Int64Variable))));

			Int64Variable vn = new Int64Variable("inval", "", 0, this);
			m_outputs.AddTerminal(
				new OutputTerminal(
				TerminalParameters.CreateParameters(
				this,
				"inval",
				vn,
				IVariable.CreateVariable(vn, "inval_man_val"), 
				TerminalStatus.NotUsed, 
				TerminalPresence.Present,
				typeof(Int64Variable))));
			
			//-------------------- PARAMETERS CREATION  --------------------
			m_parameters =  new TerminalCollection();

			// Tolerance defaults to 2; zero or below makes Evaluate skip the median filter.
			DoubleVariable p = new DoubleVariable("tol", "" , 2, this);
			m_parameters.AddTerminal(
				new ParameterTerminal(
					TerminalParameters.CreateParameters(
					this,
					"tol",
					p,
					IVariable.CreateVariable(p, "tol_default"),
					TerminalStatus.NotUsed,
					TerminalPresence.Present,
					typeof(DoubleVariable), typeof(Int64Variable))));


			med = new B59_MedianVector();
		} //createTerminals

		public B59_SmartAverageNode(Guid guid) : base(guid)
		{
			CreateTerminals();
		}

		public B59_SmartAverageNode() : this(Guid.Empty)
		{
		}

		public override void Initialize(Environment environment,InitializationReason reason)
		{
			//not used
		}

		public override TerminalCollection Inputs
		{
			get { return m_inputs;}
		}

		public override TerminalCollection Outputs
		{
			get { return m_outputs;}
		}

		public override TerminalCollection Parameters
		{
			get { return m_parameters;}
		}

		public override void Evaluate(Environment environment)
		{
			double tol = Parameters["tol"].Variable.GetDoubleValue();
			double	mean=0.0;
			double	median=0.0;
			int		n=0;
			Terminal inp;
			for (int i =1; i <=16;i++)
			{
				inp = Inputs.TerminalsList[i-1] as Terminal;
				if (inp.Status == TerminalStatus.Used)
				{
					mean += inp.Variable.GetDoubleValue();
					n++;
				}
			}
			mean = mean / n;
			// Filtering is skipped here, so the mean goes out with val = n and inval = 0.
			if ((tol <= 0.0) || (n <= 2)) 
			{
				SetOutput(mean, n, 0);
				return;
			}

			med.Delete();
			Terminal inp1;
			for (int i =1; i <=16;i++)
			{
				inp1 = Inputs.TerminalsList[i-1] as Terminal;
				if (inp1.Status == TerminalStatus.Used)
				{
					med.Put(inp1.Variable.GetDoubleValue()); 
				}
			}
			median = med.GetMedian();
			int		nn=0;
			double	mn = 0.0;
			double	x;

			// Example: used inputs 1, 2, 3, 50 with tol 2 give median 2.5; 1, 2 and 3 lie within 2
			// of it, so y = 2, val = 3, inval = 1.
			for ( int i =1; i<=16; i++)
			{
				Terminal inp2 = Inputs.TerminalsList[i-1] as Terminal;
				if (inp2.Status == TerminalStatus.Used)
				{
					x = inp2.Variable.GetDoubleValue();
					if (Math.Abs((x - median))  <= tol)
					{
						mn = mn + x;
						nn++;
					}
				}
			}
			// Happens when n is even and both middle values sit more than tol from their average,
			// e.g. 0, 0, 10, 10 with tol 2 gives median 5 and no accepted value; the median is
			// then sent and all n inputs count as rejected.
			if (nn == 0)
			{
				SetOutput(median, 0, n);
				return;
			}

			mn = mn / nn;
			SetOutput(mn, nn, n-nn);
		}// Evaluate

		/// <summary>
		/// Writes y and the accepted/rejected counts, then sets bs true and bsn false for y &gt;=
		/// 0, and the reverse otherwise.
		/// </summary>
		public void SetOutput(double y, long val, long inval)
		{
			Outputs["y"].Variable.SetDoubleValue(y, ValueAttributes.NowAndGood);
			Outputs["val"].Variable.SetInt64Value(val, ValueAttributes.NowAndGood);
			Outputs["inval"].Variable.SetInt64Value(inval, ValueAttributes.NowAndGood);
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
		}// SetOutput

		/// <summary>
		/// The new node builds its own default terminals and empty median buffer;
		/// base.CopyTerminals is then applied to it.
		/// </summary>
		public override FunctionNode VirtualClone(Guid guid)
		{
			B59_SmartAverageNode clone = new B59_SmartAverageNode(guid);
			base.CopyTerminals(clone);			
			return clone;
		}

	/// <summary>
	/// Holds at most 16 values, stored 1-based in p[1..n]; slot 0 is never written by Put.
	/// </summary>
	private class B59_MedianVector
	{
        private	double[]	p;
        private	int			n;

		public B59_MedianVector()
		{
			p = new double[17];
		}

		/// <summary>
		/// Resets only the count; old values stay in p until overwritten.
		/// </summary>
		public void Delete()
		{
			n=0;
		}
		public  void Put(double x)
		{
			n++;
			p[n] = x;
		}
		/// <summary>
		/// Selection-sorts p[1..n] ascending in place, swapping the smallest remaining value into
		/// slot j. Even n averages the two middle slots (n = 4: p[2] and p[3]); odd n returns
		/// p[(n+1)/2] (n = 5: p[3]).
		/// </summary>
		public double GetMedian()
		{
			int		i, k, j;
			double	x, y;
		
			for( j=1; j<=n-1; j++)
			{
				k=j;
				y=p[j];
				for( i=j+1; i<=n; i++)
				{
					if (p[i]<y)
					{
						y=p[k=i];
					}
				}
				if (k!=j)
				{
					x=p[j];
					p[j]=p[k];
					p[k]=x;
				}	
			}//for
			if ( (n & 1) == 0) 
			{
				k = n / 2;
				return 0.5*(p[k] + p[k+1]);
			}
			else
			{
				k = (n + 1) / 2;
				return p[k];
			}	
		}//GetMedian
		}//class B59_MedianVector
	}
}
