/*
 * Adds up to sixteen numeric inputs and, in the all mode, subtracts up to sixteen more, writing
 * the result to y and its sign to the complementary flags bs and bsn. Two sets of terminal
 * collections are built once, and the mode field picks which set Inputs, Outputs and Parameters
 * expose; the x+ inputs and all outputs are the same objects in both sets. Only visible input
 * terminals take part. ActivateSubfunction switches the mode and the visibility of x2+, while the
 * mode is persisted through XML and compared in TypeEquals.
 */
using System;
using System.Xml;
using System.Collections;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.FBDBoxes
{
	public class B53_to_B54_SummationSubtractionNode : FunctionNode
	{
		/// <summary>
		/// The aliases share the values of plus_only and all, so either spelling compares equal in
		/// the switches and checks below.
		/// </summary>
		public enum ModeType {plus_only,all, Plus = plus_only, PlusMinus = all /* 179's names */};

		TerminalCollection m_inputs_plus_only;
		TerminalCollection m_inputs_all;		

		TerminalCollection m_outputs_plus_only;
		TerminalCollection m_outputs_all;		

		TerminalCollection m_parameters_plus_only;
		TerminalCollection m_parameters_all;		

		ModeType m_mode = ModeType.plus_only;
		public ModeType Mode
		{
			get	{	return m_mode;	}
			set	{	m_mode = value;	}
		}

		private void CreateTerminals()
		{
			Terminal term;
			TerminalStatus term_status = TerminalStatus.Visible;

			m_inputs_all = new TerminalCollection();
			m_inputs_plus_only = new TerminalCollection();

			term_status = TerminalStatus.Visible;
			// The same x1+..x16+ terminal objects go into both collections in this order, so
			// Evaluate finds them at indices 0 to 15 in either mode; only x1+ starts visible.
			for(int n = 1;n <= 16;n++)
			{
				if(n == 2)
					term_status = TerminalStatus.Invisible;

				DoubleVariable xn_plus = new DoubleVariable("x"+n+"+","",0,this);
				m_inputs_all.AddTerminal(term = new InputTerminal(TerminalParameters.CreateParameters(this,"x"+n+"+",null,IVariable.CreateVariable(xn_plus,"x"+n+"+_default"),term_status,TerminalPresence.Fixed,
					typeof(DoubleVariable),typeof(Int64Variable))));
				m_inputs_plus_only.AddTerminal(term);
			}

			term_status = TerminalStatus.Visible;
			DoubleVariable[] xn = new DoubleVariable[17];
			// The x1-..x16- terminals exist only in the all collection, at indices 16 to 31; again
			// only x1- starts visible.
			for(int n = 1;n <= 16;n++)
			{
				if(n == 2)
					term_status = TerminalStatus.Invisible;

				xn[n] = new DoubleVariable("x"+n+"-","",0,this);
				m_inputs_all.AddTerminal(term = new InputTerminal(TerminalParameters.CreateParameters(this,"x"+n+"-",null,IVariable.CreateVariable(xn[n],"x"+n+"-_default"),term_status,TerminalPresence.Fixed,
					typeof(DoubleVariable),typeof(Int64Variable))));
			}
			//---------------------------------------------------------------------------------------------

			m_outputs_plus_only = new TerminalCollection();
			m_outputs_all = new TerminalCollection();

			BoolVariable bs = new BoolVariable("bs","",false,this);
			m_outputs_all.AddTerminal(term = new OutputTerminal(TerminalParameters.CreateParameters(this,"bs",bs,IVariable.CreateVariable(bs,"bs_man_val"),TerminalStatus.Invisible,TerminalPresence.Fixed,
				typeof(BoolVariable))));
			m_outputs_plus_only.AddTerminal(term);

			BoolVariable bsn = new BoolVariable("bsn","",false,this);
			m_outputs_all.AddTerminal(term = new OutputTerminal(TerminalParameters.CreateParameters(this,"bsn",bsn,IVariable.CreateVariable(bsn,"bsn_man_val"),TerminalStatus.Invisible,TerminalPresence.Fixed,
				typeof(BoolVariable))));
			m_outputs_plus_only.AddTerminal(term);

			DoubleVariable y = new DoubleVariable("y","",0,this);
			m_outputs_all.AddTerminal(term = new OutputTerminal(TerminalParameters.CreateParameters(this,"y",y,IVariable.CreateVariable(y,"y_man_val"),TerminalStatus.Visible,TerminalPresence.Fixed,
				typeof(DoubleVariable))));
			m_outputs_plus_only.AddTerminal(term);

			//there are no parameters
			m_parameters_all = new TerminalCollection();
			m_parameters_plus_only = new TerminalCollection();

			//default mode
			m_mode = ModeType.plus_only;
		}

		public B53_to_B54_SummationSubtractionNode(Guid guid) : base(guid)
		{
			CreateTerminals(); 
		}

		public B53_to_B54_SummationSubtractionNode() : this(Guid.Empty){}

		public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment,InitializationReason reason)
		{
		}

		public override TerminalCollection Inputs
		{
			get	
			{	
				if(m_mode == ModeType.plus_only)
					return m_inputs_plus_only;
				else if(m_mode == ModeType.all)
					return m_inputs_all;

				// Only reached if m_mode holds a numeric value other than the two named members.
				throw new Exception("B53_to_B54_SummationSubtractionNode.Inputs: This point in the source code should never be reached!");
			}
		}

		public override TerminalCollection Outputs
		{
			get	
			{	
				if(m_mode == ModeType.plus_only)
					return m_outputs_plus_only;
				else if(m_mode == ModeType.all)
					return m_outputs_all;

				throw new Exception("B53_to_B54_SummationSubtractionNode.Outputs: This point in the source code should never be reached!");
			}
		}

		public override TerminalCollection Parameters
		{
			get	
			{	
				if(m_mode == ModeType.plus_only)
					return m_parameters_plus_only;
				else if(m_mode == ModeType.all)
					return m_parameters_all;

				throw new Exception("B53_to_B54_SummationSubtractionNode.Parameters: This point in the source code should never be reached!");
			}
		}

		public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
		{
			double y = 0;

			for(int n = 1;n <= 16;n++)
			{
				// Invisible terminals are skipped, so hidden inputs add nothing even if they hold
				// a value.
				Terminal term = Inputs.TerminalsList[(n-1)] as Terminal;
				if(term.Status == TerminalStatus.Visible)
					y += term.Variable.GetDoubleValue();
			}
						
			// Example: mode all with visible x1+ = 5 and x1- = 7 gives y = -2, so bs is false and
			// bsn true; in plus_only the same inputs give y = 5.
			if(m_mode == ModeType.all)
			{
				for(int n = 1;n <= 16;n++)
				{
					Terminal term = Inputs.TerminalsList[(16+n-1)] as Terminal;
					if(term.Status == TerminalStatus.Visible)
						y -= term.Variable.GetDoubleValue();
				}
			}

			//----------------------------------------
			if(y >= 0)					
			{
				Outputs["bs"].Variable.SetBoolValue(true,ValueAttributes.NowAndGood);
				Outputs["bsn"].Variable.SetBoolValue(false,ValueAttributes.NowAndGood);
			}
			else
			{
				Outputs["bs"].Variable.SetBoolValue(false,ValueAttributes.NowAndGood);
				Outputs["bsn"].Variable.SetBoolValue(true,ValueAttributes.NowAndGood);
			}
			Outputs["y"].Variable.SetDoubleValue(y,ValueAttributes.NowAndGood);
		}

		public override IDictionary GetNodeStateProperties()
		{
			IDictionary dict = new Hashtable();
			dict.Add("ModeType",m_mode.ToString());
			return dict;
		}

		public override void SaveToXML(XmlWriter writer)
		{
			writer.WriteElementString("ModeType",m_mode.ToString());
		}

		public override void LoadFromXML(XmlReader node_reader,Evaluation engine)
		{
			try
			{
				// Walks the node's property elements until the closing tag; only a non-empty
				// ModeType element changes the mode, so without one the constructor's plus_only
				// remains.
				while(Auxiliary.ReadAndMoveToContent(node_reader))
				{
					if(node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement)
					{
						if(node_reader.LocalName == "ModeType")
							m_mode = (ModeType)Auxiliary.EnumParse(typeof(ModeType),node_reader.ReadString());
					}

					if(IsTerminatingTagOfProperties(node_reader))
						break;
				}
			}
			catch 
			{
			}		
		}
		
		public override void ActivateSubfunction(NodeActivation node_activation)
		{
			// Parameters must be an object array whose first item is the new ModeType; a value
			// outside the two members leaves both mode and visibility unchanged.
			ModeType new_mode = (ModeType)((object[])node_activation.Parameters)[0];
			switch(new_mode)
			{
				case ModeType.plus_only:
					// x2+ is the same object in both collections, so looking it up before m_mode
					// changes still reaches the right terminal.
					Inputs["x2+"].Status = TerminalStatus.Visible;
					m_mode = ModeType.plus_only;
					return;

				case ModeType.all:
					Inputs["x2+"].Status = TerminalStatus.Invisible;
					m_mode = ModeType.all;
					return;
			}
		}
		
		/// <summary>
		/// Two nodes of this type match only when their modes are also equal.
		/// </summary>
		public override bool TypeEquals(FunctionNode other)
		{
			if(base.TypeEquals(other))
			{
				B53_to_B54_SummationSubtractionNode fb_other = other as B53_to_B54_SummationSubtractionNode;
				if(fb_other != null)
					return fb_other.Mode == Mode;
			}
			return false;
		}
		
		public override FunctionNode VirtualClone(Guid guid)
		{
			B53_to_B54_SummationSubtractionNode clone = new B53_to_B54_SummationSubtractionNode(guid);
			// The mode is set before CopyTerminals, so the clone's Inputs, Outputs and Parameters
			// already return the collections of this node's mode.
			clone.Mode = m_mode;
			
			CopyTerminals(clone);
			return clone;
		}
	}
}
