using System;

using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    //  Interface structure in a visual layer that allows for the implementation of the "IOPort"
    // concept in the Engine Gadgets. A IOPort is nothing more than the association of a given
    // FBD Diagram Node's input or output with an "extensible" fictional port class whose
    // instance participate into the link-management graph that exists in the visual presentation.
    public interface IGadgetIOPort
    {
        IGadget ParentGadget
        {
            get;
        }

        // Connect very generic link with mutual exlusion possible
        bool Connect(IGadgetIOPort p_other_port, bool p_force, bool p_visual, bool p_save_undo);

        // *((Gadget-Variable Bridge)) used for connecting a gadget's terminal to a Rung/IOF variable.
        bool Connect(Guid p_node_guid, string p_term_name, bool p_force, bool p_visual, bool p_save_undo);
        /// <summary>
        /// Variable overload takes only the variable Guid, since a variable has no terminal name.
        /// </summary>
        bool Connect(Guid p_variable_guid, bool p_force, bool p_visual, bool p_save_undo);

        // Disconnect the links
        bool Disconnect(IGadgetIOPort p_other_port, bool p_force, bool p_visual, bool p_save_undo);

        // *((Gadget-Variable Bridge)) used for disconnecting with a Rung/IOF variable;
        // DisconnectNode removes the variable reference to the node being disconnected.
        bool Disconnect(Guid p_node_guid, string p_term_name, bool p_force, bool p_visual, bool p_save_undo);
        /// <summary>
        /// Counterpart of the variable Connect overload; same flags, same return meaning.
        /// </summary>
        bool Disconnect(Guid p_variable_guid, bool p_force, bool p_visual, bool p_save_undo);

        /// <summary>
        /// Asks about one given port; IsAnythingConnected covers any link at all.
        /// </summary>
        bool IsPortConnected(IGadgetIOPort p_other_port);

        // *((Gadget-Variable Bridge)) used for checking link with a Rung/IOF variable.
        bool IsPortConnected(Guid p_node_guid, string p_term_name);

        // IsAnythingConnected
        bool IsAnythingConnected();
            
        // Gadget-Variable Bridge
        bool DisconnectNode(Guid p_guid, bool p_force, bool p_visual, bool p_save_undo);
        /// <summary>
        /// Variable form of DisconnectNode, keyed by the variable Guid alone.
        /// </summary>
        bool DisconnectVariable(Guid p_guid, bool p_force, bool p_visual, bool p_save_undo);

        // Connectability checks (true or false only, don't do anything)
        bool CanConnect(IGadgetIOPort p_port);

        // Function used for checking if the current variable type matches with the interface
        // of the port only whenever variables are used (i.e. rung mode).
        bool AcceptType(IVariable p_variable);

        // Pass over to the PLC visual box to get a Reference to the node implmenting the ports
        IVariable GetOwnVariable();

        // Accessing the linked port engine variable type: its either indentical to
        // the port's variable itself or the link's one
        IVariable GetConnectedVariable();

        // Get the visual box where this port is placed.
        IPLCVisualBox GetVisualBox();

        // Overridden in FunctionNode
        bool IsFunctionNode();

        // Overridden in variable
        bool IsVariable();

        // Useful when switching from schema to schema
        Guid GetParentGuid();
        /// <summary>
        /// Terminal name plus GetParentGuid identify the port apart from the visual objects.
        /// </summary>
        string GetTerminalName();
        /// <summary>
        /// False means an output terminal.
        /// </summary>
        bool IsInput();

        bool IsInManualMode();
        bool IsNegated();
        /// <summary>
        /// Mode and terminal flags are read by callers only; none can be set through this
        /// interface.
        /// </summary>
        bool IsParameter();
    }
}
