/*
 * A WinForms dialog that shows the variables of a VariablesConnectionsContainer as a tree and lets
 * the user pick one, or, in manager style, maintain connections and variables. Each variable name
 * is split on '.' into tree levels. When connection strings are shown, each level sits under a
 * root node for its connection. The container's VariablesRetrieved event calls FillVariables,
 * which rebuilds the whole tree, so selection and node state are lost on every refresh. The host
 * can plug in delegates that check the project, find variables in use, and select a variable in
 * its own menu. The static LastTreePosition is shared by every instance of the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Variables
{
    public class VariableSelectorDialog : Form
    {
        /// <summary>
        /// Returns a report of project objects with bad variables. btVariablesProj_Click treats a
        /// result equal to string.Empty as "all valid" and shows any other text in a message
        /// dialog.
        /// </summary>
        public delegate string CheckForIvalidVariablesInProjectDelegate();
        /// <summary>
        /// When null, the project check button only reports that the check cannot be done.
        /// </summary>
        public CheckForIvalidVariablesInProjectDelegate CheckForIvalidVariablesInProject;


        /// <summary>
        /// Receives the checked variables and a flag, which btDeleteChecked_Click sets to true. It
        /// returns the ones the project uses. A non-empty result makes the user confirm in
        /// DeleteUsedVariablesDialog before anything is deleted.
        /// </summary>
        public delegate List<VariableDescriptor> SearchForVariablesUsedInProjectDelegate(List<VariableDescriptor> variables, bool unique);
        /// <summary>
        /// When null, btDeleteChecked_Click deletes nothing. The Delete key path in
        /// tvAvailableItems_KeyUp does not consult it.
        /// </summary>
        public SearchForVariablesUsedInProjectDelegate SearchForVariablesUsedInProject;

        public delegate void SelectVariableDelegate(VariableDescriptor var);

        /// <summary>
        /// Called by btShowSelected_Click and while the user browses in DeleteUsedVariablesDialog.
        /// Null means the host menu is not updated.
        /// </summary>
        public SelectVariableDelegate SelectVariableInMenu;


        #region Designer

        /// <summary>
        /// Owns the context menu and image list created with it in InitializeComponent, and is
        /// disposed with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VariableSelectorDialog));
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.tvAvailableItems = new System.Windows.Forms.TreeView();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.renameConnectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateConnectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteConnectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.findNextCheckedVariableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.expandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.collapseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.btCheckInvalid = new System.Windows.Forms.Button();
            this.btEdit = new System.Windows.Forms.Button();
            this.btShowNextChecked = new System.Windows.Forms.Button();
            this.btDeleteChecked = new System.Windows.Forms.Button();
            this.btAdd = new System.Windows.Forms.Button();
            this.btTools = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btDelete = new System.Windows.Forms.Button();
            this.tbManagingTools = new System.Windows.Forms.TabControl();
            this.tpVariables = new System.Windows.Forms.TabPage();
            this.tpVariablesProj = new System.Windows.Forms.TabPage();
            this.btShowSelected = new System.Windows.Forms.Button();
            this.btVariablesProj = new System.Windows.Forms.Button();
            this.tbConnections = new System.Windows.Forms.TabPage();
            this.btClose = new System.Windows.Forms.Button();
            this.btEmptyVar = new System.Windows.Forms.Button();
            this.cbRememberLastPosition = new System.Windows.Forms.CheckBox();
            this.contextMenuStrip.SuspendLayout();
            this.tbManagingTools.SuspendLayout();
            this.tpVariables.SuspendLayout();
            this.tpVariablesProj.SuspendLayout();
            this.tbConnections.SuspendLayout();
            this.SuspendLayout();
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(385, 448);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(466, 448);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 1;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // tvAvailableItems
            // 
            this.tvAvailableItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tvAvailableItems.ContextMenuStrip = this.contextMenuStrip;
            this.tvAvailableItems.HideSelection = false;
            this.tvAvailableItems.ImageIndex = 0;
            this.tvAvailableItems.ImageList = this.imageList;
            this.tvAvailableItems.LabelEdit = true;
            this.tvAvailableItems.Location = new System.Drawing.Point(12, 25);
            this.tvAvailableItems.Name = "tvAvailableItems";
            this.tvAvailableItems.PathSeparator = ".";
            this.tvAvailableItems.SelectedImageIndex = 3;
            this.tvAvailableItems.Size = new System.Drawing.Size(529, 349);
            this.tvAvailableItems.TabIndex = 2;
            this.tvAvailableItems.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvAvailableItems_AfterLabelEdit);
            this.tvAvailableItems.DoubleClick += new System.EventHandler(this.tvAvailableItems_DoubleClick);
            this.tvAvailableItems.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvAvailableItems_AfterSelect);
            this.tvAvailableItems.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvAvailableItems_MouseDown);
            this.tvAvailableItems.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tvAvailableItems_KeyUp);
            this.tvAvailableItems.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvAvailableItems_BeforeLabelEdit);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameConnectionToolStripMenuItem,
            this.updateConnectionToolStripMenuItem,
            this.deleteConnectionToolStripMenuItem,
            this.toolStripSeparator1,
            this.findNextCheckedVariableToolStripMenuItem,
            this.toolStripSeparator2,
            this.expandToolStripMenuItem,
            this.collapseToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(217, 148);
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // renameConnectionToolStripMenuItem
            // 
            this.renameConnectionToolStripMenuItem.Name = "renameConnectionToolStripMenuItem";
            this.renameConnectionToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.renameConnectionToolStripMenuItem.Text = "Rename connection";
            this.renameConnectionToolStripMenuItem.Click += new System.EventHandler(this.renameConnectionToolStripMenuItem_Click);
            // 
            // updateConnectionToolStripMenuItem
            // 
            this.updateConnectionToolStripMenuItem.Name = "updateConnectionToolStripMenuItem";
            this.updateConnectionToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.updateConnectionToolStripMenuItem.Text = "Update connection";
            this.updateConnectionToolStripMenuItem.Click += new System.EventHandler(this.updateConnectionToolStripMenuItem_Click);
            // 
            // deleteConnectionToolStripMenuItem
            // 
            this.deleteConnectionToolStripMenuItem.Name = "deleteConnectionToolStripMenuItem";
            this.deleteConnectionToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.deleteConnectionToolStripMenuItem.Text = "Delete connection";
            this.deleteConnectionToolStripMenuItem.Click += new System.EventHandler(this.deleteConnectionToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(213, 6);
            // 
            // findNextCheckedVariableToolStripMenuItem
            // 
            this.findNextCheckedVariableToolStripMenuItem.Name = "findNextCheckedVariableToolStripMenuItem";
            this.findNextCheckedVariableToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.findNextCheckedVariableToolStripMenuItem.Text = "Find Next Checked Variable";
            this.findNextCheckedVariableToolStripMenuItem.Click += new System.EventHandler(this.findNextCheckedVariableToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(213, 6);
            // 
            // expandToolStripMenuItem
            // 
            this.expandToolStripMenuItem.Name = "expandToolStripMenuItem";
            this.expandToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.expandToolStripMenuItem.Text = "Expand All Variables";
            this.expandToolStripMenuItem.Click += new System.EventHandler(this.expandToolStripMenuItem_Click);
            // 
            // collapseToolStripMenuItem
            // 
            this.collapseToolStripMenuItem.Name = "collapseToolStripMenuItem";
            this.collapseToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.collapseToolStripMenuItem.Text = "Collapse Variables";
            this.collapseToolStripMenuItem.Click += new System.EventHandler(this.collapseToolStripMenuItem_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "connect.bmp");
            this.imageList.Images.SetKeyName(1, "slozka.bmp");
            this.imageList.Images.SetKeyName(2, "variable_not_selected.bmp");
            this.imageList.Images.SetKeyName(3, "variable.bmp");
            this.imageList.Images.SetKeyName(4, "variable_not_selected_invalid.bmp");
            this.imageList.Images.SetKeyName(5, "variable_invalid.bmp");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(95, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Available variables";
            // 
            // btCheckInvalid
            // 
            this.btCheckInvalid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btCheckInvalid.Location = new System.Drawing.Point(3, 6);
            this.btCheckInvalid.Name = "btCheckInvalid";
            this.btCheckInvalid.Size = new System.Drawing.Size(162, 23);
            this.btCheckInvalid.TabIndex = 4;
            this.btCheckInvalid.Text = "Check Invaild Variables ";
            this.btCheckInvalid.UseVisualStyleBackColor = true;
            this.btCheckInvalid.Click += new System.EventHandler(this.btCheckInvalid_Click);
            // 
            // btEdit
            // 
            this.btEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btEdit.Enabled = false;
            this.btEdit.Location = new System.Drawing.Point(3, 6);
            this.btEdit.Name = "btEdit";
            this.btEdit.Size = new System.Drawing.Size(163, 23);
            this.btEdit.TabIndex = 5;
            this.btEdit.Text = "Update / Edit Connection";
            this.btEdit.UseVisualStyleBackColor = true;
            this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
            // 
            // btShowNextChecked
            // 
            this.btShowNextChecked.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btShowNextChecked.Location = new System.Drawing.Point(3, 35);
            this.btShowNextChecked.Name = "btShowNextChecked";
            this.btShowNextChecked.Size = new System.Drawing.Size(162, 23);
            this.btShowNextChecked.TabIndex = 4;
            this.btShowNextChecked.Text = "Find Next Checked Variable";
            this.btShowNextChecked.UseVisualStyleBackColor = true;
            this.btShowNextChecked.Click += new System.EventHandler(this.btShowNextChecked_Click);
            // 
            // btDeleteChecked
            // 
            this.btDeleteChecked.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btDeleteChecked.Location = new System.Drawing.Point(171, 35);
            this.btDeleteChecked.Name = "btDeleteChecked";
            this.btDeleteChecked.Size = new System.Drawing.Size(162, 23);
            this.btDeleteChecked.TabIndex = 4;
            this.btDeleteChecked.Text = "Delete Checked Variables";
            this.btDeleteChecked.UseVisualStyleBackColor = true;
            this.btDeleteChecked.Click += new System.EventHandler(this.btDeleteChecked_Click);
            // 
            // btAdd
            // 
            this.btAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btAdd.Location = new System.Drawing.Point(3, 35);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(163, 23);
            this.btAdd.TabIndex = 4;
            this.btAdd.Text = "Add Connection";
            this.btAdd.UseVisualStyleBackColor = true;
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // btTools
            // 
            this.btTools.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btTools.Location = new System.Drawing.Point(385, 380);
            this.btTools.Name = "btTools";
            this.btTools.Size = new System.Drawing.Size(156, 23);
            this.btTools.TabIndex = 6;
            this.btTools.Tag = "";
            this.btTools.Text = "Show advanced tools";
            this.btTools.UseVisualStyleBackColor = true;
            this.btTools.Click += new System.EventHandler(this.btTools_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.progressBar.Location = new System.Drawing.Point(19, 353);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(339, 12);
            this.progressBar.TabIndex = 7;
            this.progressBar.Visible = false;
            // 
            // btDelete
            // 
            this.btDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btDelete.Enabled = false;
            this.btDelete.Location = new System.Drawing.Point(169, 35);
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(163, 23);
            this.btDelete.TabIndex = 5;
            this.btDelete.Text = "Delete Connection";
            this.btDelete.UseVisualStyleBackColor = true;
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            // 
            // tbManagingTools
            // 
            this.tbManagingTools.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tbManagingTools.Controls.Add(this.tpVariables);
            this.tbManagingTools.Controls.Add(this.tpVariablesProj);
            this.tbManagingTools.Controls.Add(this.tbConnections);
            this.tbManagingTools.Location = new System.Drawing.Point(12, 380);
            this.tbManagingTools.Name = "tbManagingTools";
            this.tbManagingTools.SelectedIndex = 0;
            this.tbManagingTools.Size = new System.Drawing.Size(346, 91);
            this.tbManagingTools.TabIndex = 8;
            this.tbManagingTools.Visible = false;
            // 
            // tpVariables
            // 
            this.tpVariables.Controls.Add(this.cbRememberLastPosition);
            this.tpVariables.Controls.Add(this.btShowNextChecked);
            this.tpVariables.Controls.Add(this.btCheckInvalid);
            this.tpVariables.Controls.Add(this.btDeleteChecked);
            this.tpVariables.Location = new System.Drawing.Point(4, 22);
            this.tpVariables.Name = "tpVariables";
            this.tpVariables.Padding = new System.Windows.Forms.Padding(3);
            this.tpVariables.Size = new System.Drawing.Size(338, 65);
            this.tpVariables.TabIndex = 1;
            this.tpVariables.Text = "Retrieved Variables";
            this.tpVariables.UseVisualStyleBackColor = true;
            // 
            // tpVariablesProj
            // 
            this.tpVariablesProj.Controls.Add(this.btShowSelected);
            this.tpVariablesProj.Controls.Add(this.btVariablesProj);
            this.tpVariablesProj.Location = new System.Drawing.Point(4, 22);
            this.tpVariablesProj.Name = "tpVariablesProj";
            this.tpVariablesProj.Size = new System.Drawing.Size(338, 65);
            this.tpVariablesProj.TabIndex = 3;
            this.tpVariablesProj.Text = "Variables in Project";
            this.tpVariablesProj.UseVisualStyleBackColor = true;
            // 
            // btShowSelected
            // 
            this.btShowSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btShowSelected.Location = new System.Drawing.Point(3, 36);
            this.btShowSelected.Name = "btShowSelected";
            this.btShowSelected.Size = new System.Drawing.Size(332, 23);
            this.btShowSelected.TabIndex = 7;
            this.btShowSelected.Text = "Show selected variable in menu";
            this.btShowSelected.UseVisualStyleBackColor = true;
            this.btShowSelected.Click += new System.EventHandler(this.btShowSelected_Click);
            // 
            // btVariablesProj
            // 
            this.btVariablesProj.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btVariablesProj.Location = new System.Drawing.Point(3, 6);
            this.btVariablesProj.Name = "btVariablesProj";
            this.btVariablesProj.Size = new System.Drawing.Size(332, 24);
            this.btVariablesProj.TabIndex = 6;
            this.btVariablesProj.Tag = "";
            this.btVariablesProj.Text = "Check for invalid variables used in project";
            this.btVariablesProj.UseVisualStyleBackColor = true;
            this.btVariablesProj.Click += new System.EventHandler(this.btVariablesProj_Click);
            // 
            // tbConnections
            // 
            this.tbConnections.Controls.Add(this.btDelete);
            this.tbConnections.Controls.Add(this.btEdit);
            this.tbConnections.Controls.Add(this.btAdd);
            this.tbConnections.Location = new System.Drawing.Point(4, 22);
            this.tbConnections.Name = "tbConnections";
            this.tbConnections.Padding = new System.Windows.Forms.Padding(3);
            this.tbConnections.Size = new System.Drawing.Size(338, 65);
            this.tbConnections.TabIndex = 2;
            this.tbConnections.Text = "Connections";
            this.tbConnections.UseVisualStyleBackColor = true;
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.Location = new System.Drawing.Point(466, 448);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 9;
            this.btClose.Text = "Close";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Visible = false;
            // 
            // btEmptyVar
            // 
            this.btEmptyVar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btEmptyVar.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btEmptyVar.Location = new System.Drawing.Point(385, 408);
            this.btEmptyVar.Name = "btEmptyVar";
            this.btEmptyVar.Size = new System.Drawing.Size(156, 23);
            this.btEmptyVar.TabIndex = 10;
            this.btEmptyVar.Text = "Return empty variable";
            this.btEmptyVar.UseVisualStyleBackColor = true;
            this.btEmptyVar.Click += new System.EventHandler(this.btEmptyVar_Click);
            // 
            // cbRememberLastPosition
            // 
            this.cbRememberLastPosition.AutoSize = true;
            this.cbRememberLastPosition.Location = new System.Drawing.Point(171, 10);
            this.cbRememberLastPosition.Name = "cbRememberLastPosition";
            this.cbRememberLastPosition.Size = new System.Drawing.Size(135, 17);
            this.cbRememberLastPosition.TabIndex = 5;
            this.cbRememberLastPosition.Text = "Remember last position";
            this.cbRememberLastPosition.UseVisualStyleBackColor = true;
            this.cbRememberLastPosition.Visible = false;
            // 
            // VariableSelectorDialog
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(553, 487);
            this.Controls.Add(this.btEmptyVar);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.tbManagingTools);
            this.Controls.Add(this.btTools);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.tvAvailableItems);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(543, 514);
            this.Name = "VariableSelectorDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Variable selector";
            this.Shown += new System.EventHandler(this.VariableSelectorDialog_Shown);
            this.VisibleChanged += new System.EventHandler(this.VariableSelectorDialog_VisibleChanged);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.VariableSelectorDialog_FormClosed);
            this.contextMenuStrip.ResumeLayout(false);
            this.tbManagingTools.ResumeLayout(false);
            this.tpVariables.ResumeLayout(false);
            this.tpVariables.PerformLayout();
            this.tpVariablesProj.ResumeLayout(false);
            this.tbConnections.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Button btOK;
        private Button btCancel;
        /// <summary>
        /// Nodes are keyed by one path segment each, so Nodes.Find and ContainsKey look up a level
        /// by segment name. A node's Tag is a VariablesConnection for a connection root, a
        /// VariableDescriptor for a leaf, and null for an intermediate level.
        /// </summary>
        private TreeView tvAvailableItems;
        private Label label1;
        private Button btCheckInvalid;
        /// <summary>
        /// Index use in this class: 0 for connection nodes, 1 for intermediate levels, 2 and 4 for
        /// valid and invalid variable leaves, and 3 and 5 as the selected image of valid and
        /// invalid leaves.
        /// </summary>
        private ImageList imageList;
        private Button btTools;
        private Button btDeleteChecked;
        private Button btAdd;
        private Button btEdit;
        private ProgressBar progressBar;
        private Button btShowNextChecked;
        private Button btDelete;
        /// <summary>
        /// Hidden at start. SetAdvancedToolsVisibility shows it together with tree checkboxes and
        /// the context menu.
        /// </summary>
        private TabControl tbManagingTools;
        private TabPage tpVariables;
        private TabPage tbConnections;
        private TabPage tpVariablesProj;
        private Button btVariablesProj;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem renameConnectionToolStripMenuItem;
        private ToolStripMenuItem updateConnectionToolStripMenuItem;
        private ToolStripMenuItem deleteConnectionToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem findNextCheckedVariableToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem expandToolStripMenuItem;
        private ToolStripMenuItem collapseToolStripMenuItem;
        /// <summary>
        /// Placed exactly over btCancel. SetVariableManagerStyle shows one of the two, never both.
        /// </summary>
        private Button btClose;
        private Button btEmptyVar;
        private Button btShowSelected;
        /// <summary>
        /// When checked, FillVariables restores LastTreePosition and SelectVariable skips its own
        /// navigation.
        /// </summary>
        private CheckBox cbRememberLastPosition;

        #endregion

        /// <summary>
        /// Set to Cancel each time the form becomes visible, and to OK by the OK button or a
        /// double-click on a variable. A close by any other route leaves Cancel.
        /// </summary>
        public DialogResult LastDialogResult;
        private VariablesConnectionsContainer m_variablesConnectionsContainer;

        /// <summary>
        /// When true, the first path element is the connection string, so connections become root
        /// nodes and the Add/Delete connection tools are shown. When false, variables from every
        /// connection share the root level.
        /// </summary>
        private bool m_showConnectionString;
        /// <summary>
        /// Read only in FillVariables, where it drops every variable whose Type is not Alarm.
        /// </summary>
        private bool mShowAlarmsOnly;
        private bool m_variableManagerStyle;

        /// <summary>
        /// Holds the Index of the selected node, within its parent's collection, when the dialog
        /// closes with OK. FillVariables later uses it as an index into the root nodes.
        /// </summary>
        private static int LastTreePosition;

        private List<VariableDescriptor> m_usedVariables;
        /// <summary>
        /// Set by the "Return empty variable" button and cleared in the Shown handler. While set,
        /// SelectedVariable returns VariableDescriptor.Empty whatever is selected.
        /// </summary>
        private bool returnEmptyVariable;

        #region Properties

        public List<VariableDescriptor> UsedVariables
        {
            get { return m_usedVariables; }
            set { m_usedVariables = value; }
        }

        /// <summary>
        /// The empty-variable flag wins. Next comes the selected node's descriptor. Otherwise the
        /// result is the variable last passed to SelectVariable, so selecting a folder or
        /// connection node returns the preselected variable unchanged.
        /// </summary>
        public VariableDescriptor SelectedVariable
        {
            get
            {
                if (returnEmptyVariable)
                    return VariableDescriptor.Empty;

                if (tvAvailableItems.SelectedNode != null &&
                    tvAvailableItems.SelectedNode.Tag != null &&
                    tvAvailableItems.SelectedNode.Tag is VariableDescriptor)
                {
                    return tvAvailableItems.SelectedNode.Tag as VariableDescriptor;
                }
                return originalVariable;
            }
        }

        public int TotalVariablesCount
        {
            get { return this.VariablesConnectionsContainer.TotalVariablesCount; }
        }

        public int InvalidVariablesCount
        {
            get { return this.VariablesConnectionsContainer.InvalidVariablesCount; }
        }

        /// <summary>
        /// The setter only refreshes the connection tools. The tree layout follows this flag only
        /// at the next FillVariables, so set it before assigning the container or before a
        /// retrieval.
        /// </summary>
        public bool ShowConnectionString
        {
            get { return m_showConnectionString; }
            set
            {
                m_showConnectionString = value;
                SetConnectionManagingToolsVisibility();
            }
        }


        /// <summary>
        /// Like ShowConnectionString, this takes effect only when FillVariables next rebuilds the
        /// tree.
        /// </summary>
        public bool ShowAlarmsOnly
        {
            get { return mShowAlarmsOnly; }
            set
            {
                mShowAlarmsOnly = value;
            }
        }

        /// <summary>
        /// True shows the advanced tools and swaps OK, Cancel, the tools button and the
        /// empty-variable button for the single Close button.
        /// </summary>
        public bool VariableManagerStyle
        {
            get { return m_variableManagerStyle; }
            set
            {
                m_variableManagerStyle = value;
                SetAdvancedToolsVisibility(value);
                SetVariableManagerStyle(value);
            }
        }

        public VariablesConnectionsContainer VariablesConnectionsContainer
        {
            get { return m_variablesConnectionsContainer; }
            // Assigning subscribes the rebuild handler to the new container's VariablesRetrieved
            // event and fills the tree at once. A null value leaves the current tree untouched.
            set
            {
                m_variablesConnectionsContainer = value;
                if (m_variablesConnectionsContainer != null)
                {
                    m_variablesConnectionsContainer.VariablesRetrieved +=
                            new VariablesConnection.VariablesRetrievedHandler(m_variablesConnectionsContainer_VariablesRetrieved);
                    m_variablesConnectionsContainer_VariablesRetrieved();
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with a new empty container. The Shown handler then opens the Add Connection
        /// dialog because the container is empty.
        /// </summary>
        public VariableSelectorDialog()
            : this(new VariablesConnectionsContainer())
        {
        }

        /// <summary>
        /// The variable last passed to SelectVariable, kept as SelectedVariable's fallback. It
        /// starts as Empty.
        /// </summary>
        VariableDescriptor originalVariable = VariableDescriptor.Empty;
        /// <summary>
        /// InitializeComponent must run first because assigning the container fills the tree
        /// controls. The flags are set before that assignment so the first fill uses
        /// connection-string roots and no alarm filter.
        /// </summary>
        public VariableSelectorDialog(VariablesConnectionsContainer variablesConnectionsContainer)
        {
            InitializeComponent();

            m_showConnectionString = true;
            mShowAlarmsOnly = false;
            m_variableManagerStyle = false;
            m_usedVariables = new List<VariableDescriptor>();

            this.VariablesConnectionsContainer = variablesConnectionsContainer;
            SetConnectionManagingToolsVisibility();
        }

        #endregion

        /// <summary>
        /// The invalid-variable warning is informational only. Saving continues after the user
        /// closes it.
        /// </summary>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            InvalidVariablesMessage();

            this.VariablesConnectionsContainer.SaveToXML(xmlWriter);
        }

        public void InvalidVariablesMessage()
        {
            if (this.VariablesConnectionsContainer.InvalidVariablesCount != 0)
            {
                MessageBox.Show("There are some invalid variables, that hasn't been remotely (or from alvoTix project file) received yet.",
                    "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

        }

        void m_variablesConnectionsContainer_VariablesRetrieved()
        {
            FillVariables();
        }

        /// <summary>
        /// Rebuilds the tree from scratch between BeginUpdate and EndUpdate. A connection with no
        /// variables still gets a bare root node when connection strings are shown. Progress
        /// accumulates across connections and is clamped to the bar's range. With the default
        /// maximum of 100, a first connection with 4 variables adds 25 per variable and reaches
        /// 100. A second connection with 2 adds 50 each, giving 150 and 200, both clamped to 100.
        /// </summary>
        protected void FillVariables()
        {
            progressBar.Visible = true;
            progressBar.Value = 0;
            double percentperconnection = 0;
            double progress = 0;
            tvAvailableItems.BeginUpdate();
            tvAvailableItems.Nodes.Clear();
            foreach (VariablesConnection variablesConnection in m_variablesConnectionsContainer)
            {
                if (variablesConnection.Variables.Count == 0)
                {
                    if (m_showConnectionString)
                    {
                        List<string> fullPath = new List<string>();
                        fullPath.Add(variablesConnection.VariablesProvider.ConnectionString);

                        AddNodeIntoTree(variablesConnection, null, fullPath);
                    }
                }
                else
                {
                    // The share per variable is counted over all variables of the connection,
                    // including those the alarm filter later skips.
                    percentperconnection = 100.0 / variablesConnection.Variables.Count;
                    foreach (VariableDescriptor variable in variablesConnection)
                    {
                        progress += percentperconnection;
                        progressBar.Value = Math.Max(progressBar.Minimum,
                            Math.Min(progressBar.Maximum, (int)progress));
                        if (!mShowAlarmsOnly || (variable.Type == VariableDescriptor.AlvoTixVariableType.Alarm))
                            AddNodeIntoTree(variablesConnection, variable,
                                CreateVaribleFullPath(variable.Name, variablesConnection.VariablesProvider.ConnectionString));
                    }
                }
            }
            // Sorting happens once after all inserts. AddNodeIntoTree finds levels by key, so
            // insert order does not matter to it.
            tvAvailableItems.Sort();
            tvAvailableItems.EndUpdate();
            // The rebuild dropped the selection, so the tool states are re-evaluated against it.
            SetConnectionManagingToolsVisibility();
            progressBar.Visible = false;

            // The bound check keeps a stale index from a larger earlier tree from indexing past
            // the root nodes.
            if (cbRememberLastPosition.Checked && LastTreePosition < tvAvailableItems.Nodes.Count)
            {
                tvAvailableItems.SelectedNode = tvAvailableItems.Nodes[LastTreePosition];
            }
            
        }

        private void SetVariableManagerStyle(bool value)
        {
            btCancel.Visible = !value;
            btOK.Visible = !value;
            btClose.Visible = value;
            btTools.Visible = !value;
            btEmptyVar.Visible = !value;            
        }
        /// <summary>
        /// Walks fullPath from the root, descending into an existing child with the same key or
        /// creating it. A new first segment becomes a connection node when connection strings are
        /// shown. Middle segments become untagged folders, and the last segment becomes the
        /// variable leaf with text "name    (type)". With ["PLC1", "Line1", "Speed"], a second
        /// variable "Line1.Temp" reuses PLC1 and Line1 and adds only Temp. A leaf whose key already
        /// exists at that level is not added again.
        /// </summary>
        private void AddNodeIntoTree(VariablesConnection variablesConnection,
                                    VariableDescriptor variable,
                                    List<string> fullPath)
        {
            TreeNodeCollection nodes = tvAvailableItems.Nodes;
            int i = 0;

            foreach (string varName in fullPath)
            {

                if (nodes.ContainsKey(varName))
                {
                    TreeNode[] nds = nodes.Find(varName, false);
                    if (nds != null && nds.Length > 0)
                    {
                        nodes = nds[0].Nodes;
                    }
                }
                else
                {
                    TreeNode nd = null;
                    if (i == 0 && m_showConnectionString)
                    {
                        nd = nodes.Add(varName, varName);
                        nd.ImageIndex = 0;
                        nd.Tag = variablesConnection;
                    }
                    else if (i < fullPath.Count - 1)
                    {
                        nd = nodes.Add(varName, varName);
                        nd.ImageIndex = 1;
                    }
                    else
                    {
                        nd = nodes.Add(varName, String.Format("{0}    ({1})", varName, variable.Type));
                        nd.Tag = variable;
                        if (variable != null && variable.IsValid)
                        {
                            nd.ImageIndex = 2;
                        }
                        else
                        {
                            nd.ImageIndex = 4;
                        }
                    }
                    if (nd != null)
                    {
                        nodes = nd.Nodes;
                    }
                }
                i++;
            }
        }





        /// <summary>
        /// Add and Delete exist only with connection-string roots. Edit is enabled either when
        /// those roots are hidden, where EditConnection uses the first connection, or when a
        /// connection node is selected. Delete and Rename need a selected connection node. The
        /// context menu items copy the button states.
        /// </summary>
        private void SetConnectionManagingToolsVisibility()
        {
            btAdd.Visible =(m_showConnectionString);
            btEdit.Enabled = (!m_showConnectionString ||
                                (tvAvailableItems.SelectedNode != null &&
                                tvAvailableItems.SelectedNode.Tag != null &&
                                tvAvailableItems.SelectedNode.Tag is VariablesConnection));
            updateConnectionToolStripMenuItem.Enabled = btEdit.Enabled;
            btDelete.Visible = (m_showConnectionString);
            deleteConnectionToolStripMenuItem.Visible = btDelete.Visible;
            btDelete.Enabled = (tvAvailableItems.SelectedNode != null &&
                                tvAvailableItems.SelectedNode.Tag != null &&
                                tvAvailableItems.SelectedNode.Tag is VariablesConnection);
            deleteConnectionToolStripMenuItem.Enabled = btDelete.Enabled;
            renameConnectionToolStripMenuItem.Visible = btDelete.Visible;
            renameConnectionToolStripMenuItem.Enabled = btDelete.Enabled;
        }


        #region Select Variable in available items

        public void SelectVariable(VariableDescriptor variable)
        {
            SelectVariable(variable, false);
        }
        /// <summary>
        /// Stores the variable as the SelectedVariable fallback before any early return. It then
        /// expands and selects each matching level in turn, so the deepest matched node ends up
        /// selected. At the first missing segment it stops, leaving that partial selection, and
        /// shows the error only when asked.
        /// </summary>
        public void SelectVariable(VariableDescriptor variable, bool show_error_message)
        {
            originalVariable = variable;

            // Navigation is skipped for null or Empty, and when a remembered position is being
            // restored so that it is not overridden.
            if (variable == null ||
                variable == VariableDescriptor.Empty ||
                (cbRememberLastPosition.Checked && LastTreePosition < tvAvailableItems.Nodes.Count))
                return;


            List<string> fullPath = CreateVaribleFullPath(variable);
            TreeNodeCollection nodes = tvAvailableItems.Nodes;
            foreach (string varName in fullPath)
            {
                if (nodes.ContainsKey(varName))
                {
                    TreeNode[] nds = nodes.Find(varName, false);
                    if (nds != null && nds.Length > 0)
                    {
                        nodes = nds[0].Nodes;
                        nds[0].Expand();
                        tvAvailableItems.SelectedNode = nds[0];
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    if (show_error_message)
                    {
                        MessageBox.Show("This variable doesn't exist. You have to connect some another variable.", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Only a variable leaf closes the dialog. Double-clicking a folder or connection does not.
        /// </summary>
        private void tvAvailableItems_DoubleClick(object sender, EventArgs e)
        {

            if (tvAvailableItems.SelectedNode != null &&
                tvAvailableItems.SelectedNode.Tag != null &&
                tvAvailableItems.SelectedNode.Tag is VariableDescriptor)
            {
                LastDialogResult = DialogResult.OK;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// btOK already carries DialogResult.OK from the designer, so the form closes by itself.
        /// The handler only records the result.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            LastDialogResult = DialogResult.OK;
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            LastDialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Resetting on every show makes a close through the title bar or Esc read as Cancel.
        /// </summary>
        private void VariableSelectorDialog_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                LastDialogResult = DialogResult.Cancel;
            }
        }


        private List<string> CreateVaribleFullPath(VariableDescriptor variable)
        {
            return CreateVaribleFullPath(variable.Name, variable.ConnectionString);
        }

        /// <summary>
        /// Splits the name on '.', keeping empty segments, and puts the connection string first
        /// only when connection strings are shown. Name "Line1.Motor.Speed" on connection "PLC1"
        /// gives ["PLC1", "Line1", "Motor", "Speed"], or ["Line1", "Motor", "Speed"] when strings
        /// are hidden.
        /// </summary>
        private List<string> CreateVaribleFullPath(string varName, string conString)
        {
            List<string> to_return = new List<string>();
            string[] varSplited = varName.Split(new char[] { '.' });

            if (m_showConnectionString)
            {
                to_return.Add(conString);
            }
            to_return.AddRange(varSplited);
            return to_return;
        }

        /// <summary>
        /// Captures the selection first so it can be restored after the deletion refresh. Checked
        /// variables the project uses must be confirmed in DeleteUsedVariablesDialog with Yes.
        /// DoDeleteCheckedVariables then asks again for the whole set. Without the host delegate,
        /// no deletion happens and only the reselection runs.
        /// </summary>
        private void btDeleteChecked_Click(object sender, EventArgs e)
        {
            VariableDescriptor select_variable = SelectedVariable;
            List<VariableDescriptor> variables_for_delete = GetAllCheckedVariables(tvAvailableItems.Nodes, false);
            if (variables_for_delete != null)
            {
                if (SearchForVariablesUsedInProject != null)
                {
                    List<VariableDescriptor> used_variables_in_project = SearchForVariablesUsedInProject(variables_for_delete, true);
                    if (used_variables_in_project != null && used_variables_in_project.Count > 0)
                    {
                        DeleteUsedVariablesDialog dlg = new DeleteUsedVariablesDialog(used_variables_in_project);
                        dlg.SelectedVariableChanged += new DeleteUsedVariablesDialog.OnSelectedVariableChanged(DeleteUsedVariablesDialog_SelectedVariableChanged);
                        if (dlg.ShowDialog() == DialogResult.Yes)
                        {
                            DoDeleteCheckedVariables();
                        }
                        
                    }
                    else
                    {
                        DoDeleteCheckedVariables();
                    }
                }
            }
            SelectVariable(select_variable);
        }

        /// <summary>
        /// Keeps the tree and the host's menu pointing at the variable the user is browsing in the
        /// delete dialog.
        /// </summary>
        private void DeleteUsedVariablesDialog_SelectedVariableChanged(VariableDescriptor var)
        {
            FindVariable(tvAvailableItems.Nodes, var);
            if (SelectVariableInMenu != null)
                SelectVariableInMenu(var);
        }

        /// <summary>
        /// Depth-first search that compares each node's Tag with var by ==. The return leaves only
        /// the current level, so the callers' loops carry on and a later equal node can take the
        /// selection.
        /// </summary>
        private void FindVariable(TreeNodeCollection nodes, VariableDescriptor var)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag as VariableDescriptor == var)
                {
                    tvAvailableItems.SelectedNode = node;
                    node.Expand();
                    return;
                }
                else
                {
                    if(node.Nodes.Count > 0)
                        FindVariable(node.Nodes, var);
                }
            }
        }

        

        /// <summary>
        /// Recomputes the checked list from the tree rather than reusing the caller's. With zero
        /// checked variables it skips the count prompt but still runs DeleteChecked, so checked
        /// connection nodes can still be offered for removal. CallVariablesRetrievedEvent is called
        /// once after the whole pass.
        /// </summary>
        private void DoDeleteCheckedVariables()
        {
            

            List<VariableDescriptor> vars = GetAllCheckedVariables(tvAvailableItems.Nodes, false);
            string message = String.Format("Do you realy want to delte all {0} selected variables?", vars.Count);
            if (vars.Count == 0 ||
                MessageBox.Show(message, "JalmeDor HMI Editor", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                DeleteChecked(tvAvailableItems.Nodes, false);

                m_variablesConnectionsContainer.CallVariablesRetrievedEvent();
                SetConnectionManagingToolsVisibility();
            }
        }

        public List<VariableDescriptor> GetAllCheckedVariables()
        {
            return GetAllCheckedVariables(tvAvailableItems.Nodes, false);
        }

        /// <summary>
        /// A node with children passes "checked" down when it or any ancestor is checked. A leaf
        /// counts when it or an ancestor is checked and its Tag is a VariableDescriptor. Checking a
        /// connection node therefore returns every variable under it, and untagged leaves are
        /// ignored. The result is never null.
        /// </summary>
        private List<VariableDescriptor> GetAllCheckedVariables(TreeNodeCollection nodes, bool checked_parent)
        {
            List<VariableDescriptor> to_return = new List<VariableDescriptor>();
            VariableDescriptor descriptor;
            foreach (TreeNode nd in nodes)
            {
                if (nd.Nodes.Count > 0)
                {
                    to_return.AddRange(GetAllCheckedVariables(nd.Nodes, nd.Checked ? true : checked_parent));
                }
                else
                {
                    if (nd.Checked || checked_parent)
                    {
                        if (nd.Nodes.Count == 0)
                        {
                            //found leaf
                            descriptor = nd.Tag as VariableDescriptor;
                            if (descriptor != null)
                            {
                                to_return.Add(descriptor);
                            }
                        }
                    }
                }
            }
            return to_return;
        }

        /// <summary>
        /// Uses the same inherited-check rule as GetAllCheckedVariables to remove leaf variables
        /// from the container. A connection is offered for removal only when its own node is
        /// checked, and the prompt comes before its variables are visited. The tree nodes are not
        /// changed here, so the loop keeps walking the current tree until the later refresh.
        /// </summary>
        private void DeleteChecked(TreeNodeCollection nodes, bool delete_just_checked)
        {
            foreach (TreeNode nd in nodes)
            {
                if (nd == null)
                    continue;

                if (nd.Checked && nd.Tag != null && nd.Tag is VariablesConnection)
                {
                    VariablesConnection vc = nd.Tag as VariablesConnection;
                    if (vc != null)
                    {
                        if (vc.VariablesProvider != null)
                        {
                            if (MessageBox.Show("Do you want also delete connection " + vc.VariablesProvider.ConnectionString + " (variables are already deleted)", "JalmeDor HMI Editor", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                            {
                                m_variablesConnectionsContainer.RemoveConnection(vc, false);
                            }
                        }
                    }
                }

                if (nd.Nodes.Count > 0)
                {
                    DeleteChecked(nd.Nodes, nd.Checked ? true : delete_just_checked);
                }
                else
                {
                    if (nd.Checked || delete_just_checked)
                    {
                        if (nd.Nodes.Count == 0)
                        {
                            //this is leaf
                            VariableDescriptor descriptor = nd.Tag as VariableDescriptor;
                            if (descriptor != null)
                            {
                                m_variablesConnectionsContainer.RemoveVariable(descriptor, false);
                            }
                        }
                    }
                }


            }
        }


        /// <summary>
        /// Folders and connection nodes keep the same icon when selected. Variable leaves switch to
        /// image 3 or 5 by validity. The title uses FullPath, built from node text with '.' as
        /// separator, so it includes the "(type)" suffix of the leaf.
        /// </summary>
        private void tvAvailableItems_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Nodes.Count > 0 || e.Node.Tag is VariablesConnection)
            {
                e.Node.SelectedImageIndex = e.Node.ImageIndex;
            }
            else
            {
                VariableDescriptor vd = e.Node.Tag as VariableDescriptor;
                if (vd != null)
                {
                    if (vd.IsValid)
                        e.Node.SelectedImageIndex = 3;
                    else
                        e.Node.SelectedImageIndex = 5;
                }
                this.Text = "Variable selector (selected variable: " + e.Node.FullPath + ")";
            }
            SetConnectionManagingToolsVisibility();
        }

        private void btTools_Click(object sender, EventArgs e)
        {
            // Toggles based on the tab control's current visibility, which
            // SetAdvancedToolsVisibility also sets.
            SetAdvancedToolsVisibility(!tbManagingTools.Visible);
        }

        public bool ShowAdvancedTools
        {
            get { return tbManagingTools.Visible; }
            set
            {
                SetAdvancedToolsVisibility(value);
            }
        }

        /// <summary>
        /// Tree checkboxes and the context menu appear only with the advanced tools. Rename,
        /// update, delete and find-next from the menu are therefore unavailable while the tools are
        /// hidden.
        /// </summary>
        private void SetAdvancedToolsVisibility(bool advanced_tool_visible)
        {
            this.Cursor = Cursors.WaitCursor;
            tbManagingTools.Visible = advanced_tool_visible;
            btTools.Text = advanced_tool_visible ? "Hide advanced tools" : "Show advanced tools";
            tvAvailableItems.CheckBoxes = advanced_tool_visible;
            tvAvailableItems.ContextMenuStrip = advanced_tool_visible ? contextMenuStrip : null;
            this.Cursor = Cursors.Default;
        }

        private void btCheckInvalid_Click(object sender, EventArgs e)
        {
            int i = CheckInvalidVariables(tvAvailableItems.Nodes);
            MessageBox.Show(
                string.Format("{0} invalid variables found. \n\n" +
                              "One of possible reasons is that you had updated your  AlvoTix project and some variables were renamed or removed. " +
                              "Another possible reason is that you are retrieving variables from  runtime but variables were retrieved from AlvoTix project before " +
                              "and these two project are different.",
                              i), "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Checks every invalid variable leaf and counts them. Existing checks on valid nodes are
        /// left as they are. The count covers only invalid leaves found in this pass, and the new
        /// checks feed Find Next and Delete Checked.
        /// </summary>
        private int CheckInvalidVariables(TreeNodeCollection nodes)
        {
            int ret = 0;
            VariableDescriptor descriptor;
            foreach (TreeNode node in nodes)
            {
                if (node.Nodes.Count > 0)
                {
                    ret += CheckInvalidVariables(node.Nodes);
                }
                else
                {
                    descriptor = node.Tag as VariableDescriptor;
                    if (descriptor != null)
                    {
                        if (!descriptor.IsValid)
                        {
                            node.Checked = true;
                            ret++;
                        }
                    }
                }
            }

            return ret;
        }

        public void UpdateDefaultConnection()
        {
            IVariablesProvider provider = null;
            // An empty container gets the default AlvoTix project provider first; in both cases
            // the first connection is the one updated.
            if (m_variablesConnectionsContainer.IsEmpty())
            {
                // The provider is added as a connection before the dialog opens, so it stays in
                // the container even if the user cancels.
                provider = AlvoTixProjectVariablesProvider.GetDefaultInstance();
                m_variablesConnectionsContainer.AddConnection(provider);
            }
            else
            {
                provider = m_variablesConnectionsContainer[0].VariablesProvider;
            }
            ConnectAndRetreiveVariablesDialog cardialog = new ConnectAndRetreiveVariablesDialog(provider, false);
            cardialog.ShowConnectinString = m_showConnectionString;
            if (cardialog.ShowDialog() == DialogResult.OK)
            {
                this.Cursor = Cursors.WaitCursor;
                // On OK the first connection takes the provider returned by the dialog and
                // retrieves its variables again.
                m_variablesConnectionsContainer[0].VariablesProvider = cardialog.VariablesProvider;
                m_variablesConnectionsContainer[0].Retrieve();
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Each new connection starts from the default AlvoTix project provider. It is added and
        /// retrieved only when the dialog returns OK.
        /// </summary>
        private void btAdd_Click(object sender, EventArgs e)
        {
            ConnectAndRetreiveVariablesDialog cardialog = new ConnectAndRetreiveVariablesDialog(
                AlvoTixProjectVariablesProvider.GetDefaultInstance(), false);
            DialogResult result = cardialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                VariablesConnection variablesConnection = m_variablesConnectionsContainer.AddConnection(cardialog.VariablesProvider);
                variablesConnection.Retrieve();
            }
        }


        private void btEdit_Click(object sender, EventArgs e)
        {
            EditConnection();
        }

        /// <summary>
        /// With connection-string roots the target is the selected connection node. Otherwise it is
        /// the first connection. OK applies the provider and retrieves again under a wait cursor.
        /// Yes applies the provider without retrieving.
        /// </summary>
        private void EditConnection()
        {
            VariablesConnection variablesConnection = null;
            if (m_showConnectionString )
            {
                if (tvAvailableItems.SelectedNode != null &&
                    tvAvailableItems.SelectedNode.Tag != null &&
                    tvAvailableItems.SelectedNode.Tag is VariablesConnection)
                {
                    variablesConnection = tvAvailableItems.SelectedNode.Tag as VariablesConnection;
                }
            }
            else
            {
                if (m_variablesConnectionsContainer[0] != null)
                {
                    variablesConnection = m_variablesConnectionsContainer[0];
                }
            }

            if (variablesConnection != null)
            {
                ConnectAndRetreiveVariablesDialog cardialog = new ConnectAndRetreiveVariablesDialog(
                    variablesConnection.VariablesProvider, true);
                cardialog.ShowConnectinString = ShowConnectionString;
                if (cardialog != null)
                {
                    DialogResult result = cardialog.ShowDialog(this);
                    if (result == DialogResult.OK || result == DialogResult.Yes)
                    {
                        variablesConnection.VariablesProvider = cardialog.VariablesProvider;

                        this.Invalidate();
                        if (result == DialogResult.OK)
                        {
                            this.Cursor = Cursors.WaitCursor;
                            variablesConnection.Retrieve();
                            this.Cursor = Cursors.Default;
                        }
                    }
                }
            }
        }

        private void btShowNextChecked_Click(object sender, EventArgs e)
        {
            FindNextCheckedNode();
        }

        /// <summary>
        /// With nothing selected, the first root is selected so the search starts from the top. An
        /// empty tree ends the search silently.
        /// </summary>
        private void FindNextCheckedNode()
        {
            TreeNode node = tvAvailableItems.SelectedNode;
            if (node == null)
            {
                if (tvAvailableItems.Nodes.Count > 0)
                {
                    tvAvailableItems.SelectedNode = tvAvailableItems.Nodes[0];
                }
                else
                {
                    return;
                }
            }
            bool is_after_selected = false;
            bool found = FindFirstCheckedAfterSelectedNode(tvAvailableItems.Nodes, ref is_after_selected);
            if (!found)
            {
                MessageBox.Show("No checked variable found after selected variable.", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Pre-order walk in which the ref flag turns true on passing the selected node, across all
        /// recursion levels. The first checked node after that point is selected. Roots A
        /// (checked), B (selected) and C with checked child C1 select C1. There is no wrap-around,
        /// so A is never found. Checked folders and connections match as well as variables.
        /// </summary>
        private bool FindFirstCheckedAfterSelectedNode(TreeNodeCollection nodes, ref bool is_after_slected)
        {
            bool found;
            foreach (TreeNode nd in nodes)
            {
                if (nd == tvAvailableItems.SelectedNode)
                {
                    is_after_slected = true;
                }
                else if (nd.Checked)
                {
                    if (is_after_slected)
                    {
                        tvAvailableItems.SelectedNode = nd;
                        return true;
                    }
                }

                if (nd.Nodes.Count > 0)
                {
                    found = FindFirstCheckedAfterSelectedNode(nd.Nodes, ref is_after_slected);
                    if (found)
                        return true;
                }
            }
            return false;
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            DeleteConnection();
        }

        /// <summary>
        /// Acts only when a connection node is selected, then refreshes the tool states for the new
        /// selection.
        /// </summary>
        private void DeleteConnection()
        {
            if (tvAvailableItems.SelectedNode != null &&
                tvAvailableItems.SelectedNode.Tag != null &&
                tvAvailableItems.SelectedNode.Tag is VariablesConnection)
            {
                m_variablesConnectionsContainer.RemoveConnection(
                    tvAvailableItems.SelectedNode.Tag as VariablesConnection, true);

                SetConnectionManagingToolsVisibility();
            }
        }

        private void btVariablesProj_Click(object sender, EventArgs e)
        {
            if (CheckForIvalidVariablesInProject != null)
            {
                // The delegate's text is shown as is. Any content other than string.Empty counts
                // as a failure.
                string message = CheckForIvalidVariablesInProject();
                if (message != string.Empty)
                {
                    VariablesMessageDialog dialog = new VariablesMessageDialog();
                    dialog.SetMessage(message);
                    dialog.Text = "JalmeDor HMI Editor: variables check";
                    dialog.ShowDialog();

                    MessageBox.Show("Objects containing invalid variables were selected.", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("Project variables are valid.", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                MessageBox.Show("Variables in project cannot be validated.", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns one line per problem or string.Empty. A missing but required variable is
        /// reported first. Otherwise the variable is looked up by connection string and name. The
        /// lookup is reported as invalid, missing from the tree, or with an empty Guid, each only
        /// when required, in that order. A result that is a different descriptor object, compared
        /// with !=, is reported as a wrong reference.
        /// </summary>
        public string CheckProjectVariable(string object_name, VariableDescriptor variable, bool variableIsNeccessary)
        {
            string ret_mess = string.Empty;

            if (variableIsNeccessary && variable == VariableDescriptor.Empty)
            {
                ret_mess += object_name + " has no connected variable\n";
            }
            else
            {
                VariableDescriptor var_desc = m_variablesConnectionsContainer.FindVariable(variable.ConnectionString, variable.Name);

                if (variableIsNeccessary && !var_desc.IsValid)
                {
                    ret_mess += object_name + " has invalid variable (" + var_desc.ToString() + ")\n";
                }
                else if (variableIsNeccessary && var_desc == VariableDescriptor.Empty)
                {
                    ret_mess += object_name + " has variable that is not in retrieved tree (" + var_desc.ToString() + ")\n";
                }
                else if (variableIsNeccessary && var_desc.GUID == Guid.Empty)
                {
                    ret_mess += object_name + " has variable with empty Guid (" + var_desc.ToString() + ")\n";
                }
                else if (var_desc != variable)
                {
                    ret_mess += object_name + " had wrong reference (" + var_desc.ToString() + ")\n";
                    variable = var_desc;
                }
            }

            return ret_mess;
        }

        /// <summary>
        /// Only connection nodes can be renamed in place. Every other node cancels the edit.
        /// </summary>
        private void tvAvailableItems_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node != null && e.Node.Tag != null && e.Node.Tag is VariablesConnection)
            {
                e.CancelEdit = false;
            }
            else
            {
                e.CancelEdit = true;
            }
        }

        private void tvAvailableItems_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Label is null when the edit ended without a new text, so there is nothing to apply.
            if (e.Label == null) return;

            if (e.Node != null && e.Node.Tag != null)
            {
                VariablesConnection var_con = e.Node.Tag as VariablesConnection;
                if (var_con != null)
                {
                    IVariablesProvider provider = var_con.VariablesProvider;
                    if (provider != null)
                    {
                        // The uniqueness check is skipped when the text is unchanged, so
                        // confirming the current name is not rejected as a duplicate.
                        if (e.Label != e.Node.Text && m_variablesConnectionsContainer.ExistsVariablesConnectionName(e.Label))
                        {
                            MessageBox.Show("This connection name already exists. Type unique name", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            e.CancelEdit = true;
                        }
                        else
                        {
                            // The node label becomes the provider's connection string. The refresh
                            // call then lets the tree be rebuilt with the new root key.
                            provider.ConnectionString = e.Label;
                            var_con.VariablesProvider = provider;
                            m_variablesConnectionsContainer.CallVariablesRetrievedEvent();
                        }
                    }
                }
            }
        }

        private void updateConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EditConnection();
        }

        private void deleteConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteConnection();
        }

        private void tvAvailableItems_MouseDown(object sender, MouseEventArgs e)
        {
            // Makes the node under the pointer, or none on empty space, the selection. Right-click
            // menu commands then act on the clicked node.
            tvAvailableItems.SelectedNode = tvAvailableItems.GetNodeAt(e.Location);
        }

        private void findNextCheckedVariableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FindNextCheckedNode();
        }

        private void renameConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (tvAvailableItems.SelectedNode != null &&
                tvAvailableItems.SelectedNode.Tag != null &&
                tvAvailableItems.SelectedNode.Tag is VariablesConnection)
            {
                VariablesConnection var_conn = tvAvailableItems.SelectedNode.Tag as VariablesConnection;
                if (var_conn != null)
                {
                    tvAvailableItems.SelectedNode.BeginEdit();
                }
            }

        }

        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Expand needs a node with children. Collapse needs one that is currently expanded.
            expandToolStripMenuItem.Enabled = (tvAvailableItems.SelectedNode != null && tvAvailableItems.SelectedNode.Nodes.Count > 0);
            collapseToolStripMenuItem.Enabled = (tvAvailableItems.SelectedNode != null && tvAvailableItems.SelectedNode.IsExpanded);
        }

        private void expandToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (tvAvailableItems.SelectedNode != null)
                tvAvailableItems.SelectedNode.ExpandAll();
        }

        private void collapseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (tvAvailableItems.SelectedNode != null)
                tvAvailableItems.SelectedNode.Collapse();
        }

        private void tvAvailableItems_KeyUp(object sender, KeyEventArgs e)
        {
            // Goes straight to the delete confirmation, without the project-usage check that the
            // Delete Checked button performs.
            if (e.KeyData == Keys.Delete)
                DoDeleteCheckedVariables();
        }

        private void btEmptyVar_Click(object sender, EventArgs e)
        {
            // btEmptyVar carries DialogResult.OK, so the form closes with OK and SelectedVariable
            // then returns Empty.
            returnEmptyVariable = true;
        }

        private void VariableSelectorDialog_Shown(object sender, EventArgs e)
        {
            // Clears any empty-variable choice from an earlier showing of the same instance.
            returnEmptyVariable = false;

            // An empty container opens the Add Connection dialog straight away.
            if (m_variablesConnectionsContainer.IsEmpty())
            {
                btAdd_Click(this, new EventArgs());
            }
        }

        private void VariableSelectorDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The position is remembered only for an OK close with a selection.
            if (this.DialogResult == DialogResult.OK)
            {
                if (tvAvailableItems.SelectedNode != null)
                    LastTreePosition = tvAvailableItems.SelectedNode.Index;
            }
            // Clears all checks so they do not carry over when the same instance is shown again.
            UncheckNodes(tvAvailableItems.Nodes);
        }

        private void UncheckNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                node.Checked = false;
                if (node.Nodes.Count > 0)
                {
                    UncheckNodes(node.Nodes);
                }
            }
        }

        /// <summary>
        /// Acts only when the host supplied the delegate and a variable leaf is selected.
        /// </summary>
        private void btShowSelected_Click(object sender, EventArgs e)
        {
            if (SelectVariableInMenu != null)
            {
                TreeNode selected_node = tvAvailableItems.SelectedNode;
                if (selected_node != null)
                {
                    VariableDescriptor vd = selected_node.Tag as VariableDescriptor;
                    if (vd != null)
                    {
                        SelectVariableInMenu(vd);
                    }
                }
            }
        }
    }
}
