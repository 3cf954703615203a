/*
 * Routes one boolean input to one of sixteen boolean outputs chosen by an integer selector, and
 * writes the 'default' parameter value to the other fifteen. CreateTerminals builds the inputs sel
 * and bx, the outputs by1 to by16 in that order, and the parameter default. Evaluate relies on
 * that order to address outputs by position. The node keeps no state between evaluations: each
 * Evaluate call reads sel, bx and default afresh and rewrites all sixteen outputs.
 */
using System;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
namespace RALROVO.AlvoTix.FBDBoxes
{
    [FunctionNodeRegistryEntry("Communication Nodes", "Line Address", "BD13/BD 13 Demultiplexer ( parameter 'default' - output state when node is not selected)")]
    public class BD13_DemultiplexerNode : FunctionNode
    {
        private TerminalCollection m_inputs;
        private TerminalCollection m_outputs;
        private TerminalCollection m_parameters;


        // Create terminals
        private void CreateTerminals()
        {
            // t holds the status given to each output terminal as it is created and, after the
            // loop, to the default parameter.
            TerminalStatus t = TerminalStatus.SodStatus;
            // Create input terminals
            m_inputs = new TerminalCollection();
            // sel defaults to 1, so an unconnected selector routes bx to by1.
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "sel",// Name
                null,															// Visibility control variable
                IVariable.CreateVariable( new Int64Variable("sel", "",1,this),"sel_default"),		// Default value
                TerminalStatus.SodStatus,									// Status
                TerminalPresence.AlwaysOn,										// Presence
                typeof(Int64Variable)													// Allowed variable types
            )));
            m_inputs.AddTerminal(new InputTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "bx",// Name
                null,															// Visibility control variable
                IVariable.CreateVariable( new BoolVariable("bx", "", false,this),"bx_default"),		// Default value
                TerminalStatus.SodStatus,									// Status
                TerminalPresence.AlwaysOn,										// Presence
                typeof(BoolVariable)													// Allowed variable types
            )));
            // Create output terminals
            m_outputs = new TerminalCollection();
            t=TerminalStatus.SodStatus;
            // Sized 17 so that indices 1 to 16 line up with the terminal numbers by1 to by16;
            // element 0 is never assigned.
            BoolVariable[] Xby = new BoolVariable[8+9];
            for (int i=1; i<=16;i++)
            {
                // by1 and by2 get SodStatus; from by3 on, and for the default parameter below, the
                // status is NormalStatus.
                if (i==3) t = TerminalStatus.NormalStatus;
                Xby[i]=new BoolVariable("by"+i.ToString(), "", false,this);
                m_outputs.AddTerminal(new OutputTerminal(TerminalParameters.CreateParameters(
                    this,															// Parent function node
                    "by"+i.ToString(),															// Name
                    Xby[i],															// Variable
                    IVariable.CreateVariable( Xby[i], "by"+i.ToString()+"_man_val" ),		// Default value
                    t,									// Status
                    TerminalPresence.Optional,										// Presence
                    typeof(BoolVariable)													// Allowed variable types
                )));
            }
            // Create parameters
            m_parameters = new TerminalCollection();
            // default starts false, so unless it is set, every unselected output reads false.
            BoolVariable Xdefault = new BoolVariable("default", "", false, this);
            m_parameters.AddTerminal(new ParameterTerminal(TerminalParameters.CreateParameters(
                this,															// Parent function node
                "default",															// Name
                Xdefault,															// Variable
                IVariable.CreateVariable( Xdefault, "default_default" ),		// Default value
                t,									// Status
                TerminalPresence.Optional,										// Presence
                typeof(BoolVariable)													// Allowed variable types
            )));

        }

        // Constructor
        public BD13_DemultiplexerNode(Guid guid)
            : base(guid)
        {
            // Create terminals
            CreateTerminals();
        }

        // Constructor
        public BD13_DemultiplexerNode()
            : this(Guid.Empty)
        {
        }

        // Initialize this node
        public override void Initialize(RALROVO.EvaluationEngine.FBD.Environment environment, InitializationReason reason)
        {
        }

        // Input terminals
        public override TerminalCollection Inputs
        {
            get
            {
                return (m_inputs);
            }
        }

        // Output terminals
        public override TerminalCollection Outputs
        {
            get
            {
                return (m_outputs);
            }
        }

        // Parameters
        public override TerminalCollection Parameters
        {
            get
            {
                return (m_parameters);
            }
        }

        // Evaluate node
        public override void Evaluate(RALROVO.EvaluationEngine.FBD.Environment environment)
        {
            long id = Inputs["sel"].Variable.GetInt64Value();
            // Any selector outside 1..16, such as 0 or 17, is treated as 1, so bx then goes to
            // by1.
            if ((id < 1) || (id > 16))  id = 1;
            bool Xdefault = Parameters["default"].Variable.GetBoolValue();
            for (int j=1;j<=16;j++)
            {
                // Outputs are reached by position, not by name: index j-1 is byj only because
                // CreateTerminals added exactly these sixteen outputs in the order by1 to by16.
                Terminal ot=Outputs.TerminalsList[j-1] as Terminal;
                // Example: sel=5, bx=true and default=false give by5=true and false on the other
                // fifteen outputs.
                if (j == id)
                {
                    ot.Variable.SetBoolValue(Inputs["bx"].Variable.GetBoolValue(), ValueAttributes.NowAndGood);
                }
                else
                {
                    ot.Variable.SetBoolValue(Xdefault, ValueAttributes.NowAndGood);
                };
            }
        }

        // Virtual clone
        public override FunctionNode VirtualClone(Guid guid)
        {
            // Create the new node
            BD13_DemultiplexerNode node = new BD13_DemultiplexerNode(guid);
            // The node has no private fields besides its terminal collections, so the copied
            // terminals carry its whole configuration.
            base.CopyTerminals(node);									// Copy terminals
            return (node);
        }
    }
}
