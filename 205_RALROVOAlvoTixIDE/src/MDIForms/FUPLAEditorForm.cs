/*
 * Hosts an MDI child window that edits one function-block schema. It builds a visual view over the
 * schema's gadget store, then either loads the schema from its file or fills the view and lays it
 * out from scratch, and routes toolbar, context-menu and drag-and-drop actions into that view. A
 * shared tree view of FBD box descriptions is hooked only while this window is active, so dragging
 * or double-clicking an entry adds a box here. A one-second timer refreshes displayed values,
 * marks unsaved changes in the caption and periodically re-queues the schema's variables for
 * priority refresh on a remote device synchronizer. Closing asks whether to save the whole project
 * or discard the changes, and the schema GUID, zoom and position are written to and restored from
 * XML.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Timers;
using System.IO;
using System.Drawing.Imaging;
using Janus.Windows.UI.CommandBars;
using System.Xml;

using Janus.Windows.EditControls;
using Janus.Windows.UI;
using Janus.Windows.UI.Dock;

using RALROVO.AlvoTix.IDE;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.AlvoTix.IDE.VariablesAccess;
using RALROVO.AlvoTix.IDE.Gadgets;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.AlvoTix.IDE.HWAccess;

using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;

using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.AlvoTix.IDE.MDIForms;
using RALROVO.AlvoTix.IDE.DialogsForms;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.NodeEditor;
using RALROVO.AlvoTix.IDE.FUPLA;



namespace RALROVO.AlvoTix.IDE.MDIForms
{
  /// <summary>
  /// Summary description for FUPLAEditorForm.
  /// </summary>
    public class FUPLAEditorForm : System.Windows.Forms.Form, IAlvoTixMDIForm
    {
        /// <summary>
        /// Automation facade used to reach the main form and passed on to the schema, variable
        /// editors and history window.
        /// </summary>
        private RALROVO.AlvoTix.IDE.Automation.IIDEAutomation m_ide_automation;

        /// <summary>
        /// Project evaluation engine, cached by InitializeSchema; its variable table is used when
        /// the user edits a variable value.
        /// </summary>
        private RALROVO.EvaluationEngine.FBD.Evaluation m_engine;
        private RALROVO.AlvoTix.IDE.Projects.PLCProject m_project;

        /// <summary>
        /// Same object as goView1 once InitializeVisualSchema has run, held through its interface;
        /// it stays null until then, which is why SetShowLinkValues and ShowNodeSelected check it.
        /// </summary>
        private RALROVO.AlvoTix.IDE.Gadgets.IPLCVisualSchema m_plc_schema;
        private RALROVO.AlvoTix.IDE.FUPLA.FUPLASchema m_fupla_schema;
        /// <summary>
        /// Tree view owned by the IDE and shared with other editors; its mouse and drag events are
        /// attached in Activated and detached in Deactivate, so only the active editor reacts to
        /// it.
        /// </summary>
        private System.Windows.Forms.TreeView m_fbd_boxes_tree_view; 
        /// <summary>
        /// Docking panel that holds the box tree; null when the form is used as a viewer, and each
        /// panel access checks for that.
        /// </summary>
        private UIPanel m_fbd_boxes_panel;
        /// <summary>
        /// Set to true only at the end of InitializeSchema, so the Load handler runs schema setup
        /// only if no caller has done it already.
        /// </summary>
        private bool m_initialized;
        /// <summary>
        /// Guard against the Closing handler being entered again while its message boxes are open.
        /// </summary>
        private bool fuplaClosing;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Area around the mouse-down point that the cursor must leave before a drag starts;
        /// Rectangle.Empty means no drag is pending.
        /// </summary>
        private Rectangle dragBoxFromMouseDown;
        private Point screenOffset;
        private string DraggedBoxName;
        /// <summary>
        /// Description taken from the tag of the pressed tree node; it is the payload handed to
        /// DoDragDrop and is cleared once the drag ends.
        /// </summary>
        private FBDDescription DraggedFBDDescription;
        private System.Windows.Forms.Panel panel3;

        private UICommand cmdZoom;
        private RALROVO.AlvoTix.IDE.Gadgets.PLCVisualSchema goView1;
        /// <summary>
        /// Per InitializeComponent it ticks every 1000 ms and raises Elapsed on this form's thread,
        /// because SynchronizingObject is the form, so the handler can touch controls directly.
        /// </summary>
        private System.Timers.Timer timerActualize;
        public Janus.Windows.UI.CommandBars.UICommandManager uiFUPLACommandManager;
        private Janus.Windows.UI.CommandBars.UICommand cmdShowAddresses;
        private Janus.Windows.UI.CommandBars.UICommand cmdAllowBalloonHelp;
        private Janus.Windows.UI.CommandBars.UICommand cmdLockSchema;
        private Janus.Windows.UI.CommandBars.UICommand cmdShowMidLabelsOnly;
        private Janus.Windows.UI.CommandBars.UICommand cmdShowLinksValues;
        private Janus.Windows.UI.CommandBars.UICommand cmdAlignDocument;
        private Janus.Windows.UI.CommandBars.UICommand cmdMoveSchema;
        private Janus.Windows.UI.CommandBars.UICommand cmdDesignModeButton;
        private Janus.Windows.UI.CommandBars.UICommand cmdShowFUPLAPanel;
        private Janus.Windows.UI.CommandBars.UICommand cmdLoadSchema;
        private Janus.Windows.UI.CommandBars.UICommand cmdSaveSchema;
        private Janus.Windows.UI.CommandBars.UICommand cmdPrintProject;
        private Janus.Windows.UI.CommandBars.UICommand cmdPrintPreview;
        private Janus.Windows.UI.CommandBars.UICommand cmdUndo;
        private Janus.Windows.UI.CommandBars.UICommand cmdRedo;
        private Janus.Windows.UI.CommandBars.UICommand cmdUserBox;
        private Janus.Windows.UI.CommandBars.UICommand cmdForceMode;
        private Janus.Windows.UI.CommandBars.UICommand cmdTest;
        private Janus.Windows.UI.CommandBars.UICommandBar uiFUPLAVisualToolBar;
        private Janus.Windows.UI.CommandBars.UICommandBar uiFUPLAToolBar;
        private Janus.Windows.UI.CommandBars.UIRebar BottomRebar1;
        private Janus.Windows.UI.CommandBars.UIRebar LeftRebar1;
        private Janus.Windows.UI.CommandBars.UIRebar RightRebar1;
        private Janus.Windows.UI.CommandBars.UIRebar TopRebar1;
        private Janus.Windows.UI.CommandBars.UICommand cmdFitToScreenButton;
        private Janus.Windows.EditControls.UIComboBox cmbSchemaZoom;
        private Janus.Windows.UI.CommandBars.UIContextMenu uiFUPLAVariableMenu;
        private Janus.Windows.UI.CommandBars.UIContextMenu uiFUPLAVariableFieldMenu;
        private Janus.Windows.UI.CommandBars.UICommand cmdSetVariable;
        private Janus.Windows.UI.CommandBars.UICommand cmdPlaceVariable;
        private Janus.Windows.UI.CommandBars.UICommand cmdReplaceVariable;
        private Janus.Windows.UI.CommandBars.UICommand ShowAddresses1;
        private Janus.Windows.UI.CommandBars.UICommand AllowBalloonHelp1;
        private Janus.Windows.UI.CommandBars.UICommand LockSchema1;
        private Janus.Windows.UI.CommandBars.UICommand ShowLinksValues1;
        private Janus.Windows.UI.CommandBars.UICommand ShowMidLabelsOnly1;
        private Janus.Windows.UI.CommandBars.UICommand FitToScreen1;
        private Janus.Windows.UI.CommandBars.UICommand cmdZoom1;
        private Janus.Windows.UI.CommandBars.UICommand ShowFUPLAPanel1;
        private Janus.Windows.UI.CommandBars.UICommand PrintSchema1;
        private Janus.Windows.UI.CommandBars.UICommand PrintPreview1;
        private Janus.Windows.UI.CommandBars.UICommand Separator1;
        private Janus.Windows.UI.CommandBars.UICommand Undo1;
        private Janus.Windows.UI.CommandBars.UICommand Redo1;
        private Janus.Windows.UI.CommandBars.UICommand Separator2;
        private Janus.Windows.UI.CommandBars.UICommand UserBox1;
        private Janus.Windows.UI.CommandBars.UICommand Separator3;
        private Janus.Windows.UI.CommandBars.UICommand Test1;
        private Janus.Windows.UI.CommandBars.UICommand PlaceVariable1;
        private Janus.Windows.UI.CommandBars.UICommand SetVariable1;
        private Janus.Windows.UI.CommandBars.UICommand ReplaceVariable1;
        private Janus.Windows.UI.CommandBars.UICommand ClearField1;
        private Janus.Windows.UI.CommandBars.UICommand ZoomTool;
        private Janus.Windows.UI.CommandBars.UICommand ZoomTool1;
        private Janus.Windows.UI.CommandBars.UICommand cmdHistory;
        private Janus.Windows.UI.CommandBars.UICommand cmdHistory1;
        private System.Windows.Forms.ImageList ilFUPLAToolBarIcons;
        private Janus.Windows.UI.CommandBars.UIContextMenu uiFUPLABoxMenu;
        private Janus.Windows.UI.CommandBars.UICommand SetFUPLABoxName;
        private Janus.Windows.UI.CommandBars.UICommand SetFUPLABoxName1;
        private Janus.Windows.UI.CommandBars.UICommandBar uiFUPLACommandBar;
        private Janus.Windows.UI.CommandBars.UICommand cmEdit;
        private Janus.Windows.UI.CommandBars.UICommand cmEdit1;
        private Janus.Windows.UI.CommandBars.UICommand Undo2;
        private Janus.Windows.UI.CommandBars.UICommand Redo2;
        private Janus.Windows.UI.CommandBars.UICommand cmView;
        private Janus.Windows.UI.CommandBars.UICommand cmView1;
        private Janus.Windows.UI.CommandBars.UICommand FitToScreen2;
        private Janus.Windows.UI.CommandBars.UICommand cmFile;
        private Janus.Windows.UI.CommandBars.UICommand cmFile1;
        private Janus.Windows.UI.CommandBars.UICommand PrintSchema2;
        private Janus.Windows.UI.CommandBars.UICommand PrintPreview2;
        private Janus.Windows.UI.CommandBars.UICommand ZoomTool2;
        private Janus.Windows.UI.CommandBars.UICommand Separator4;
        private Janus.Windows.UI.CommandBars.UICommand ShowBoxBottomText;
        private Janus.Windows.UI.CommandBars.UICommand ShowBoxBottomText1;
        private Janus.Windows.UI.CommandBars.UICommand cmdInsertJunctionPoint1;
        private Janus.Windows.UI.CommandBars.UICommand cmdInsertJunctionPort;
        private Janus.Windows.UI.CommandBars.UICommand cmdShowPrintPages;
        private Janus.Windows.UI.CommandBars.UICommand cmdShowPrintPages1;
        private Janus.Windows.UI.CommandBars.UICommand cmdCreateVariable;
        private Janus.Windows.UI.CommandBars.UICommand cmdShowInVariables;
        private Janus.Windows.UI.CommandBars.UICommand cmdCreateVariable1;
        private Janus.Windows.UI.CommandBars.UICommand Separator5;
        private Janus.Windows.UI.CommandBars.UICommand SaveSchema2;
        private Janus.Windows.UI.CommandBars.UICommand cmdInsertUnfoldingText;
        private Janus.Windows.UI.CommandBars.UICommand cmdInsertUnfoldingText1;
        private Janus.Windows.UI.CommandBars.UICommand cmdPrinterSettings1;
        private Janus.Windows.UI.CommandBars.UICommand cmdPageSetup1;
        private Janus.Windows.UI.CommandBars.UICommand cmdPrinterSettings3;
        private Janus.Windows.UI.CommandBars.UICommand cmdPageSetup3;
        private Janus.Windows.UI.CommandBars.UICommand cmdPageSettings;
        private Janus.Windows.UI.CommandBars.UICommand cmdPageSettings1;
        private Janus.Windows.UI.CommandBars.UICommand cmdColorScheme;
        private Janus.Windows.UI.CommandBars.UICommand cmdColorScheme1;
        private Janus.Windows.EditControls.UIComboBox cmbColorScheme;
        private Janus.Windows.UI.CommandBars.UICommand ForcePriorityMode1;
        private Janus.Windows.UI.CommandBars.UICommand cmdClearField;
        /// <summary>
        /// Number of timer ticks since the last priority synchronization; timerActualize_Elapsed
        /// resets it once it exceeds 30.
        /// </summary>
        private int timer_count;

       
        
        #region Constructor and Inititalization

        /// <summary>
        /// Only stores the collaborators and builds the designer controls; the schema view is not
        /// created here, and InitializeSchema must run before the view fields are used.
        /// </summary>
        public FUPLAEditorForm( IIDEAutomation p_ide_automation, PLCProject p_project, FUPLASchema p_schema, System.Windows.Forms.TreeView p_fbd_boxes_tree_view, UIPanel p_fbd_boxes_panel)
        {
            // Cleared so that the Load handler can tell whether InitializeSchema has already been
            // called by the creator.
            m_initialized = false; //because of refreshing problems in InitializeSchema, when the form is called from WndProc event handler

            m_fbd_boxes_tree_view = p_fbd_boxes_tree_view;
            m_fbd_boxes_panel = p_fbd_boxes_panel;
            m_ide_automation = p_ide_automation;
            m_project = p_project;
            m_fupla_schema = p_schema;
            InitializeComponent();
        }
  
        /// <summary>
        /// Binds the form to a schema and prepares everything that depends on it. Order matters:
        /// the visual view must exist before LoadSchema, RefreshVariableList and InitializeToolbar
        /// use m_plc_schema and goView1. With a null argument a new schema is created with
        /// Guid.Empty; LoadSchema then returns false because of that empty GUID, so the
        /// fresh-layout path runs.
        /// </summary>
        internal void InitializeSchema(FUPLASchema p_schema)
        {
            if( p_schema != null )
            {
                m_fupla_schema = p_schema;
                m_fupla_schema.IDEAutomation = m_ide_automation;
                // Detaches any previous view from the store; InitializeVisualSchema attaches the
                // new view shortly after.
                m_fupla_schema.GadgetsStore.VisualDocument = null;
                m_fupla_schema.GadgetsStore.Engine = m_project.Evaluation;
            }
            else
            {
                m_fupla_schema = new FUPLASchema(m_ide_automation, "SchemaName1", m_project != null ? m_project.FUPLA.RootNode : null, Guid.Empty, m_project.Evaluation);

                m_fupla_schema.GadgetsStore.Engine = m_project.Evaluation;
            }

            // Places the zoom and color-scheme combo boxes inside their toolbar commands, which
            // are control-type commands.
            cmdZoom.Control = cmbSchemaZoom;
            cmdColorScheme.Control = cmbColorScheme;

            // Import, export, the test command and user-box creation are hidden in this editor.
            cmdLoadSchema.Visible = InheritableBoolean.False;
            cmdSaveSchema.Visible = InheritableBoolean.False;
            cmdTest.Visible = InheritableBoolean.False;
            cmdUserBox.Visible = InheritableBoolean.False;
            cmdTest.Enabled = InheritableBoolean.False;
            
            InitializeVisualSchema();
            RefreshCaption();
            m_engine = m_project.Evaluation;

            // When no saved file was loaded, the view is built from the store: visual variables
            // for connected variables only, then the rest of the gadgets, an automatic layout, and
            // an undo history reset so the generated layout cannot be undone.
            if( !LoadSchema() )
            {
                RefreshVariableList( true, true );
                m_fupla_schema.GadgetsStore.FillVisualSchema();
                m_plc_schema.AutoLayout();
                m_plc_schema.ResetUndoManager();
            }

            InitializeToolbar();

            // Any debug mode other than Stop locks the view and disables the lock toggle.
            if( m_project != null )
                SetEditMode( !( m_project.DebugMode == DebugMode.Stop ) );

            m_initialized = true; //because of refreshing problems in InitializeSchema, when the form is called from WndProc event handler
        }

        /// <summary>
        ///		Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only the designer container is disposed here; the view created in
            // InitializeVisualSchema sits in panel3's control collection.
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FUPLAEditorForm));
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem1 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem2 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem3 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem4 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem5 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem6 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem7 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem8 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem9 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem10 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem11 = new Janus.Windows.EditControls.UIComboBoxItem();
            this.timerActualize = new System.Timers.Timer();
            this.uiFUPLACommandManager = new Janus.Windows.UI.CommandBars.UICommandManager(this.components);
            this.BottomRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.uiFUPLACommandBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmFile1 = new Janus.Windows.UI.CommandBars.UICommand("cmFile");
            this.cmEdit1 = new Janus.Windows.UI.CommandBars.UICommand("cmEdit");
            this.cmView1 = new Janus.Windows.UI.CommandBars.UICommand("cmView");
            this.uiFUPLAVisualToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.ShowAddresses1 = new Janus.Windows.UI.CommandBars.UICommand("ShowAddresses");
            this.AllowBalloonHelp1 = new Janus.Windows.UI.CommandBars.UICommand("AllowBalloonHelp");
            this.LockSchema1 = new Janus.Windows.UI.CommandBars.UICommand("LockSchema");
            this.ShowLinksValues1 = new Janus.Windows.UI.CommandBars.UICommand("ShowLinksValues");
            this.ShowMidLabelsOnly1 = new Janus.Windows.UI.CommandBars.UICommand("ShowMidLabelsOnly");
            this.FitToScreen1 = new Janus.Windows.UI.CommandBars.UICommand("FitToScreen");
            this.cmdZoom1 = new Janus.Windows.UI.CommandBars.UICommand("cmdZoom");
            this.ZoomTool1 = new Janus.Windows.UI.CommandBars.UICommand("ZoomTool");
            this.ShowBoxBottomText1 = new Janus.Windows.UI.CommandBars.UICommand("ShowBoxBottomText");
            this.cmdInsertJunctionPoint1 = new Janus.Windows.UI.CommandBars.UICommand("cmdInsertJunctionPort");
            this.cmdShowPrintPages1 = new Janus.Windows.UI.CommandBars.UICommand("cmdShowPrintPages");
            this.cmdInsertUnfoldingText1 = new Janus.Windows.UI.CommandBars.UICommand("cmdInsertUnfoldingText");
            this.cmdColorScheme1 = new Janus.Windows.UI.CommandBars.UICommand("cmdColorScheme");
            this.uiFUPLAToolBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.ShowFUPLAPanel1 = new Janus.Windows.UI.CommandBars.UICommand("ShowFUPLAPanel");
            this.PrintSchema1 = new Janus.Windows.UI.CommandBars.UICommand("PrintProject");
            this.PrintPreview1 = new Janus.Windows.UI.CommandBars.UICommand("PrintPreview");
            this.cmdPageSettings1 = new Janus.Windows.UI.CommandBars.UICommand("cmdPageSettings");
            this.Separator1 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.Undo1 = new Janus.Windows.UI.CommandBars.UICommand("Undo");
            this.Redo1 = new Janus.Windows.UI.CommandBars.UICommand("Redo");
            this.Separator2 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.UserBox1 = new Janus.Windows.UI.CommandBars.UICommand("UserBox");
            this.Separator3 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.cmdHistory1 = new Janus.Windows.UI.CommandBars.UICommand("cmdHistory");
            this.Test1 = new Janus.Windows.UI.CommandBars.UICommand("Test");
            this.cmdFitToScreenButton = new Janus.Windows.UI.CommandBars.UICommand("FitToScreen");
            this.cmdShowAddresses = new Janus.Windows.UI.CommandBars.UICommand("ShowAddresses");
            this.cmdAllowBalloonHelp = new Janus.Windows.UI.CommandBars.UICommand("AllowBalloonHelp");
            this.cmdLockSchema = new Janus.Windows.UI.CommandBars.UICommand("LockSchema");
            this.cmdShowMidLabelsOnly = new Janus.Windows.UI.CommandBars.UICommand("ShowMidLabelsOnly");
            this.cmdShowLinksValues = new Janus.Windows.UI.CommandBars.UICommand("ShowLinksValues");
            this.cmdAlignDocument = new Janus.Windows.UI.CommandBars.UICommand("AlignDocument");
            this.cmdMoveSchema = new Janus.Windows.UI.CommandBars.UICommand("MoveSchema");
            this.cmdDesignModeButton = new Janus.Windows.UI.CommandBars.UICommand("DesignMode");
            this.cmdShowFUPLAPanel = new Janus.Windows.UI.CommandBars.UICommand("ShowFUPLAPanel");
            this.cmdLoadSchema = new Janus.Windows.UI.CommandBars.UICommand("LoadSchema");
            this.cmdSaveSchema = new Janus.Windows.UI.CommandBars.UICommand("SaveSchema");
            this.cmdPrintProject = new Janus.Windows.UI.CommandBars.UICommand("PrintProject");
            this.cmdPrintPreview = new Janus.Windows.UI.CommandBars.UICommand("PrintPreview");
            this.cmdUndo = new Janus.Windows.UI.CommandBars.UICommand("Undo");
            this.cmdRedo = new Janus.Windows.UI.CommandBars.UICommand("Redo");
            this.cmdUserBox = new Janus.Windows.UI.CommandBars.UICommand("UserBox");
            this.cmdForceMode = new Janus.Windows.UI.CommandBars.UICommand("ForcePriorityMode");
            this.cmdTest = new Janus.Windows.UI.CommandBars.UICommand("Test");
            this.cmdZoom = new Janus.Windows.UI.CommandBars.UICommand("cmdZoom");
            this.cmdSetVariable = new Janus.Windows.UI.CommandBars.UICommand("SetVariable");
            this.cmdPlaceVariable = new Janus.Windows.UI.CommandBars.UICommand("PlaceVariable");
            this.cmdReplaceVariable = new Janus.Windows.UI.CommandBars.UICommand("ReplaceVariable");
            this.cmdClearField = new Janus.Windows.UI.CommandBars.UICommand("ClearField");
            this.ZoomTool = new Janus.Windows.UI.CommandBars.UICommand("ZoomTool");
            this.cmdHistory = new Janus.Windows.UI.CommandBars.UICommand("cmdHistory");
            this.SetFUPLABoxName = new Janus.Windows.UI.CommandBars.UICommand("SetFUPLABoxName");
            this.cmEdit = new Janus.Windows.UI.CommandBars.UICommand("cmEdit");
            this.Undo2 = new Janus.Windows.UI.CommandBars.UICommand("Undo");
            this.Redo2 = new Janus.Windows.UI.CommandBars.UICommand("Redo");
            this.cmView = new Janus.Windows.UI.CommandBars.UICommand("cmView");
            this.FitToScreen2 = new Janus.Windows.UI.CommandBars.UICommand("FitToScreen");
            this.ZoomTool2 = new Janus.Windows.UI.CommandBars.UICommand("ZoomTool");
            this.cmFile = new Janus.Windows.UI.CommandBars.UICommand("cmFile");
            this.Separator4 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.PrintSchema2 = new Janus.Windows.UI.CommandBars.UICommand("PrintProject");
            this.PrintPreview2 = new Janus.Windows.UI.CommandBars.UICommand("PrintPreview");
            this.Separator5 = new Janus.Windows.UI.CommandBars.UICommand("Separator");
            this.SaveSchema2 = new Janus.Windows.UI.CommandBars.UICommand("SaveSchema");
            this.ShowBoxBottomText = new Janus.Windows.UI.CommandBars.UICommand("ShowBoxBottomText");
            this.cmdInsertJunctionPort = new Janus.Windows.UI.CommandBars.UICommand("cmdInsertJunctionPort");
            this.cmdShowPrintPages = new Janus.Windows.UI.CommandBars.UICommand("cmdShowPrintPages");
            this.cmdCreateVariable = new Janus.Windows.UI.CommandBars.UICommand("cmdCreateVariable");
            this.cmdShowInVariables = new Janus.Windows.UI.CommandBars.UICommand("cmdShowInVariables");
            this.cmdInsertUnfoldingText = new Janus.Windows.UI.CommandBars.UICommand("cmdInsertUnfoldingText");
            this.cmdPageSettings = new Janus.Windows.UI.CommandBars.UICommand("cmdPageSettings");
            this.cmdColorScheme = new Janus.Windows.UI.CommandBars.UICommand("cmdColorScheme");
            this.uiFUPLAVariableMenu = new Janus.Windows.UI.CommandBars.UIContextMenu();
            this.SetVariable1 = new Janus.Windows.UI.CommandBars.UICommand("SetVariable");
            this.ReplaceVariable1 = new Janus.Windows.UI.CommandBars.UICommand("ReplaceVariable");
            this.ClearField1 = new Janus.Windows.UI.CommandBars.UICommand("ClearField");
            this.uiFUPLAVariableFieldMenu = new Janus.Windows.UI.CommandBars.UIContextMenu();
            this.PlaceVariable1 = new Janus.Windows.UI.CommandBars.UICommand("PlaceVariable");
            this.cmdCreateVariable1 = new Janus.Windows.UI.CommandBars.UICommand("cmdCreateVariable");
            this.uiFUPLABoxMenu = new Janus.Windows.UI.CommandBars.UIContextMenu();
            this.SetFUPLABoxName1 = new Janus.Windows.UI.CommandBars.UICommand("SetFUPLABoxName");
            this.ilFUPLAToolBarIcons = new System.Windows.Forms.ImageList(this.components);
            this.LeftRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.RightRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.TopRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.cmbSchemaZoom = new Janus.Windows.EditControls.UIComboBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.cmbColorScheme = new Janus.Windows.EditControls.UIComboBox();
            this.cmdPrinterSettings1 = new Janus.Windows.UI.CommandBars.UICommand("cmdPrinterSettings");
            this.cmdPageSetup1 = new Janus.Windows.UI.CommandBars.UICommand("cmdPageSetup");
            this.cmdPrinterSettings3 = new Janus.Windows.UI.CommandBars.UICommand("cmdPrinterSettings");
            this.cmdPageSetup3 = new Janus.Windows.UI.CommandBars.UICommand("cmdPageSetup");
            this.ForcePriorityMode1 = new Janus.Windows.UI.CommandBars.UICommand("ForcePriorityMode");
            ((System.ComponentModel.ISupportInitialize)(this.timerActualize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLACommandManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BottomRebar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLACommandBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLAVisualToolBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLAToolBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLAVariableMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLAVariableFieldMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLABoxMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeftRebar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RightRebar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TopRebar1)).BeginInit();
            this.TopRebar1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerActualize
            // 
            this.timerActualize.Interval = 1000D;
            this.timerActualize.SynchronizingObject = this;
            this.timerActualize.Elapsed += new System.Timers.ElapsedEventHandler(this.timerActualize_Elapsed);
            // 
            // uiFUPLACommandManager
            // 
            this.uiFUPLACommandManager.BottomRebar = this.BottomRebar1;
            this.uiFUPLACommandManager.CommandBars.AddRange(new Janus.Windows.UI.CommandBars.UICommandBar[] {
            this.uiFUPLACommandBar,
            this.uiFUPLAVisualToolBar,
            this.uiFUPLAToolBar});
            this.uiFUPLACommandManager.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmdFitToScreenButton,
            this.cmdShowAddresses,
            this.cmdAllowBalloonHelp,
            this.cmdLockSchema,
            this.cmdShowMidLabelsOnly,
            this.cmdShowLinksValues,
            this.cmdAlignDocument,
            this.cmdMoveSchema,
            this.cmdDesignModeButton,
            this.cmdShowFUPLAPanel,
            this.cmdLoadSchema,
            this.cmdSaveSchema,
            this.cmdPrintProject,
            this.cmdPrintPreview,
            this.cmdUndo,
            this.cmdRedo,
            this.cmdUserBox,
            this.cmdForceMode,
            this.cmdTest,
            this.cmdZoom,
            this.cmdSetVariable,
            this.cmdPlaceVariable,
            this.cmdReplaceVariable,
            this.cmdClearField,
            this.ZoomTool,
            this.cmdHistory,
            this.SetFUPLABoxName,
            this.cmEdit,
            this.cmView,
            this.cmFile,
            this.ShowBoxBottomText,
            this.cmdInsertJunctionPort,
            this.cmdShowPrintPages,
            this.cmdCreateVariable,
            this.cmdShowInVariables,
            this.cmdInsertUnfoldingText,
            this.cmdPageSettings,
            this.cmdColorScheme});
            this.uiFUPLACommandManager.ContainerControl = this;
            this.uiFUPLACommandManager.ContextMenus.AddRange(new Janus.Windows.UI.CommandBars.UIContextMenu[] {
            this.uiFUPLAVariableMenu,
            this.uiFUPLAVariableFieldMenu,
            this.uiFUPLABoxMenu});
            this.uiFUPLACommandManager.Id = new System.Guid("4732bc30-181b-4887-a738-4631a6f714b9");
            this.uiFUPLACommandManager.ImageList = this.ilFUPLAToolBarIcons;
            this.uiFUPLACommandManager.LeftRebar = this.LeftRebar1;
            this.uiFUPLACommandManager.RightRebar = this.RightRebar1;
            this.uiFUPLACommandManager.TopRebar = this.TopRebar1;
            this.uiFUPLACommandManager.CommandClick += new Janus.Windows.UI.CommandBars.CommandEventHandler(this.uiFUPLACommandManager_CommandClick);
            // 
            // BottomRebar1
            // 
            this.BottomRebar1.CommandManager = this.uiFUPLACommandManager;
            this.BottomRebar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomRebar1.Location = new System.Drawing.Point(0, 593);
            this.BottomRebar1.Name = "BottomRebar1";
            this.BottomRebar1.Size = new System.Drawing.Size(1024, 0);
            // 
            // uiFUPLACommandBar
            // 
            this.uiFUPLACommandBar.CommandBarType = Janus.Windows.UI.CommandBars.CommandBarType.Menu;
            this.uiFUPLACommandBar.CommandManager = this.uiFUPLACommandManager;
            this.uiFUPLACommandBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.cmFile1,
            this.cmEdit1,
            this.cmView1});
            this.uiFUPLACommandBar.Key = "MainMenu";
            this.uiFUPLACommandBar.Location = new System.Drawing.Point(0, 0);
            this.uiFUPLACommandBar.Name = "uiFUPLACommandBar";
            this.uiFUPLACommandBar.RowIndex = 0;
            this.uiFUPLACommandBar.Size = new System.Drawing.Size(1028, 26);
            this.uiFUPLACommandBar.Text = "FUPLA Main menu";
            // 
            // cmFile1
            // 
            this.cmFile1.Key = "cmFile";
            this.cmFile1.MergeType = Janus.Windows.UI.CommandBars.CommandMergeType.Append;
            this.cmFile1.Name = "cmFile1";
            // 
            // cmEdit1
            // 
            this.cmEdit1.Key = "cmEdit";
            this.cmEdit1.Name = "cmEdit1";
            // 
            // cmView1
            // 
            this.cmView1.Key = "cmView";
            this.cmView1.MergeOrder = 2;
            this.cmView1.Name = "cmView1";
            // 
            // uiFUPLAVisualToolBar
            // 
            this.uiFUPLAVisualToolBar.AllowMerge = Janus.Windows.UI.InheritableBoolean.True;
            this.uiFUPLAVisualToolBar.CommandManager = this.uiFUPLACommandManager;
            this.uiFUPLAVisualToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.ShowAddresses1,
            this.AllowBalloonHelp1,
            this.LockSchema1,
            this.ShowLinksValues1,
            this.ShowMidLabelsOnly1,
            this.FitToScreen1,
            this.cmdZoom1,
            this.ZoomTool1,
            this.ShowBoxBottomText1,
            this.cmdInsertJunctionPoint1,
            this.cmdShowPrintPages1,
            this.cmdInsertUnfoldingText1,
            this.cmdColorScheme1});
            this.uiFUPLAVisualToolBar.FloatingLocation = new System.Drawing.Point(47, 143);
            this.uiFUPLAVisualToolBar.FloatingSize = new System.Drawing.Size(619, 44);
            this.uiFUPLAVisualToolBar.Key = "FUPLAVisualToolBar";
            this.uiFUPLAVisualToolBar.Location = new System.Drawing.Point(0, 54);
            this.uiFUPLAVisualToolBar.Name = "uiFUPLAVisualToolBar";
            this.uiFUPLAVisualToolBar.RowIndex = 2;
            this.uiFUPLAVisualToolBar.Size = new System.Drawing.Size(397, 28);
            this.uiFUPLAVisualToolBar.Text = "FUPLA Editor Command bar";
            // 
            // ShowAddresses1
            // 
            this.ShowAddresses1.Key = "ShowAddresses";
            this.ShowAddresses1.Name = "ShowAddresses1";
            // 
            // AllowBalloonHelp1
            // 
            this.AllowBalloonHelp1.Key = "AllowBalloonHelp";
            this.AllowBalloonHelp1.Name = "AllowBalloonHelp1";
            // 
            // LockSchema1
            // 
            this.LockSchema1.Key = "LockSchema";
            this.LockSchema1.Name = "LockSchema1";
            // 
            // ShowLinksValues1
            // 
            this.ShowLinksValues1.Key = "ShowLinksValues";
            this.ShowLinksValues1.Name = "ShowLinksValues1";
            // 
            // ShowMidLabelsOnly1
            // 
            this.ShowMidLabelsOnly1.Key = "ShowMidLabelsOnly";
            this.ShowMidLabelsOnly1.Name = "ShowMidLabelsOnly1";
            // 
            // FitToScreen1
            // 
            this.FitToScreen1.Key = "FitToScreen";
            this.FitToScreen1.Name = "FitToScreen1";
            // 
            // cmdZoom1
            // 
            this.cmdZoom1.Key = "cmdZoom";
            this.cmdZoom1.Name = "cmdZoom1";
            // 
            // ZoomTool1
            // 
            this.ZoomTool1.Key = "ZoomTool";
            this.ZoomTool1.Name = "ZoomTool1";
            // 
            // ShowBoxBottomText1
            // 
            this.ShowBoxBottomText1.Key = "ShowBoxBottomText";
            this.ShowBoxBottomText1.Name = "ShowBoxBottomText1";
            // 
            // cmdInsertJunctionPoint1
            // 
            this.cmdInsertJunctionPoint1.Key = "cmdInsertJunctionPort";
            this.cmdInsertJunctionPoint1.Name = "cmdInsertJunctionPoint1";
            // 
            // cmdShowPrintPages1
            // 
            this.cmdShowPrintPages1.Key = "cmdShowPrintPages";
            this.cmdShowPrintPages1.Name = "cmdShowPrintPages1";
            // 
            // cmdInsertUnfoldingText1
            // 
            this.cmdInsertUnfoldingText1.Key = "cmdInsertUnfoldingText";
            this.cmdInsertUnfoldingText1.Name = "cmdInsertUnfoldingText1";
            // 
            // cmdColorScheme1
            // 
            this.cmdColorScheme1.Key = "cmdColorScheme";
            this.cmdColorScheme1.Name = "cmdColorScheme1";
            // 
            // uiFUPLAToolBar
            // 
            this.uiFUPLAToolBar.AllowMerge = Janus.Windows.UI.InheritableBoolean.True;
            this.uiFUPLAToolBar.CommandManager = this.uiFUPLACommandManager;
            this.uiFUPLAToolBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.ShowFUPLAPanel1,
            this.PrintSchema1,
            this.PrintPreview1,
            this.cmdPageSettings1,
            this.Separator1,
            this.Undo1,
            this.Redo1,
            this.Separator2,
            this.UserBox1,
            this.Separator3,
            this.cmdHistory1,
            this.ForcePriorityMode1,
            this.Test1});
            this.uiFUPLAToolBar.FloatingLocation = new System.Drawing.Point(40, 148);
            this.uiFUPLAToolBar.FloatingSize = new System.Drawing.Size(169, 110);
            this.uiFUPLAToolBar.Key = "FUPLAToolBar";
            this.uiFUPLAToolBar.Location = new System.Drawing.Point(0, 26);
            this.uiFUPLAToolBar.Name = "uiFUPLAToolBar";
            this.uiFUPLAToolBar.RowIndex = 1;
            this.uiFUPLAToolBar.Size = new System.Drawing.Size(353, 28);
            this.uiFUPLAToolBar.Text = "FUPLA Functions Command bar";
            // 
            // ShowFUPLAPanel1
            // 
            this.ShowFUPLAPanel1.Key = "ShowFUPLAPanel";
            this.ShowFUPLAPanel1.Name = "ShowFUPLAPanel1";
            // 
            // PrintSchema1
            // 
            this.PrintSchema1.Key = "PrintProject";
            this.PrintSchema1.Name = "PrintSchema1";
            // 
            // PrintPreview1
            // 
            this.PrintPreview1.Key = "PrintPreview";
            this.PrintPreview1.Name = "PrintPreview1";
            // 
            // cmdPageSettings1
            // 
            this.cmdPageSettings1.Key = "cmdPageSettings";
            this.cmdPageSettings1.Name = "cmdPageSettings1";
            // 
            // Separator1
            // 
            this.Separator1.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator1.Key = "Separator";
            this.Separator1.Name = "Separator1";
            // 
            // Undo1
            // 
            this.Undo1.Key = "Undo";
            this.Undo1.Name = "Undo1";
            // 
            // Redo1
            // 
            this.Redo1.Key = "Redo";
            this.Redo1.Name = "Redo1";
            // 
            // Separator2
            // 
            this.Separator2.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator2.Key = "Separator";
            this.Separator2.Name = "Separator2";
            // 
            // UserBox1
            // 
            this.UserBox1.Key = "UserBox";
            this.UserBox1.Name = "UserBox1";
            // 
            // Separator3
            // 
            this.Separator3.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator3.Key = "Separator";
            this.Separator3.Name = "Separator3";
            // 
            // cmdHistory1
            // 
            this.cmdHistory1.Key = "cmdHistory";
            this.cmdHistory1.Name = "cmdHistory1";
            // 
            // Test1
            // 
            this.Test1.Key = "Test";
            this.Test1.Name = "Test1";
            // 
            // cmdFitToScreenButton
            // 
            this.cmdFitToScreenButton.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdFitToScreenButton.ImageIndex = 1;
            this.cmdFitToScreenButton.ImageReplaceableColor = System.Drawing.Color.White;
            this.cmdFitToScreenButton.Key = "FitToScreen";
            this.cmdFitToScreenButton.Name = "cmdFitToScreenButton";
            this.cmdFitToScreenButton.Text = "Fit to screen";
            this.cmdFitToScreenButton.ToolTipText = "Fit schema to screen";
            // 
            // cmdShowAddresses
            // 
            this.cmdShowAddresses.Checked = Janus.Windows.UI.InheritableBoolean.False;
            this.cmdShowAddresses.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdShowAddresses.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.cmdShowAddresses.ImageIndex = 15;
            this.cmdShowAddresses.Key = "ShowAddresses";
            this.cmdShowAddresses.Name = "cmdShowAddresses";
            this.cmdShowAddresses.Text = "ShowAddresses";
            this.cmdShowAddresses.ToolTipText = "Show variables addresses";
            // 
            // cmdAllowBalloonHelp
            // 
            this.cmdAllowBalloonHelp.Checked = Janus.Windows.UI.InheritableBoolean.True;
            this.cmdAllowBalloonHelp.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdAllowBalloonHelp.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.cmdAllowBalloonHelp.ImageIndex = 0;
            this.cmdAllowBalloonHelp.Key = "AllowBalloonHelp";
            this.cmdAllowBalloonHelp.Name = "cmdAllowBalloonHelp";
            this.cmdAllowBalloonHelp.Text = "Allow balloon help";
            this.cmdAllowBalloonHelp.ToolTipText = "Allow balloon help";
            // 
            // cmdLockSchema
            // 
            this.cmdLockSchema.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdLockSchema.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.cmdLockSchema.ImageIndex = 2;
            this.cmdLockSchema.Key = "LockSchema";
            this.cmdLockSchema.Name = "cmdLockSchema";
            this.cmdLockSchema.Text = "Lock schema";
            this.cmdLockSchema.ToolTipText = "Lock schema";
            // 
            // cmdShowMidLabelsOnly
            // 
            this.cmdShowMidLabelsOnly.Checked = Janus.Windows.UI.InheritableBoolean.False;
            this.cmdShowMidLabelsOnly.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdShowMidLabelsOnly.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.cmdShowMidLabelsOnly.ImageIndex = 9;
            this.cmdShowMidLabelsOnly.Key = "ShowMidLabelsOnly";
            this.cmdShowMidLabelsOnly.Name = "cmdShowMidLabelsOnly";
            this.cmdShowMidLabelsOnly.Text = "Show mid labels only";
            this.cmdShowMidLabelsOnly.ToolTipText = "Show middle labels only";
            // 
            // cmdShowLinksValues
            // 
            this.cmdShowLinksValues.Checked = Janus.Windows.UI.InheritableBoolean.True;
            this.cmdShowLinksValues.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdShowLinksValues.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.cmdShowLinksValues.ImageIndex = 8;
            this.cmdShowLinksValues.Key = "ShowLinksValues";
            this.cmdShowLinksValues.Name = "cmdShowLinksValues";
            this.cmdShowLinksValues.Text = "Show link values";
            this.cmdShowLinksValues.ToolTipText = "Show link's vlaues";
            // 
            // cmdAlignDocument
            // 
            this.cmdAlignDocument.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Text;
            this.cmdAlignDocument.Icon = ((System.Drawing.Icon)(resources.GetObject("cmdAlignDocument.Icon")));
            this.cmdAlignDocument.Key = "AlignDocument";
            this.cmdAlignDocument.Name = "cmdAlignDocument";
            this.cmdAlignDocument.Text = "AlignDocument";
            this.cmdAlignDocument.ToolTipText = "Align schema";
            // 
            // cmdMoveSchema
            // 
            this.cmdMoveSchema.Checked = Janus.Windows.UI.InheritableBoolean.False;
            this.cmdMoveSchema.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Text;
            this.cmdMoveSchema.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.cmdMoveSchema.Icon = ((System.Drawing.Icon)(resources.GetObject("cmdMoveSchema.Icon")));
            this.cmdMoveSchema.Key = "MoveSchema";
            this.cmdMoveSchema.Name = "cmdMoveSchema";
            this.cmdMoveSchema.Text = "MoveSchema";
            this.cmdMoveSchema.ToolTipText = "Move schema";
            // 
            // cmdDesignModeButton
            // 
            this.cmdDesignModeButton.Checked = Janus.Windows.UI.InheritableBoolean.False;
            this.cmdDesignModeButton.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Text;
            this.cmdDesignModeButton.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.cmdDesignModeButton.Key = "DesignMode";
            this.cmdDesignModeButton.Name = "cmdDesignModeButton";
            this.cmdDesignModeButton.Text = "DesignMode";
            this.cmdDesignModeButton.ToolTipText = "Design mode";
            // 
            // cmdShowFUPLAPanel
            // 
            this.cmdShowFUPLAPanel.Checked = Janus.Windows.UI.InheritableBoolean.True;
            this.cmdShowFUPLAPanel.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdShowFUPLAPanel.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.cmdShowFUPLAPanel.ImageIndex = 7;
            this.cmdShowFUPLAPanel.Key = "ShowFUPLAPanel";
            this.cmdShowFUPLAPanel.Name = "cmdShowFUPLAPanel";
            this.cmdShowFUPLAPanel.Text = "Show FBD Boxes";
            this.cmdShowFUPLAPanel.ToolTipText = "Show FBD boxes tree";
            // 
            // cmdLoadSchema
            // 
            this.cmdLoadSchema.Key = "LoadSchema";
            this.cmdLoadSchema.Name = "cmdLoadSchema";
            this.cmdLoadSchema.Text = "Import schema...";
            this.cmdLoadSchema.ToolTipText = "Load schema";
            // 
            // cmdSaveSchema
            // 
            this.cmdSaveSchema.Key = "SaveSchema";
            this.cmdSaveSchema.Name = "cmdSaveSchema";
            this.cmdSaveSchema.Text = "Export schema...";
            this.cmdSaveSchema.ToolTipText = "Save schema";
            // 
            // cmdPrintProject
            // 
            this.cmdPrintProject.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdPrintProject.ImageIndex = 3;
            this.cmdPrintProject.Key = "PrintProject";
            this.cmdPrintProject.Name = "cmdPrintProject";
            this.cmdPrintProject.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.cmdPrintProject.Text = "Print Project";
            this.cmdPrintProject.ToolTipText = "Print Project";
            // 
            // cmdPrintPreview
            // 
            this.cmdPrintPreview.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdPrintPreview.ImageIndex = 4;
            this.cmdPrintPreview.Key = "PrintPreview";
            this.cmdPrintPreview.Name = "cmdPrintPreview";
            this.cmdPrintPreview.Text = "Print preview";
            this.cmdPrintPreview.ToolTipText = "Print preview";
            // 
            // cmdUndo
            // 
            this.cmdUndo.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdUndo.ImageIndex = 5;
            this.cmdUndo.ImageReplaceableColor = System.Drawing.Color.White;
            this.cmdUndo.Key = "Undo";
            this.cmdUndo.Name = "cmdUndo";
            this.cmdUndo.Shortcut = System.Windows.Forms.Shortcut.CtrlZ;
            this.cmdUndo.Text = "Undo";
            this.cmdUndo.ToolTipText = "Undo";
            // 
            // cmdRedo
            // 
            this.cmdRedo.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdRedo.ImageIndex = 6;
            this.cmdRedo.Key = "Redo";
            this.cmdRedo.Name = "cmdRedo";
            this.cmdRedo.Shortcut = System.Windows.Forms.Shortcut.CtrlY;
            this.cmdRedo.Text = "Redo";
            this.cmdRedo.ToolTipText = "Redo";
            // 
            // cmdUserBox
            // 
            this.cmdUserBox.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdUserBox.ImageIndex = 10;
            this.cmdUserBox.Key = "UserBox";
            this.cmdUserBox.Name = "cmdUserBox";
            this.cmdUserBox.Text = "User box";
            this.cmdUserBox.ToolTipText = "Create user box from selected boxes";
            // 
            // cmdForceMode
            // 
            this.cmdForceMode.Checked = Janus.Windows.UI.InheritableBoolean.False;
            this.cmdForceMode.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.cmdForceMode.Key = "ForcePriorityMode";
            this.cmdForceMode.Name = "cmdForceMode";
            this.cmdForceMode.Text = "Force priority mode";
            this.cmdForceMode.ToolTipText = "Only variables from current schema are updated during remote connection";
            // 
            // cmdTest
            // 
            this.cmdTest.Key = "Test";
            this.cmdTest.Name = "cmdTest";
            this.cmdTest.Text = "test";
            // 
            // cmdZoom
            // 
            this.cmdZoom.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.TextImage;
            this.cmdZoom.CommandType = Janus.Windows.UI.CommandBars.CommandType.Control;
            this.cmdZoom.IsEditableControl = Janus.Windows.UI.InheritableBoolean.True;
            this.cmdZoom.Key = "cmdZoom";
            this.cmdZoom.Name = "cmdZoom";
            this.cmdZoom.ShowTextInContainers = Janus.Windows.UI.InheritableBoolean.True;
            this.cmdZoom.Text = "Zoom:";
            this.cmdZoom.ToolTipText = "Zoom";
            // 
            // cmdSetVariable
            // 
            this.cmdSetVariable.Key = "SetVariable";
            this.cmdSetVariable.Name = "cmdSetVariable";
            this.cmdSetVariable.Text = "Set variable value";
            this.cmdSetVariable.ToolTipText = "Set variable value";
            // 
            // cmdPlaceVariable
            // 
            this.cmdPlaceVariable.Key = "PlaceVariable";
            this.cmdPlaceVariable.Name = "cmdPlaceVariable";
            this.cmdPlaceVariable.Text = "Place variable at field";
            this.cmdPlaceVariable.ToolTipText = "Place variable at field";
            // 
            // cmdReplaceVariable
            // 
            this.cmdReplaceVariable.Key = "ReplaceVariable";
            this.cmdReplaceVariable.Name = "cmdReplaceVariable";
            this.cmdReplaceVariable.Text = "Replace variable at field";
            this.cmdReplaceVariable.ToolTipText = "Replace variable at field";
            // 
            // cmdClearField
            // 
            this.cmdClearField.Key = "ClearField";
            this.cmdClearField.Name = "cmdClearField";
            this.cmdClearField.Text = "Clear field";
            this.cmdClearField.ToolTipText = "Clear field";
            // 
            // ZoomTool
            // 
            this.ZoomTool.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.ZoomTool.ImageIndex = 13;
            this.ZoomTool.Key = "ZoomTool";
            this.ZoomTool.Name = "ZoomTool";
            this.ZoomTool.Text = "ZoomTool";
            this.ZoomTool.ToolTipText = "Start zoom tool";
            this.ZoomTool.Visible = Janus.Windows.UI.InheritableBoolean.True;
            this.ZoomTool.Click += new Janus.Windows.UI.CommandBars.CommandEventHandler(this.ZoomTool_Click);
            // 
            // cmdHistory
            // 
            this.cmdHistory.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdHistory.ImageIndex = 11;
            this.cmdHistory.Key = "cmdHistory";
            this.cmdHistory.Name = "cmdHistory";
            this.cmdHistory.Shortcut = System.Windows.Forms.Shortcut.CtrlH;
            this.cmdHistory.Text = "History";
            this.cmdHistory.ToolTipText = "Show selected boxes output\'s history";
            // 
            // SetFUPLABoxName
            // 
            this.SetFUPLABoxName.Key = "SetFUPLABoxName";
            this.SetFUPLABoxName.Name = "SetFUPLABoxName";
            this.SetFUPLABoxName.Text = "SetFUPLABoxName";
            // 
            // cmEdit
            // 
            this.cmEdit.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.Undo2,
            this.Redo2});
            this.cmEdit.Key = "cmEdit";
            this.cmEdit.MergeOrder = 2;
            this.cmEdit.Name = "cmEdit";
            this.cmEdit.Text = "Edit";
            // 
            // Undo2
            // 
            this.Undo2.Key = "Undo";
            this.Undo2.Name = "Undo2";
            // 
            // Redo2
            // 
            this.Redo2.Key = "Redo";
            this.Redo2.Name = "Redo2";
            // 
            // cmView
            // 
            this.cmView.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.FitToScreen2,
            this.ZoomTool2});
            this.cmView.Key = "cmView";
            this.cmView.Name = "cmView";
            this.cmView.Text = "View";
            // 
            // FitToScreen2
            // 
            this.FitToScreen2.Key = "FitToScreen";
            this.FitToScreen2.Name = "FitToScreen2";
            // 
            // ZoomTool2
            // 
            this.ZoomTool2.Key = "ZoomTool";
            this.ZoomTool2.Name = "ZoomTool2";
            // 
            // cmFile
            // 
            this.cmFile.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.Separator4,
            this.PrintSchema2,
            this.PrintPreview2,
            this.Separator5,
            this.SaveSchema2});
            this.cmFile.Key = "cmFile";
            this.cmFile.Name = "cmFile";
            this.cmFile.Text = "File";
            // 
            // Separator4
            // 
            this.Separator4.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator4.Key = "Separator";
            this.Separator4.Name = "Separator4";
            // 
            // PrintSchema2
            // 
            this.PrintSchema2.Key = "PrintProject";
            this.PrintSchema2.MergeOrder = 10;
            this.PrintSchema2.Name = "PrintSchema2";
            // 
            // PrintPreview2
            // 
            this.PrintPreview2.Key = "PrintPreview";
            this.PrintPreview2.MergeOrder = 10;
            this.PrintPreview2.Name = "PrintPreview2";
            // 
            // Separator5
            // 
            this.Separator5.CommandType = Janus.Windows.UI.CommandBars.CommandType.Separator;
            this.Separator5.Key = "Separator";
            this.Separator5.Name = "Separator5";
            // 
            // SaveSchema2
            // 
            this.SaveSchema2.Key = "SaveSchema";
            this.SaveSchema2.Name = "SaveSchema2";
            // 
            // ShowBoxBottomText
            // 
            this.ShowBoxBottomText.Checked = Janus.Windows.UI.InheritableBoolean.True;
            this.ShowBoxBottomText.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.ShowBoxBottomText.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.ShowBoxBottomText.ImageIndex = 12;
            this.ShowBoxBottomText.Key = "ShowBoxBottomText";
            this.ShowBoxBottomText.Name = "ShowBoxBottomText";
            this.ShowBoxBottomText.Text = "ShowBoxBottomText";
            this.ShowBoxBottomText.ToolTipText = "Show FBD info text";
            this.ShowBoxBottomText.Click += new Janus.Windows.UI.CommandBars.CommandEventHandler(this.uiFUPLACommandManager_CommandClick);
            // 
            // cmdInsertJunctionPort
            // 
            this.cmdInsertJunctionPort.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdInsertJunctionPort.ImageIndex = 14;
            this.cmdInsertJunctionPort.Key = "cmdInsertJunctionPort";
            this.cmdInsertJunctionPort.Name = "cmdInsertJunctionPort";
            this.cmdInsertJunctionPort.Text = "InsertJunctionPort";
            this.cmdInsertJunctionPort.ToolTipText = "Insert junction port tool";
            // 
            // cmdShowPrintPages
            // 
            this.cmdShowPrintPages.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdShowPrintPages.CommandType = Janus.Windows.UI.CommandBars.CommandType.CheckButton;
            this.cmdShowPrintPages.ImageIndex = 16;
            this.cmdShowPrintPages.Key = "cmdShowPrintPages";
            this.cmdShowPrintPages.Name = "cmdShowPrintPages";
            this.cmdShowPrintPages.Text = "ShowPrintPages";
            this.cmdShowPrintPages.ToolTipText = "Show print pages";
            // 
            // cmdCreateVariable
            // 
            this.cmdCreateVariable.Key = "cmdCreateVariable";
            this.cmdCreateVariable.Name = "cmdCreateVariable";
            this.cmdCreateVariable.Text = "Create variable";
            // 
            // cmdShowInVariables
            // 
            this.cmdShowInVariables.Key = "cmdShowInVariables";
            this.cmdShowInVariables.Name = "cmdShowInVariables";
            this.cmdShowInVariables.Text = "Show in variables window";
            // 
            // cmdInsertUnfoldingText
            // 
            this.cmdInsertUnfoldingText.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdInsertUnfoldingText.ImageIndex = 17;
            this.cmdInsertUnfoldingText.Key = "cmdInsertUnfoldingText";
            this.cmdInsertUnfoldingText.Name = "cmdInsertUnfoldingText";
            this.cmdInsertUnfoldingText.Text = "InsertUnfoldingText";
            this.cmdInsertUnfoldingText.ToolTipText = "Insert unfolding text field";
            // 
            // cmdPageSettings
            // 
            this.cmdPageSettings.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.Image;
            this.cmdPageSettings.ImageIndex = 18;
            this.cmdPageSettings.Key = "cmdPageSettings";
            this.cmdPageSettings.Name = "cmdPageSettings";
            this.cmdPageSettings.Text = "Page settings";
            // 
            // cmdColorScheme
            // 
            this.cmdColorScheme.CommandStyle = Janus.Windows.UI.CommandBars.CommandStyle.TextImage;
            this.cmdColorScheme.CommandType = Janus.Windows.UI.CommandBars.CommandType.Control;
            this.cmdColorScheme.IsEditableControl = Janus.Windows.UI.InheritableBoolean.False;
            this.cmdColorScheme.Key = "cmdColorScheme";
            this.cmdColorScheme.Name = "cmdColorScheme";
            this.cmdColorScheme.ShowTextInContainers = Janus.Windows.UI.InheritableBoolean.True;
            this.cmdColorScheme.Text = "Color Scheme:";
            this.cmdColorScheme.ToolTipText = "Sets currently used color scheme for Fupla";
            // 
            // uiFUPLAVariableMenu
            // 
            this.uiFUPLAVariableMenu.CommandManager = this.uiFUPLACommandManager;
            this.uiFUPLAVariableMenu.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.SetVariable1,
            this.ReplaceVariable1,
            this.ClearField1});
            this.uiFUPLAVariableMenu.Key = "uiFUPLAVariableMenu";
            // 
            // SetVariable1
            // 
            this.SetVariable1.Key = "SetVariable";
            this.SetVariable1.Name = "SetVariable1";
            // 
            // ReplaceVariable1
            // 
            this.ReplaceVariable1.Key = "ReplaceVariable";
            this.ReplaceVariable1.Name = "ReplaceVariable1";
            // 
            // ClearField1
            // 
            this.ClearField1.Key = "ClearField";
            this.ClearField1.Name = "ClearField1";
            // 
            // uiFUPLAVariableFieldMenu
            // 
            this.uiFUPLAVariableFieldMenu.CommandManager = this.uiFUPLACommandManager;
            this.uiFUPLAVariableFieldMenu.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.PlaceVariable1,
            this.cmdCreateVariable1});
            this.uiFUPLAVariableFieldMenu.Key = "uiFUPLAVariableFieldMenu";
            // 
            // PlaceVariable1
            // 
            this.PlaceVariable1.Key = "PlaceVariable";
            this.PlaceVariable1.Name = "PlaceVariable1";
            // 
            // cmdCreateVariable1
            // 
            this.cmdCreateVariable1.Key = "cmdCreateVariable";
            this.cmdCreateVariable1.Name = "cmdCreateVariable1";
            // 
            // uiFUPLABoxMenu
            // 
            this.uiFUPLABoxMenu.CommandManager = this.uiFUPLACommandManager;
            this.uiFUPLABoxMenu.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.SetFUPLABoxName1});
            this.uiFUPLABoxMenu.Key = "uiFUPLABoxMenu";
            // 
            // SetFUPLABoxName1
            // 
            this.SetFUPLABoxName1.Key = "SetFUPLABoxName";
            this.SetFUPLABoxName1.Name = "SetFUPLABoxName1";
            // 
            // ilFUPLAToolBarIcons
            // 
            this.ilFUPLAToolBarIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilFUPLAToolBarIcons.ImageStream")));
            this.ilFUPLAToolBarIcons.TransparentColor = System.Drawing.Color.Magenta;
            this.ilFUPLAToolBarIcons.Images.SetKeyName(0, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(1, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(2, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(3, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(4, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(5, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(6, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(7, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(8, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(9, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(10, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(11, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(12, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(13, "");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(14, "knedlik.bmp");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(15, "showadresses.bmp");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(16, "showprintpages.bmp");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(17, "text.bmp");
            this.ilFUPLAToolBarIcons.Images.SetKeyName(18, "page_setup2.bmp");
            // 
            // LeftRebar1
            // 
            this.LeftRebar1.CommandManager = this.uiFUPLACommandManager;
            this.LeftRebar1.Dock = System.Windows.Forms.DockStyle.Left;
            this.LeftRebar1.Location = new System.Drawing.Point(0, 26);
            this.LeftRebar1.Name = "LeftRebar1";
            this.LeftRebar1.Size = new System.Drawing.Size(0, 567);
            // 
            // RightRebar1
            // 
            this.RightRebar1.CommandManager = this.uiFUPLACommandManager;
            this.RightRebar1.Dock = System.Windows.Forms.DockStyle.Right;
            this.RightRebar1.Location = new System.Drawing.Point(1024, 26);
            this.RightRebar1.Name = "RightRebar1";
            this.RightRebar1.Size = new System.Drawing.Size(0, 567);
            // 
            // TopRebar1
            // 
            this.TopRebar1.CommandBars.AddRange(new Janus.Windows.UI.CommandBars.UICommandBar[] {
            this.uiFUPLAVisualToolBar,
            this.uiFUPLAToolBar,
            this.uiFUPLACommandBar});
            this.TopRebar1.CommandManager = this.uiFUPLACommandManager;
            this.TopRebar1.Controls.Add(this.uiFUPLAVisualToolBar);
            this.TopRebar1.Controls.Add(this.uiFUPLAToolBar);
            this.TopRebar1.Controls.Add(this.uiFUPLACommandBar);
            this.TopRebar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopRebar1.Location = new System.Drawing.Point(0, 0);
            this.TopRebar1.Name = "TopRebar1";
            this.TopRebar1.Size = new System.Drawing.Size(1028, 82);
            // 
            // cmbSchemaZoom
            // 
            uiComboBoxItem1.FormatStyle.Alpha = 0;
            uiComboBoxItem1.IsSeparator = false;
            uiComboBoxItem1.Text = "50%";
            uiComboBoxItem1.Value = 50;
            uiComboBoxItem2.FormatStyle.Alpha = 0;
            uiComboBoxItem2.IsSeparator = false;
            uiComboBoxItem2.Text = "65%";
            uiComboBoxItem2.Value = 65;
            uiComboBoxItem3.FormatStyle.Alpha = 0;
            uiComboBoxItem3.IsSeparator = false;
            uiComboBoxItem3.Text = "75%";
            uiComboBoxItem3.Value = 75;
            uiComboBoxItem4.FormatStyle.Alpha = 0;
            uiComboBoxItem4.IsSeparator = false;
            uiComboBoxItem4.Text = "85%";
            uiComboBoxItem4.Value = 85;
            uiComboBoxItem5.FormatStyle.Alpha = 0;
            uiComboBoxItem5.IsSeparator = false;
            uiComboBoxItem5.Text = "90%";
            uiComboBoxItem5.Value = 90;
            uiComboBoxItem6.FormatStyle.Alpha = 0;
            uiComboBoxItem6.IsSeparator = false;
            uiComboBoxItem6.Text = "100%";
            uiComboBoxItem6.Value = 100;
            uiComboBoxItem7.FormatStyle.Alpha = 0;
            uiComboBoxItem7.IsSeparator = false;
            uiComboBoxItem7.Text = "110%";
            uiComboBoxItem7.Value = 110;
            uiComboBoxItem8.FormatStyle.Alpha = 0;
            uiComboBoxItem8.IsSeparator = false;
            uiComboBoxItem8.Text = "120%";
            uiComboBoxItem8.Value = 120;
            uiComboBoxItem9.FormatStyle.Alpha = 0;
            uiComboBoxItem9.IsSeparator = false;
            uiComboBoxItem9.Text = "130%";
            uiComboBoxItem9.Value = 130;
            uiComboBoxItem10.FormatStyle.Alpha = 0;
            uiComboBoxItem10.IsSeparator = false;
            uiComboBoxItem10.Text = "150%";
            uiComboBoxItem10.Value = 150;
            uiComboBoxItem11.FormatStyle.Alpha = 0;
            uiComboBoxItem11.IsSeparator = false;
            uiComboBoxItem11.Text = "200%";
            uiComboBoxItem11.Value = 200;
            this.cmbSchemaZoom.Items.AddRange(new Janus.Windows.EditControls.UIComboBoxItem[] {
            uiComboBoxItem1,
            uiComboBoxItem2,
            uiComboBoxItem3,
            uiComboBoxItem4,
            uiComboBoxItem5,
            uiComboBoxItem6,
            uiComboBoxItem7,
            uiComboBoxItem8,
            uiComboBoxItem9,
            uiComboBoxItem10,
            uiComboBoxItem11});
            this.cmbSchemaZoom.Location = new System.Drawing.Point(200, 200);
            this.cmbSchemaZoom.Name = "cmbSchemaZoom";
            this.cmbSchemaZoom.Size = new System.Drawing.Size(75, 20);
            this.cmbSchemaZoom.TabIndex = 10;
            this.cmbSchemaZoom.TabStop = false;
            this.cmbSchemaZoom.VisualStyle = Janus.Windows.UI.VisualStyle.OfficeXP;
            this.cmbSchemaZoom.SelectedIndexChanged += new System.EventHandler(this.cmbSchemaZoom_SelectedValueChanged);
            this.cmbSchemaZoom.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbSchemaZoom_KeyDown);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.cmbColorScheme);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 82);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1028, 419);
            this.panel3.TabIndex = 5;
            // 
            // cmbColorScheme
            // 
            this.cmbColorScheme.ComboStyle = Janus.Windows.EditControls.ComboStyle.DropDownList;
            this.cmbColorScheme.Location = new System.Drawing.Point(167, 173);
            this.cmbColorScheme.Name = "cmbColorScheme";
            this.cmbColorScheme.Size = new System.Drawing.Size(101, 20);
            this.cmbColorScheme.TabIndex = 0;
            this.cmbColorScheme.SelectedIndexChanged += new System.EventHandler(this.cmbColorScheme_SelectedIndexChanged);
            // 
            // cmdPrinterSettings1
            // 
            this.cmdPrinterSettings1.Key = "cmdPrinterSettings";
            this.cmdPrinterSettings1.Name = "cmdPrinterSettings1";
            // 
            // cmdPageSetup1
            // 
            this.cmdPageSetup1.Key = "cmdPageSetup";
            this.cmdPageSetup1.Name = "cmdPageSetup1";
            // 
            // cmdPrinterSettings3
            // 
            this.cmdPrinterSettings3.Key = "cmdPrinterSettings";
            this.cmdPrinterSettings3.Name = "cmdPrinterSettings3";
            // 
            // cmdPageSetup3
            // 
            this.cmdPageSetup3.Key = "cmdPageSetup";
            this.cmdPageSetup3.Name = "cmdPageSetup3";
            // 
            // ForcePriorityMode1
            // 
            this.ForcePriorityMode1.Key = "ForcePriorityMode";
            this.ForcePriorityMode1.Name = "ForcePriorityMode1";
            // 
            // FUPLAEditorForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(1028, 501);
            this.ControlBox = false;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.TopRebar1);
            this.Name = "FUPLAEditorForm";
            this.ShowInTaskbar = false;
            this.Text = "AlvoTix FUPLA";
            this.Deactivate += new System.EventHandler(this.FUPLAEditorForm_Deactivate);
            this.Load += new System.EventHandler(this.FUPLAEditorForm_Load);
            this.Closed += new System.EventHandler(this.FUPLAEditorForm_Closed);
            this.Activated += new System.EventHandler(this.FUPLAEditorForm_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FUPLAEditorForm_FormClosed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FUPLAEditorForm_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.timerActualize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLACommandManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BottomRebar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLACommandBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLAVisualToolBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLAToolBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLAVariableMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLAVariableFieldMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiFUPLABoxMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeftRebar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RightRebar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TopRebar1)).EndInit();
            this.TopRebar1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        
        /// <summary>
        /// Creates the view over the schema's gadget store with fresh visual attributes, docks it
        /// to fill panel3, and registers it as the store's visual document. Nothing is created when
        /// no schema is set.
        /// </summary>
        private void InitializeVisualSchema()
        {
            if( m_fupla_schema != null )
            {
                goView1 = new RALROVO.AlvoTix.IDE.Gadgets.PLCVisualSchema( m_fupla_schema.GadgetsStore, new PLCVisualAttributes() );

                // Layout is suspended while the view is added and configured, so the docked layout
                // is calculated once at the end.
                this.SuspendLayout();
                panel3.SuspendLayout();

                panel3.Controls.Add( goView1 );
                // 
                // goView1
                // 
                goView1.AllowDrop = true;
                goView1.BackColor = System.Drawing.Color.White;
                goView1.Dock = System.Windows.Forms.DockStyle.Fill;
                goView1.Location = new System.Drawing.Point(211, 32);
                goView1.Name = "goView1";
                goView1.Size = new System.Drawing.Size(509, 493);
                goView1.TabIndex = 5;
                goView1.Text = "goView1";
                panel3.ResumeLayout(false);
                goView1.ResumeLayout(true);
                this.ResumeLayout();


                //Set up schema's visual layer
                m_plc_schema = goView1;
                // From here on the gadget store pushes its changes to this view; the Closed
                // handler and the discard branch of Closing set this back to null.
                m_fupla_schema.GadgetsStore.VisualDocument = m_plc_schema;
                
                // Routes create-variable, edit-variable, left-click and zoom-change events from
                // the view to OnSchemaUserAction.
                goView1.UserActionEvent += new SchemaUserActionDelegate( OnSchemaUserAction );
                // the menus of a box, of a ladder variable and of an empty ladder row
                JanusContextMenuAdapter.SetContextMenu( goView1, typeof( PLCVisualBox ), uiFUPLABoxMenu );
                // Each visual element type gets its own context menu: boxes get the box menu,
                // variable terminals the variable menu and empty variable fields the field menu.
                JanusContextMenuAdapter.SetContextMenu( goView1, typeof( PLCVisualVariableTerminal ), uiFUPLAVariableMenu );
                JanusContextMenuAdapter.SetContextMenu( goView1, typeof( PLCVisualVariableField ), uiFUPLAVariableFieldMenu );

                goView1.Visible = true;

                goView1.CanFocus.ToString();
                goView1.Enabled = true;
                // Starts editable; InitializeToolbar then applies the saved lock setting and the
                // run state.
                goView1.CurrentMode = "Edit";
                goView1.BalloonHelpAllowed = cmdAllowBalloonHelp.IsChecked;
                goView1.ShowPageBorders = false;
            }
        }

        /// <summary>
        /// Copies each saved FUPLA view setting into both the toolbar check state and the view, so
        /// the two agree. It runs on every activation as well as at initialization, so changes
        /// saved from another editor window are picked up when this one regains focus.
        /// </summary>
        private void InitializeToolbar()
        {
            cmdAllowBalloonHelp.Checked =  MainForm.UserSettings.FUPLASettings.ShowBubbleTips == true? InheritableBoolean.True :InheritableBoolean.False;
            goView1.BalloonHelpAllowed = MainForm.UserSettings.FUPLASettings.ShowBubbleTips;
            cmdLockSchema.Checked = MainForm.UserSettings.FUPLASettings.LockSchema == true? InheritableBoolean.True :InheritableBoolean.False;
            // A running project locks the view even if the saved lock setting is off.
            if ( MainForm.UserSettings.FUPLASettings.LockSchema || this.IsProjectInRunMode() )
                goView1.CurrentMode = "Locked";
            else
                goView1.CurrentMode = "Edit";
            cmdShowAddresses.Checked = MainForm.UserSettings.FUPLASettings.ShowAddresses == true ? InheritableBoolean.True : InheritableBoolean.False;
            goView1.ShowVariablesAddress( MainForm.UserSettings.FUPLASettings.ShowAddresses );

            cmdShowLinksValues.Checked = MainForm.UserSettings.FUPLASettings.ShowLinksValues == true ? InheritableBoolean.True : InheritableBoolean.False; 
            // Goes through SetShowLinkValues, which also starts or stops the refresh timer.
            SetShowLinkValues( MainForm.UserSettings.FUPLASettings.ShowLinksValues );

            cmdShowMidLabelsOnly.Checked = MainForm.UserSettings.FUPLASettings.ShowMidLabels == true ? InheritableBoolean.True : InheritableBoolean.False;
            goView1.ShowOnlyLinksMidLabels = MainForm.UserSettings.FUPLASettings.ShowMidLabels;

            cmdShowPrintPages.Checked = MainForm.UserSettings.FUPLASettings.ShowPrintPages == true ? InheritableBoolean.True : InheritableBoolean.False; 
            goView1.ShowPageBorders = MainForm.UserSettings.FUPLASettings.ShowPrintPages;

            ShowBoxBottomText.Checked = MainForm.UserSettings.FUPLASettings.ShowTextUnderBox == true ? InheritableBoolean.True : InheritableBoolean.False;
            goView1.BoxBottomValuesVisible = MainForm.UserSettings.FUPLASettings.ShowTextUnderBox;

            //sets combo for color schemes
            UIComboBoxItem selected = null;
            // The color-scheme combo is rebuilt from the known scheme names; the saved name
            // selects its item, and when no name matches the selection is set to null.
            cmbColorScheme.Items.Clear();
            foreach (string name in ColorSchemeAccess.ColorSchemeNames)
            {
                cmbColorScheme.Items.Add(name);
                if (name == MainForm.UserSettings.FUPLAColorScheme)
                {
                    selected = cmbColorScheme.Items[name];
                }
            }
            cmbColorScheme.SelectedItem = selected;
            
        }

        /// <summary>
        /// Attaches (true) or detaches (false) this form's handlers on the shared box tree view.
        /// Activated and Deactivate call it in pairs, so each handler is attached at most once
        /// while the form is active.
        /// </summary>
        private void ConnectFUPLAPanel( bool p_set )
        {
            if( p_set )
            {
                m_fbd_boxes_tree_view.QueryContinueDrag += new QueryContinueDragEventHandler(tvFBDBoxes_QueryContinueDrag);
                m_fbd_boxes_tree_view.MouseDown += new MouseEventHandler(tvFBDBoxes_MouseDown);
                m_fbd_boxes_tree_view.MouseUp += new MouseEventHandler(tvFBDBoxes_MouseUp);
                m_fbd_boxes_tree_view.MouseMove += new MouseEventHandler(tvFBDBoxes_MouseMove);
                m_fbd_boxes_tree_view.DoubleClick += new EventHandler(tvFBDBoxes_DoubleClick);
            }
            else
            {
                m_fbd_boxes_tree_view.QueryContinueDrag -= new QueryContinueDragEventHandler(tvFBDBoxes_QueryContinueDrag);
                m_fbd_boxes_tree_view.MouseDown -= new MouseEventHandler(tvFBDBoxes_MouseDown);
                m_fbd_boxes_tree_view.MouseUp -= new MouseEventHandler(tvFBDBoxes_MouseUp);
                m_fbd_boxes_tree_view.MouseMove -= new MouseEventHandler(tvFBDBoxes_MouseMove);
                m_fbd_boxes_tree_view.DoubleClick -= new EventHandler(tvFBDBoxes_DoubleClick);
            }
        }

        public void RefreshCaption()
        {
            // Leading dots are removed, so a full name such as ".Folder.Schema" becomes
            // "Folder.Schema".
            this.Text = m_fupla_schema.FullName.TrimStart(new char[] { '.' });
        }

        //p_also_visual passed as false if we don't need to create the schema's visual layer, i.e. we're opening this
        //schema for the first time, and going to call FillVisualSchema method later. If the schema already has its
        //visual layer filled, then p_also_visual should be true.
        private void RefreshVariableList( bool p_also_visual, bool only_connected )
        {
            // Walks every variable gadget index and skips empty slots; with only_connected set,
            // variables that the store does not report as connected get no visual variable.
            for( int i = 0; i < m_fupla_schema.GadgetsStore.GetVariableGadgetsSize(); ++i )
            {
                VariableGadget var_gadget = m_fupla_schema.GadgetsStore.GetVariableGadget( i );
                if( var_gadget != null )
                {
                    if( p_also_visual )
                    {
                        if( !only_connected || m_fupla_schema.GadgetsStore.IsVariableConnected( var_gadget.Variable.GUID ) )
                        {
                            // Each variable is placed twice, once on the left side and once on the
                            // right side of the schema.
                            m_plc_schema.CreateVariable( var_gadget.Variable.GUID, RALROVO.AlvoTix.IDE.Gadgets.Side.LEFT );
                            m_plc_schema.CreateVariable( var_gadget.Variable.GUID, RALROVO.AlvoTix.IDE.Gadgets.Side.RIGHT );
                        }
                    }
                }
            }
        }

        #endregion

        #region FBD boxes panel drag & drop handling code

        /// <summary>
        /// Creates a box from a description in three steps: the engine function node first, then
        /// the gadget wrapping that node (shown in the view when p_visual is true), then a visual
        /// descriptor filled from the node. Returns null and creates nothing when the description
        /// is null.
        /// </summary>
        private RALROVO.AlvoTix.IDE.Gadgets.Gadget AddFBDBox( RALROVO.EvaluationEngine.FBD.FBDDescription p_description,
            bool p_visual )
        {
            RALROVO.AlvoTix.IDE.Gadgets.Gadget box_gadget = null;
            if( p_description != null )
            {
                RALROVO.EvaluationEngine.FBD.FunctionNode fun_node = m_fupla_schema.GadgetsStore.CreateEngineNode( p_description );
                box_gadget = m_fupla_schema.GadgetsStore.CreateNodeGadget( fun_node, p_visual, p_description );

                PLCBoxDescriptor gadget_view_descriptor = new PLCBoxDescriptor( p_description );
                m_fupla_schema.GadgetsStore.FillPLCDescriptor( fun_node, gadget_view_descriptor, p_description );
            }
            return box_gadget;
        }

        private void tvFBDBoxes_DoubleClick( object sender, EventArgs e )
        {
            // Box insertion is refused while the project is running.
            if( !this.IsProjectInRunMode() && ( sender is System.Windows.Forms.TreeView ) )
            {
                TreeView tree_view = (TreeView) sender;
                if( tree_view.SelectedNode != null )
                {
                    // Nodes whose tag is not an FBDDescription, such as folder nodes, pass null
                    // and therefore add nothing.
                    AddFBDBox( tree_view.SelectedNode.Tag as RALROVO.EvaluationEngine.FBD.FBDDescription, true );
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows or hides link values and starts or stops the one-second timer along with them, so
        /// while values are hidden the timer-driven caption mark and periodic priority
        /// synchronization also pause.
        /// </summary>
        private void SetShowLinkValues( bool how )
        {
            if( m_plc_schema != null )
            {
                m_plc_schema.LinkValuesVisible = how;
                timerActualize.Enabled = how;
            }
        }

        private void CreateUserBox()
        {
        }

        /// <summary>
        /// Loads the schema from its file and returns true only when LoadFromXML reports success.
        /// It returns false without loading when there is no project, when the schema GUID is
        /// empty, or when the file is missing. A missing file is reported only for schemas not
        /// flagged as new. The wait cursor is always reset, even if loading throws.
        /// </summary>
        private bool LoadSchema()
        {
            bool loaded = false;
            SetCursor( Cursors.WaitCursor );
            try
            {
                if( m_project != null && m_fupla_schema.GUID != Guid.Empty )
                {
                    string file_name =  m_fupla_schema.FindFileName(); 
                    if ( System.IO.File.Exists( file_name ) )
                    {
                        loaded = m_fupla_schema.LoadFromXML( file_name );
                    }
                    else
                    {
                        if( !m_fupla_schema.NewSchema )
                        {
                            MessageBox.Show( String.Format( "Schema file cannot be found: \"{0}\"", file_name ), "Information", 
                                MessageBoxButtons.OK, MessageBoxIcon.Error );
                        }
                    }
                }
            }
            finally
            {
                SetCursor( Cursors.Arrow );
            }
            return loaded;
        }

      
        /// <summary>
        /// Applies the cursor to this form, to every open MDI container and to the main form, so
        /// the wait cursor shows even when another MDI window covers this one.
        /// </summary>
        private void SetCursor( System.Windows.Forms.Cursor cursor )
        {
            this.Cursor = cursor;
            //check if some overlapped mdi window exists, because the form is hidden by it
            foreach( Form open_form in System.Windows.Forms.Application.OpenForms )
            {
                if( open_form.IsMdiContainer )
                {
                    open_form.Cursor = cursor;
                }
            }

            if( m_ide_automation != null && m_ide_automation.MainForm != null )
            {
                m_ide_automation.MainForm.Cursor = cursor;
            }
        }

        /// <summary>
        /// Runs on each timer tick. Values are refreshed only while the form is visible and either
        /// the main form is not in tabbed MDI mode, this form is the active MDI child, or it holds
        /// focus; they are also not refreshed while the user is interacting with the schema.
        /// </summary>
        private void timerActualize_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            MainForm main_form = m_ide_automation.MainForm as MainForm;
            if( this.Visible && ( ( main_form != null && !main_form.TabbedMDI ) || m_ide_automation.MainForm.ActiveMdiChild == this || this.ContainsFocus ) )
            {
                if( m_fupla_schema.GadgetsStore != null && !m_plc_schema.SchemaInteracts )
                    m_plc_schema.UpdateSchemaValues();
                
            }

            //we do not want to synchronize too often
            if (timer_count > 30)
            {
                // The check fires when the counter reaches 31. At 1000 ms per tick that is the
                // 32nd tick and then every 31 ticks after it. Synchronization happens only if the
                // form has focus or force priority mode is checked.
                if (this.ContainsFocus || cmdForceMode.Checked == InheritableBoolean.True)
                    VariablesToPrioritySynchronization(true);
                timer_count = 0;
            }

            //show change mark in title
            this.Text = this.Text.Trim('*');
            // The caption is stripped of asterisks and then gets one appended while the view
            // reports unsaved changes, so repeated ticks never stack marks.
            if (goView1.SchemaChanged)
                this.Text += '*';

            timer_count++;
        }

      
        /// <summary>
        /// Dispatches every command by its key. Commands that appear on several bars or menus share
        /// the same key, so each copy reaches the same case. Most toggle cases apply the new check
        /// state to the view and then store it in the user settings, where InitializeToolbar reads
        /// it on the next activation.
        /// </summary>
        private void uiFUPLACommandManager_CommandClick(object sender, Janus.Windows.UI.CommandBars.CommandEventArgs e)
        {
            switch (e.Command.Key)
            {
                case "FitToScreen":
                    // Scales the schema to the window first, then aligns the document with the
                    // view.
                    goView1.FitSchemaToWindow();
                    m_plc_schema.AlignSchemaWithView();
                    break;
                case "ShowAddresses":
                    if (e.Command.IsChecked)
                    {
                        goView1.ShowVariablesAddress(true);
                    }
                    else
                    {
                        goView1.ShowVariablesAddress(false);
                    }
                    MainForm.UserSettings.FUPLASettings.ShowAddresses = e.Command.IsChecked;
                    break;
                #region FUPLA Menu
                case "AllowBalloonHelp":
                    if (e.Command.IsChecked)
                    {
                        goView1.BalloonHelpAllowed = true;
                    }
                    else
                    {
                        goView1.BalloonHelpAllowed = false;
                    }
                    MainForm.UserSettings.FUPLASettings.ShowBubbleTips = e.Command.IsChecked;
                    break;
                case "LockSchema":
                    if (e.Command.IsChecked)
                    {
                        goView1.CurrentMode = "Locked";
                    }
                    else
                    {
                        goView1.CurrentMode = "Edit";
                    }
                    MainForm.UserSettings.FUPLASettings.LockSchema = e.Command.IsChecked;
                    break;
                case "ShowLinksValues":
                    SetShowLinkValues(e.Command.IsChecked);
                    MainForm.UserSettings.FUPLASettings.ShowLinksValues = e.Command.IsChecked;
                    break;
                case "ShowMidLabelsOnly":
                    m_plc_schema.ShowOnlyLinksMidLabels = e.Command.IsChecked;
                    MainForm.UserSettings.FUPLASettings.ShowMidLabels = e.Command.IsChecked;
                    break;
                case "ShowFUPLAPanel":
                    if (m_fbd_boxes_panel != null)
                    {
                        // The panel is closed when the command is unchecked and opened when it is
                        // checked.
                        m_fbd_boxes_panel.Closed = !(e.Command.Checked == InheritableBoolean.True);
                    }
                    break;
                case "LoadSchema":
                    LoadTemplate(null, null);
                    break;
                case "SaveSchema":
                    SaveTemplate();
                    break;
                case "PrintProject":
                    m_project.FUPLA.PrintProject();
                    break;
                case "PrintPreview":
                    m_plc_schema.PrintDocument.PrintPreview();
                    break;
                case "Undo":
                    m_plc_schema.Undo();
                    break;
                case "Redo":
                    m_plc_schema.Redo();
                    break;
                case "UserBox":
                    CreateUserBox();
                    break;
                case "ForcePriorityMode":
                    // Without a synchronizer there is no remote connection, so the user is told
                    // and the toggle is unchecked again.
                    if (m_project.RemoteDeviceSynchronizer != null)
                        m_project.RemoteDeviceSynchronizer.ForcePriorityMode = e.Command.Checked == InheritableBoolean.True;
                    else
                    {
                        MainForm.ShowNotConnectedMessage();
                        e.Command.Checked = InheritableBoolean.False;
                    }
                    // The state is remembered so that Activated can restore it after Deactivate
                    // has switched force mode off.
                    m_LastForcePriorityModeState = (e.Command.Checked == InheritableBoolean.True);
                    break;
                case "Test":
                    DoTest();
                    break;
                case "cmdInsertUnfoldingText":
                    // Switches the view to a tool for placing an unfolding text field; the next
                    // click in the view uses it.
                    goView1.CurrentTool = "UnfoldTextCreatingTool";
                    break;
                case "cmdCreateVariable":
                    //CreateVariable assures that new variable will be valid
                    CreateVariable(null);
                    break;
                case "cmdHistory":
                    ShowHistoryMonitor();
                    break;
                case "ShowBoxBottomText":
                    if (e.Command.IsChecked)
                    {
                        goView1.BoxBottomValuesVisible = true;
                    }
                    else
                    {
                        goView1.BoxBottomValuesVisible = false;
                    }
                    MainForm.UserSettings.FUPLASettings.ShowTextUnderBox = e.Command.IsChecked;
                    break;
                case "cmdInsertJunctionPort":
                    goView1.CurrentTool = "JunctionPortCreatingTool";
                    break;
                case "cmdShowPrintPages":
                    m_plc_schema.ShowPageBorders = e.Command.Checked == InheritableBoolean.True;
                    MainForm.UserSettings.FUPLASettings.ShowPrintPages = e.Command.IsChecked;
                    break;
                case "cmdPrinterSettings":
                    PrintDialog pd = new PrintDialog();
                    pd.ShowDialog();
                    break;
                case "cmdPageSettings":
                    try
                    {
                        // The dialog is disposed after it closes; a missing default printer raises
                        // InvalidPrinterException, which is shown as a message.
                        using (FUPLAPrintSettingsDialog psd = new FUPLAPrintSettingsDialog(m_fupla_schema.ParentEditor, m_fupla_schema.GUID))
                        {
                            psd.ShowDialog();
                        }
                    }
                    catch (System.Drawing.Printing.InvalidPrinterException)
                    {
                        MessageBox.Show("Error: Cannot find default printer, printing is not possible");
                    }
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// A null project counts as not running; any debug mode other than Stop counts as running.
        /// </summary>
        private bool IsProjectInRunMode()
        {
            if( m_project != null && m_project.DebugMode != DebugMode.Stop )
            {
                return true;
            }
            return false;
        }

        private void tvFBDBoxes_QueryContinueDrag( object sender, QueryContinueDragEventArgs e )
        {
        }

        /// <summary>
        /// On mouse-down the node under the cursor is selected. Only a node tagged with an
        /// FBDDescription arms a drag: a rectangle of the system drag size centered on the click is
        /// stored. For example, a 4x4 drag size at (100, 50) gives the rectangle at (98, 48) with
        /// size 4x4. Clicking empty space or a node without a description clears the rectangle.
        /// </summary>
        private void tvFBDBoxes_MouseDown( object sender, MouseEventArgs e )
        {
            // Get the TreeView Raising the Event
            if( !this.IsProjectInRunMode() && this.Visible )
            {
                if (sender is TreeView)
                {
                    TreeView tree_view = (TreeView)sender;
                    tree_view.SelectedNode = tree_view.GetNodeAt(e.X, e.Y);
                    if (tree_view.SelectedNode == null)
                    {
                        dragBoxFromMouseDown = Rectangle.Empty;
                        return;
                    }
                    if (tree_view.SelectedNode != null)
                    {
                        DraggedFBDDescription = tree_view.SelectedNode.Tag as FBDDescription;
                        if (DraggedFBDDescription != null)
                        {
                            Size dragSize = SystemInformation.DragSize;
                            dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
                            DraggedBoxName = tree_view.SelectedNode.Text;
                        }
                        else dragBoxFromMouseDown = Rectangle.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Releasing the button disarms any pending drag.
        /// </summary>
        private void tvFBDBoxes_MouseUp( object sender, MouseEventArgs e )
        {
            dragBoxFromMouseDown = Rectangle.Empty;
        }

        /// <summary>
        /// Starts the drag only while the left button is held, a drag is armed, the pointer has
        /// left the armed rectangle and a description is set. This keeps ordinary clicks from
        /// turning into drags.
        /// </summary>
        private void tvFBDBoxes_MouseMove( object sender, MouseEventArgs e )
        {
            if ( !IsProjectInRunMode() && this.Visible && sender is TreeView )
            {
                TreeView tree_view = (TreeView)sender;
                if ((e.Button & MouseButtons.Left) == MouseButtons.Left && dragBoxFromMouseDown != Rectangle.Empty && !dragBoxFromMouseDown.Contains(e.X, e.Y) && DraggedFBDDescription != null)
                {
                    screenOffset = SystemInformation.WorkingArea.Location;

                    // DoDragDrop blocks until the drop ends; the description is then cleared so
                    // further mouse moves do not start another drag until the next mouse-down.
                    DragDropEffects dropEffect = tree_view.DoDragDrop(DraggedFBDDescription, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);

                    DraggedFBDDescription = null;
                }
            }
        }

        /// <summary>
        /// Handles actions raised by the view: creating a variable for a clicked field, editing a
        /// clicked variable, setting a variable's value on left click, and mirroring zoom changes
        /// into the zoom combo.
        /// </summary>
        private void OnSchemaUserAction( object sender, PLCUserActionsEventArgs e )
        {
            switch( e.ActionType )
            {
                case PLCUserActionType.CONTEXT_COMMAND_CREATE_VARIABLE:
                    int variable_index = e.ClickedVariableIndex;
                    RALROVO.AlvoTix.IDE.Gadgets.Side variable_side = e.ClickedVariableSide;
                    RALROVO.AlvoTix.IDE.Gadgets.IVariableAccessor acc = e.ClickedVariableAccessor;

                    Guid new_guid = CreateVariable( acc );
                    //CreateVariable assures that new variable will be valid (it returns non-empty guid only on completion)
                    //if cancelling dialog, returns empty Guid
                    if( new_guid != Guid.Empty )
                    {
                        // The new variable is placed at the clicked index and side only after the
                        // dialog returns a real GUID; cancelling leaves the field empty.
                        goView1.CreateVariable( variable_index, new_guid, variable_side );
                    }
                    break;

                case RALROVO.AlvoTix.IDE.Gadgets.PLCUserActionType.CONTEXT_COMMAND_EDIT_VARIABLE:
                    RALROVO.AlvoTix.IDE.Gadgets.IVariableAccessor acessor = e.ClickedVariableAccessor;
                    if ( acessor != null && acessor.AccessedVariableItem != null)
                    {
                        VariablesEditor.EditVariable(acessor.AccessedVariableItem, m_project, m_ide_automation);
                        // variable might been whatever changed, ensure pointers are valid
                        RALROVO.AlvoTix.IDE.Gadgets.IVariableAccessor acc2 = m_fupla_schema.GadgetsStore.GetVariableAccessor(acessor.GUID);
                        if (acc2 != null)
                        {
                            acc2.Changed();
                        }
                        this.Invalidate();
                    }
                    break;

                case RALROVO.AlvoTix.IDE.Gadgets.PLCUserActionType.VARIABLE_LEFT_CLICKED:
                    if (e.ClickedVariableAccessor != null)
                    {
                        VariableGadget vg = m_fupla_schema.GadgetsStore.GetVariableGadget(e.ClickedVariableAccessor.GUID);
                        if (vg != null && vg.Variable != null)
                        {
                            // The value editor gets the variable and the engine variable table;
                            // the value is written only when the dialog ends with OK.
                            using (ValueEditor ve = new ValueEditor(vg.Variable, m_engine.Variables))
                            {
                                if (ve.ShowDialog() == DialogResult.OK)
                                {
                                    // variable might been whatever changed, ensure pointers are valid
                                    VariableItem item = m_engine.Variables[vg.Variable.GUID];
                                    if (item != null)
                                    {
                                        VariablesEditor.SetValue(m_project, item, ve.RawValue, false);
                                    }
                                }

                            }
                            this.Invalidate();
                        }
                    }
                    break;
                case PLCUserActionType.CHANGED_SCALE:
                    //we know the scale has been changed
                    cmbSchemaZoom.Text = XmlConvert.ToString((int)Math.Floor((double)(goView1.SchemaScale * 100))) + "%";
                    break;
            }
        }

        /// <summary>
        /// Asks what to do with unsaved work before the window closes. An imported schema is
        /// offered save (whole project), remove the schema from its parent editor, or cancel.
        /// Otherwise, if the view reports changes, the user can save the whole project, discard, or
        /// cancel. Cancel sets e.Cancel and keeps the window open. A failed save is only reported,
        /// and closing continues.
        /// </summary>
        private void FUPLAEditorForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!fuplaClosing)
            {
                // block reentry
                fuplaClosing = true;

                // editor declared closed
                if (m_fupla_schema != null && m_fupla_schema.GadgetsStore != null)
                    m_fupla_schema.EditorOpened = false;

                // The imported-schema question takes precedence, so a schema that was imported and
                // also changed gets only this prompt.
                if (m_fupla_schema.SchemaImported)
                {
                    DialogResult dr;
                    dr = MessageBox.Show(String.Format("Schema was imported. Do you want to save it?\n(whole project will be saved!)", m_fupla_schema.Name),
                        String.Format("Imported schema [{0}]", m_fupla_schema.Name), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    switch (dr)
                    {
                        case DialogResult.Yes: // save
                            try
                            {
                                m_project.SaveToXML(false, false);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("The project cannot be saved correctly. The exception: " + ex.ToString(),
                                "Information", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            break;
                        case DialogResult.No:
                            m_fupla_schema.ParentEditor.RemoveSchema(m_fupla_schema);
                            break;
                        case DialogResult.Cancel:
                            e.Cancel = true;
                            break;
                        default:
                            break;
                    }
                }
                else if (goView1.SchemaChanged)
                {
                    DialogResult dr;
                    dr = MessageBox.Show(String.Format("Schema was changed. Do you want to save changes?\n(whole project will be saved!)", m_fupla_schema.Name),
                        String.Format("Schema changed [{0}]", m_fupla_schema.Name), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    switch (dr)
                    {
                        case DialogResult.Yes: // save
                            try
                            {
                                m_project.SaveToXML(false, false);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("The project cannot be saved correctly. The exception: " + ex.ToString(),
                                "Information", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            break;
                        case DialogResult.No: // do not save
                            // Discarding clears the gadgets, rolls back the engine changes, resets
                            // the changed flag and detaches the view, leaving the schema as it was
                            // before editing.
                            m_fupla_schema.GadgetsStore.ClearGadgets(true, true);
                            m_fupla_schema.GadgetsStore.RestoreEngineChanges();
                            m_fupla_schema.GadgetsStore.SetChanged(false);
                            m_fupla_schema.GadgetsStore.VisualDocument = null;
                            break;
                        case DialogResult.Cancel:
                            e.Cancel = true;
                            break;
                        default:
                            break;
                    }
                }
                // unblock reentry                
                fuplaClosing = false;
            }
        }

        /// <summary>
        /// Highlights the box with the given GUID in the view; nothing happens before the view
        /// exists.
        /// </summary>
        public void ShowNodeSelected(Guid guid, bool show_highlighted)
        {
            if (m_plc_schema != null)
            {
                m_plc_schema.MarkBox(guid);
            }
        }

        public RALROVO.AlvoTix.IDE.FUPLA.FUPLASchema Schema
        {
            get
            {
                return m_fupla_schema;
            }
        }

        public RALROVO.AlvoTix.IDE.Projects.PLCProject Project
        {
            get
            {
                return m_project;
            }
        }

        public NodeType EditorType
        {
            get
            {
                return NodeType.FUPLA;
            }
        } 

        /// <summary>
        /// Writes the schema GUID element first and then the visual properties;
        /// LoadWindowSpecificFromXML handles child elements in document order, so the schema is
        /// bound before zoom and position are applied. A null writer writes nothing.
        /// </summary>
        public void SaveWindowSpecificToXML(System.Xml.XmlWriter writer)
        {
            if( writer != null )
            {
                writer.WriteStartElement( "FUPLASchemaGUID" );
                writer.WriteAttributeString( "Value", XmlConvert.ToString( m_fupla_schema.GUID ) );
                writer.WriteEndElement();

                SaveVisualProperties( writer );
            }
        }

        /// <summary>
        /// Writes VisualProperties/Canvas with an optional Zoom element and a Position element
        /// holding X and Y.
        /// </summary>
        private void SaveVisualProperties( System.Xml.XmlWriter writer )
        {
            writer.WriteStartElement( "VisualProperties" );
            {
                writer.WriteStartElement( "Canvas" );

                // The scale is converted to a whole percentage by truncation; for example, 0.655
                // gives 65, and 1.0 gives 100, which is not written.
                int zoom = (int) (100d * m_plc_schema.SchemaScale);

                if (zoom != 100) //other cases will be overwritten by zoom field (default value is 100)
                    writer.WriteElementString("Zoom", XmlConvert.ToString(zoom));

                PointF position = m_plc_schema.DocPosition;

                writer.WriteStartElement("Position");
                writer.WriteElementString("X", XmlConvert.ToString(position.X));
                writer.WriteElementString("Y", XmlConvert.ToString(position.Y));
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Restores the window from saved XML. The schema is bound only if its GUID resolves to a
        /// schema in the project that is not already open in another window. If no child element
        /// binds a schema, the form closes itself. Errors in one child element are swallowed so the
        /// remaining elements are still processed.
        /// </summary>
        public void LoadWindowSpecificFromXML( System.Xml.XmlNode node )
        {
            bool really_connected = false;
            if( node != null )
            {
                foreach( System.Xml.XmlNode cur_node in node.ChildNodes )
                {
                    try
                    {
                        if ( cur_node.LocalName == "FUPLASchemaGUID" && cur_node.Attributes["Value"] != null )
                        {
                            Guid fupla_guid = XmlConvert.ToGuid( cur_node.Attributes["Value"].Value );
                            m_fupla_schema = m_project.FUPLA.GetSchema( fupla_guid, false );
                            if ( m_fupla_schema != null && !m_project.FUPLA.IsSchemaWindowOpened( fupla_guid, this ) )
                            {
                                InitializeSchema( m_fupla_schema );
                                really_connected = true;
                            }
                        }

                        if( cur_node.LocalName == "VisualProperties" )
                        {
                            this.LoadVisualProperties( cur_node );
                        }
                    }
                    catch
                    {
                    
                    }
                }
            }

            if( !really_connected )
            {
                this.Close();
            }
        }

        /// <summary>
        /// Only the Canvas child is read; other child elements are ignored.
        /// </summary>
        private void LoadVisualProperties( System.Xml.XmlNode visualPropertiesNode )
        {
            foreach( System.Xml.XmlNode node in visualPropertiesNode.ChildNodes )
            {
                switch( node.LocalName )
                {
                    case "Canvas":
                        this.LoadCanvasProperties( node );
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the saved zoom and position. Zoom text "150" sets the combo to "150%" and the
        /// scale to 1.5, and an unparsable zoom is skipped. A missing or unparsable X or Y stays 0,
        /// and negative coordinates are clamped to 0; for example, X = -12.5 becomes 0.
        /// </summary>
        private void LoadCanvasProperties( System.Xml.XmlNode canvasNode )
        {
            foreach( System.Xml.XmlNode node in canvasNode.ChildNodes )
            {
                switch( node.LocalName )
                {
                    case "Zoom":
                        try
                        {
                            int canvasZoom = XmlConvert.ToInt32( node.InnerText );
                            cmbSchemaZoom.Text = canvasZoom.ToString() + "%";
                            m_plc_schema.SchemaScale = (float) ( canvasZoom / 100.0 );
                        }
                        catch
                        {
                        }
                        break;

                    case "Position":
                        PointF pos = new PointF();
                        foreach( System.Xml.XmlNode subNode in node.ChildNodes )
                        {
                            switch( subNode.LocalName )
                            {
                                case "X":
                                    try
                                    {
                                        pos.X = (float) XmlConvert.ToDouble( subNode.InnerText );
                                    }
                                    catch
                                    {
                                    }
                                    break;

                                case "Y":
                                    try
                                    {
                                        pos.Y = (float) XmlConvert.ToDouble( subNode.InnerText );
                                    }
                                    catch
                                    {
                                    }
                                    break;
                            }
                        }

                        if( pos.X < 0 )
                            pos.X = 0;

                        if( pos.Y < 0 )
                            pos.Y = 0;

                        m_plc_schema.DocPosition = pos;
                        break;
                }
            }
        }

        /// <summary>
        /// Detaches the view from the gadget store, so the store stops updating a form that has
        /// closed.
        /// </summary>
        private void FUPLAEditorForm_Closed(object sender, EventArgs e)
        {
            if( m_fupla_schema != null && m_fupla_schema.GadgetsStore != null )
            {
                m_fupla_schema.GadgetsStore.VisualDocument = null;
            }
        }

        private void cmbSchemaZoom_SelectedValueChanged(object sender, EventArgs e)
        {
            SetZoomFromCombo();
        }

        /// <summary>
        /// Covers callers that show the form without calling InitializeSchema first.
        /// </summary>
        private void FUPLAEditorForm_Load(object sender, EventArgs e)
        {
            if( !m_initialized )
            {
                InitializeSchema( m_fupla_schema );
            }
        }

        /// <summary>
        /// Stops the timer, so ticks after closing no longer touch the closed form's view.
        /// </summary>
        private void FUPLAEditorForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            timerActualize.Enabled = false;
        }

        /// <summary>
        /// Applies the chosen color scheme: the name and its attributes are stored in the user
        /// settings, pens and brushes are rebuilt, and the view repaints. With no selection or an
        /// unknown name, nothing changes.
        /// </summary>
        private void cmbColorScheme_SelectedIndexChanged(object sender, EventArgs e)
        {
            PLCSchemaVisualAttributes scheme_attributes = null;
            UIComboBoxItem selected_item = cmbColorScheme.SelectedItem;
            if( selected_item != null )
            {
                scheme_attributes = ColorSchemeAccess.GetScheme( selected_item.Text );
                if( scheme_attributes != null )
                {
                    MainForm.UserSettings.FUPLAColorScheme = selected_item.Text;
                    MainForm.UserSettings.FUPLAVisualAttributes = scheme_attributes;
                    MainForm.UserSettings.FUPLAVisualAttributes.UpdatePens();
                    MainForm.UserSettings.FUPLAVisualAttributes.UpdateBrushes();
                    goView1.Invalidate();
                }
            }
        }

        #region IDE Evaluation logic

        #region Boxes

       

        /// <summary>
        /// Only queues the schema's variables for priority refresh, the same call the timer and
        /// Activated make.
        /// </summary>
        private void DoTest()
        {
            VariablesToPrioritySynchronization(true);
        }

        private void SaveTemplate()
        {
            // Exports the schema as a template file; cancelling the dialog writes nothing.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "AlvoTix FUPLA schema template (*.schemat)|*.schemat";
            if( dlg.ShowDialog() == DialogResult.OK)
            {
                m_fupla_schema.SaveTemplateToXML(dlg.FileName);
            }
        }


        /// <summary>
        /// With a null or empty file name the user is asked to pick a template file; the chosen
        /// file, or the name that was passed in, is then loaded into the current schema with the
        /// given import options.
        /// </summary>
        internal void LoadTemplate( string filename, RALROVO.AlvoTix.IDE.FUPLA.FUPLASchema.ImportSpecialOptions importSpecialOptions )
        {
            if( filename == null || filename == "" )
            {
                OpenFileDialog dlg = new OpenFileDialog();

                dlg.Filter = "AlvoTix FUPLA schema template (*.schemat)|*.schemat";
                if( dlg.ShowDialog() == DialogResult.OK )
                {
                    filename = dlg.FileName;
                }
            }

            if( filename != null )
            {
                m_fupla_schema.LoadTemplateFromXML( filename, importSpecialOptions );
            }
        }
        #endregion

        #region Toolbar
        /// <summary>
        /// Pressing Return applies the zoom, in addition to the selection-change handler.
        /// </summary>
        private void cmbSchemaZoom_KeyDown(object sender, KeyEventArgs e)
        {
            if( e.KeyCode == Keys.Return )
            {
                SetZoomFromCombo();
            }
        }

        /// <summary>
        /// Uses the selected item's value as a percentage; for example, 65 becomes a scale of 0.65.
        /// Zero is ignored and parse errors are swallowed, so the scale changes only for a nonzero
        /// numeric value, and nothing changes when no item is selected.
        /// </summary>
        private void SetZoomFromCombo()
        {
            if( cmbSchemaZoom.SelectedValue != null )
            {
                try
                {
                    float val = float.Parse( cmbSchemaZoom.SelectedValue.ToString() );
                    if( val != 0 )
                    {
                        val /= 100;
                        goView1.SchemaScale = val;
                    }
                }
                catch( Exception )
                {
                }
            }
        }

        private void ZoomTool_Click(object sender, Janus.Windows.UI.CommandBars.CommandEventArgs e)
        {
            goView1.StartZoomingTool();
        }

        /// <summary>
        /// Opens the history window for the variables the gadget store reports as flagged.
        /// </summary>
        private void ShowHistoryMonitor()
        {
            RALROVO.EvaluationEngine.FBD.Variables.VariableItem[] flagged_vars = m_fupla_schema.GadgetsStore.GetFlaggedVariables();

            VariablesEditor.CreateHistoryWindow(m_project, m_ide_automation, flagged_vars);
        }
        #endregion

        #region Variables

        /// <summary>
        /// Asks the user for a new variable and adds it to the project's evaluation variables.
        /// Returns its GUID, or Guid.Empty when the project is not stopped or the dialog is
        /// cancelled. When a clicked accessor is given, the dialog is pre-filled from its engine
        /// variable, or from its name and type for an accessor marked Fake.
        /// </summary>
        private Guid CreateVariable( RALROVO.AlvoTix.IDE.Gadgets.IVariableAccessor acc )
        {
            Guid ret_val = Guid.Empty;
            if( m_project.DebugMode == DebugMode.Stop )
            {
                using( RALROVO.AlvoTix.IDE.HWAccess.VariableForm dlg = new RALROVO.AlvoTix.IDE.HWAccess.VariableForm() )
                {
                   
                    // Communication parameters are hidden and the dialog is made 180 pixels
                    // shorter to match.
                    dlg.CommunicationParameters = false ;
                    dlg.Size = new Size(dlg.Size.Width, dlg.Height - 180) ;

                    if( acc != null )
                    {
                        if( acc.EngineVariable != null )
                        {
                            dlg.cmProperties.SetSWVariableControls( acc.EngineVariable, true );
                        }
                        else if( acc.Fake )
                        {
                            dlg.cmProperties.SetSWVariableControls( acc.Name, null, acc.UnderlyingType, true/*write_allowed*/ );
                        }
                    }

                    if( dlg.ShowDialog() == DialogResult.OK )
                    {
                        // The chosen variable type is remembered as the default for the next
                        // variable dialog.
                        RALROVO.AlvoTix.IDE.VariablesAccess.VariableProperties.LastSelectedVariableType = dlg.cmProperties.cmbVariableType.SelectedIndex;

                        //add variable in variable list
                        RALROVO.EvaluationEngine.FBD.Variables.IVariable new_variable;
                        dlg.cmProperties.GetSWVariableControls( null, out new_variable );
                        // The variable is registered under its own GUID before that GUID is
                        // returned, so callers can place it in the view right away.
                        m_project.Evaluation.Variables.InsertVariable( new_variable.GUID, new RALROVO.EvaluationEngine.FBD.Variables.VariableItem( new_variable ) );

                        ret_val = new_variable.GUID;
                    }
                }
            }

            return ret_val;
        }
        #endregion

        #region Public

        /// <summary>
        /// Last force priority mode chosen by the user; Activated re-applies it, and Deactivate
        /// switches the mode off without changing this field.
        /// </summary>
        private bool m_LastForcePriorityModeState;

        /// <summary>
        /// On activation the box tree is hooked and its panel shown, the schema's variables are
        /// queued for priority refresh, toolbar states are re-read from the user settings, and the
        /// remembered force mode is restored when a synchronizer exists.
        /// </summary>
        private void FUPLAEditorForm_Activated(object sender, EventArgs e)
        {
            if (m_fbd_boxes_panel != null) //not in viewers
            {
                ConnectFUPLAPanel(true);
                m_fbd_boxes_panel.Closed = false;
            }

            VariablesToPrioritySynchronization(true);
            this.InitializeToolbar();

            if (m_project.RemoteDeviceSynchronizer != null)
            {
                cmdForceMode.Checked = m_LastForcePriorityModeState ? InheritableBoolean.True : InheritableBoolean.False;
                m_project.RemoteDeviceSynchronizer.ForcePriorityMode =  m_LastForcePriorityModeState;
            }
        }

        /// <summary>
        /// Undoes what Activated set up: the tree is unhooked and its panel hidden, the variables
        /// are removed from the priority queue, and force mode is switched off on the synchronizer.
        /// </summary>
        private void FUPLAEditorForm_Deactivate(object sender, EventArgs e)
        {
            if (m_fbd_boxes_panel != null) //not in viewers
            {
                ConnectFUPLAPanel(false);
                m_fbd_boxes_panel.Closed = true; //always hide, when another form than fupla editor is in focus
            }

            VariablesToPrioritySynchronization(false);
            
            if (m_project.RemoteDeviceSynchronizer != null)
            {
                cmdForceMode.Checked = InheritableBoolean.False;
                m_project.RemoteDeviceSynchronizer.ForcePriorityMode = false;
            }
        }

        /// <summary>
        /// In run mode the view is locked and the lock toggle is both checked and disabled, so it
        /// cannot be unlocked; in edit mode the view is unlocked and the toggle enabled again.
        /// </summary>
        public void SetEditMode( bool run )
        {
            if( run )
            {
                goView1.CurrentMode = "Locked";
                cmdLockSchema.Checked = InheritableBoolean.True;
                cmdLockSchema.Enabled = InheritableBoolean.False;
            }
            else
            {
                goView1.CurrentMode = "Edit";
                cmdLockSchema.Checked = InheritableBoolean.False;
                cmdLockSchema.Enabled = InheritableBoolean.True;
            }
        }

        #endregion

        #region End

        #endregion

        #region Connection to HW devices

        /// <summary>
        /// Prioritize new input variables possibly from another remote application
        /// If add is true, new variables are added to priority queue
        /// If add is false, quicker refresh will no longer occur
        /// </summary>
        /// <param name="add"></param>
        private void VariablesToPrioritySynchronization( bool add )
        {
            // Does nothing without a project or synchronizer. Socket client errors are shown to
            // the user; other exceptions propagate to the caller.
            try
            {
                if( m_project != null && m_project.RemoteDeviceSynchronizer != null )
                {
                    if( add )
                    {
                        m_project.RemoteDeviceSynchronizer.PriorityRefresher.AddItemsToPriorityQueue( CreatePriorityItems() );
                    }
                    else
                    {
                        m_project.RemoteDeviceSynchronizer.PriorityRefresher.RemoveItemsFromPriorityQueue(
                            CreateGUIDSFromInterestingVariables() );
                    }
                }
            }
            catch( RALROVO.AlvoTix.DataAccess.Client.SocketClientException ex )
            {
                MainForm.ShowExceptionMessageBox( ex );
            }
        }

       
        /// <summary>
        /// Collects the schema's ladder variables and the outputs of its node gadgets; the same
        /// list feeds both queueing and removal.
        /// </summary>
        private List<RALROVO.EvaluationEngine.FBD.Variables.VariableItem> GetInterestingVariableItems()
        {
            List<RALROVO.EvaluationEngine.FBD.Variables.VariableItem> ret_val = new List<RALROVO.EvaluationEngine.FBD.Variables.VariableItem>();

            ret_val.AddRange( m_fupla_schema.GadgetsStore.RetreiveLadderVariables( true ) );
            ret_val.AddRange( m_fupla_schema.GadgetsStore.GetNodeGadgetsOutputs( false ) ); //this also clears all variables that have nonexistent accesing nodes

            return ret_val;
        }

        private RALROVO.AlvoTix.IDE.VariablesAccess.PriorityRefreshItem[] CreatePriorityItems()
        {
            List<RALROVO.AlvoTix.IDE.VariablesAccess.PriorityRefreshItem> item_list = new List<RALROVO.AlvoTix.IDE.VariablesAccess.PriorityRefreshItem>();
            // Every item gets the same expiry time, 30 seconds from now in UTC.
            DateTime end_time = DateTime.UtcNow + new TimeSpan( 0, 0, 30 ); 
            foreach( RALROVO.EvaluationEngine.FBD.Variables.VariableItem var_item in this.GetInterestingVariableItems() )
            {
                item_list.Add( new RALROVO.AlvoTix.IDE.VariablesAccess.PriorityRefreshItem( var_item, end_time ) );
            }

            return item_list.ToArray();
        }

        /// <summary>
        /// Removal is keyed by each item's AccessGUID, built from the same variable list used when
        /// the items were queued.
        /// </summary>
        private Guid[] CreateGUIDSFromInterestingVariables()
        {
            List<Guid> guid_list = new List<Guid>();
            foreach( RALROVO.EvaluationEngine.FBD.Variables.VariableItem var_item in this.GetInterestingVariableItems() )
            {
                guid_list.Add( var_item.AccessGUID );
            }
            return guid_list.ToArray();
        }

        #endregion

       
    }
    #endregion
}
