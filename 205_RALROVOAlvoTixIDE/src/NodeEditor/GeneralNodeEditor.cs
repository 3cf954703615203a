/*
 * A modal dialog that edits the inputs, parameters and outputs of a function-block node on a clone
 * of that node, then applies the edits when OK is pressed. The constructor clones the node and
 * builds one TerminalSettings list per terminal group through FillTerminals. It binds each list to
 * its grid. Grid events send default-value edits through either the ValueEditor dialog or the
 * inline valueEditField, then write them into the clone's variables. On OK, a remote debug session
 * gets the parameter and output values sent to the device; otherwise the clone's terminals are
 * copied into the original node and OPC visibility is written to the project variables.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.IDE.NodeEditor {


	
	/// <summary>
	/// Summary description for GeneralNodeEditor.
	/// </summary>
	public class GeneralNodeEditor: System.Windows.Forms.Form {
		#region Private Members
		/// <summary>
		/// Supplies the debug mode and target, the evaluation variable table used for OPC
		/// visibility and value edits, and the remote device synchronizer used on OK.
		/// </summary>
		private RALROVO.AlvoTix.IDE.Projects.PLCProject m_project;
		private RALROVO.AlvoTix.IDE.Automation.IIDEAutomation m_ide_automation;
		/// <summary>
		/// These collections belong to the clone, not to the original node, so every grid edit
		/// lands on the clone's terminals.
		/// </summary>
		private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_inputs;
		private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_outputs;
		private RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection m_parameters;
		/// <summary>
		/// One settings list per grid, created fresh by FillInputs, FillOutputs and FillParameters.
		/// GetControls and SetOPCVisibility iterate them, so they must exist before those run.
		/// </summary>
		private TerminalData m_input_settings;
		private TerminalData m_output_settings;
		private TerminalData m_parameters_settings;
		/// <summary>
		/// The original node is written only in btOK_Click; all edits before that go to
		/// m_working_copy_of_node.
		/// </summary>
		private RALROVO.EvaluationEngine.FBD.FunctionNode m_node_to_edit;
		private RALROVO.EvaluationEngine.FBD.FunctionNode m_working_copy_of_node;
		/// <summary>
		/// Null when the plugins return no description for the node; btHelp_Click and the title
		/// logic both check for that.
		/// </summary>
		private RALROVO.EvaluationEngine.FBD.FBDDescription m_fbd_description;
		private Janus.Windows.UI.Tab.UITab tbTerminals;
		private Janus.Windows.UI.Tab.UITabPage pgInputs;
		private Janus.Windows.GridEX.GridEX dgInputs;
		private Janus.Windows.UI.Tab.UITabPage pgParameters;
		private System.Windows.Forms.Button btOK;
		private Janus.Windows.GridEX.GridEX dgParameters;
		private Janus.Windows.GridEX.GridEX dgOutputs;
		private Janus.Windows.UI.Tab.UITabPage pgOutputs;
		/// <summary>
		/// A single inline editor shared by all three grids. dgInitCustomEdit hands it to whichever
		/// grid starts a custom edit.
		/// </summary>
		private RALROVO.AlvoTix.IDE.NodeEditor.ValueEditField valueEditField;
		private System.Windows.Forms.Button btCancel;
		private Janus.Windows.UI.Tab.UITabPage pgHelp;
		private System.Windows.Forms.Panel pnHelp;
		private System.Windows.Forms.Label lbDescription;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btHelp;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region .ctors
		/// <summary>
		/// InitializeComponent must run first, because every later step reaches into the grid
		/// columns and tab pages it creates.
		/// </summary>
		public GeneralNodeEditor(RALROVO.EvaluationEngine.FBD.FunctionNode node_to_edit, RALROVO.AlvoTix.IDE.Projects.PLCProject project, 
			RALROVO.AlvoTix.IDE.Automation.IIDEAutomation ide_automation) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			m_node_to_edit = node_to_edit;
			// Cloning lets the dialog be edited freely; the clone's terminals are copied back into
			// the original only in btOK_Click.
			m_working_copy_of_node = m_node_to_edit.VirtualClone(System.Guid.Empty);
			
			m_project = project;
			m_ide_automation = ide_automation;
			
			// We get the terminals through the encapsulated node to ensure that they will be
			// filled even if Evaluate has not executed (e.g. the value of input terminal which has
			// a connection to output terminal of type Any will be filled even the evaluation hasn't
			// run)
			m_inputs = m_working_copy_of_node.Inputs;
			m_outputs = m_working_copy_of_node.Outputs;
			m_parameters = m_working_copy_of_node.Parameters;

            // Each Name column gets a comparer built over the same collection that its grid
            // displays.
            TerminalComparer comparer_inputs = new TerminalComparer(m_inputs);
            TerminalComparer comparer_output = new TerminalComparer(m_outputs);
            TerminalComparer comparer_parameters = new TerminalComparer(m_parameters);

            dgInputs.RootTable.Columns["Name"].SortComparer = comparer_inputs;
            dgOutputs.RootTable.Columns["Name"].SortComparer = comparer_output;
            dgParameters.RootTable.Columns["Name"].SortComparer = comparer_parameters;

            // The grids' design-time layouts did not ship: each grid shows the columns this editor
            // reads by key (below and in the editing handlers), Status showing EditingStatus.
            foreach (Janus.Windows.GridEX.GridEX grid in new Janus.Windows.GridEX.GridEX[] { dgInputs, dgParameters, dgOutputs }) {
                grid.RootTable.Columns["Status"].DataMember = "EditingStatus";
                // The Outputs grid never shows the NOT column, and the Inputs grid never shows OPC
                // visibility, which matches WorkWithOPCVisible handling only parameters and
                // outputs.
                if (grid != dgOutputs) grid.RootTable.Columns["NOTed"].Visible = true;
                if (grid != dgInputs) grid.RootTable.Columns["OPCVisible"].Visible = true;
                grid.RootTable.Columns["DefaultValue"].Visible = true;
            }

			// While the project runs, the presence, NOT and OPC visibility columns become
			// read-only. DefaultValue stays editable, so values can still be changed during a run.
			if (m_project.DebugMode == RALROVO.AlvoTix.IDE.Projects.DebugMode.Run) {
				dgInputs.RootTable.Columns["Status"].EditType = Janus.Windows.GridEX.EditType.NoEdit;
				dgInputs.RootTable.Columns["NOTed"].EditType = Janus.Windows.GridEX.EditType.NoEdit;
				dgParameters.RootTable.Columns["OPCVisible"].EditType = Janus.Windows.GridEX.EditType.NoEdit;
				dgParameters.RootTable.Columns["Status"].EditType = Janus.Windows.GridEX.EditType.NoEdit;
				dgParameters.RootTable.Columns["NOTed"].EditType = Janus.Windows.GridEX.EditType.NoEdit;
				dgOutputs.RootTable.Columns["OPCVisible"].EditType = Janus.Windows.GridEX.EditType.NoEdit;
				dgOutputs.RootTable.Columns["Status"].EditType = Janus.Windows.GridEX.EditType.NoEdit;
			} // if

			// to find out whether the editor provides help we have to retrieve the editor class and check whether
			// it implements IFBDHintEditorInfo
            RALROVO.EvaluationEngine.FBD.UI.IFBDEditor editor = m_ide_automation.BoxEditorPlugins.GetEditor(m_node_to_edit.GetType());

			// Each Fill call creates its settings list even when its terminal group is empty, so
			// the three settings fields are never null after construction.
			FillInputs(editor);
			FillParameters(editor);
			FillOutputs(editor);

			// if there is no description, the node is an unknown one ...
			m_fbd_description = m_ide_automation.BoxPlugins.GetNodeDescription(m_node_to_edit);
			// With no description, the title shows only the node name, the help label stays empty
			// and the Help button does nothing.
			if (m_fbd_description != null) {
				lbDescription.Text = string.Format("{0} - {1}", m_fbd_description.HelpKeyword, m_fbd_description.Description);
				this.Text = string.Format("{0} - {1}", m_node_to_edit.NodeName, m_fbd_description.Name);
			} // if
			else this.Text = m_node_to_edit.NodeName;

			// Restores the tab that was open when the previous instance of this dialog was used,
			// since the index is static.
			tbTerminals.SelectedIndex = m_last_opened_tab_index;
		} // GeneralNodeEditor
		#endregion

		#region Disposal
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Only components created by the designer container are disposed here; the base form
			// disposes its child controls.
			if (disposing && components != null) {
				components.Dispose();
			} // if
			base.Dispose( disposing );
		} // Dispose
		#endregion
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			Janus.Windows.GridEX.GridEXLayout dgInputs_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralNodeEditor));
			Janus.Windows.GridEX.GridEXLayout dgParameters_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
			Janus.Windows.GridEX.GridEXLayout dgOutputs_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
			this.tbTerminals = new Janus.Windows.UI.Tab.UITab();
			this.pgInputs = new Janus.Windows.UI.Tab.UITabPage();
			this.dgInputs = new Janus.Windows.GridEX.GridEX();
			this.pgParameters = new Janus.Windows.UI.Tab.UITabPage();
			this.dgParameters = new Janus.Windows.GridEX.GridEX();
			this.pgOutputs = new Janus.Windows.UI.Tab.UITabPage();
			this.dgOutputs = new Janus.Windows.GridEX.GridEX();
			this.pgHelp = new Janus.Windows.UI.Tab.UITabPage();
			this.pnHelp = new System.Windows.Forms.Panel();
			this.btHelp = new System.Windows.Forms.Button();
			this.lbDescription = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.valueEditField = new RALROVO.AlvoTix.IDE.NodeEditor.ValueEditField();
			((System.ComponentModel.ISupportInitialize)(this.tbTerminals)).BeginInit();
			this.tbTerminals.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgInputs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgParameters)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgOutputs)).BeginInit();
			this.pnHelp.SuspendLayout();
			this.pgInputs.SuspendLayout();
			this.pgParameters.SuspendLayout();
			this.pgOutputs.SuspendLayout();
			this.pgHelp.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbTerminals
			// 
			this.tbTerminals.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbTerminals.Location = new System.Drawing.Point(0, 0);
			this.tbTerminals.Name = "tbTerminals";
			this.tbTerminals.Size = new System.Drawing.Size(840, 367);
			this.tbTerminals.TabIndex = 0;
			this.tbTerminals.TabPages.AddRange(new Janus.Windows.UI.Tab.UITabPage[] {
																				this.pgInputs,
																				this.pgParameters,
																				this.pgOutputs,
																				this.pgHelp});
			this.tbTerminals.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Office2003;
			this.tbTerminals.SelectedTabChanged += new Janus.Windows.UI.Tab.TabEventHandler(this.tbTerminals_SelectedTabChanged);
			// 
			// pgInputs
			// 
			this.pgInputs.Controls.Add(this.dgInputs);
			this.pgInputs.Location = new System.Drawing.Point(1, 21);
			this.pgInputs.Name = "pgInputs";
			this.pgInputs.Size = new System.Drawing.Size(838, 345);
			this.pgInputs.TabStop = true;
			this.pgInputs.Text = "Inputs";
			// 
			// dgInputs
			// 
			this.dgInputs.ColumnAutoResize = true;
			dgInputs_DesignTimeLayout.LayoutString = resources.GetString("dgInputs_DesignTimeLayout.LayoutString");
			this.dgInputs.DesignTimeLayout = dgInputs_DesignTimeLayout;
			this.dgInputs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgInputs.EditorsControlStyle.ButtonAppearance = Janus.Windows.GridEX.ButtonAppearance.Regular;
			this.dgInputs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.dgInputs.GroupByBoxVisible = false;
			this.dgInputs.Location = new System.Drawing.Point(0, 0);
			this.dgInputs.Name = "dgInputs";
			this.dgInputs.Size = new System.Drawing.Size(838, 345);
			this.dgInputs.TabIndex = 0;
			this.dgInputs.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2003;
			this.dgInputs.EditingCell += new Janus.Windows.GridEX.EditingCellEventHandler(this.dgEditingCell);
			this.dgInputs.InitCustomEdit += new Janus.Windows.GridEX.InitCustomEditEventHandler(this.dgInitCustomEdit);
			this.dgInputs.EndCustomEdit += new Janus.Windows.GridEX.EndCustomEditEventHandler(this.dgEndCustomEdit);
			this.dgInputs.ColumnButtonClick += new Janus.Windows.GridEX.ColumnActionEventHandler(this.dgColumnButtonClick);
			// 
			// pgParameters
			// 
			this.pgParameters.Controls.Add(this.dgParameters);
			this.pgParameters.Location = new System.Drawing.Point(1, 21);
			this.pgParameters.Name = "pgParameters";
			this.pgParameters.Size = new System.Drawing.Size(838, 345);
			this.pgParameters.TabStop = true;
			this.pgParameters.Text = "Parameters";
			// 
			// dgParameters
			// 
			this.dgParameters.ColumnAutoResize = true;
			dgParameters_DesignTimeLayout.LayoutString = resources.GetString("dgParameters_DesignTimeLayout.LayoutString");
			this.dgParameters.DesignTimeLayout = dgParameters_DesignTimeLayout;
			this.dgParameters.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgParameters.GroupByBoxVisible = false;
			this.dgParameters.Location = new System.Drawing.Point(0, 0);
			this.dgParameters.Name = "dgParameters";
			this.dgParameters.Size = new System.Drawing.Size(838, 345);
			this.dgParameters.TabIndex = 1;
			this.dgParameters.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2003;
			this.dgParameters.EditingCell += new Janus.Windows.GridEX.EditingCellEventHandler(this.dgEditingCell);
			this.dgParameters.InitCustomEdit += new Janus.Windows.GridEX.InitCustomEditEventHandler(this.dgInitCustomEdit);
			this.dgParameters.EndCustomEdit += new Janus.Windows.GridEX.EndCustomEditEventHandler(this.dgEndCustomEdit);
			this.dgParameters.ColumnButtonClick += new Janus.Windows.GridEX.ColumnActionEventHandler(this.dgColumnButtonClick);
			// 
			// pgOutputs
			// 
			this.pgOutputs.Controls.Add(this.dgOutputs);
			this.pgOutputs.Location = new System.Drawing.Point(1, 21);
			this.pgOutputs.Name = "pgOutputs";
			this.pgOutputs.Size = new System.Drawing.Size(838, 345);
			this.pgOutputs.TabStop = true;
			this.pgOutputs.Text = "Outputs";
			// 
			// dgOutputs
			// 
			this.dgOutputs.ColumnAutoResize = true;
			dgOutputs_DesignTimeLayout.LayoutString = resources.GetString("dgOutputs_DesignTimeLayout.LayoutString");
			this.dgOutputs.DesignTimeLayout = dgOutputs_DesignTimeLayout;
			this.dgOutputs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgOutputs.EditorsControlStyle.ButtonAppearance = Janus.Windows.GridEX.ButtonAppearance.Regular;
			this.dgOutputs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.dgOutputs.GroupByBoxVisible = false;
			this.dgOutputs.Location = new System.Drawing.Point(0, 0);
			this.dgOutputs.Name = "dgOutputs";
			this.dgOutputs.Size = new System.Drawing.Size(838, 345);
			this.dgOutputs.TabIndex = 1;
			this.dgOutputs.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2003;
			this.dgOutputs.EditingCell += new Janus.Windows.GridEX.EditingCellEventHandler(this.dgEditingCell);
			this.dgOutputs.InitCustomEdit += new Janus.Windows.GridEX.InitCustomEditEventHandler(this.dgInitCustomEdit);
			this.dgOutputs.EndCustomEdit += new Janus.Windows.GridEX.EndCustomEditEventHandler(this.dgEndCustomEdit);
			this.dgOutputs.ColumnButtonClick += new Janus.Windows.GridEX.ColumnActionEventHandler(this.dgColumnButtonClick);
			// 
			// pgHelp
			// 
			this.pgHelp.Controls.Add(this.pnHelp);
			this.pgHelp.Location = new System.Drawing.Point(1, 21);
			this.pgHelp.Name = "pgHelp";
			this.pgHelp.Size = new System.Drawing.Size(838, 345);
			this.pgHelp.TabStop = true;
			this.pgHelp.Text = "?";
			// 
			// pnHelp
			// 
			this.pnHelp.Controls.Add(this.btHelp);
			this.pnHelp.Controls.Add(this.lbDescription);
			this.pnHelp.Controls.Add(this.label1);
			this.pnHelp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnHelp.Location = new System.Drawing.Point(0, 0);
			this.pnHelp.Name = "pnHelp";
			this.pnHelp.Size = new System.Drawing.Size(838, 345);
			this.pnHelp.TabIndex = 0;
			// 
			// btHelp
			// 
			this.btHelp.Location = new System.Drawing.Point(105, 13);
			this.btHelp.Name = "btHelp";
			this.btHelp.Size = new System.Drawing.Size(85, 23);
			this.btHelp.TabIndex = 2;
			this.btHelp.Text = "Help";
			this.btHelp.UseVisualStyleBackColor = true;
			this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
			// 
			// lbDescription
			// 
			this.lbDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lbDescription.Location = new System.Drawing.Point(24, 41);
			this.lbDescription.Name = "lbDescription";
			this.lbDescription.Size = new System.Drawing.Size(803, 80);
			this.lbDescription.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(11, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Block description";
			// 
			// btOK
			// 
			this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(678, 373);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 23);
			this.btOK.TabIndex = 1;
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(758, 373);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 4;
			this.btCancel.Text = "Cancel";
			// 
			// valueEditField
			// 
			this.valueEditField.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.valueEditField.Location = new System.Drawing.Point(0, 368);
			this.valueEditField.Name = "valueEditField";
			this.valueEditField.Size = new System.Drawing.Size(666, 312);
			this.valueEditField.TabIndex = 3;
			// 
			// GeneralNodeEditor
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(840, 404);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.valueEditField);
			this.Controls.Add(this.tbTerminals);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(320, 200);
			this.Name = "GeneralNodeEditor";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "GeneralNodeEditor";
			((System.ComponentModel.ISupportInitialize)(this.tbTerminals)).EndInit();
			this.tbTerminals.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dgInputs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgParameters)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgOutputs)).EndInit();
			this.pnHelp.ResumeLayout(false);
			this.pnHelp.PerformLayout();
			this.pgInputs.ResumeLayout(false);
			this.pgParameters.ResumeLayout(false);
			this.pgOutputs.ResumeLayout(false);
			this.pgHelp.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Public Interface
		#region GetTerminals
		/// <summary>
		/// The control data are then copied into GUI data structures.
		/// </summary>
		public void GetTerminals(TerminalData data) {
			// Copies each row's DefaultValue into the DefaultValue of the terminal that row edits.
			// A row is skipped when either value is null.
			foreach (TerminalSettings term in data) {
				if ((term.EditedTerminal.DefaultValue != null) && (term.DefaultValue != null)) {
					term.DefaultValue.CopyTo(term.EditedTerminal.DefaultValue);
				} // if
			} // foreach
		} // GetTerminals
		#endregion
				
		#region GetControls
		/// <summary>
		/// Applies all three settings lists in turn; it depends on the constructor having created
		/// them.
		/// </summary>
		public void GetControls() {
			GetTerminals(m_input_settings);
			GetTerminals(m_parameters_settings);
			GetTerminals(m_output_settings);
		} // GetControls
		#endregion
		#endregion

		#region Private Interface
		#region WorkWithOPCVisible
		/// <summary>
		/// Reads or writes the OPCVisible flag of the project variable behind a parameter or output
		/// terminal. In write mode it returns the value passed in. It looks the terminal up by name
		/// in the original node, so a clone terminal resolves to the original's variable. It
		/// returns false for null terminals, inputs, names missing from the original, and variables
		/// absent from the project table.
		/// </summary>
		private bool WorkWithOPCVisible(bool set_info, RALROVO.EvaluationEngine.FBD.Terminals.Terminal term, bool visible) {
			if (term == null) return false;
			RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal parameter = 
				RALROVO.EvaluationEngine.FBD.Terminals.Terminal.SafeTypeCastToParameterTerminal(term);
			// A parameter is keyed by its DefaultValue GUID. If nothing is found here, the code
			// falls through to the output check.
			if ((parameter != null) && (m_node_to_edit.Parameters != null)) {
				RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal to_work_with = 
					RALROVO.EvaluationEngine.FBD.Terminals.Terminal.SafeTypeCastToParameterTerminal(m_node_to_edit.Parameters[term.Name]);
				if (to_work_with != null) {
					RALROVO.EvaluationEngine.FBD.Variables.VariableItem variable = 
						m_project.Evaluation.Variables[to_work_with.DefaultValue.GUID];
					if (variable != null) {
						if (set_info) {
							variable.OPCVisible = visible;
							return visible;
						}
						else return variable.OPCVisible;
					} // if variable
				} // if to_work_with
			} // if parameter
			// An output is keyed by its Variable GUID rather than its DefaultValue.
			RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal output = 
				RALROVO.EvaluationEngine.FBD.Terminals.Terminal.SafeTypeCastToOutputTerminal(term);
			if ((output != null) && (m_node_to_edit.Outputs != null)) {
				RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal to_work_with = 
					RALROVO.EvaluationEngine.FBD.Terminals.Terminal.SafeTypeCastToOutputTerminal(m_node_to_edit.Outputs[term.Name]);
				if (to_work_with != null) {
					RALROVO.EvaluationEngine.FBD.Variables.VariableItem variable =
						m_project.Evaluation.Variables[to_work_with.Variable.GUID];
					if (variable != null) {
						if (set_info) {
							variable.OPCVisible = visible;
							return visible;
						}
						else return variable.OPCVisible;
					} // if variable
				} // if to_work_with
			} // if output
			// Reached for input terminals and for any lookup that found no variable, so reading
			// yields false and writing changes nothing.
			return false;
		} // WorkWithOPCVisible
		#endregion

		#region FillTerminals
		/// <summary>
		/// Builds one settings row per Terminal in the collection, taking the OPC visibility flag
		/// from the original node's variables, and binds the rows to the grid.
		/// </summary>
		private void FillTerminals(Janus.Windows.GridEX.GridEX grid, Janus.Windows.UI.Tab.UITabPage tab_page,
			RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection terminals, TerminalData terminal_data,
            RALROVO.EvaluationEngine.FBD.UI.IFBDEditor editor) {
			// With no terminals, the tab is hidden and disabled. The settings list stays empty and
			// the grid is left unbound.
			if ((terminals == null) || (terminals.Count == 0)) {
				tab_page.TabVisible = false;
				tab_page.Enabled = false;
				return;
			} // if

			RALROVO.EvaluationEngine.FBD.Terminals.Terminal term;
			bool visible;
			foreach (DictionaryEntry entry in terminals) {
				// Entries whose value is not a Terminal are skipped.
				term = entry.Value as RALROVO.EvaluationEngine.FBD.Terminals.Terminal;
				if (term != null) {
					visible = WorkWithOPCVisible(false, term, false);
					terminal_data.AddTerminalSettings(new TerminalSettings(term, visible, m_project, editor));
				} // if
			} // foreach

			// Clears any earlier binding before the new list is assigned.
			grid.DataSource = null;
			grid.DataSource = terminal_data.DataList;
		} // FillTerminals
		#endregion

		#region FillInputs
		/// <summary>
		/// Creates the list fresh on every call, so calling it again does not duplicate rows.
		/// </summary>
		private void FillInputs(RALROVO.EvaluationEngine.FBD.UI.IFBDEditor editor) {
			m_input_settings = new TerminalData();
			FillTerminals(dgInputs, pgInputs, m_inputs, m_input_settings, editor);
		} // FillInputs
		#endregion

		#region FillOutputs
		/// <summary>
		/// Same pattern as FillInputs, for the Outputs grid.
		/// </summary>
		private void FillOutputs(RALROVO.EvaluationEngine.FBD.UI.IFBDEditor editor) {
			m_output_settings = new TerminalData();
			FillTerminals(dgOutputs, pgOutputs, m_outputs, m_output_settings, editor);
		} // FillOutputs
		#endregion

		#region FillParameters
		/// <summary>
		/// Same pattern as FillInputs, for the Parameters grid.
		/// </summary>
		private void FillParameters(RALROVO.EvaluationEngine.FBD.UI.IFBDEditor editor) {
			m_parameters_settings = new TerminalData();
			FillTerminals(dgParameters, pgParameters, m_parameters, m_parameters_settings, editor);
		} // FillParameters
		#endregion
		
		#region EditDefaultValue
		/// <summary>
		/// Opens the modal value editor on the current row's DefaultValue. On OK, it writes the raw
		/// value through VariablesEditor.SetValue, commits it and repaints the grid; on cancel
		/// nothing is written. Rows that are not TerminalSettings are ignored.
		/// </summary>
		private void EditDefaultValue(Janus.Windows.GridEX.GridEX from_grid) {
			TerminalSettings s = from_grid.GetRow(from_grid.Row).DataRow as TerminalSettings;
			if (s != null) {
                using (ValueEditor editor = new ValueEditor(s.DefaultValue, m_project.Evaluation.Variables)) {
					if (editor.ShowDialog() == DialogResult.OK) {
						// here we must take into account the case of simulation in the connected LUNO
                        RALROVO.AlvoTix.IDE.MDIForms.VariablesEditor.SetValue(m_project, s.DefaultValue, editor.RawValue, true);
						s.DefaultValue.CommitValue(true, true);
						from_grid.Refresh();
					} // if
				} // using
			} // if
		} // EditDefaultValue
		#endregion

		#region dgColumnButtonClick
		/// <summary>
		/// Every grid's column button routes here, so the sender is always the grid whose row is
		/// edited.
		/// </summary>
		private void dgColumnButtonClick(object sender, Janus.Windows.GridEX.ColumnActionEventArgs e) {
			EditDefaultValue(sender as Janus.Windows.GridEX.GridEX);
		} // dgColumnButtonClick
		#endregion
			
		#region IsNottable
		/// <summary>
		/// Only a slave terminal that accepts BoolVariable connections can be negated. For example,
		/// a terminal allowing only integer variables, or a non-slave terminal (for which the cast
		/// returns null), yields false.
		/// </summary>
		private bool IsNottable(RALROVO.EvaluationEngine.FBD.Terminals.Terminal term) {
			RALROVO.EvaluationEngine.FBD.Terminals.Terminal to_work_with = RALROVO.EvaluationEngine.FBD.Terminals.Terminal.SafeTypeCastToSlaveTerminal(term);
			if (to_work_with != null) {
				foreach (System.Type t in to_work_with.AllowedConnectionTypes)
					if (t == typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable)) return true;
			} // if
			return false;
		} // IsNottable
		#endregion

		/// <summary>
		/// Vets the start of a cell edit by column key; columns other than Status, DefaultValue and
		/// NOTed edit normally.
		/// </summary>
		private void EditTerminalPresence(Janus.Windows.GridEX.GridEX from_grid, Janus.Windows.GridEX.EditingCellEventArgs e) {
			TerminalSettings s = from_grid.GetRow(from_grid.Row).DataRow as TerminalSettings;
			if (s != null) {
				// Presence cannot change on a RealTerminal, so the edit is cancelled and the user
				// is told why.
				if (e.Column.Key == "Status") {
					// if the presence is RealTerminal, this should not be allowed!
					e.Cancel = (s.EditedTerminal.Presence == RALROVO.EvaluationEngine.FBD.Terminals.TerminalPresence.RealTerminal);
					if (e.Cancel) {
						MessageBox.Show("It is not allowed to change the presence of the terminal.", "JalmeDor AlvoTix", 
							MessageBoxButtons.OK, MessageBoxIcon.Information);
					} // if
				} // if
				else if (e.Column.Key == "DefaultValue") {
					// this allow user to change also array of bytes, so (s as RALROVO.EvaluationEngine.Variables.DeclaredITVariable) == null)
					// is not a good condition to be used here ...
					if ((e.Value is RALROVO.EvaluationEngine.FBD.Variables.TPGVariable) ||
						(e.Value is RALROVO.EvaluationEngine.FBD.Variables.ByteArrayVariable)) {
                        using (ValueEditor editor = new ValueEditor(e.Value as RALROVO.EvaluationEngine.FBD.Variables.IVariable, m_project.Evaluation.Variables)) {
							if (editor.ShowDialog() == DialogResult.OK) {
								// here we must take into account the case of simulation in the connected LUNO
                                RALROVO.AlvoTix.IDE.MDIForms.VariablesEditor.SetValue(m_project, s.DefaultValue, editor.RawValue, true);
								s.DefaultValue.CommitValue(true, true);
								from_grid.UpdateData();
							} // if
						} // using
						e.Cancel = true;
						from_grid.Refresh();
					} // if
				} // if
				else if (e.Column.Key == "NOTed") {
					// Returning without setting Cancel lets the grid toggle NOT normally.
					if (IsNottable(s.EditedTerminal)) return;
					MessageBox.Show("It is not allowed to change the NOT property of the terminal. It would have to accept Boolean variables.", 
						"JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
					e.Cancel = true;
				} // if
			} // if
		} // EditTerminalPresence

		/// <summary>
		/// Shared EditingCell handler for all three grids.
		/// </summary>
		private void dgEditingCell(object sender, Janus.Windows.GridEX.EditingCellEventArgs e) {
			EditTerminalPresence(sender as Janus.Windows.GridEX.GridEX, e);
		} // dgEditingCell

		/// <summary>
		/// Hands the cell's variable to the shared inline editor. When the edit began with a
		/// keystroke, EditChar is non-zero and that character seeds the text, so the typed key is
		/// not lost.
		/// </summary>
		private void dgInitCustomEdit(object sender, Janus.Windows.GridEX.InitCustomEditEventArgs e) {
			valueEditField.Value = e.Value as RALROVO.EvaluationEngine.FBD.Variables.IVariable;
			if (e.EditChar != 0)
				valueEditField.SetStartText(e.EditChar.ToString());
			e.EditControl = valueEditField;
		} // dgInitCustomEdit

		/// <summary>
		/// Runs only when an edit control took part. RetrieveValue must come before RawValue is
		/// read, and the committed value is then repainted in the sending grid.
		/// </summary>
		private void dgEndCustomEdit(object sender, Janus.Windows.GridEX.EndCustomEditEventArgs e) {
			if (e.EditControl != null) {
				valueEditField.RetrieveValue();
				// here we must take into account the case of simulation in the connected LUNO
                RALROVO.AlvoTix.IDE.MDIForms.VariablesEditor.SetValue(m_project, e.Value as RALROVO.EvaluationEngine.FBD.Variables.IVariable, valueEditField.RawValue, true);
				(e.Value as RALROVO.EvaluationEngine.FBD.Variables.IVariable).CommitValue(true, true);
				(sender as Janus.Windows.GridEX.GridEX).Refresh();
			} // if
		} // dgEndCustomEdit

		/// <summary>
		/// Changes with no previous page are ignored, so only switches between pages update the
		/// static index that the next dialog restores.
		/// </summary>
		private void tbTerminals_SelectedTabChanged(object sender, Janus.Windows.UI.Tab.TabEventArgs e) {
			if (e.PreviousPage != null)
				m_last_opened_tab_index = tbTerminals.SelectedIndex;
		} // tbTerminals_SelectedTabChanged
		#endregion
		
		#region OK/Cancel Actions
		/// <summary>
		/// Copies value and attributes from the clone's variable (cdv) into the original's (odv),
		/// commits them, and queues an image of the original for sending. If either variable is
		/// null, nothing happens.
		/// </summary>
		private void CopyVariable(RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableImageList variables_to_send,
				RALROVO.EvaluationEngine.FBD.Variables.IVariable odv, RALROVO.EvaluationEngine.FBD.Variables.IVariable cdv) {
			if ((odv != null) && (cdv != null)) {
                RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes attributes;
				object value = cdv.GetValue(out attributes);
				odv.SetValue(value, attributes);
				// We need to update also all bits of the mother variable
				odv.CommitValue(false, true);
				variables_to_send.AddVariable(new RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableImage(odv));
			} // if
		} // CopyVariable

		/// <summary>
		/// Pairs each original terminal with the clone terminal of the same name. Each matched pair
		/// is queued whether its value changed or not, and output terminals also queue their
		/// OutputMode.
		/// </summary>
		private void FillChanges(RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableImageList variables_to_send, RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection original,
				RALROVO.EvaluationEngine.FBD.Terminals.TerminalCollection changed) {
			if (original != null && changed != null) {
				RALROVO.EvaluationEngine.FBD.Terminals.Terminal org_term;
				RALROVO.EvaluationEngine.FBD.Terminals.Terminal ch_term;
				foreach (DictionaryEntry entry in original) {
					org_term = entry.Value as RALROVO.EvaluationEngine.FBD.Terminals.Terminal;
					ch_term = changed[org_term.Name];
					if (ch_term != null) {
						CopyVariable(variables_to_send, org_term.DefaultValue, ch_term.DefaultValue);
						// for output terminals the output mode is copied as well
                        RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal org_output = RALROVO.EvaluationEngine.FBD.Terminals.Terminal.SafeTypeCastToOutputTerminal(org_term);
                        RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal ch_output = RALROVO.EvaluationEngine.FBD.Terminals.Terminal.SafeTypeCastToOutputTerminal(ch_term);

						if (org_output != null && ch_output != null) {
							CopyVariable(variables_to_send, org_output.OutputMode, ch_output.OutputMode);
						} // if
					} // if
				} // foreach
			} // if
		} // FillChanges

		/// <summary>
		/// Writes the grid's OPC visibility choices to the variables of the original parameters and
		/// outputs, found by the row names; inputs are not touched.
		/// </summary>
		private void SetOPCVisibility() {
			foreach (TerminalSettings s in m_parameters_settings) {
				WorkWithOPCVisible(true, m_node_to_edit.Parameters[s.Name], s.OPCVisible);
			} // foreach
			foreach (TerminalSettings s in m_output_settings) {
				WorkWithOPCVisible(true, m_node_to_edit.Outputs[s.Name], s.OPCVisible);
			} // foreach
		} // SetOPCVisibility

		/// <summary>
		/// The button's DialogResult closes the dialog after this handler. In any debug mode except
		/// Stop, with a Remote target and a synchronizer, values are only sent to the device, and
		/// the original node and OPC visibility stay as they were. For example, Run plus Remote
		/// with a null synchronizer falls through to the local copy below.
		/// </summary>
		private void btOK_Click(object sender, System.EventArgs e) {
			if (m_project.DebugMode != RALROVO.AlvoTix.IDE.Projects.DebugMode.Stop) {
				if ((m_project.DebugTarget == RALROVO.AlvoTix.IDE.Projects.DebugTarget.Remote) && (m_project.RemoteDeviceSynchronizer != null)) {
					RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableImageList variables_to_send = 
						new RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableImageList();
					if (m_node_to_edit.Parameters != null)
						FillChanges(variables_to_send, m_node_to_edit.Parameters, m_working_copy_of_node.Parameters);
					if (m_node_to_edit.Outputs != null)
						FillChanges(variables_to_send, m_node_to_edit.Outputs, m_working_copy_of_node.Outputs);
					// All parameter and output values are sent in one list after both groups are
					// collected.
					m_project.RemoteDeviceSynchronizer.SetVariables(variables_to_send);
					return;
				} // if
			} // if
			// because we changed the pure variables but not the real variables,
			// we update the original node to reflect the change. DebugNodeManager then updates
			// the real terminal indirectly via EvaluationEngine
			m_working_copy_of_node.CopyTerminals(m_node_to_edit);
			// we have to set OPC visibility only to the original terminals, because the working terminals
			// are copies of the original ones ...
			SetOPCVisibility();
		} // btOK_Click
		#endregion
			
		#region SaveSize/GetLastSize
		internal static System.Drawing.Size LastSize = new System.Drawing.Size(-1, -1);
		internal static System.Drawing.Point LastLocation = new System.Drawing.Point(-1, -1);
		/// <summary>
		/// Static, so it is shared by every instance of the dialog; 0 selects the Inputs tab, the
		/// first page added.
		/// </summary>
		private static int m_last_opened_tab_index = 0;
		#endregion

		#region GetOPCVisibilityConfiguration
		/// <summary>
		/// Snapshots the OPC visibility of a node's variables as GUID and flag records. For
		/// parameters this covers the DefaultValue; for outputs it covers DefaultValue, OutputMode
		/// and Variable. Variables missing from the project table are skipped, and a null project
		/// or node gives an empty array.
		/// </summary>
		internal static OPCVisibilityRecord[] GetOPCVisibilityConfiguration(RALROVO.AlvoTix.IDE.Projects.PLCProject project,
				RALROVO.EvaluationEngine.FBD.FunctionNode node) {
			System.Collections.ArrayList ret_val = new System.Collections.ArrayList();
			if (project != null && node != null) {
				if (node.Parameters != null) {
					RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal param;
					System.Guid guid;
					RALROVO.EvaluationEngine.FBD.Variables.VariableItem item;
					foreach (DictionaryEntry entry in node.Parameters) {
						param = RALROVO.EvaluationEngine.FBD.Terminals.Terminal.SafeTypeCastToParameterTerminal(entry.Value);
						if (param != null) {
							guid = param.DefaultValue.GUID;
							item = project.Evaluation.Variables[guid];
							if (item != null)
								ret_val.Add(new OPCVisibilityRecord(guid, item.OPCVisible));
						} // if
					} // foreach
				} // if
				if (node.Outputs != null) {
					RALROVO.EvaluationEngine.FBD.Terminals.OutputTerminal output;
					System.Guid guid;
					RALROVO.EvaluationEngine.FBD.Variables.VariableItem item;
					foreach (DictionaryEntry entry in node.Outputs) {
						output = RALROVO.EvaluationEngine.FBD.Terminals.Terminal.SafeTypeCastToOutputTerminal(entry.Value);
						if (output != null) {
							// If a lookup throws partway through an output, records already added
							// for it stay, its remaining ones are skipped, and the loop goes on
							// with the next output.
							try {
								guid = output.DefaultValue.GUID;
								item = project.Evaluation.Variables[guid];
								if (item != null)
									ret_val.Add(new OPCVisibilityRecord(guid, item.OPCVisible));
								guid = output.OutputMode.GUID;
								item = project.Evaluation.Variables[guid];
								if (item != null)
									ret_val.Add(new OPCVisibilityRecord(guid, item.OPCVisible));
								guid = output.Variable.GUID;
								item = project.Evaluation.Variables[guid];
								if (item != null)
									ret_val.Add(new OPCVisibilityRecord(guid, item.OPCVisible));
							}
							catch {
								// if OutputMode is not initialized, an exception is thrown; it is ignored
							} // catch
						} // if
					} // foreach
				} // if
			} // if
			// ToArray with the element type yields a typed array, so the cast succeeds even when
			// the list is empty.
			return (ret_val.ToArray(typeof(OPCVisibilityRecord))) as OPCVisibilityRecord[];
		} // GetOPCVisibilityConfiguration
		#endregion

		/// <summary>
		/// Does nothing for nodes without a description, since the help file and keyword come from
		/// it.
		/// </summary>
		private void btHelp_Click(object sender, System.EventArgs e) {
			if (m_fbd_description != null)
				MainForm.ShowHelp(this, m_fbd_description.HelpFile, m_fbd_description.HelpKeyword);
		} // btHelp_Click
	} // GeneralNodeEditor
}
