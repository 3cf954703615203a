/*
 * Records snapshots of 16 boolean and 16 numeric inputs to a text file whenever input bx1 goes
 * from false to true. Evaluate runs once per cycle and moves between two states. In the normal
 * state a rising edge opens a new file and writes the values from two cycles back, one cycle back
 * and the current cycle. The waiting state then appends one line of current values per cycle until
 * ten lines exist, and closes the file. At the end of every cycle the two history arrays are
 * shifted, whatever the state, so earlier values are ready when the next trigger comes.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.IO;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	/// <summary>
	/// Only inputs whose terminal Status is Mandatory are logged or kept in the history arrays.
	/// Each one is labelled by its matching stringbx or stringx parameter.
	/// </summary>
	public class B150_DebugNode : FunctionNode
	{
		private TerminalCollection m_inputs = null;
		private TerminalCollection m_outputs = null;
		private TerminalCollection m_parameters = null;
        
		/// <summary>
		/// Current and previous bx1 value, compared in Evaluate to catch a false-to-true edge.
		/// </summary>
		private bool mbx1;
		private bool mbx1_prev = false;
		private int file_index = 0;
		/// <summary>
		/// Slot i-1 holds input i. prev_* is the value from the last cycle and prev2_* the value
		/// from the cycle before it.
		/// </summary>
		private bool[] prev_bx = new bool[16];
		private bool[] prev2_bx = new bool[16];
		private double[] prev_x = new double[16];
		private double[] prev2_x = new double[16];
		/// <summary>
		/// Stays open across cycles while a capture runs and is closed when state_index reaches 10.
		/// </summary>
		private StreamWriter cs = null;
		private enum DEBUGState {normal, waiting_for_10_levels};
		private DEBUGState state = DEBUGState.normal;
		/// <summary>
		/// Counts the "***" lines written to the current file: it is 1 after the trigger cycle and
		/// closes the file at 10.
		/// </summary>
		private int state_index = 0;
		/// <summary>
		/// Line buffer built afresh for each logged row.
		/// </summary>
		private string s;

		private void CreateTerminals()
		{
			TerminalStatus status = TerminalStatus.Mandatory;
			TerminalPresence presence = TerminalPresence.Strong;
			// Create inputs
			m_inputs = new TerminalCollection();
			// Inputs 1 and 2 of each kind start Mandatory. From i == 3 onward they are created
			// Optional.
			status = TerminalStatus.Mandatory;
			BoolVariable[] i_bx = new BoolVariable[17];
			for (int i=1; i<=16; i++)
			{
				if (i == 3)
					status = TerminalStatus.Optional;
				// Presence switches to Forced on the first pass and is never switched back, so
				// every input terminal in both loops is created Forced.
				if (i == 1)
					presence = TerminalPresence.Forced;
				// The arrays have 17 slots so that index i matches the terminal number; slot 0 is
				// left unused.
				i_bx[i] = new BoolVariable("bx"+i.ToString(), "", false, this);
				m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
					"bx"+i.ToString(),
					null, IVariable.CreateVariable(i_bx[i], "bx"+i.ToString()+"_default"), status,
					presence, typeof(BoolVariable))));
			}
			status = TerminalStatus.Mandatory;
			DoubleVariable[] i_x = new DoubleVariable[17];
			for (int i=1; i<=16; i++)
			{
				if (i == 3)
					status = TerminalStatus.Optional;
				if (i == 1)
					presence = TerminalPresence.Forced;
				i_x[i] = new DoubleVariable("x"+i.ToString(), "", 0, this);
				// The numeric inputs accept Double or Int64 variables and are always read back
				// with GetDoubleValue.
				m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(this,
					"x"+i.ToString(),
					null, IVariable.CreateVariable(i_x[i], "x"+i.ToString()+"_default"), status,
					presence, typeof(DoubleVariable), typeof(Int64Variable))));
			}
			// Create outputs
			m_outputs = new TerminalCollection();

			// Output err
			StringVariable o_err = new StringVariable("err", "", "ok", this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "err",
				o_err, IVariable.CreateVariable(o_err, "err_man_val"), TerminalStatus.Mandatory,
				TerminalPresence.Forced, typeof(StringVariable))));

			// Output fileindex
			Int64Variable o_fileindex = new Int64Variable("fileindex", "", 0, this);
			m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(this, "fileindex",
				o_fileindex, IVariable.CreateVariable(o_fileindex, "fileindex_man_val"), TerminalStatus.Mandatory,
				TerminalPresence.Forced, typeof(Int64Variable))));

			// Create parameters
			m_parameters = new TerminalCollection();

			status = TerminalStatus.Optional;
			StringVariable[] parstringbx = new StringVariable[17];
			for (int i=1; i<=16; i++)
			{
				// Label parameters give the text written before each bx value in the log lines.
				parstringbx[i] = new StringVariable("stringbx"+i.ToString(), "", "", this);
				m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "stringbx"+i.ToString(),
					parstringbx[i], IVariable.CreateVariable(parstringbx[i], "stringbx"+i.ToString()+"_default"), status,
					TerminalPresence.Forced, typeof(StringVariable))));
			}
			status = TerminalStatus.Optional;
			StringVariable[] parstringx = new StringVariable[17];
			for (int i=1; i<=16; i++)
			{
				parstringx[i] = new StringVariable("stringx"+i.ToString(), "", "", this);
				m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "stringx"+i.ToString(),
					parstringx[i], IVariable.CreateVariable(parstringx[i], "stringx"+i.ToString()+"_default"), status,
					TerminalPresence.Forced, typeof(StringVariable))));
			}
			// Number of file names used in rotation before the index wraps to 0.
			Int64Variable parFileMax = new Int64Variable("FileMax", "", 10, this);
			m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(this, "FileMax",
				parFileMax, IVariable.CreateVariable(parFileMax, "FileMax_default"), TerminalStatus.Optional,
				TerminalPresence.Forced, typeof(Int64Variable))));
			mbx1 = mbx1_prev = false;
			file_index = 0;
			prev_bx = new bool[16];
			prev_x = new double[16];
			prev2_bx = new bool[16];
			prev2_x = new double[16];
			// The default labels equal the input names, so an unchanged node logs text such as
			// "bx1 = True, x1 = 0, ".
			for (int i=1; i<=16;i++)
			{
				Parameters["stringx"+i.ToString()].Variable.SetStringValue("x"+i.ToString(), ValueAttributes.NowAndGood);
				Parameters["stringbx"+i.ToString()].Variable.SetStringValue("bx"+i.ToString(), ValueAttributes.NowAndGood);
			}
		}
		
		public B150_DebugNode(System.Guid guid)
			: base(guid)
		{
			CreateTerminals();
		}
		
		public B150_DebugNode()
			: this(System.Guid.Empty)
		{
		}
		#region Overrides

		public override void Initialize(Environment environment, InitializationReason reason)
		{
			// Resets the error text and file numbering. The next capture therefore writes file 0
			// again.
			Outputs["err"].Variable.SetStringValue("Ok", ValueAttributes.NowAndGood);
			file_index = 0;
			state_index = 0;
			s = "";
		}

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
		
		public override void Evaluate(Environment environment)
		{
			mbx1 = Inputs["bx1"].Variable.GetBoolValue();
			string fname;
			string foldername;
			try
			{
			if (state == DEBUGState.normal)
			{
				// Only a rising edge starts a capture. A bx1 that stays true starts nothing more.
				if (mbx1_prev == false && mbx1 == true)
				{
					state = DEBUGState.waiting_for_10_levels;
					foldername = "c:\\SoftPLCDEBUG\\";
					if (!System.IO.Directory.Exists(foldername))
					{
						System.IO.Directory.CreateDirectory(foldername);
					}
					// The name uses the index before the increment. With FileMax 10 the files
					// cycle DEBUGTEST0 to DEBUGTEST9 and then overwrite from 0. If FileMax is 1,
					// file 0 is always used.
					fname = foldername + "DEBUGTEST" + file_index.ToString() + ".txt";
					file_index++;
					if (file_index == Parameters["FileMax"].Variable.GetInt64Value())
						file_index = 0;
					// Reports the index the next capture will use, not the one just opened.
					Outputs["fileindex"].Variable.SetInt64Value(file_index, ValueAttributes.NowAndGood);
					// File.CreateText replaces any existing file of the same name.
					cs = File.CreateText(fname);
					s = "PR2: ";
					cs.WriteLine("// DEBUG WriteLine file was automatically generated at "+DateTime.Now.ToString());

					// PR2 line: values from two cycles before the trigger, read from prev2_*
					// before this cycle shifts the history.
					for (int i=1; i <= 16; i++)
					{
						if (Inputs["bx"+i.ToString()].Status ==TerminalStatus.Mandatory)
						{
							s = s+Parameters["stringbx"+i.ToString()].Variable.GetStringValue("")+" = "+prev2_bx[i-1].ToString()+", ";
						}
					}
					for (int i=1; i <= 16; i++)
					{
						if (Inputs["x"+i.ToString()].Status ==TerminalStatus.Mandatory)
						{
							s = s+Parameters["stringx"+i.ToString()].Variable.GetStringValue("")+" = "+prev2_x[i-1].ToString()+", ";
						}
					}
					cs.WriteLine(s);
					// PRE line: values from the cycle just before the trigger.
					s = "PRE: ";
					for (int i=1; i <= 16; i++)
					{
						if (Inputs["bx"+i.ToString()].Status ==TerminalStatus.Mandatory)
						{
							s = s+Parameters["stringbx"+i.ToString()].Variable.GetStringValue("")+" = "+prev_bx[i-1].ToString()+", ";
						}
					}
					for (int i=1; i <= 16; i++)
					{
						if (Inputs["x"+i.ToString()].Status ==TerminalStatus.Mandatory)
						{
							s = s+Parameters["stringx"+i.ToString()].Variable.GetStringValue("")+" = "+prev_x[i-1].ToString()+", ";
						}
					}
					cs.WriteLine(s);
					// Current cycle values. They count as the first of the ten "***" lines.
					s = "***: ";
					for (int i=1; i <= 16; i++)
					{
						if (Inputs["bx"+i.ToString()].Status ==TerminalStatus.Mandatory)
						{
							s = s+Parameters["stringbx"+i.ToString()].Variable.GetStringValue("")+" = "+Inputs["bx"+i.ToString()].Variable.GetBoolValue().ToString()+", ";
						}
					}
					for (int i=1; i <= 16; i++)
					{
						if (Inputs["x"+i.ToString()].Status ==TerminalStatus.Mandatory)
						{
							s = s+Parameters["stringx"+i.ToString()].Variable.GetStringValue("")+" = "+Inputs["x"+i.ToString()].Variable.GetDoubleValue().ToString()+", ";
						}
					}
					cs.WriteLine(s);
					state_index = 1;
				}
			}
			else
			{
				// Runs on every cycle while waiting, whether or not bx1 changes.
				state_index++;
				s = "***: ";
				for (int i=1; i <= 16; i++)
				{
					if (Inputs["bx"+i.ToString()].Status ==TerminalStatus.Mandatory)
					{
						s = s+Parameters["stringbx"+i.ToString()].Variable.GetStringValue("")+" = "+Inputs["bx"+i.ToString()].Variable.GetBoolValue().ToString()+", ";
					}
				}
				for (int i=1; i <= 16; i++)
				{
					if (Inputs["x"+i.ToString()].Status ==TerminalStatus.Mandatory)
					{
						s = s+Parameters["stringx"+i.ToString()].Variable.GetStringValue("")+" = "+Inputs["x"+i.ToString()].Variable.GetDoubleValue().ToString()+", ";
					}
				}
				cs.WriteLine(s);
				// Nine more cycles after the trigger make ten "***" lines. Only then can a new
				// rising edge open another file.
				if (state_index == 10)
				{
					cs.Close();
					state = DEBUGState.normal;
				}
			}
			}
			catch (Exception e)
			{
				// The message stays on err until Initialize sets "Ok" again.
				Outputs["err"].Variable.SetStringValue("catched : "+e.Message, ValueAttributes.NowAndGood);
				mbx1_prev = mbx1;
			}
			// Runs after both success and failure, so the edge memory always follows bx1.
			mbx1_prev = mbx1;
			// prev2 must be copied from prev before prev is overwritten below. Reversing the two
			// loops would make both histories equal the current value.
			for (int i=1; i <= 16; i++)
			{
				if (Inputs["bx"+i.ToString()].Status ==TerminalStatus.Mandatory)
				{
					prev2_bx[i-1] = prev_bx[i-1];
				}
				if (Inputs["x"+i.ToString()].Status ==TerminalStatus.Mandatory)
				{
					prev2_x[i-1] = prev_x[i-1];
				}
			}
			for (int i=1; i <= 16; i++)
			{
				if (Inputs["bx"+i.ToString()].Status ==TerminalStatus.Mandatory)
				{
					prev_bx[i-1] = Inputs["bx"+i.ToString()].Variable.GetBoolValue();
				}
				if (Inputs["x"+i.ToString()].Status ==TerminalStatus.Mandatory)
				{
					prev_x[i-1] = Inputs["x"+i.ToString()].Variable.GetDoubleValue();
				}
			}
		}

		/// <summary>
		/// Reports this node type as obsolete to the engine.
		/// </summary>
		public override bool IsObsoleteNode()
		{
			return true;
		}

		public override FunctionNode VirtualClone(System.Guid guid)
		{
			// The new node gets fresh terminals through its constructor. CopyTerminals then passes
			// this node's terminal settings across.
			B150_DebugNode clone = new B150_DebugNode(guid);
			base.CopyTerminals(clone);
			return clone;
		}
		#endregion
	}
}
