/*
 * Shows the variables of one channel in a grid and lets the user create, edit, delete, export and
 * import them. Add, edit and the delete checks go through the helper delegates passed to the
 * constructor, and the channel's DataList holds the real variables. After each change,
 * FillVariables rebuilds the grid's wrapper list from that DataList. Export writes the checked,
 * unlocked variables to an XML file as Variables/HW/CommVars, and import reads that same nesting
 * back into the DataList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;

using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using Auxiliary = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary; // the helpers it calls (type names, XML reading) are the JalmeDor ones; no part declares a ...Shared.Errors namespace
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

using System.Text;
using System.IO;


namespace RALROVO.AlvoTix.HW.Interface.Editors.Generic
{
    /// <summary>
    /// Summary description for GenericVariablesEditorForm.
    /// </summary>
    public class GenericVariablesEditorForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Delegates that do the add and edit dialogs and the lock and delete checks; the
        /// constructor stores them unchecked, and most paths call them without a null check.
        /// </summary>
        HelperEditDelegates mHelperEditMethods;
        /// <summary>
        /// Channel whose DataList is the list this form edits; when null, every action except
        /// export and import returns without doing anything.
        /// </summary>
        AlvoTixChannels.ChannelInfo m_channel_info;
        /// <summary>
        /// The grid's data source. FillVariables replaces it with a new list of
        /// CommunicationVariableInfo wrappers on every call, so it never outlives one refill.
        /// </summary>
        ArrayList m_variable_infos;
        DriverEditorsManager m_driver_editors_manager;

        /// <summary>
        /// Read-only row adapter: each property becomes a grid column, and the wrapped variable can
        /// be swapped without rebuilding the list.
        /// </summary>
        class CommunicationVariableInfo
        {
            CommunicationVariable m_variable;

            public string VariableName
            {
                get
                {
                    return m_variable.Name;
                }
            }


            /// <summary>
            /// Gives an empty string rather than null when the variable or its communication
            /// parameters are missing, so the cell shows blank.
            /// </summary>
            public string ReadAddress
            {
                get
                {
                    if (m_variable != null && m_variable.CommunicationParameters != null)
                        return m_variable.CommunicationParameters.ReadAddressString;
                    else
                        return "";
                }
            }


            public string WriteAddress
            {
                get
                {
                    if (m_variable != null && m_variable.CommunicationParameters != null)
                        return m_variable.CommunicationParameters.WriteAddressString;
                    else
                        return "";
                }
            }


            /// <summary>
            /// Falls back to "unknown" when no variable is wrapped.
            /// </summary>
            public string Type
            {
                get
                {
                    if (m_variable != null)
                        return Auxiliary.GetTypeString(m_variable.UnderlyingType);
                    else
                        return "unknown";
                }
            }

            public CommunicationVariable Variable
            {
                get
                {
                    return m_variable;
                }
            }


            /// <summary>
            /// Congruent CommunicationVariables have to replace each other, so we do not have to search for anything.
            /// </summary>
            public void ReplaceVariable(CommunicationVariable varToReplace)
            {
               // Only this wrapper's reference changes, so the grid row and its position stay as
               // they are; callers must Refetch the grid to show the new values.
               m_variable = varToReplace;
            }


            public CommunicationVariableInfo(CommunicationVariable variable)
            {
                m_variable = variable;
            }
        }


        private System.Windows.Forms.Button btAddVariable;
        private System.Windows.Forms.Button btRemoveVariable;
        private System.Windows.Forms.Label lbChannelName;
        private Janus.Windows.GridEX.GridEX dgVariables;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btEdit;
        private System.Windows.Forms.Button btExport;
        private System.Windows.Forms.SaveFileDialog dgSave;
        private System.Windows.Forms.Button btImport;
        private System.Windows.Forms.OpenFileDialog dgOpen;
        private System.Windows.Forms.Button btImportKeepGuids;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The channel tool and device tool arguments are only checked for the label, and the
        /// channel tool only for null; the grid is filled right away with no row selected.
        /// </summary>
        public GenericVariablesEditorForm(AlvoTixChannels.ChannelInfo channel_info, DriverEditorsManager driver_editors_manager, IChannelTool channel_tool, HelperEditDelegates helperEditDelegates, IDeviceTool m_parent_device_tool)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            m_channel_info = channel_info;
            m_driver_editors_manager = driver_editors_manager;

            // The label is set only when both the channel and the channel tool are present;
            // otherwise it keeps its design-time text.
            if (channel_info != null && channel_tool != null)
            {
                lbChannelName.Text = String.Format("{0} - {1} [{2}]", channel_info.Channel.Name, channel_info.Driver.DriverDescription, channel_info.Channel.Description);
            }
            mHelperEditMethods = helperEditDelegates;
            FillVariables(null);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only a managed dispose releases the designer's component container; the base class
            // then tears down the controls.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Janus.Windows.GridEX.GridEXLayout dgVariables_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenericVariablesEditorForm));
            this.btAddVariable = new System.Windows.Forms.Button();
            this.btRemoveVariable = new System.Windows.Forms.Button();
            this.lbChannelName = new System.Windows.Forms.Label();
            this.dgVariables = new Janus.Windows.GridEX.GridEX();
            this.btOk = new System.Windows.Forms.Button();
            this.btEdit = new System.Windows.Forms.Button();
            this.btExport = new System.Windows.Forms.Button();
            this.dgSave = new System.Windows.Forms.SaveFileDialog();
            this.btImport = new System.Windows.Forms.Button();
            this.dgOpen = new System.Windows.Forms.OpenFileDialog();
            this.btImportKeepGuids = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgVariables)).BeginInit();
            this.SuspendLayout();
            // 
            // btAddVariable
            // 
            this.btAddVariable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btAddVariable.Location = new System.Drawing.Point(8, 619);
            this.btAddVariable.Name = "btAddVariable";
            this.btAddVariable.Size = new System.Drawing.Size(75, 23);
            this.btAddVariable.TabIndex = 1;
            this.btAddVariable.Text = "Create";
            this.btAddVariable.Click += new System.EventHandler(this.btAddVariable_Click);
            // 
            // btRemoveVariable
            // 
            this.btRemoveVariable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btRemoveVariable.Location = new System.Drawing.Point(88, 619);
            this.btRemoveVariable.Name = "btRemoveVariable";
            this.btRemoveVariable.Size = new System.Drawing.Size(75, 23);
            this.btRemoveVariable.TabIndex = 2;
            this.btRemoveVariable.Text = "Delete";
            this.btRemoveVariable.Click += new System.EventHandler(this.btRemoveVariable_Click);
            // 
            // lbChannelName
            // 
            this.lbChannelName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbChannelName.Location = new System.Drawing.Point(8, 8);
            this.lbChannelName.Name = "lbChannelName";
            this.lbChannelName.Size = new System.Drawing.Size(602, 32);
            this.lbChannelName.TabIndex = 6;
            this.lbChannelName.Text = "no channel connected...";
            // 
            // dgVariables
            // 
            this.dgVariables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgVariables.ColumnAutoResize = true;
            dgVariables_DesignTimeLayout.LayoutString = resources.GetString("dgVariables_DesignTimeLayout.LayoutString");
            this.dgVariables.DesignTimeLayout = dgVariables_DesignTimeLayout;
            this.dgVariables.EditorsControlStyle.ButtonAppearance = Janus.Windows.GridEX.ButtonAppearance.Regular;
            this.dgVariables.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
            this.dgVariables.GroupByBoxVisible = false;
            this.dgVariables.HideSelection = Janus.Windows.GridEX.HideSelection.HighlightInactive;
            this.dgVariables.Location = new System.Drawing.Point(8, 40);
            this.dgVariables.Name = "dgVariables";
            this.dgVariables.Size = new System.Drawing.Size(600, 563);
            this.dgVariables.TabIndex = 0;
            this.dgVariables.TotalRow = Janus.Windows.GridEX.InheritableBoolean.True;
            this.dgVariables.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2003;
            this.dgVariables.DoubleClick += new System.EventHandler(this.dgVariables_DoubleClick);
            this.dgVariables.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dgVariables_KeyUp);
            // 
            // btOk
            // 
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Location = new System.Drawing.Point(533, 619);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 4;
            this.btOk.Text = "OK";
            // 
            // btEdit
            // 
            this.btEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btEdit.Location = new System.Drawing.Point(168, 619);
            this.btEdit.Name = "btEdit";
            this.btEdit.Size = new System.Drawing.Size(75, 23);
            this.btEdit.TabIndex = 3;
            this.btEdit.Text = "Edit";
            this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
            // 
            // btExport
            // 
            this.btExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btExport.Location = new System.Drawing.Point(260, 619);
            this.btExport.Name = "btExport";
            this.btExport.Size = new System.Drawing.Size(75, 23);
            this.btExport.TabIndex = 7;
            this.btExport.Text = "Export";
            this.btExport.Click += new System.EventHandler(this.btExport_Click);
            // 
            // dgSave
            // 
            this.dgSave.Title = "Save HW Variables";
            // 
            // btImport
            // 
            this.btImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btImport.Location = new System.Drawing.Point(341, 619);
            this.btImport.Name = "btImport";
            this.btImport.Size = new System.Drawing.Size(75, 23);
            this.btImport.TabIndex = 8;
            this.btImport.Text = "Import";
            this.btImport.Click += new System.EventHandler(this.btImport_Click);
            // 
            // btImportKeepGuids
            // 
            this.btImportKeepGuids.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btImportKeepGuids.Location = new System.Drawing.Point(422, 619);
            this.btImportKeepGuids.Name = "btImportKeepGuids";
            this.btImportKeepGuids.Size = new System.Drawing.Size(105, 23);
            this.btImportKeepGuids.TabIndex = 9;
            this.btImportKeepGuids.Text = "Import, keep Guids";
            this.btImportKeepGuids.Click += new System.EventHandler(this.btImportKeepGuids_Click);
            // 
            // GenericVariablesEditorForm
            // 
            this.AcceptButton = this.btOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btOk;
            this.ClientSize = new System.Drawing.Size(618, 648);
            this.Controls.Add(this.btImportKeepGuids);
            this.Controls.Add(this.btImport);
            this.Controls.Add(this.btExport);
            this.Controls.Add(this.btEdit);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.dgVariables);
            this.Controls.Add(this.btRemoveVariable);
            this.Controls.Add(this.btAddVariable);
            this.Controls.Add(this.lbChannelName);
            this.MinimizeBox = false;
            this.Name = "GenericVariablesEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Generic variable editor";
            ((System.ComponentModel.ISupportInitialize)(this.dgVariables)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion


        /// <summary>
        /// Fills the table with variables, if variable is not null it will be selected
        /// </summary>
        public void FillVariables(CommunicationVariable selectVariable)
        {
            // The data source is cleared before the list is rebuilt, so the grid drops its
            // bindings to the old wrappers.
            dgVariables.DataSource = null;
            m_variable_infos = new ArrayList();
            if (m_channel_info != null)
            {
                foreach (CommunicationVariable var in m_channel_info.DataList)
                {
                    m_variable_infos.Add(new CommunicationVariableInfo(var));
                }
            }

            dgVariables.DataSource = m_variable_infos;
            // The match is by reference, not by name, so the variable passed in must be the
            // instance held in the DataList. The first matching row gets the cursor and the search
            // stops there.
            if (selectVariable != null)
            {
                Janus.Windows.GridEX.GridEXRow[] rows = dgVariables.GetRows();
                for(int i =0; i< rows.Length; i++)
                {
                    CommunicationVariableInfo info = rows[i].DataRow as CommunicationVariableInfo;
                    if (info != null)
                    {
                        if (info.Variable == selectVariable)
                        {
                            dgVariables.Row = rows[i].Position;
                            return;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Adds a new variable
        /// </summary>
        private void AddVariable()
        {
            if (m_channel_info != null)
            {
                // The helper gets the DataList and the editors manager and returns the new
                // variable, or null when nothing was created. Only a non-null result refreshes the
                // grid, with the cursor moved to the new row.
                CommunicationVariable var = mHelperEditMethods.AddCommunicationVariable(m_channel_info.DataList, m_driver_editors_manager);
                if (var != null)
                {
                    FillVariables(var);
                }
            }
        }


        /// <summary>
        /// Problems are appended to resultMessage rather than shown at once, so a batch delete ends
        /// in a single message box. Rows that don't wrap a CommunicationVariableInfo are skipped
        /// without a note.
        /// </summary>
        private void RemoveVariable(Janus.Windows.GridEX.GridEXRow variableRow, ref string resultMessage)
        {
            if (variableRow.DataRow is CommunicationVariableInfo)
            {
                CommunicationVariableInfo info = variableRow.DataRow as CommunicationVariableInfo;
                CommunicationVariable var = info.Variable;

                string deviceName;
                // A variable is deletable only when the lock delegate exists and reports it
                // unlocked. When the delegate is null or reports a lock, the "included in some
                // device tool" text is added instead.
                if ((mHelperEditMethods.IsCommunicationVariableLocked != null) && (!mHelperEditMethods.IsCommunicationVariableLocked(var, null, out deviceName)))
                {
                    // Short-circuit order matters here: the DataList.Remove call runs only when
                    // CanDeleteCommunicationVariable agrees. A false from either step adds the
                    // "referenced" message.
                    if (!(mHelperEditMethods.CanDeleteCommunicationVariable(var) && m_channel_info.DataList.Remove(var)))
                    {
                        resultMessage = resultMessage + string.Format("The variable \"{0}\" is referenced and can't be deleted. You have to remove it from the FUPLA editor first.\n", var.Name);
                    }
                }
                else
                {
                    resultMessage = resultMessage + string.Format("Cannot delete variable \"{0}\". It is already included in some device tool.\n", var.Name);
                }
            }
        }


        /// <summary>
        /// Removes the selected variable
        /// </summary>
        private void RemoveVariables()
        {
            if (m_channel_info != null)
            {
                dgVariables.GetRows();
                string resultMessage = "";


                // Checked rows take precedence over the selection. Only that path asks for
                // confirmation; a lone selected row is deleted without asking.
                if (dgVariables.GetCheckedRows().Length > 0)
                {
                    if (MessageBox.Show(string.Format("Do you want to delete all {0} checked variable(s)?", dgVariables.GetCheckedRows().Length), "Confirm delete", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        foreach (Janus.Windows.GridEX.GridEXRow variableRow in dgVariables.GetCheckedRows())
                        {
                            RemoveVariable(variableRow, ref resultMessage);
                        }
                    }
                }
                else
                {
                    if (dgVariables.SelectedItems.Count > 0)
                    {
                        Janus.Windows.GridEX.GridEXSelectedItem row = (Janus.Windows.GridEX.GridEXSelectedItem)dgVariables.SelectedItems[0];
                        RemoveVariable(row.GetRow(), ref resultMessage);
                    }
                }



                // The cursor row is saved and then clamped after the refill. For example, with
                // cursor row 5 and six rows, deleting two leaves four rows, so row2 becomes 3; an
                // empty grid gives -1, and no row is set.
                int row2 = dgVariables.Row;
                dgVariables.Row = 0;
                FillVariables(null);
                if (row2 >= dgVariables.RowCount)
                    row2 = dgVariables.RowCount - 1;
                if (row2 >= 0)
                    dgVariables.Row = row2;

                // All failures collected by RemoveVariable are shown together in one box, only
                // when at least one occurred.
                if (resultMessage.Length > 0)
                {
                    MessageBox.Show(resultMessage, "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
            }
        }


        /// <summary>
        /// Edits an existing variable
        /// </summary>
        private void EditVariable()
        {
            // Only the first selected item is edited, even when several rows are selected.
            if (m_channel_info != null && dgVariables.SelectedItems.Count > 0)
            {
                Janus.Windows.GridEX.GridEXSelectedItem row = (Janus.Windows.GridEX.GridEXSelectedItem)dgVariables.SelectedItems[0];
                
                if (row.GetRow().DataRow is CommunicationVariableInfo)
                {
                    CommunicationVariable variableToEdit = (row.GetRow().DataRow as CommunicationVariableInfo).Variable;
                    // The helper returns the variable to show in place of the old one, or null
                    // when the edit was cancelled; the grid changes only on a non-null result.
                    CommunicationVariable editedVariable = mHelperEditMethods.EditCommunicationVariable(variableToEdit, m_channel_info.DataList, m_driver_editors_manager);

                    if (editedVariable != null)
                    {
                        (row.GetRow().DataRow as CommunicationVariableInfo).ReplaceVariable(editedVariable);

                        // Refetch reloads the row values, which may move the scroll position, so
                        // the top visible row is saved first and restored after.
                        int firstRow = dgVariables.FirstRow;
                        dgVariables.Refetch();
                        try
                        {
                            dgVariables.FirstRow = firstRow;
                        }
                        catch
                        {
                            // ignore errors stemming from bad FirstRow values
                        }
                    }
                }
            }
        }

        private void btAddVariable_Click(object sender, System.EventArgs e)
        {
            AddVariable();
        }

        private void btRemoveVariable_Click(object sender, System.EventArgs e)
        {
            RemoveVariables();
        }

        private void dgVariables_DoubleClick(object sender, System.EventArgs e)
        {
            EditVariable();
        }

        private void btEdit_Click(object sender, System.EventArgs e)
        {
            EditVariable(); 
        }

        private void dgVariables_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Handled on key release: Insert creates a variable and Delete deletes the checked or
            // selected ones, the same as the buttons.
            switch (e.KeyCode)
            { 
                case Keys.Insert:
                    AddVariable();
                    break;
                case Keys.Delete:
                    RemoveVariables();
                    break;
            }
        }

        private void btExport_Click(object sender, System.EventArgs e)
        {
            ExportVariables();
        }

        private void ExportVariables()
         {

             List<CommunicationVariable> exportVariables = new List<CommunicationVariable>();
             // Only checked rows are exported; a selection without checks counts as nothing
             // chosen.
             Janus.Windows.GridEX.GridEXRow[] selection = dgVariables.GetCheckedRows();
             StringBuilder deviceNames = new StringBuilder();

             if (selection.Length > 0)
             {
                 for (int i = 0; i < selection.Length; i++)
                 {
                     CommunicationVariable var = (selection[i].DataRow as CommunicationVariableInfo).Variable;
                     if (var != null)
                     {
                         string deviceName;
                         // Variables that the lock delegate reports as locked are left out and
                         // their names collected for the warning. For example, with three checked
                         // rows and one locked, the warning lists one name and the other two go on
                         // to the save dialog.
                         if (mHelperEditMethods.IsCommunicationVariableLocked(var, null, out deviceName))
                         {
                             deviceNames.Append(var.Name);
                             deviceNames.Append("\r\n");
                         }
                         else
                         {
                             exportVariables.Add(var);
                         }
                     }
                 }
             }
             if (deviceNames.Length > 0)
             {
                string message = string.Format("Following variables can't be exported:\r\n{0} \r\nThey are part of a device definition. You can export them as a whole device.", deviceNames);
                MessageBox.Show(message, "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
             }
             // The dialog is skipped when nothing is left, whether nothing was checked or every
             // checked variable was locked.
             if (exportVariables.Count == 0)
             {
                 string message = "No variables selected. Select variables you want to export first.";
                 MessageBox.Show(message, "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                 return;
             }
             ExportVariables(exportVariables);
         }


         private void ExportVariables(List<CommunicationVariable> comm_vars)
         {
             // The .hwvar extension and filter match the import dialog, so exported files show up
             // there by default.
             dgSave.DefaultExt = "hwvar";
             dgSave.Filter = ("HW variable files (*.hwvar)|*.hwvar|All files (*.*)|*.*");
             dgSave.Title = "AlvoTix Variables export";
             if (dgSave.ShowDialog() == DialogResult.OK)
                 SaveToFile(dgSave.FileName, comm_vars);
         }


         private static void SaveToFile(string file_name, List<CommunicationVariable> comm_vars)
         {
             // The writer is closed in finally, so the file handle is released even when writing
             // throws partway.
             XmlTextWriter writer = new XmlTextWriter(file_name, System.Text.Encoding.UTF8);
             writer.Formatting = Formatting.Indented;
             try
             {
                 writer.WriteStartDocument();
                 // The Variables, HW and CommVars nesting written here is the path that
                 // LoadFromFile walks; a change to either side must keep them matching.
                 writer.WriteStartElement("Variables");
                 writer.WriteStartElement("HW");
                 WriteVariables(writer, comm_vars);
                 writer.WriteEndElement();
                 writer.WriteEndElement();
                 writer.WriteEndDocument();
             }
             finally
             {
                 writer.Close();
             }
         }


         private static void WriteVariables(XmlTextWriter writer, List<CommunicationVariable> comm_vars)
         {
             if (comm_vars != null)
             {
                 writer.WriteStartElement("CommVars");
                 // The list is copied into an ArrayList for SaveVariablesArray, and null is passed
                 // as its second argument.
                 CommDataList.SaveVariablesArray(writer, null, new ArrayList(comm_vars));
                 writer.WriteEndElement();
             }
         }


        private void ImportVariables(bool keepGuids)
        {
            dgOpen.DefaultExt = "hwvar";
            dgOpen.Filter = ("HW variable files (*.hwvar)|*.hwvar|All files (*.*)|*.*");
            dgOpen.Title = "AlvoTix Variables import";
            Janus.Windows.GridEX.GridEXSelectedItemCollection selectedItems = dgVariables.SelectedItems;
            // The grid is refilled only when the user confirms the open dialog, after which the
            // grid is set to single selection.
            if (dgOpen.ShowDialog() == DialogResult.OK)
            {
                LoadFromFile(dgOpen.FileName, keepGuids);
                FillVariables(null);
                dgVariables.SelectionMode = Janus.Windows.GridEX.SelectionMode.SingleSelection;

            }
        }


       private void LoadFromFile(String fileName, bool keepGuids)
       {
            // The file is opened outside the try, so a failure to open it is not caught by the
            // import's message box and goes to the caller.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                XmlReader reader = null;
                try
                {
                    XmlTextReader textReader = new XmlTextReader(fs);
                    // Clearing the resolver stops the reader from fetching external resources that
                    // the document refers to.
                    textReader.XmlResolver = null;
                    reader = textReader;
                    reader.MoveToContent();
                    // Walks the content nodes for as long as the helper returns true, and descends
                    // only into non-empty HW, then CommVars, then Variable elements.
                    while (Auxiliary.ReadAndMoveToContent(reader))
                    {
                        if (reader.NodeType == XmlNodeType.Element && (!reader.IsEmptyElement) && (reader.LocalName == "HW"))
                            while (Auxiliary.ReadAndMoveToContent(reader))
                            {
                                // Process HW element content
                                if (reader.NodeType == XmlNodeType.Element && (!reader.IsEmptyElement) && (reader.LocalName == "CommVars"))
                                {
                                    while (Auxiliary.ReadAndMoveToContent(reader))
                                    {
                                        if (reader.NodeType == XmlNodeType.Element && (!reader.IsEmptyElement) && (reader.LocalName == "Variable"))
                                        {
                                            // Loaded variables are added to the channel's existing
                                            // DataList rather than replacing it. The keep-Guids
                                            // choice is passed negated, so the default import
                                            // passes true and the keep-Guids button passes false.
                                            AlvoTixChannels.LoadVariablesArray(reader, m_channel_info.Channel, m_channel_info.Driver, m_channel_info.DataList, !keepGuids, true);
                                        }
                                    }
                                }
                                // Reaching the end of HW leaves the inner loop, so the outer loop
                                // can then find the end of Variables.
                                if (reader.LocalName == "HW" && (reader.NodeType == XmlNodeType.EndElement))
                                    break;
                            }

                        if (reader.LocalName == "Variables" && (reader.NodeType == XmlNodeType.EndElement))
                            break;

                    }
                }
                catch (Exception ex)
                {
                    // Any exception during parsing is reported with its full text, and variables
                    // loaded before the error stay in the DataList.
                    String errorMsg = String.Format("Error during import: {0}", ex.ToString());
                    MessageBox.Show(errorMsg);
                }
            }
        }

        private void btImport_Click(object sender, EventArgs e)
        {
            // The two import buttons differ only in the keepGuids flag passed on.
            ImportVariables(false);
        }

        private void btImportKeepGuids_Click(object sender, EventArgs e)
        {
            ImportVariables(true);
        }


    }
}
