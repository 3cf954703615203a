/*
 * Shows a dialog that lists function nodes (FBD boxes) and deletes the ones the user selects.
 * Deletion is refused as a whole if the editor has a schema open that holds any selected node.
 * Each deleted node is removed from its schema and from the shared node list. Input and parameter
 * terminals on the remaining nodes that were bound to its variables are unbound. Its expression
 * entries are replaced by entries for the nodes that feed its inputs, and the evaluation is told
 * of the deletion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.IDE.FUPLA;
using RALROVO.AlvoTix.IDE;

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
    public class FunctionNodesInspector : Form
    {
        /// <summary>
        /// The caller's list object itself; deleting nodes removes entries from it in place.
        /// </summary>
        private ArrayList m_function_nodes;
        private Evaluation m_evaluation;
        private FUPLAEditor m_editor;

        private IContainer components;
        private FunctionNodesOverview functionNodesOverview;
        private Button btClose;
        private Button btDelete;

        public FunctionNodesInspector(ArrayList function_nodes, Evaluation evaluation, FUPLAEditor editor)
        {
            InitializeComponent();

            m_function_nodes = function_nodes;
            m_evaluation = evaluation;
            m_editor = editor;
            functionNodesOverview.FillData(m_function_nodes);
        }

        /// <summary>
        /// Gives one "prefix.name" line per node for the confirmation text; a null list yields an
        /// empty string.
        /// </summary>
        private string NodesToString(List<FunctionNode> nodes)
        {
            string result = "";

            if (nodes != null)
            {
                foreach (FunctionNode node in nodes)
                    result = result + node.VariableNamePrefix + "." + node.NodeName + '\n';                
            }

            return result;
        }

        /// <summary>
        /// Stops at the first node whose schema is open, warns, and returns false, so no node is
        /// deleted at all. With no editor or a null list it returns true.
        /// </summary>
        private bool CanDeleteNodes(List<FunctionNode> nodes)
        {
            if (nodes != null && m_editor != null)
            {
                foreach (FunctionNode node in nodes)
                {
                    if (m_editor.IsSchemaWithNodeOpened(node.GUID))
                    {
                        MessageBox.Show(String.Format("You have to close schema [{0}], it contains some node you want to delete.",node.VariableNamePrefix),
                                        "Exclamation", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return false;
                    }
                }
            }
            return true;
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            List<FunctionNode> nodes = functionNodesOverview.GetSelectedNodes();
            bool delete = MessageBox.Show(String.Format("Do you want to delete all selected FBD boxes?\n{0}", NodesToString(nodes)), "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
            if (delete && CanDeleteNodes(nodes))
            {
                // The overview is emptied while the shared list changes and is refilled from that
                // list afterward.
                functionNodesOverview.FillData(null);
                foreach (FunctionNode node in nodes)
                {
                    // Without an evaluation nothing happens to the node, not even removal from the
                    // list.
                    if (m_evaluation != null)
                    {
                        FUPLASchema schema = m_editor != null ? m_editor.GetSchemaWithNode(node.GUID) : null;
                        if (schema != null)
                            schema.RemoveNode(node.GUID);
                        // The node leaves the list before DisconnectNode runs, so only terminals
                        // on the other nodes are scanned and its own inputs stay bound.
                        m_function_nodes.Remove(node);
                        DisconnectNode(node);
                        m_evaluation.NodeDeleted(node);
                    }
                }
                functionNodesOverview.FillData(m_function_nodes);
            }
        }

        /// <summary>
        /// Any input or parameter terminal on a remaining node whose attached variable belongs to
        /// the removed node is set to null. The node's expressions are then rewritten.
        /// </summary>
        private void DisconnectNode(FunctionNode node_to_remove)
        {
            if (m_function_nodes != null)
            {
                List<IVariable> list = GetNodeVariables(node_to_remove);
                foreach (FunctionNode node in m_function_nodes)
                {
                    foreach (DictionaryEntry entry in node.Inputs)
                    {
                        Terminal terminal = entry.Value as Terminal;
                        if (list.Contains(terminal.AttachedVariable))
                            terminal.AttachedVariable = null;
                    }

                    foreach (DictionaryEntry entry in node.Parameters)
                    {
                        Terminal terminal = entry.Value as Terminal;
                        if (list.Contains(terminal.AttachedVariable))
                            terminal.AttachedVariable = null;
                    }
                }

                RemoveNodeExpression(m_evaluation, node_to_remove);
            }
        }

        /// <summary>
        /// Entries are matched by GUID and collected first, so each list is not changed while it is
        /// being enumerated.
        /// </summary>
        private void RemoveNodeExpression(Evaluation evaluation, FunctionNode node)
        {
            if (evaluation != null)
            {
                foreach (ExpressionGroup expression_group in evaluation.ExpressionGroups)
                {
                    foreach (ExpressionItemsList expression_list in expression_group)
                    {
                        List<ExpressionItem> tmp = new List<ExpressionItem>();
                        foreach (ExpressionItem expression_item in expression_list)
                        {
                            if(expression_item.Expression.GUID == node.GUID)
                                tmp.Add(expression_item);
                        }

                        foreach (ExpressionItem expression_item in tmp)
                        {
                            // Nodes feeding the removed node's inputs are inserted before its
                            // entry is deleted, so they keep an entry in this list.
                            CreateExpressionsFromInputs(expression_list, expression_item.Expression);
                            expression_list.DeleteExpression(expression_item.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each distinct parent node of an input variable is inserted at index 0, keyed by its GUID
        /// string, skipping the node itself. Example: inputs fed by A, A and B insert A once, then
        /// B at 0, leaving B ahead of A.
        /// </summary>
        private void CreateExpressionsFromInputs(ExpressionItemsList list, FunctionNode node)
        {
            List<FunctionNode> functions = new List<FunctionNode>();
            if (node.Inputs != null)
            {
                foreach (DictionaryEntry entry in node.Inputs)
                {
                    Terminal terminal = entry.Value as Terminal;
                    if(terminal.Variable != null && 
                       terminal.Variable.ParentNode != null && 
                       terminal.Variable.ParentNode != node && 
                       !functions.Contains(terminal.Variable.ParentNode))
                    {
                        list.InsertExpression(terminal.Variable.ParentNode.GUID.ToString(), 0, terminal.Variable.ParentNode);
                        functions.Add(terminal.Variable.ParentNode);
                    }
                }
            }
        }

        /// <summary>
        /// Scans every evaluation variable and keeps the engine variables whose ParentNode is this
        /// node; the list is empty when there is no evaluation.
        /// </summary>
        private List<IVariable> GetNodeVariables(FunctionNode node)
        {
            List<IVariable> list = new List<IVariable>();
            if (m_evaluation != null)
            {
                foreach (DictionaryEntry entry in m_evaluation.Variables)
                {
                    VariableItem item = entry.Value as VariableItem;
                    if (item != null && item.EngineVariable != null && item.EngineVariable.ParentNode == node)
                        list.Add(item.EngineVariable);
                }
            }
            return list;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Close has DialogResult.Cancel and is the CancelButton, so it or Escape dismisses the
        /// dialog. Delete is anchored bottom left, Close bottom right, and the overview stretches
        /// with the form.
        /// </summary>
        private void InitializeComponent()
        {
            btClose = new Button();
            btDelete = new Button();
            functionNodesOverview = new FunctionNodesOverview();
            SuspendLayout();

            btClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btClose.DialogResult = DialogResult.Cancel;
            btClose.Location = new Point(598, 332);
            btClose.Name = "btClose";
            btClose.Size = new Size(75, 23);
            btClose.TabIndex = 1;
            btClose.Text = "Close";
            btClose.UseVisualStyleBackColor = true;

            btDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btDelete.Location = new Point(12, 332);
            btDelete.Name = "btDelete";
            btDelete.Size = new Size(75, 23);
            btDelete.TabIndex = 2;
            btDelete.Text = "Delete";
            btDelete.UseVisualStyleBackColor = true;
            btDelete.Click += new EventHandler(btDelete_Click);

            functionNodesOverview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            functionNodesOverview.Location = new Point(12, 12);
            functionNodesOverview.Name = "functionNodesOverview";
            functionNodesOverview.Size = new Size(661, 314);
            functionNodesOverview.TabIndex = 0;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btClose;
            ClientSize = new Size(687, 364);
            Controls.Add(btDelete);
            Controls.Add(btClose);
            Controls.Add(functionNodesOverview);
            Name = "FunctionNodesInspector";
            StartPosition = FormStartPosition.CenterParent;
            Text = "FBD boxes inspector";
            ResumeLayout(false);
        }
    }
}
