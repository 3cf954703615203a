/*
 * Shows variables from a set of connections as a tree in a WinForms control, and lets the user
 * add, update, rename and delete connections and drag variables out. FillTree rebuilds the whole
 * tree from mConnections: each variable becomes a path made of its connection string followed by
 * the dot-separated parts of its name. AddNodeIntoTree walks or creates nodes along that path,
 * tagging the top node with the connection and the leaf with the descriptor. Setting Connections
 * subscribes to the container's VariablesRetrieved event, so each such event refills the tree. The
 * selected node's Tag decides which connection commands are enabled. Dragging packs the selected
 * variable descriptors into a DataObject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace RALROVO.AlvoTix.VariablesManager
{
    public class VariablesSelector : UserControl
    {
        #region Designer
        private System.ComponentModel.IContainer components = null;
        private MultiSelectTreeView tvVariablesTree;
        private System.Windows.Forms.Button btAdancedOpt;
        private System.Windows.Forms.TabControl tbAdvancedOpt;
        private System.Windows.Forms.TabPage tpVariables;
        private System.Windows.Forms.Button btShowNextChecked;
        private System.Windows.Forms.Button btCheckInvalid;
        private System.Windows.Forms.Button btDeleteChecked;
        private System.Windows.Forms.TabPage tbConnections;
        private System.Windows.Forms.Button btDelete;
        private System.Windows.Forms.Button btUpdate;
        private System.Windows.Forms.Button btAdd;
        /// <summary>
        /// Image indices used by AddNodeIntoTree and AfterSelect: 0 connection, 1 folder, 2 and 3 a
        /// variable unselected and selected, 4 and 5 the same for a variable with an empty Guid.
        /// </summary>
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem renameConnectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem updateConnectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteConnectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem findNextCheckedVariableToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem expandToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem collapseToolStripMenuItem;

        /// <summary>
        /// components owns the context menu and the image list, so they are released only on a
        /// disposing call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls and wires their events. ArrangeAdvancedTools must run after
        /// it, because it reads the Top positions set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VariablesSelector));
            this.btAdancedOpt = new System.Windows.Forms.Button();
            this.tbAdvancedOpt = new System.Windows.Forms.TabControl();
            this.tbConnections = new System.Windows.Forms.TabPage();
            this.btDelete = new System.Windows.Forms.Button();
            this.btUpdate = new System.Windows.Forms.Button();
            this.btAdd = new System.Windows.Forms.Button();
            this.tpVariables = new System.Windows.Forms.TabPage();
            this.btShowNextChecked = new System.Windows.Forms.Button();
            this.btCheckInvalid = new System.Windows.Forms.Button();
            this.btDeleteChecked = new System.Windows.Forms.Button();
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
            this.tvVariablesTree = new MultiSelectTreeView();
            this.tbAdvancedOpt.SuspendLayout();
            this.tbConnections.SuspendLayout();
            this.tpVariables.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // btAdancedOpt
            // 
            this.btAdancedOpt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btAdancedOpt.Location = new System.Drawing.Point(176, 410);
            this.btAdancedOpt.Name = "btAdancedOpt";
            this.btAdancedOpt.Size = new System.Drawing.Size(170, 24);
            this.btAdancedOpt.TabIndex = 1;
            this.btAdancedOpt.Text = "hide advanced options";
            this.btAdancedOpt.UseVisualStyleBackColor = true;
            this.btAdancedOpt.Click += new System.EventHandler(this.btAdancedOpt_Click);
            // 
            // tbAdvancedOpt
            // 
            this.tbAdvancedOpt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tbAdvancedOpt.Controls.Add(this.tbConnections);
            this.tbAdvancedOpt.Controls.Add(this.tpVariables);
            this.tbAdvancedOpt.Location = new System.Drawing.Point(3, 272);
            this.tbAdvancedOpt.Multiline = true;
            this.tbAdvancedOpt.Name = "tbAdvancedOpt";
            this.tbAdvancedOpt.SelectedIndex = 0;
            this.tbAdvancedOpt.Size = new System.Drawing.Size(344, 132);
            this.tbAdvancedOpt.TabIndex = 9;
            // 
            // tbConnections
            // 
            this.tbConnections.Controls.Add(this.btDelete);
            this.tbConnections.Controls.Add(this.btUpdate);
            this.tbConnections.Controls.Add(this.btAdd);
            this.tbConnections.Location = new System.Drawing.Point(4, 22);
            this.tbConnections.Name = "tbConnections";
            this.tbConnections.Padding = new System.Windows.Forms.Padding(3);
            this.tbConnections.Size = new System.Drawing.Size(336, 106);
            this.tbConnections.TabIndex = 2;
            this.tbConnections.Text = "Connections";
            this.tbConnections.UseVisualStyleBackColor = true;
            // 
            // btDelete
            // 
            this.btDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btDelete.Enabled = false;
            this.btDelete.Location = new System.Drawing.Point(3, 77);
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(163, 23);
            this.btDelete.TabIndex = 5;
            this.btDelete.Text = "Delete Connection";
            this.btDelete.UseVisualStyleBackColor = true;
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            // 
            // btUpdate
            // 
            this.btUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btUpdate.Enabled = false;
            this.btUpdate.Location = new System.Drawing.Point(3, 48);
            this.btUpdate.Name = "btUpdate";
            this.btUpdate.Size = new System.Drawing.Size(163, 23);
            this.btUpdate.TabIndex = 5;
            this.btUpdate.Text = "Update Connection";
            this.btUpdate.UseVisualStyleBackColor = true;
            this.btUpdate.Click += new System.EventHandler(this.btUpdate_Click);
            // 
            // btAdd
            // 
            this.btAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btAdd.Location = new System.Drawing.Point(3, 19);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(163, 23);
            this.btAdd.TabIndex = 4;
            this.btAdd.Text = "Add Connection";
            this.btAdd.UseVisualStyleBackColor = true;
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // tpVariables
            // 
            this.tpVariables.Controls.Add(this.btShowNextChecked);
            this.tpVariables.Controls.Add(this.btCheckInvalid);
            this.tpVariables.Controls.Add(this.btDeleteChecked);
            this.tpVariables.Location = new System.Drawing.Point(4, 22);
            this.tpVariables.Name = "tpVariables";
            this.tpVariables.Padding = new System.Windows.Forms.Padding(3);
            this.tpVariables.Size = new System.Drawing.Size(336, 106);
            this.tpVariables.TabIndex = 1;
            this.tpVariables.Text = "Retrieved Variables";
            this.tpVariables.UseVisualStyleBackColor = true;
            // 
            // btShowNextChecked
            // 
            this.btShowNextChecked.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btShowNextChecked.Location = new System.Drawing.Point(6, 48);
            this.btShowNextChecked.Name = "btShowNextChecked";
            this.btShowNextChecked.Size = new System.Drawing.Size(160, 23);
            this.btShowNextChecked.TabIndex = 4;
            this.btShowNextChecked.Text = "Find Next Checked Variable";
            this.btShowNextChecked.UseVisualStyleBackColor = true;
            // 
            // btCheckInvalid
            // 
            this.btCheckInvalid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btCheckInvalid.Location = new System.Drawing.Point(6, 19);
            this.btCheckInvalid.Name = "btCheckInvalid";
            this.btCheckInvalid.Size = new System.Drawing.Size(160, 23);
            this.btCheckInvalid.TabIndex = 4;
            this.btCheckInvalid.Text = "Check Invaild Variables ";
            this.btCheckInvalid.UseVisualStyleBackColor = true;
            // 
            // btDeleteChecked
            // 
            this.btDeleteChecked.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btDeleteChecked.Location = new System.Drawing.Point(7, 77);
            this.btDeleteChecked.Name = "btDeleteChecked";
            this.btDeleteChecked.Size = new System.Drawing.Size(159, 23);
            this.btDeleteChecked.TabIndex = 4;
            this.btDeleteChecked.Text = "Delete Checked Variables";
            this.btDeleteChecked.UseVisualStyleBackColor = true;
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
            this.contextMenuStrip.Size = new System.Drawing.Size(206, 148);
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // renameConnectionToolStripMenuItem
            // 
            this.renameConnectionToolStripMenuItem.Name = "renameConnectionToolStripMenuItem";
            this.renameConnectionToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.renameConnectionToolStripMenuItem.Text = "Rename connection";
            this.renameConnectionToolStripMenuItem.Click += new System.EventHandler(this.renameConnectionToolStripMenuItem_Click);
            // 
            // updateConnectionToolStripMenuItem
            // 
            this.updateConnectionToolStripMenuItem.Name = "updateConnectionToolStripMenuItem";
            this.updateConnectionToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.updateConnectionToolStripMenuItem.Text = "Update connection";
            this.updateConnectionToolStripMenuItem.Click += new System.EventHandler(this.updateConnectionToolStripMenuItem_Click);
            // 
            // deleteConnectionToolStripMenuItem
            // 
            this.deleteConnectionToolStripMenuItem.Name = "deleteConnectionToolStripMenuItem";
            this.deleteConnectionToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.deleteConnectionToolStripMenuItem.Text = "Delete connection";
            this.deleteConnectionToolStripMenuItem.Click += new System.EventHandler(this.deleteConnectionToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(202, 6);
            // 
            // findNextCheckedVariableToolStripMenuItem
            // 
            this.findNextCheckedVariableToolStripMenuItem.Name = "findNextCheckedVariableToolStripMenuItem";
            this.findNextCheckedVariableToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.findNextCheckedVariableToolStripMenuItem.Text = "Find Next Checked Variable";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(202, 6);
            // 
            // expandToolStripMenuItem
            // 
            this.expandToolStripMenuItem.Name = "expandToolStripMenuItem";
            this.expandToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.expandToolStripMenuItem.Text = "Expand All Variables";
            this.expandToolStripMenuItem.Click += new System.EventHandler(this.expandToolStripMenuItem_Click);
            // 
            // collapseToolStripMenuItem
            // 
            this.collapseToolStripMenuItem.Name = "collapseToolStripMenuItem";
            this.collapseToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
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
            // tvVariablesTree
            // 
            this.tvVariablesTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tvVariablesTree.ContextMenuStrip = this.contextMenuStrip;
            this.tvVariablesTree.ImageIndex = 0;
            this.tvVariablesTree.ImageList = this.imageList;
            this.tvVariablesTree.LabelEdit = true;
            this.tvVariablesTree.Location = new System.Drawing.Point(3, 3);
            this.tvVariablesTree.Name = "tvVariablesTree";
            this.tvVariablesTree.SelectedImageIndex = 0;
            this.tvVariablesTree.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("tvVariablesTree.SelectedNodes")));
            this.tvVariablesTree.Size = new System.Drawing.Size(344, 263);
            this.tvVariablesTree.TabIndex = 0;
            this.tvVariablesTree.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvVariablesTree_AfterLabelEdit);
            this.tvVariablesTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvVariablesTree_AfterSelect);
            this.tvVariablesTree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tvVariablesTree_MouseUp);
            this.tvVariablesTree.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvVariablesTree_MouseMove);
            this.tvVariablesTree.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvVariablesTree_BeforeLabelEdit);
            // 
            // VariablesSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tvVariablesTree);
            this.Controls.Add(this.btAdancedOpt);
            this.Controls.Add(this.tbAdvancedOpt);
            this.Name = "VariablesSelector";
            this.Size = new System.Drawing.Size(350, 437);
            this.Load += new System.EventHandler(this.VariablesSelector_Load);
            this.tbAdvancedOpt.ResumeLayout(false);
            this.tbConnections.ResumeLayout(false);
            this.tpVariables.ResumeLayout(false);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Starts true to match the panel, which the designer leaves visible; ArrangeAdvancedTools
        /// brings the button text and tree height in line with it.
        /// </summary>
        private bool mAdvancedOptionsVisible = true;
        /// <summary>
        /// Never null after construction, since the Connections setter ignores null.
        /// </summary>
        private VariablesConnectionsContainer mConnections;
        #endregion

        #region Properties

        /// <summary>
        /// Hidden keeps the designer from writing the container into the hosting form's code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public VariablesConnectionsContainer Connections
        {
            get { return mConnections; }
            set
            {
                // A null assignment is ignored and the current container stays in place.
                if (value != null)
                {
                    mConnections = value;
                    // The handler is attached before the first FillTree, so later retrievals keep
                    // the tree in step.
                    mConnections.VariablesRetrieved += new VariablesConnection.VariablesRetrievedHandler(mConnections_VariablesRetrieved);
                    FillTree();
                }
            }
        } 
        #endregion

        void mConnections_ConnectionStringChanged(IVariablesProvider variablesProvider)
        {
           
        }
        
        #region Constructors

        /// <summary>
        /// The order matters: controls must exist before ArrangeAdvancedTools sizes them, and
        /// before the Connections setter fills the tree.
        /// </summary>
        public VariablesSelector()
        {
            InitializeComponent();
            ArrangeAdvancedTools();
            
            Connections = new VariablesConnectionsContainer();
        }

        void mConnections_VariablesRetrieved()
        {
            FillTree();
        }
        #endregion

        /// <summary>
        /// Resizes the tree to fill the space above the panel or above the button. With the
        /// designed layout (tree Top 3, panel Top 272, button Top 410), the height is 272 - 12 - 3
        /// = 257 when the panel is shown and 410 - 7 - 3 = 400 when it is hidden.
        /// </summary>
        private void ArrangeAdvancedTools()
        {
            btAdancedOpt.Text = mAdvancedOptionsVisible ? "Hide advanced options" : "Show advanced options";
            tbAdvancedOpt.Visible = mAdvancedOptionsVisible;
            
            //Note: this dynamic calculation can be used only if variables selector takes whole form
           tvVariablesTree.Height = (mAdvancedOptionsVisible ? tbAdvancedOpt.Top - 12 : btAdancedOpt.Top - 7) - tvVariablesTree.Top;
        }
        
        public void ExpandTree()
        {
            tvVariablesTree.ExpandAll();
        }

        

        /// <summary>
        /// Clears the tree first, so expand states and the selection are lost on every refill. Sort
        /// runs after all nodes are added, so siblings end up ordered by text whatever order the
        /// connections were enumerated in.
        /// </summary>
        public void FillTree()
        {          
            this.tvVariablesTree.Nodes.Clear();

            foreach (VariablesConnection varConnection in mConnections)
            {
                foreach (VariableDescriptor varDescriptor in varConnection)
                {
                        // For variable "Tank1.Level" on connection string "PLC1", the path is
                        // ["PLC1", "Tank1", "Level"].
                        List<string> tmp = CreateVaribleFullPath(varDescriptor.Name, varConnection.VariablesProvider.ConnectionString);

                        AddNodeIntoTree(varConnection, varDescriptor, tmp);
                    
                }          
            }

            this.tvVariablesTree.Sort();
        }

        /// <summary>
        /// Walks the path one level at a time, reusing a child whose key matches and otherwise
        /// creating one keyed and labelled by the segment. Only newly created nodes get an image
        /// and a Tag. If "A.B" is added before "A", node A is made as an untagged folder, and the
        /// later "A" reuses it and leaves it untagged. Two connections with the same connection
        /// string share one top node, tagged with the first connection.
        /// </summary>
        private void AddNodeIntoTree(VariablesConnection variablesConnection, VariableDescriptor variable, List<string> fullPath)
        {
            TreeNodeCollection currentNodeCollection = this.tvVariablesTree.Nodes;
            int i = 0;

            foreach (string item in fullPath)
            {
                    
                if (currentNodeCollection.ContainsKey(item))
                {                 
                    
                    TreeNode[] tmp = currentNodeCollection.Find(item, false);
                    // Find searches only the current level (false), and the first match is
                    // followed.
                    if(tmp != null && tmp.Length > 0)
                        currentNodeCollection = tmp[0].Nodes;
                }
                else
                {
                
                    TreeNode newNode = currentNodeCollection.Add(item, item);
                    currentNodeCollection = newNode.Nodes;
                    // The path always has at least two entries, because Split returns at least one
                    // part, so the connection level is never the leaf.
                    if (i == 0)
                    {
                        newNode.ImageIndex = 0;//connect.bmp
                        newNode.Tag = variablesConnection;
                    }
                    else if (i < fullPath.Count - 1)
                    {
                        newNode.ImageIndex = 1; //folder
                        
                    }
                    else
                    {
                        newNode.Tag = variable;

                        // An empty Guid marks the variable as invalid, and the invalid icon is
                        // used.
                        if (variable != null && variable.Guid != Guid.Empty)
                            newNode.ImageIndex = 2; //variable
                        else
                            newNode.ImageIndex = 4; //invalid variable
                    }
                }
                
                i++;
            }
    }

        /// <summary>
        /// Reads the connection string from the descriptor itself, not from the provider of the
        /// connection it came from.
        /// </summary>
        private List<string> CreateVaribleFullPath(VariableDescriptor variable)
        {
            return CreateVaribleFullPath(variable.Name, variable.ConnectionString);
        }
        private List<string> CreateVaribleFullPath(string varName, string conString)
        {
            List<string> fullPath = new List<string> ();

            // Empty parts are kept, so "A..B" yields a middle node with an empty name.
            string[] varFullPath = varName.Split(new char[]{'.'});
            
            fullPath.Add(conString);
            fullPath.AddRange(varFullPath);
            
            return fullPath;
        }

        /// <summary>
        /// Only nodes tagged with a VariableDescriptor are dragged; selected connection and folder
        /// nodes are skipped. If none remain, no drag starts.
        /// </summary>
        private void CallDoDragDrop()
        {
            if (this.tvVariablesTree.SelectedNodes.Count > 0)
            {
                DragDropVariablesList draggedItems = new DragDropVariablesList();
                foreach (TreeNode node in tvVariablesTree.SelectedNodes)
                {
                    if (node.Tag != null && node.Tag is VariableDescriptor)
                    {
                        draggedItems.SelectedVariables.Add(node.Tag as VariableDescriptor);
                    }                   
                }
                if (draggedItems.SelectedVariables.Count > 0)
                {
                    // The list is stored under the Serializable format. SetData then also stores
                    // it under its own type's full name, so a drop target can ask for either.
                    DataObject dataObject = new DataObject(DataFormats.Serializable, draggedItems);
                    dataObject.SetData(draggedItems);
                    // Only Link is offered, so targets that accept just Copy or Move get no drop.
                    this.DoDragDrop(dataObject, DragDropEffects.Link);
                }
            }
        }

        private bool mIsUserDragging = false;

        /// <summary>
        /// Control.DoDragDrop blocks until the drop ends, so a drag starts on the first move with
        /// the left button down, with no distance threshold. The flag stops further moves from
        /// starting another drag until the drag ends or MouseUp clears it.
        /// </summary>
        private void tvVariablesTree_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if(!mIsUserDragging)
                {                
                    mIsUserDragging = true;
                    try
                    {
                        CallDoDragDrop();
                    }
                    finally
                    {
                        // Cleared in finally so that an exception thrown during the drag does not
                        // leave further drags blocked.
                        mIsUserDragging = false;
                    }
                }
            }
        }

        /// <summary>
        /// Also clears the flag when the button is released without a drag having started.
        /// </summary>
        private void tvVariablesTree_MouseUp(object sender, MouseEventArgs e)
        {
            mIsUserDragging = false;
        }

        private void tvVariablesTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Connection and folder nodes show the same image when selected as when not.
            if (e.Node.Nodes.Count > 0 || e.Node.Tag is VariablesConnection)
            {
                e.Node.SelectedImageIndex = e.Node.ImageIndex;
            }
            else
            {                
                VariableDescriptor descriptor = e.Node.Tag as VariableDescriptor;
                if (descriptor != null)
                {
                    // Indices 3 and 5 are the selected forms of 2 and 4 set in AddNodeIntoTree. A
                    // leaf without a descriptor keeps the tree's default SelectedImageIndex of 0.
                    if (descriptor.Guid != Guid.Empty)
                        e.Node.SelectedImageIndex = 3; //variable selected
                    else
                        e.Node.SelectedImageIndex = 5; //invalid variable selected
                }
                // FullPath joins the labels with the tree's PathSeparator, which is not changed
                // here, so it is the default backslash, e.g. "PLC1\Tank1\Level".
                this.Text = "Variable selector (selected variable: " + e.Node.FullPath + ")";                
            }

            SetConnectionManagingToolsVisibility();
            
        }

        /// <summary>
        /// Update, Delete and Rename act on a connection, so all three are enabled only when the
        /// selected node is tagged with one; Rename follows Delete's state.
        /// </summary>
        private void SetConnectionManagingToolsVisibility()
        {
            btUpdate.Enabled = tvVariablesTree.SelectedNode != null && tvVariablesTree.SelectedNode.Tag is VariablesConnection;
            updateConnectionToolStripMenuItem.Enabled = btUpdate.Enabled;
            btDelete.Enabled = tvVariablesTree.SelectedNode != null && tvVariablesTree.SelectedNode.Tag is VariablesConnection;
            deleteConnectionToolStripMenuItem.Enabled = btDelete.Enabled;
            renameConnectionToolStripMenuItem.Enabled = btDelete.Enabled;
        }

        private void VariablesSelector_Load(object sender, EventArgs e)
        {

        }

        private void btAdancedOpt_Click(object sender, EventArgs e)
        {
            mAdvancedOptionsVisible = !mAdvancedOptionsVisible;
            ArrangeAdvancedTools();
        }

        /// <summary>
        /// Label is null when the edit was cancelled or the text was left unchanged, so nothing is
        /// written.
        /// </summary>
        private void tvVariablesTree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Label == null)
                return;

            if (e.Node != null && e.Node.Tag != null)
            {
                VariablesConnection connection = e.Node.Tag as VariablesConnection;
                if (connection != null)
                {
                    IVariablesProvider provider = connection.VariablesProvider;
                    if (provider != null)
                    {
                        // Keeping the same text skips the uniqueness check; any other name already
                        // used by a connection is rejected and the old label restored.
                        if (e.Label != e.Node.Text && mConnections.ExistsVariablesConnectionName(e.Label))
                        {
                            MessageBox.Show("This connection name already exists. Type unique name", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            e.CancelEdit = true;
                            return;
                        }

                        // The connection's name is its provider's ConnectionString, so a rename
                        // rewrites that string and assigns the provider back to the connection.
                        provider.ConnectionString = e.Label;
                        connection.VariablesProvider = provider;
                    }
                }
            }
        }

        /// <summary>
        /// LabelEdit is on for the whole tree, so this handler is what limits editing.
        /// </summary>
        private void tvVariablesTree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node != null && e.Node.Tag != null && e.Node.Tag is VariablesConnection)
            {
                e.CancelEdit = false;
                return;
            }
            //only connection nodes can be renamed
            e.CancelEdit = true;

        }

        private void btAdd_Click(object sender, EventArgs e)
        {
            AddConnection();
        }

        /// <summary>
        /// The dialog starts from RemoteVariablesProvider.LastUsedConnection. The tree is not
        /// refilled here; new nodes come from the VariablesRetrieved handler.
        /// </summary>
        private void AddConnection()
        {
            ConnectAndRetreiveVariablesDialog dlg = new ConnectAndRetreiveVariablesDialog(RemoteVariablesProvider.LastUsedConnection);
            DialogResult result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                 VariablesConnection connection = mConnections.AddConnection(dlg.VariablesProvider);
                 connection.Retrieve();
            }
        }

        private void btUpdate_Click(object sender, EventArgs e)
        {            
            UpdateConnection();
        }

        private void updateConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UpdateConnection();
        }

        /// <summary>
        /// Works only on the selected connection node. The wait cursor is shown while Retrieve runs
        /// on the UI thread.
        /// </summary>
        private void UpdateConnection()
        {
            VariablesConnection vc = null;
            if (tvVariablesTree.SelectedNode != null && tvVariablesTree.SelectedNode.Tag != null && tvVariablesTree.SelectedNode.Tag is VariablesConnection)
            {
                vc = tvVariablesTree.SelectedNode.Tag as VariablesConnection;
            }
            if (vc != null)
            {
                ConnectAndRetreiveVariablesDialog dlg = new ConnectAndRetreiveVariablesDialog(vc.VariablesProvider);

                if (dlg != null && dlg.ShowDialog(this) == DialogResult.OK)
                {
                    vc.VariablesProvider = dlg.VariablesProvider;                   
                    this.Invalidate();
                    this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    vc.Retrieve();
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                }
            }
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            DeleteConnection();
        }

        private void deleteConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteConnection();
        }

        /// <summary>
        /// Only a selected connection node can be removed. Afterwards the buttons are re-evaluated,
        /// since the selection may no longer be a connection.
        /// </summary>
        private void DeleteConnection()
        {
            if (tvVariablesTree.SelectedNode != null && tvVariablesTree.SelectedNode.Tag != null && tvVariablesTree.SelectedNode.Tag is VariablesConnection)
            {               
                mConnections.RemoveConnection(tvVariablesTree.SelectedNode.Tag as VariablesConnection, true);                
                SetConnectionManagingToolsVisibility();
            }
        }

        private void renameConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RenameConnection();
        }

        /// <summary>
        /// BeginEdit starts the same label-edit path as a click, so BeforeLabelEdit and
        /// AfterLabelEdit decide the outcome.
        /// </summary>
        private void RenameConnection()
        {
            if (tvVariablesTree.SelectedNode != null && tvVariablesTree.SelectedNode.Tag != null && tvVariablesTree.SelectedNode.Tag is VariablesConnection)
            {
                VariablesConnection connection = tvVariablesTree.SelectedNode.Tag as VariablesConnection;
                if (connection != null)
                {
                    tvVariablesTree.SelectedNode.BeginEdit();
                }
            }
        }

        /// <summary>
        /// Recomputed each time the menu opens. Expand needs a selected node with children, and
        /// Collapse needs a selected node that is expanded.
        /// </summary>
        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            expandToolStripMenuItem.Enabled = tvVariablesTree.SelectedNode != null && tvVariablesTree.SelectedNode.Nodes.Count > 0;
            collapseToolStripMenuItem.Enabled = tvVariablesTree.SelectedNode != null && tvVariablesTree.SelectedNode.IsExpanded;
        }

        /// <summary>
        /// ExpandAll opens the selected node and every node below it.
        /// </summary>
        private void expandToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (tvVariablesTree.SelectedNode != null)
            {
                tvVariablesTree.SelectedNode.ExpandAll();
            }
        }

        private void collapseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (tvVariablesTree.SelectedNode != null)
            {
                tvVariablesTree.SelectedNode.Collapse();
            }
        }

    }
    
}
