/*
 * Edits a Boolean time-program function node: the label and color for the false and true states,
 * the time program itself through a separate editor, and runtime attributes such as terminal
 * visibility, manual output mode and value, and OPC visibility. On load, the runtime attributes
 * are read from the node's terminals and the evaluator's variable table, and then the XML held in
 * the node's "inner_string" parameter is parsed into the two label/color rows. OK writes the
 * runtime attributes back first and then serializes the two rows to XML. If both colors match, the
 * dialog stays open. The time program button saves the XML before opening the editor, so the
 * editor sees the current labels and colors.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using static RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.CustomDialogs
{
    /// <summary>
    /// Summary description for BoolTPG.
    /// </summary>
    public class BoolTPG : Form
    {
        /// <summary>
        /// Supplies the Running flag, the evaluator whose Variables table holds per-variable OPC
        /// flags, and SetValue, which every write to a node parameter or terminal variable goes
        /// through.
        /// </summary>
        private CustomEditorExtendedParams	m_params;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private TextBox textBoxFALSE;
        private TextBox textBoxTRUE;
        private TPGSetup m_tpgsetup;                        // xml serializable version of tpg setup
        private FunctionNode m_node;                        // bool tpg function node
        private Button TPGButton;
        private Janus.Windows.EditControls.UIColorButton uiColorButtonFALSE;
        private Janus.Windows.EditControls.UIColorButton uiColorButtonTRUE;
        private Button btOk;
        private Button btCancel;
        private GroupBox bgTPGDefinition;
        private GroupBox gbRuntimeAttributes;
        private ComboBox cmbbyManualValue;
        private CheckBox chkbyManual;
        private CheckBox chkTPGOPCVisible;
        private Label label5;
        private CheckBox chkbyOutside;
        private CheckBox chkbyOPCVisible;
        private CheckBox chkbynOutside;
        private CheckBox chkbynOPCVisible;
        private Label label6;
        private ComboBox cmbbynManualValue;
        private CheckBox chkbynManual;
        private CheckBox cbForcedTimeVis;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// m_tpgsetup starts empty and is replaced on Load only if parsing succeeds; otherwise the
        /// rows keep their designer defaults.
        /// </summary>
        public BoolTPG(FunctionNode node, CustomEditorExtendedParams extended_params)
        {
            InitializeComponent();
            m_tpgsetup = new TPGSetup();
            m_node = node;
            m_params = extended_params;
            // Replaces the designer caption "Boolean TPG" as soon as the form is built.
            this.Text = SetCaptionText(node, extended_params);
            DisableControls();
        }

        /// <summary>
        /// For a node named "TPG1" whose description is named "Heating" this gives "TPG1 -
        /// Heating"; with no description it is just "TPG1".
        /// </summary>
        internal static string SetCaptionText(FunctionNode node, CustomEditorExtendedParams extended_params)
        {
            if (extended_params.NodeDescription != null)
                return string.Format("{0} - {1}", node.NodeName, extended_params.NodeDescription.Name);
            else
                return node.NodeName;
        }

        /// <summary>
        /// While running, only the terminal visibility, OPC visibility and forced-time checkboxes
        /// are locked; manual mode, manual values, labels and colors stay editable.
        /// </summary>
        private void DisableControls()
        {
            chkbyOutside.Enabled = !m_params.Running;
            chkbynOutside.Enabled = !m_params.Running;

            chkbyOPCVisible.Enabled = !m_params.Running;
            chkbynOPCVisible.Enabled = !m_params.Running;
            chkTPGOPCVisible.Enabled = !m_params.Running;

            cbForcedTimeVis.Enabled = !m_params.Running;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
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
            this.TPGButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxFALSE = new System.Windows.Forms.TextBox();
            this.textBoxTRUE = new System.Windows.Forms.TextBox();
            this.uiColorButtonFALSE = new Janus.Windows.EditControls.UIColorButton();
            this.uiColorButtonTRUE = new Janus.Windows.EditControls.UIColorButton();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.bgTPGDefinition = new System.Windows.Forms.GroupBox();
            this.gbRuntimeAttributes = new System.Windows.Forms.GroupBox();
            this.cbForcedTimeVis = new System.Windows.Forms.CheckBox();
            this.chkbynOutside = new System.Windows.Forms.CheckBox();
            this.chkbynOPCVisible = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cmbbynManualValue = new System.Windows.Forms.ComboBox();
            this.chkbynManual = new System.Windows.Forms.CheckBox();
            this.chkbyOutside = new System.Windows.Forms.CheckBox();
            this.chkbyOPCVisible = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cmbbyManualValue = new System.Windows.Forms.ComboBox();
            this.chkbyManual = new System.Windows.Forms.CheckBox();
            this.chkTPGOPCVisible = new System.Windows.Forms.CheckBox();
            this.bgTPGDefinition.SuspendLayout();
            this.gbRuntimeAttributes.SuspendLayout();
            this.SuspendLayout();
            // 
            // TPGButton
            // 
            this.TPGButton.Location = new System.Drawing.Point(42, 93);
            this.TPGButton.Name = "TPGButton";
            this.TPGButton.Size = new System.Drawing.Size(312, 23);
            this.TPGButton.TabIndex = 4;
            this.TPGButton.Text = "Time Program editor";
            this.TPGButton.Click += new System.EventHandler(this.TPGButton_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label1.Location = new System.Drawing.Point(7, 37);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 20);
            this.label1.TabIndex = 1;
            this.label1.Text = "False";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(7, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "True";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
            this.label3.Location = new System.Drawing.Point(39, 18);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 16);
            this.label3.TabIndex = 3;
            this.label3.Text = "Description";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(236, 18);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(75, 16);
            this.label4.TabIndex = 4;
            this.label4.Text = "Color";
            // 
            // textBoxFALSE
            // 
            this.textBoxFALSE.Location = new System.Drawing.Point(42, 37);
            this.textBoxFALSE.Name = "textBoxFALSE";
            this.textBoxFALSE.Size = new System.Drawing.Size(191, 20);
            this.textBoxFALSE.TabIndex = 0;
            this.textBoxFALSE.Text = "Off";
            // 
            // textBoxTRUE
            // 
            this.textBoxTRUE.Location = new System.Drawing.Point(42, 67);
            this.textBoxTRUE.Name = "textBoxTRUE";
            this.textBoxTRUE.Size = new System.Drawing.Size(191, 20);
            this.textBoxTRUE.TabIndex = 2;
            this.textBoxTRUE.Text = "On";
            // 
            // uiColorButtonFALSE
            // 
            this.uiColorButtonFALSE.ColorPicker.Location = new System.Drawing.Point(0, 0);
            this.uiColorButtonFALSE.ColorPicker.Name = "";
            this.uiColorButtonFALSE.ColorPicker.SelectedColor = System.Drawing.Color.Blue;
            this.uiColorButtonFALSE.ColorPicker.Size = new System.Drawing.Size(100, 100);
            this.uiColorButtonFALSE.ColorPicker.TabIndex = 0;
            this.uiColorButtonFALSE.ImageHorizontalAlignment = Janus.Windows.EditControls.ImageHorizontalAlignment.Right;
            this.uiColorButtonFALSE.Location = new System.Drawing.Point(239, 35);
            this.uiColorButtonFALSE.Name = "uiColorButtonFALSE";
            this.uiColorButtonFALSE.SelectedColor = System.Drawing.Color.Blue;
            this.uiColorButtonFALSE.Size = new System.Drawing.Size(115, 24);
            this.uiColorButtonFALSE.TabIndex = 1;
            this.uiColorButtonFALSE.Text = "uiColorButton1";
            this.uiColorButtonFALSE.TextHorizontalAlignment = Janus.Windows.EditControls.TextAlignment.Near;
            // 
            // uiColorButtonTRUE
            // 
            this.uiColorButtonTRUE.ColorPicker.Location = new System.Drawing.Point(0, 0);
            this.uiColorButtonTRUE.ColorPicker.Name = "";
            this.uiColorButtonTRUE.ColorPicker.SelectedColor = System.Drawing.Color.Red;
            this.uiColorButtonTRUE.ColorPicker.Size = new System.Drawing.Size(100, 100);
            this.uiColorButtonTRUE.ColorPicker.TabIndex = 0;
            this.uiColorButtonTRUE.ImageHorizontalAlignment = Janus.Windows.EditControls.ImageHorizontalAlignment.Right;
            this.uiColorButtonTRUE.Location = new System.Drawing.Point(239, 65);
            this.uiColorButtonTRUE.Name = "uiColorButtonTRUE";
            this.uiColorButtonTRUE.SelectedColor = System.Drawing.Color.Red;
            this.uiColorButtonTRUE.Size = new System.Drawing.Size(115, 24);
            this.uiColorButtonTRUE.TabIndex = 3;
            this.uiColorButtonTRUE.Text = "uiColorButton2";
            this.uiColorButtonTRUE.TextHorizontalAlignment = Janus.Windows.EditControls.TextAlignment.Near;
            // 
            // btOk
            // 
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Location = new System.Drawing.Point(220, 300);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 5;
            this.btOk.Text = "OK";
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(301, 300);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 6;
            this.btCancel.Text = "Cancel";
            // 
            // bgTPGDefinition
            // 
            this.bgTPGDefinition.Controls.Add(this.textBoxTRUE);
            this.bgTPGDefinition.Controls.Add(this.textBoxFALSE);
            this.bgTPGDefinition.Controls.Add(this.label3);
            this.bgTPGDefinition.Controls.Add(this.uiColorButtonTRUE);
            this.bgTPGDefinition.Controls.Add(this.TPGButton);
            this.bgTPGDefinition.Controls.Add(this.uiColorButtonFALSE);
            this.bgTPGDefinition.Controls.Add(this.label1);
            this.bgTPGDefinition.Controls.Add(this.label2);
            this.bgTPGDefinition.Controls.Add(this.label4);
            this.bgTPGDefinition.Location = new System.Drawing.Point(12, 12);
            this.bgTPGDefinition.Name = "bgTPGDefinition";
            this.bgTPGDefinition.Size = new System.Drawing.Size(364, 127);
            this.bgTPGDefinition.TabIndex = 0;
            this.bgTPGDefinition.TabStop = false;
            this.bgTPGDefinition.Text = "TPG definition";
            // 
            // gbRuntimeAttributes
            // 
            this.gbRuntimeAttributes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbRuntimeAttributes.Controls.Add(this.cbForcedTimeVis);
            this.gbRuntimeAttributes.Controls.Add(this.chkbynOutside);
            this.gbRuntimeAttributes.Controls.Add(this.chkbynOPCVisible);
            this.gbRuntimeAttributes.Controls.Add(this.label6);
            this.gbRuntimeAttributes.Controls.Add(this.cmbbynManualValue);
            this.gbRuntimeAttributes.Controls.Add(this.chkbynManual);
            this.gbRuntimeAttributes.Controls.Add(this.chkbyOutside);
            this.gbRuntimeAttributes.Controls.Add(this.chkbyOPCVisible);
            this.gbRuntimeAttributes.Controls.Add(this.label5);
            this.gbRuntimeAttributes.Controls.Add(this.cmbbyManualValue);
            this.gbRuntimeAttributes.Controls.Add(this.chkbyManual);
            this.gbRuntimeAttributes.Controls.Add(this.chkTPGOPCVisible);
            this.gbRuntimeAttributes.Location = new System.Drawing.Point(12, 155);
            this.gbRuntimeAttributes.Name = "gbRuntimeAttributes";
            this.gbRuntimeAttributes.Size = new System.Drawing.Size(364, 140);
            this.gbRuntimeAttributes.TabIndex = 1;
            this.gbRuntimeAttributes.TabStop = false;
            this.gbRuntimeAttributes.Text = "Runtime attributes";
            // 
            // cbForcedTimeVis
            // 
            this.cbForcedTimeVis.AutoSize = true;
            this.cbForcedTimeVis.Location = new System.Drawing.Point(165, 18);
            this.cbForcedTimeVis.Name = "cbForcedTimeVis";
            this.cbForcedTimeVis.Size = new System.Drawing.Size(124, 17);
            this.cbForcedTimeVis.TabIndex = 10;
            this.cbForcedTimeVis.Text = "Forced Time Outside";
            this.cbForcedTimeVis.UseVisualStyleBackColor = true;
            // 
            // chkbynOutside
            // 
            this.chkbynOutside.AutoSize = true;
            this.chkbynOutside.Location = new System.Drawing.Point(97, 114);
            this.chkbynOutside.Name = "chkbynOutside";
            this.chkbynOutside.Size = new System.Drawing.Size(62, 17);
            this.chkbynOutside.TabIndex = 6;
            this.chkbynOutside.Text = "Outside";
            this.chkbynOutside.UseVisualStyleBackColor = true;
            // 
            // chkbynOPCVisible
            // 
            this.chkbynOPCVisible.AutoSize = true;
            this.chkbynOPCVisible.Location = new System.Drawing.Point(10, 114);
            this.chkbynOPCVisible.Name = "chkbynOPCVisible";
            this.chkbynOPCVisible.Size = new System.Drawing.Size(81, 17);
            this.chkbynOPCVisible.TabIndex = 5;
            this.chkbynOPCVisible.Text = "OPC Visible";
            this.chkbynOPCVisible.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label6.Location = new System.Drawing.Point(7, 96);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(109, 15);
            this.label6.TabIndex = 8;
            this.label6.Text = "Output terminal \"byn\"";
            // 
            // cmbbynManualValue
            // 
            this.cmbbynManualValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbbynManualValue.FormattingEnabled = true;
            this.cmbbynManualValue.Items.AddRange(new object[] {
            "False",
            "True"});
            this.cmbbynManualValue.Location = new System.Drawing.Point(239, 112);
            this.cmbbynManualValue.Name = "cmbbynManualValue";
            this.cmbbynManualValue.Size = new System.Drawing.Size(115, 21);
            this.cmbbynManualValue.TabIndex = 9;
            // 
            // chkbynManual
            // 
            this.chkbynManual.AutoSize = true;
            this.chkbynManual.Location = new System.Drawing.Point(165, 114);
            this.chkbynManual.Name = "chkbynManual";
            this.chkbynManual.Size = new System.Drawing.Size(61, 17);
            this.chkbynManual.TabIndex = 7;
            this.chkbynManual.Text = "Manual";
            this.chkbynManual.UseVisualStyleBackColor = true;
            // 
            // chkbyOutside
            // 
            this.chkbyOutside.AutoSize = true;
            this.chkbyOutside.Location = new System.Drawing.Point(97, 66);
            this.chkbyOutside.Name = "chkbyOutside";
            this.chkbyOutside.Size = new System.Drawing.Size(62, 17);
            this.chkbyOutside.TabIndex = 2;
            this.chkbyOutside.Text = "Outside";
            this.chkbyOutside.UseVisualStyleBackColor = true;
            // 
            // chkbyOPCVisible
            // 
            this.chkbyOPCVisible.AutoSize = true;
            this.chkbyOPCVisible.Location = new System.Drawing.Point(10, 66);
            this.chkbyOPCVisible.Name = "chkbyOPCVisible";
            this.chkbyOPCVisible.Size = new System.Drawing.Size(81, 17);
            this.chkbyOPCVisible.TabIndex = 1;
            this.chkbyOPCVisible.Text = "OPC Visible";
            this.chkbyOPCVisible.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label5.Location = new System.Drawing.Point(7, 48);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(109, 15);
            this.label5.TabIndex = 3;
            this.label5.Text = "Output terminal \"by\"";
            // 
            // cmbbyManualValue
            // 
            this.cmbbyManualValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbbyManualValue.FormattingEnabled = true;
            this.cmbbyManualValue.Items.AddRange(new object[] {
            "False",
            "True"});
            this.cmbbyManualValue.Location = new System.Drawing.Point(239, 64);
            this.cmbbyManualValue.Name = "cmbbyManualValue";
            this.cmbbyManualValue.Size = new System.Drawing.Size(115, 21);
            this.cmbbyManualValue.TabIndex = 4;
            // 
            // chkbyManual
            // 
            this.chkbyManual.AutoSize = true;
            this.chkbyManual.Location = new System.Drawing.Point(165, 66);
            this.chkbyManual.Name = "chkbyManual";
            this.chkbyManual.Size = new System.Drawing.Size(61, 17);
            this.chkbyManual.TabIndex = 3;
            this.chkbyManual.Text = "Manual";
            this.chkbyManual.UseVisualStyleBackColor = true;
            // 
            // chkTPGOPCVisible
            // 
            this.chkTPGOPCVisible.AutoSize = true;
            this.chkTPGOPCVisible.Location = new System.Drawing.Point(10, 18);
            this.chkTPGOPCVisible.Name = "chkTPGOPCVisible";
            this.chkTPGOPCVisible.Size = new System.Drawing.Size(106, 17);
            this.chkTPGOPCVisible.TabIndex = 0;
            this.chkTPGOPCVisible.Text = "TPG OPC Visible";
            this.chkTPGOPCVisible.UseVisualStyleBackColor = true;
            // 
            // BoolTPG
            // 
            this.AcceptButton = this.btOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(380, 326);
            this.Controls.Add(this.gbRuntimeAttributes);
            this.Controls.Add(this.bgTPGDefinition);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BoolTPG";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Boolean TPG";
            this.Load += new System.EventHandler(this.BoolTPG_Load);
            this.bgTPGDefinition.ResumeLayout(false);
            this.bgTPGDefinition.PerformLayout();
            this.gbRuntimeAttributes.ResumeLayout(false);
            this.gbRuntimeAttributes.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private void BoolTPG_Load(object sender, System.EventArgs e)
        {
            // fill attributes set in new-style params
            FillRuntimeAttributes();

            // fill in xml from FunctionNode
            try
            {
                string setup_xml = m_node.Parameters["inner_string"].DefaultValue.GetStringValue(null);
                // On any exception a message box is shown and m_tpgsetup keeps its empty value
                // from the constructor, so the loop below does nothing.
                m_tpgsetup = TPGSetupToXMLStringConversions.LoadTPGSetupItems(setup_xml);
            }
            catch(System.Exception ex)
            {
                MessageBox.Show("BoolTPG_Load: problem during transforming FunctionNode to TPGSetup! " + ex.Message);
            }

            // Reads at most the first two selector items; missing items are skipped.
            // Each is matched by its value text, case-insensitively, so the order in the XML does
            // not matter. An item whose value is neither "false" nor "true" is ignored, and its
            // box keeps the designer default ("Off"/Blue or "On"/Red).
            for (int i = 0; i < 2 && i < m_tpgsetup.SelectorItems.Count; ++i)
            {
                TPGSetup.SelectorItem si = m_tpgsetup.SelectorItems[i] as TPGSetup.SelectorItem;
                object selector_value = si.Value;
                string value_text = selector_value.ToString();
                
                if (value_text.ToUpper() == "FALSE")
                {
                    textBoxFALSE.Text = si.Label;
                    // The stored integer is the ARGB value, so alpha included, and it round-trips
                    // with ToArgb in SaveXMLString.
                    this.uiColorButtonFALSE.SelectedColor = Color.FromArgb(si.ColorARGB);
                    continue;
                }

                if (value_text.ToUpper() == "TRUE")
                {
                    textBoxTRUE.Text = si.Label;
                    this.uiColorButtonTRUE.SelectedColor = Color.FromArgb(si.ColorARGB);
                    continue;
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no node or evaluator. All exceptions are swallowed, so a
        /// failure partway leaves earlier controls filled and later ones at their designer
        /// defaults.
        /// </summary>
        private void FillRuntimeAttributes()
        {
            try
            {
                if (m_node != null && m_params.Eval != null)
                {
                    IVariable tpg_var = m_node.Parameters["TPG"].DefaultValue;
                    VariableItem tpg_item = m_params.Eval.Variables[tpg_var.GUID];
                    if(tpg_item != null)
                    {
                        chkTPGOPCVisible.Checked = tpg_item.OPCVisible;
                    }
                    // The checkbox mirrors whether the node's "f_time" input terminal is visible.
                    cbForcedTimeVis.Checked = m_node.Inputs["f_time"].Status == TerminalStatus.Visible ? true : false;
                    SetOutputControls("by", chkbyOutside, chkbyManual, cmbbyManualValue, chkbyOPCVisible);
                    SetOutputControls("byn", chkbynOutside, chkbynManual, cmbbynManualValue, chkbynOPCVisible);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// If the named terminal is not an output terminal, the cast yields null and the controls
        /// are left untouched.
        /// </summary>
        private void SetOutputControls(string term_name, CheckBox visibility_check_box, 
            CheckBox manual_mode, ComboBox manual_value, CheckBox opc_visibility)
        {
            OutputTerminal term = Terminal.SafeTypeCastToOutputTerminal(m_node.Outputs[term_name]);
            if (term != null)
            {
                visibility_check_box.Checked = (term.Status == TerminalStatus.Visible ? true : false);
                // Any mode value above zero counts as manual; ApplyToOutput writes 1 or 0.
                manual_mode.Checked = (term.OutputMode.GetInt64Value() > 0 ? true : false);
                // Index 1 is "True" and 0 is "False", matching the order of the combo box items.
                manual_value.SelectedIndex = term.DefaultValue.GetBoolValue() ? 1 : 0;
                // Either lookup may give null; SetOutputOPCVisibility treats null as not visible.
                VariableItem mode_item = m_params.Eval.Variables[term.OutputMode.GUID];
                VariableItem value_item = m_params.Eval.Variables[term.DefaultValue.GUID];
                SetOutputOPCVisibility(mode_item, value_item, opc_visibility);
            }
        }

        /// <summary>
        /// The single checkbox is checked if either the mode or the value variable is OPC-visible.
        /// For example, mode visible and value hidden gives checked, and both missing gives
        /// unchecked.
        /// </summary>
        internal static void SetOutputOPCVisibility(VariableItem mode_item, VariableItem value_item, CheckBox opc_visibility)
        {
            opc_visibility.Checked = false;
            if (mode_item != null)
                opc_visibility.Checked |= mode_item.OPCVisible;
            if (value_item != null)
                opc_visibility.Checked |= value_item.OPCVisible;
        }

        /// <summary>
        /// Mirrors FillRuntimeAttributes in the other direction, with the same null guard and the
        /// same swallowing of exceptions.
        /// </summary>
        private void ApplyRuntimeAttributes()
        {
            try
            {
                if (m_node != null && m_params.Eval != null)
                {
                    IVariable tpg_var = m_node.Parameters["TPG"].DefaultValue;
                    VariableItem tpg_item = m_params.Eval.Variables[tpg_var.GUID];

                    IVariable inner_var = m_node.Parameters["inner_string"].DefaultValue;
                    VariableItem inner_item = m_params.Eval.Variables[inner_var.GUID];

                    if (tpg_item != null)
                    {
                        tpg_item.OPCVisible = chkTPGOPCVisible.Checked;
                        // The XML parameter's variable is given the same OPC flag as the time
                        // program variable, but only when the time program variable was found.
                        inner_item.OPCVisible = chkTPGOPCVisible.Checked;
                    }
                    m_node.Inputs["f_time"].Status = cbForcedTimeVis.Checked ? TerminalStatus.Visible : TerminalStatus.Hidden;

                    ApplyToOutput("by", chkbyOutside, chkbyManual, cmbbyManualValue, chkbyOPCVisible);
                    ApplyToOutput("byn", chkbynOutside, chkbynManual, cmbbynManualValue, chkbynOPCVisible);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// One OPC checkbox is written to the mode, value and linked variables alike, so reading
        /// the mode and value back with the OR in SetOutputOPCVisibility reproduces the same state.
        /// </summary>
        private void ApplyToOutput(string term_name, CheckBox visibility_check_box,
            CheckBox manual_mode, ComboBox manual_value, CheckBox opc_visibility)
        {
            OutputTerminal term = Terminal.SafeTypeCastToOutputTerminal(m_node.Outputs[term_name]);
            if (term != null)
            {
                term.Status = visibility_check_box.Checked ? TerminalStatus.Visible : TerminalStatus.Hidden;
                // The last argument is false here as at every SetValue call in this dialog.
                m_params.SetValue(term.OutputMode, manual_mode.Checked ? 1 : 0, false);
                // Index 0 gives false; any other index, including -1 when nothing is selected,
                // gives true.
                m_params.SetValue(term.DefaultValue, manual_value.SelectedIndex == 0 ? false : true, false);
                VariableItem mode_item = m_params.Eval.Variables[term.OutputMode.GUID];
                VariableItem value_item = m_params.Eval.Variables[term.DefaultValue.GUID];
                if(mode_item != null)
                    mode_item.OPCVisible = opc_visibility.Checked;
                if(value_item != null)
                    value_item.OPCVisible = opc_visibility.Checked;
                // The linked variable is written here but is not read back by SetOutputControls.
                VariableItem linked_item = m_params.Eval.Variables[term.Variable.GUID];
                if (linked_item != null)
                    linked_item.OPCVisible = opc_visibility.Checked;
            }
        }

        /// <summary>
        /// Returns the XML, or "" when the two colors are equal; callers use "" to recognise that
        /// case.
        /// </summary>
        private string SaveXMLString()
        {
            // The list is rebuilt from scratch with exactly two items, false first and then true,
            // whatever the loaded XML held.
            m_tpgsetup.SelectorItems.Clear();
            m_tpgsetup.SelectorItems.Add(new TPGSetup.SelectorItem(false, textBoxFALSE.Text, this.uiColorButtonFALSE.SelectedColor.ToArgb()));
            m_tpgsetup.SelectorItems.Add(new TPGSetup.SelectorItem(true, textBoxTRUE.Text, this.uiColorButtonTRUE.SelectedColor.ToArgb()));
            
            // The check runs after the list is rebuilt, so on a conflict m_tpgsetup already holds
            // the new rows but nothing is written to the node.
            if (this.uiColorButtonFALSE.SelectedColor == this.uiColorButtonTRUE.SelectedColor)
            {
                MessageBox.Show("Colors cannot coincide, please make them different!");
                return "";
            }

            string setup_xml = TPGSetupToXMLStringConversions.SaveTPGSetupItems(m_tpgsetup);
            // This updates the node's stored XML immediately, so pressing the time program button
            // writes it even if the dialog is later cancelled.
            m_params.SetValue(m_node.Parameters["inner_string"].DefaultValue, setup_xml, false);

            return setup_xml;
        }

        /// <summary>
        /// If the colors coincide, SaveXMLString has already shown its message and the editor is
        /// opened with an empty setup string.
        /// </summary>
        private void TPGButton_Click(object sender, System.EventArgs e)
        {
            //store current xml
            string setup_xml = SaveXMLString();

            // The editor starts from the node's current time program value together with the setup
            // XML just saved.
            TPGEditor tpg_ed = new TPGEditor((m_node.Parameters["TPG"].DefaultValue as TPGVariable).GetTPGValue(), setup_xml);
            if (tpg_ed.ShowDialog() == DialogResult.OK)
            {
                // The edited time program is stored only when the editor closes with OK.
                m_params.SetValue(m_node.Parameters["TPG"].DefaultValue, tpg_ed.EditedTPGValue, false);
            }
        }

        /// <summary>
        /// btOk's DialogResult is OK, so the form closes unless it is reset to None here.
        /// </summary>
        private void btOk_Click(object sender, System.EventArgs e)
        {
            // Runtime attributes are applied before the color check, so they stay applied even
            // when the dialog remains open on a color conflict.
            ApplyRuntimeAttributes();
            if (SaveXMLString() == "")
                this.DialogResult = DialogResult.None;
        }
    }
}
