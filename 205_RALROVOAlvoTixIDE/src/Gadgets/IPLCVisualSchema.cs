using System;

using System.Drawing;


using System.Drawing.Printing;
using System.Collections;
using System.Collections.Generic;

using Northwoods.Go;
using Northwoods.Go.Printing;

using RALROVO.EvaluationEngine.FBD.Variables;

using RALROVO.EvaluationEngine;

using System.Xml;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;
using RALROVO.AlvoTix.IDE.Gadgets.LineRouting;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// Rung side of the schema where a variable stands; TOP and BOTTOM serve other layouts.
	/// </summary>
	public enum Side { LEFT=0, RIGHT, TOP, BOTTOM };
	
	public enum PLCUserActionType
	{
		VARIABLE_LEFT_CLICKED,
		CONTEXT_COMMAND_CREATE_VARIABLE,
		CONTEXT_COMMAND_EDIT_VARIABLE,
		CHANGED_SCALE
	};
	
	public enum PLCSchemaContextMenuType
	{
		NONE,
		BOX_MENU,
		USED_VARIABLE_MENU,
		UNUSED_VARIABLE_MENU,
		TERMINAL_MENU,
		LINK_MENU,
		MULTI_SELECTION_MENU
	}
	
	/// <summary>
	/// Lets the host window react to clicks, menu commands and scale changes.
	/// </summary>
	public delegate void SchemaUserActionDelegate(object sender, PLCUserActionsEventArgs e);
	
	public interface IPLCVisualSchema
	{
		/// <summary>
		/// Each raise carries a PLCUserActionType naming what the user did.
		/// </summary>
		event SchemaUserActionDelegate UserActionEvent;

		GadgetsStore ParentGadgetsStore
		{
			get;
		}

		/// <summary>
		/// SchemaDocument is the Northwoods document holding the boxes and links of this schema.
		/// </summary>
		PLCSchemaDocument SchemaDocument { get; }

		ISchemaPrintDocument PrintDocument { get; }

		////////////////////////////////////////////////////
		// Box's creation and termination
		////////////////////////////////////////////////////

		// No variables to add
		IPLCVisualBox CreateBox(Gadget p_gadget, PLCBoxDescriptor p_descriptor);

		// no project available for variable control
		IPLCVisualBox CreateBox(PLCBoxDescriptor p_descriptor);

		// from XML loader
		IPLCVisualBox CreateBox(Guid gadget_guid, PLCBoxDescriptor p_descriptor);

		// Create a new visual box which represents the gadget e_gadget in the schema.
		// The gadget can be NULL, in order to create a "fake" gadget
		
		// Mark the visual box and his parent gadget as belonging to this schema
		// Insert visual box into the canvas
		// Called  from all of the above CreateBox methods
		void AttachBoxToEngine(IPLCVisualBox box, Guid gadget_guid);

		// Remove a visual box for node p_gadget_id from the schema
		// As well as remove links connected with the box
		// Used when the user deletes the gadget on schema
		bool RemoveBox(Guid p_node_guid);

		////////////////////////////////////////////////////
		// Rung-Mode Variables and Links creation and termination
		// (work only with SchemaBindingMode.MODE_RUNG_EXO)
		////////////////////////////////////////////////////

		// Create all leftside|rightside RUNG variables
		void CreateVariables(System.Collections.ArrayList p_variables, Side S);

		// Create a leftside|rightside RUNG variable of GUID g
		// Used only when the STATE of the Variable is not INEXISTENT and a
		// CHANGE EVENT occurred.
		void CreateVariable(Guid p_variable, Side S);

		// Alter a leftside|rightside RUNG variable with GUID g, if possible
		// all the LINKS are preserved.
		// Used only when the STATE of the variable CHANGES FUNDAMENTALLY
		void ChangeVariable(Guid p_variable, Side S);

		// Remove a RUNG variable at rightside|leftside from the editor
		void RemoveVariable(int p_index, Side S);


		// Create a Link (with endpoints defined by the 2 box GUIDs and aditionally
		// var port names (quip for the FUNCTION Node only) */
		void CreateConnection(System.Guid p_gadget1, String p_terminal1, System.Guid p_gadget2, String p_terminal2);
		
		// Create a Link (with endpoints defined by a node and a terminal names and
		// the GUID of a variable existing in the schema)
		void CreateConnection(Guid p_gadget, string p_terminal, Guid p_variable_guid);

		// Create a Link (with endpoints defined by a node and a terminal names and
		// the GUID of a variable existing in the schema)
		void CreateConnection(Guid p_variable_guid, Guid p_gadget, string p_terminal);

		// Create a Link (with endpoints defined by the GUIDs of the variables
		// existing in the schema)
		void CreateConnection(Guid p_variable_guid1, Guid p_variable_guid2);
		

		// Remove a Link (with endpoints defined by the 2 box GUIDs and aditionally
		// var port names (quip for the FUNCTION Node only) */
		void RemoveConnection(Guid p_node_guid1, string p_terminal1, Guid p_node_guid2, string p_terminal2);

		// Remove a Link (with endpoints defined by a node and terminal names and
		// the GUID of a variable existing in the schema)
		void RemoveConnection(Guid p_node_guid, string p_terminal, Guid p_variable_guid);

		// Remove a Link (with endpoints defined by a node and terminal names and
		// the GUID of a variable existing in the schema)
		void RemoveConnection(Guid p_variable_guid, Guid p_node_guid, string p_terminal);

		// Remove a Link (with endpoints defined by the GUIDs of the variables
		// existing in the schema)
		void RemoveConnection(Guid p_variable_guid1, Guid p_variable_guid2);

		/// <summary>
		/// Clears all boxes, links and variables from the view.
		/// </summary>
		void ClearSchema();

		/// <summary>
		/// Refreshes values shown on links and boxes from the engine.
		/// </summary>
		void UpdateSchemaValues();

		// Show the value on a link (after an event from outside like the engine has been received)
		void ShowLinkValue(Guid p_variable_guid, string p_value);

		//Show the value on the port
		void ShowLinkValue(IPLCVisualBox p_gadget, string p_terminal_name,	string p_value);

		////////////////////////////////////////////////////
		// File system
		////////////////////////////////////////////////////

		void SavePortsToXML(XmlTextWriter p_xml_writer);
		void SaveLinksToXML(XmlTextWriter p_xml_writer);
		void SaveVariablesToXML(XmlTextWriter p_xml_writer);
		/// <summary>
		/// Saves the whole schema through the part writers.
		/// </summary>
		void SaveToXML(XmlTextWriter p_xml_writer);

		void AutoLayout();

		/// <summary>
		/// Set by edits; only ClearSchemaChangedFlag resets it.
		/// </summary>
		bool SchemaChanged { get; }

		bool SchemaInteracts { get; }

		/// <summary>
		/// fileVersion lets older files be read.
		/// </summary>
		void LoadFromXML(XmlReader reader, double fileVersion);
		bool LoadPortsFromXML(XmlReader reader);
		bool LoadLinksFromXML(XmlReader reader, double fileVersion);
		bool LoadVariablesFromXML(XmlReader reader);

		/// <summary>
		/// Call after a save so the schema counts as unchanged.
		/// </summary>
		void ClearSchemaChangedFlag();
		void Undo();
		void Redo();
		/// <summary>
		/// Empties undo and redo history, such as after a load, so loading can't be undone.
		/// </summary>
		void ResetUndoManager();
		
		////////////////////////////////////////////////////
		// Link and Box Selection
		////////////////////////////////////////////////////
		
		void MarkBox(Guid box);

		void MarkVariable(Guid variable);

		void UnmarkAll();

		void DeselectAll();

		/// <summary>
		/// Decrement and increment come in pairs over every variable's reference count.
		/// </summary>
		void DecrementAllVariablesCount();

		void IncrementAllVariablesCount();

		/// <summary>
		/// Zoom factor of the view; 1 means actual size.
		/// </summary>
		float SchemaScale { get; set; }
		int SchemaWidth { get; set; }
		int SchemaHeight { get; set; }
		/// <summary>
		/// Write-only, as the view handles the scroll bars.
		/// </summary>
		bool ScrollBarsVisible { set; }
		bool BalloonHelpAllowed { get; set; }
		bool LinkValuesVisible { get; set; }
		bool ShowOnlyLinksMidLabels { get; set; }
		bool BoxBottomValuesVisible { get; set; }

		// used after detach or attach
		void StartZoomingTool();
		/// <summary>
		/// Pair with StartZoomingTool around detach or attach of the view.
		/// </summary>
		void StopZoomingTool();

		void ShowVariablesAddress(bool showAddress);
		void FitSchemaToWindow();
		void AlignSchemaWithView();

		bool BoxTextsEditable { get; set; }
		PointF DocPosition { get; set; }
		bool ShowPageBorders { get; set; }

		/// <summary>
		/// The flags choose which ladder sides to include; both false leaves only variables inside
		/// the schema.
		/// </summary>
		List<Guid> GetVariablesInSchema(bool includeLeftLadder, bool includeRightLadder);
		object ObjectUnderCursor { get;  }

		/// <summary>
		/// Tools and their modifiers are named by strings; GetModeTools lists valid names per mode.
		/// </summary>
		string[] SchemaModes { get; }
		string[] GetModeTools(string mode);
		string[] GetModeToolModifiers(string mode, string tool);
		string CurrentMode { get; set; }

		//Get the name of the currently active tool (do not set the tool through this property)
		string CurrentTool { get; set; }

		/// <summary>
		/// Can differ from CurrentTool while a tool is active for a while, such as during a drag.
		/// </summary>
		string CurrentToolInEffect { get; }
		string[] CurrentToolInEffectModifiers { get; set; }
	}

	/// <summary>
	/// Print job for one schema; the handler methods take System.Drawing.Printing events.
	/// </summary>
	public interface ISchemaPrintDocument
	{
		void Print();

		void PrintPreview();

		void PrintDocumentPage(object sender, PrintPageEventArgs e);

		void EndPrint(object sender, PrintEventArgs e);

		void BeginPrint(object sender, PrintEventArgs e);

		void QueryPageSettings(object sender, QueryPageSettingsEventArgs e);

		/// <summary>
		/// When true the schema is scaled to one page and PrintScale is set aside.
		/// </summary>
		bool AutoFitOnPage
		{
			get; set;
		}

		bool PageLandscapeOrientation
		{
			get; set;
		}

		bool PrintDecors
		{
			get; set;
		}

		/// <summary>
		/// Scale used when AutoFitOnPage is false.
		/// </summary>
		float PrintScale
		{
			get; set;
		}
	}
}
