/*
 * Implements a table-driven logic block in which twelve boolean inputs bx1–bx12 form a 12-bit
 * address into a 4096-entry integer table, and the low 16 bits of the selected entry drive outputs
 * by1–by16. The table starts as an identity mapping and is persisted as space-separated decimal
 * integers by SaveToXML and LoadFromXML. VirtualClone copies it, and GetNodeSpecificData exports
 * it as raw bytes. Evaluate only reads the table, so the table is the only state the block
 * carries.
 */
namespace RALROVO.AlvoTix.FBDBoxes
{
	///<summary>
	/// BD100 executes a user-defined 4096 x 16-bit wide logical
	/// operation using as inputs inputs bx01 - bx12 inclusive.
	///</summary>

	using System;
	using System.Collections;
	using System.Globalization;
	using System.Xml;
	using System.Text;

	using RALROVO.EvaluationEngine.FBD;
	using RALROVO.EvaluationEngine.FBD.Terminals;
	using RALROVO.EvaluationEngine.FBD.Variables;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared;
	using Environment = RALROVO.EvaluationEngine.FBD.Environment;
	
	public class BD100_GenericLogicalOperation : FunctionNode
	{
		#region Private members
		public const int InputsCount = 12;
		public const int OutputsCount = 16;
		#endregion
		#region Constructors
		///<summary>
		///Initializes a new instance of the <see cref="BD100_GenericLogicalOperation"/> class.
		///</summary>
		public BD100_GenericLogicalOperation(Guid guid)
			:base(guid)
		{
			CreateTerminals();
			
			CreateTestTable();
		}

		#region Test Function table creation method
		/// <summary>
		/// Entry i equals i, so by default byN copies bxN for N = 1..12 and by13–by16 stay false;
		/// for example, bx1 and bx3 true give address 5, which sets by1 and by3.
		/// </summary>
		private void CreateTestTable()
		{
			m_Results = new int[4096];
			for (int i = 0; i < this.m_Results.Length; i++)
			{
				this.m_Results[i] = i;
			}
		}
		#endregion
		
		#region Public members
		public BD100_GenericLogicalOperation()
			:this(Guid.Empty)
		{
		}
		#endregion
		#endregion
		#region IFunctionNode methods
		public override void Initialize(Environment environment, InitializationReason reason)
		{
		}
		#endregion
		#region IFunctionNodeInputsProvider and IFunctionNodeOutputsProvider implementation

		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;
		private int[] m_Results;

        public int[] Results
        {
            get { return m_Results; }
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
		#endregion
		#region Private methods
		private void CreateTerminals()
		{
			TerminalStatus status = TerminalStatus.Good;
			TerminalPresence presence = TerminalPresence.Mandatory;

			//создание входных терминалов
			m_inputs = new TerminalCollection();
			status = TerminalStatus.Good;
			for(int i = 1; i <= InputsCount; i++)
			{
				// presence switches to Optional on the first pass and is never reset, so every
				// input terminal is Optional.
				if(i == 1)
				{
					presence = TerminalPresence.Optional;
				}

				BoolVariable bx = new BoolVariable("bx" + i.ToString(), "", false, this);
				m_inputs.AddTerminal(new InputTerminal(
					                     TerminalParameters.CreateParameters(this, bx.Name,
						                                                         null, IVariable.CreateVariable(bx, bx.Name + "_default"),
						                                                         status, presence, typeof(BoolVariable))));
			}
			//создание выходных терминалов
			m_outputs = new TerminalCollection();
			for(int i = 1; i <= OutputsCount; i++)
			{
				BoolVariable by = new BoolVariable("by" + i.ToString(), "", false, this);
				m_outputs.AddTerminal(new OutputTerminal(
					                      TerminalParameters.CreateParameters(this, by.Name, by, IVariable.CreateVariable(by, by.Name + "_man_val"), 
						                                                          i == 1 ? TerminalStatus.Good : TerminalStatus.Good,
						                                                          TerminalPresence.Optional, typeof(BoolVariable))));
			}
			//создание параметров
			m_parameters = new TerminalCollection();
		}
		#endregion
		#region IFunctionNode methods
		public override void Evaluate(Environment environment)
		{
			// Without a table the outputs are left as they were.
			if(this.Results == null)
			{
				return;
			}

			int address = 0;
			int i = 0;
			// Input i sets bit i-1 of the address only when its terminal exists, its status is
			// Good and its value is true; otherwise it contributes 0.
			for(i = 1; i <= InputsCount; i++)
			{
				InputTerminal it = Inputs["bx" + i.ToString()] as InputTerminal;
				if(it != null)
				{
					if(it.Status == TerminalStatus.Good)
					{
						if(it.Variable.GetBoolValue())
						{
							address |= ((1) << (i - 1));
						}
					}
				}
			}

			int output = 0;
			// An address outside the table yields 0, which drives every output false.
			if (address < this.Results.Length)
			{
				output = this.Results[address];
			}
			// Bit i-1 of the entry drives byi; bits 16 and above are ignored.
			for(i = 1; i <= OutputsCount; i++)
			{
				Outputs["by" + i.ToString()].Variable.SetBoolValue(
					(((1 << (i- 1)) & output) > 0), ValueAttributes.NowAndGood);
			}
		}

		public override IDictionary GetNodeStateProperties()
		{
			return base.GetNodeStateProperties();
		}

		public override void SaveToXML(XmlWriter writer)
		{
			// Each entry is written in invariant culture followed by a space, so the text ends
			// with a trailing space; ParseTableDefinition reads this format back.
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < this.Results.Length; i++)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0} ", this.Results[i]);
			}
			writer.WriteElementString("TableDefinition", sb.ToString());
		}

		/// <summary>
		/// Only a non-empty TableDefinition element is parsed, and reading stops at the closing
		/// Properties tag. Any exception ends the load silently, leaving the table in whatever
		/// state it had reached.
		/// </summary>
		public override void LoadFromXML(XmlReader node_reader, Evaluation engine)
		{
			try
			{
				while (Auxiliary.ReadAndMoveToContent(node_reader))
				{
					if (node_reader.NodeType == XmlNodeType.Element &&
						!node_reader.IsEmptyElement &&
						node_reader.LocalName == "TableDefinition")
					{
						ParseTableDefinition(node_reader.ReadString());
					}
					// Все свойства должны быть загружены, если
					// обнаружен закрывающийся тег Properties
					if (IsTerminatingTagOfProperties(node_reader))
						break;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// The table is zeroed first, so entries missing from the text become 0. Tokens are split
		/// on single spaces and keep their positions, so an empty or unparsable token is skipped
		/// but still uses its index. For example, "1  3" leaves entry 1 at 0 and sets entry 2 to 3.
		/// Tokens beyond the table length are ignored.
		/// </summary>
		private void ParseTableDefinition(string definition)
		{
			Array.Clear(m_Results, 0, this.m_Results.Length);
			string[] s = definition.Split(' ');
			if (s != null)
			{
				for (int i = 0; i < s.Length; i++)
				{
					try
					{
						if (i >= this.m_Results.Length)
						{
							break;
						}
						this.m_Results[i] = System.Xml.XmlConvert.ToInt32(s[i]);
					}
					catch
					{
					}
				}
			}
		}
		#endregion

		public override FunctionNode VirtualClone(Guid guid)
		{
			// The clone's constructor builds an identity table, which is replaced here by a
			// separate copy of this node's table so the two nodes do not share one array.
			BD100_GenericLogicalOperation clone = new BD100_GenericLogicalOperation(guid);
			clone.m_Results = (int[])this.m_Results.Clone();
			CopyTerminals(clone);
			return clone;
		}

		/// <summary>
		/// Packs the table at 4 bytes per entry in BitConverter's byte order, placing entry i at
		/// offset 4*i, which gives 16384 bytes for 4096 entries.
		/// </summary>
		public byte[] GetNodeSpecificData()
		{
			byte[] rslt = new byte[this.m_Results.Length * 4];
			for (int i = 0; i < this.m_Results.Length; i++)
			{
				byte[] value = BitConverter.GetBytes(this.m_Results[i]);
				Array.Copy(value, 0, rslt, 4 * i, 4);
			}
			return rslt;
		}
	}
}
