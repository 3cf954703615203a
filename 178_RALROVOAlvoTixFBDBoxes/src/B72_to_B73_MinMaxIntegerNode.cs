/*
 * Outputs the smallest or largest of up to sixteen 64-bit integer inputs, depending on a min/max
 * mode, together with sign flags for the result. Inputs x1 and x2 are compulsory and x3 to x16 are
 * optional. Evaluate reads only terminals whose Status is Connected: it seeds the result from the
 * first of them and compares it with the rest. The mode is the node's one piece of state. It
 * starts as min, can be switched by ActivateSubfunction, is saved to and restored from XML, is
 * shown through GetNodeStateProperties, is copied when cloning and is compared in TypeEquals.
 */
using System;
using System.Xml;
using System.Collections;

using RALROVO.AlvoTix.FBDBoxes;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using Environment = RALROVO.EvaluationEngine.FBD.Environment;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B72_to_B73_MinMaxIntegerNode : FunctionNode
	{
		private TerminalCollection m_inputs;
		private TerminalCollection m_outputs;
		private TerminalCollection m_parameters;

		int number_of_inputs;

		public enum ModeType
		{
			min,
			max
		}
		/// <summary>
		/// CreateTerminals resets this field to min, so every constructor call starts in min mode.
		/// </summary>
		private ModeType m_mode;

		public ModeType Mode
		{
			get { return m_mode; }
			set { m_mode = value; }
		}


		private void CreateTerminals()
		{
			TerminalStatus check = TerminalStatus.Connected;
			TerminalPresence check_optional = TerminalPresence.Compulsory;

			m_inputs = new TerminalCollection();
			check = TerminalStatus.Connected;
			Int64Variable[] var_x = new Int64Variable[17];
			// Index 0 of var_x is never filled, so that array index and terminal name line up as
			// x1 to x16. The two flags switch at i == 3 and keep their new values, so x1 and x2
			// are Connected and Compulsory while x3 to x16 are NotConnected and Optional.
			for(int i=1; i<=16; i++)
			{
				if(i==3)
					check = TerminalStatus.NotConnected;
				if(i==3)
					check_optional = TerminalPresence.Optional;

				var_x[i] = new Int64Variable("x"+i.ToString(), "", 0, this);
				m_inputs.AddTerminal( new InputTerminal( TerminalParameters.CreateParameters(
					this, "x"+i.ToString(), null,
					IVariable.CreateVariable(var_x[i], "x"+i.ToString()+"_default"),
					check,
					check_optional,
					typeof (Int64Variable)
					)));
			}

			m_outputs = new TerminalCollection();
			BoolVariable var_bs = new BoolVariable("bs", "", true, this);
			m_outputs.AddTerminal( new OutputTerminal( TerminalParameters.CreateParameters(
				this, "bs", var_bs,
				IVariable.CreateVariable(var_bs, "bs_man_val"),
				TerminalStatus.NotConnected,
				TerminalPresence.Optional,
				typeof (BoolVariable)
				)));

			BoolVariable var_bsn = new BoolVariable("bsn", "", false, this);
			m_outputs.AddTerminal( new OutputTerminal( TerminalParameters.CreateParameters(
				this, "bsn", var_bsn,
				IVariable.CreateVariable(var_bsn, "bsn_man_val"),
				TerminalStatus.NotConnected,
				TerminalPresence.Optional,
				typeof (BoolVariable)
				)));

			Int64Variable var_y = new Int64Variable("y", "", 0, this);
			m_outputs.AddTerminal( new OutputTerminal( TerminalParameters.CreateParameters(
				this, "y", var_y,
				IVariable.CreateVariable(var_y, "y_man_val"),
				TerminalStatus.Connected,
				TerminalPresence.Optional,
				typeof (Int64Variable)
				)));

			/////////////
			// PARAMETERS

			m_parameters = new TerminalCollection();


			/////////
			// OTHER
			m_mode = B72_to_B73_MinMaxIntegerNode.ModeType.min;
		}
		public B72_to_B73_MinMaxIntegerNode( Guid guid ) : base ( guid )
		{
			CreateTerminals();
		}
		public B72_to_B73_MinMaxIntegerNode() : this( Guid.Empty )
		{
		}

		public override void Initialize( Environment environment, InitializationReason reason )
		{
			number_of_inputs = 0;
			for(int i=1; i<=16; i++)
			{
				Terminal t = Inputs.TerminalsList[i-1] as Terminal;
				if( t.Status == TerminalStatus.Connected)
					number_of_inputs++;
			}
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




		public override void Evaluate( Environment environment )
		{
			// If no input is Connected, the seeding loop finds nothing, so int_value stays 0 and
			// check stays 1. The result is y = 0 with bs true.
			Int64 int_value = 0;
			Int64 min2 = 0;
			int check=1; // Pierwsze podlaczone czytam bez sprawdzenia jego atrybutow
			for(int i=1; i<=16; i++)
			{
				// Position i-1 in TerminalsList is taken to be input xi, which relies on the order
				// in which CreateTerminals added the terminals.
				Terminal t = Inputs.TerminalsList[i-1] as Terminal;
				if( t.Status == TerminalStatus.Connected)
				{
					int_value = t.Variable.GetInt64Value();
					check = i;
					break;
				}
			}

			switch(m_mode)
			{
				case ModeType.min:
					// Scanning starts just after the seed so the seed is not compared with itself,
					// and unconnected terminals are skipped. Example: with x1 = 5, x2 = -3 and x4
					// = 7 connected, min mode gives -3 and max mode gives 7.
					for(int i=check+1; i<=16; i++)
					{
						Terminal t = Inputs.TerminalsList[i-1] as Terminal;
						if( t.Status == TerminalStatus.Connected)
						{
							min2 = t.Variable.GetInt64Value();
							if( min2 < int_value ) int_value = min2;
						}
					}

					break;
				case ModeType.max:
					for(int i=check+1; i<=16; i++)
					{
						Terminal t = Inputs.TerminalsList[i-1] as Terminal;
						if( t.Status == TerminalStatus.Connected)
						{
							min2 = t.Variable.GetInt64Value();
							if( min2 > int_value ) int_value = min2;
						}
					}
					break;
			}

			// Zero counts as non-negative, so bs and bsn are always opposite and bs is true for y
			// = 0.
			if(int_value>=0)
			{
				Outputs["bs"].Variable.SetBoolValue( true, ValueAttributes.NowAndGood );
				Outputs["bsn"].Variable.SetBoolValue( false, ValueAttributes.NowAndGood );
			}
			else
			{
				Outputs["bs"].Variable.SetBoolValue( false, ValueAttributes.NowAndGood );
				Outputs["bsn"].Variable.SetBoolValue( true, ValueAttributes.NowAndGood );
			}
			Outputs["y"].Variable.SetInt64Value(int_value, ValueAttributes.NowAndGood );
		}



		/* Auxiliary properties for current valuess viewing. */
		public override IDictionary GetNodeStateProperties()
		{
			IDictionary properties = new Hashtable();

			// The mode is shown by its enum name, either min or max.
			properties.Add( "ModeType", m_mode.ToString() );

			return properties;
		}



		/// <summary>
		/// Persist the current values of function local variables to the xml stream.
		/// </summary>
		public override void SaveToXML( XmlWriter writer )
		{
			// Only the mode is written, and it is the value that LoadFromXML reads back.
			writer.WriteElementString("ModeType", m_mode.ToString());
		}

		/// <summary>
		/// Retrieve the current values of function local variables from the xml stream.
		/// </summary>
		public override void LoadFromXML( XmlReader node_reader, Evaluation engine )
		{
			try
			{
				// Reading continues until IsTerminatingTagOfProperties reports the end of this
				// node's block. An empty ModeType element is passed over and leaves the mode
				// unchanged.
				while (Auxiliary.ReadAndMoveToContent( node_reader))
				{
					if (node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement )
					{
						if( node_reader.LocalName == "ModeType" )
							m_mode = ( B72_to_B73_MinMaxIntegerNode.ModeType) Auxiliary.EnumParse( typeof(B72_to_B73_MinMaxIntegerNode.ModeType), node_reader.ReadString());
					}
					if( IsTerminatingTagOfProperties(node_reader) )
						break;
				}
			}
			catch
			{
			}
		}


		/// <summary>
		/// Handle Node Activation
		/// </summary>
		public override void ActivateSubfunction( NodeActivation node_activation )
		{
			// Parameters is cast to an object array whose first item is read as a ModeType. A
			// value matching neither case leaves the mode as it was.
			switch ((ModeType)((object[])node_activation.Parameters)[0])
			{
				case ModeType.min:
					m_mode = ModeType.min;
					break;

				case ModeType.max:
					m_mode = ModeType.max;
					break;
			}
		}


		/// <summary>
		/// Only node of the same type as this one and with the same parameters as this one.
		/// </summary>
		public override bool TypeEquals( FunctionNode other )
		{
			if (base.TypeEquals (other))
			{
				// Equality also requires the same Mode, so a min node and a max node do not count
				// as the same type here.
				if( (other as B72_to_B73_MinMaxIntegerNode) != null)
				{
					return (other as B72_to_B73_MinMaxIntegerNode).Mode == Mode;
				}
			}
			return false;
		}


		public override FunctionNode VirtualClone( Guid guid )
		{
			B72_to_B73_MinMaxIntegerNode clone = new B72_to_B73_MinMaxIntegerNode(guid);
			// Mode is copied after construction because the constructor always resets it to min.
			clone.Mode = m_mode;
			CopyTerminals( clone );

			return clone;
		}
	}

}
