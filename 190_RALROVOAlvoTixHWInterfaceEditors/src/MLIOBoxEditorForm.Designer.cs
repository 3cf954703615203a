using System.Windows.Forms;
using Data = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    public class MLIOBoxEditorForm : Form
    {
        internal static int LastSelectedTabIndex = 0;
        Data.CommunicationVariable[] m_EditedCommunicationVariables;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Button btCancel;
        private Button btOK;
        private TextBox tbAI4;
        private TextBox tbAI3;
        private TextBox tbAI2;
        private Janus.Windows.UI.Tab.UITab tbMMIOModule;
        private Janus.Windows.UI.Tab.UITabPage pgDO;
        internal ModbusWriteLimitationsAndTransforms writeLimitsDO;
        private TextBox tbDO2;
        private TextBox tbDO1;
        private Label label9;
        private Label label10;
        private Janus.Windows.UI.Tab.UITabPage pgAI;
        internal ModbusWriteLimitationsAndTransforms writeLimitsAI;
        private TextBox tbAI1;
        private Label label12;
        private Label label16;
        private Label label17;
        private Label label18;
        private Janus.Windows.UI.Tab.UITabPage pgAO;
        internal ModbusWriteLimitationsAndTransforms writeLimitsAO;
        private TextBox tbAO1;
        private Label label25;
        internal Janus.Windows.GridEX.EditControls.IntegerUpDown nmModuleAddress;
        private Label label8;
        internal TextBox[] m_DOTtbs;
        internal TextBox[] m_AITbs;
        internal TextBox[] m_AOTbs;

        public MLIOBoxEditorForm(Data.CommunicationVariable[] editedCommunicationVariables, HelperEditDelegates editDelegates)
        {
            this.InitializeComponent();

            this.tbMMIOModule.SelectedIndex = LastSelectedTabIndex;
            m_DOTtbs = new TextBox[2] { tbDO1, tbDO2 };
            m_AITbs = new TextBox[4] { tbAI1, tbAI2, tbAI3, tbAI4 };
            m_AOTbs = new TextBox[1] { tbAO1 };

            m_EditedCommunicationVariables = editedCommunicationVariables;

            SetupWriteLimitsVisibility(editDelegates);
        }

        private void SetupWriteLimitsVisibility(HelperEditDelegates editDelegates)

        {
            // DO part
            writeLimitsDO.tbExtraProperties.TabPages.Remove(writeLimitsDO.pgAnalogTransformations);
            writeLimitsDO.tbExtraProperties.TabPages.Remove(writeLimitsDO.pgDigitalTransformations);
            for (int i = 0; i < 2; i++)
            {
                writeLimitsDO.m_chk_freq[i].Visible = true;
                writeLimitsDO.m_nm_frequencies[i].Visible = true;
            }

            // AI part
            writeLimitsAI.tbExtraProperties.TabPages.Remove(writeLimitsAI.pgWriteLimitations);
            writeLimitsAI.tbExtraProperties.TabPages.Remove(writeLimitsAI.pgDigitalTransformations);
            writeLimitsAI.AnalogVariables = GetAnalogVariables(2, 4);
            writeLimitsAI.EditDelegates = editDelegates;
            writeLimitsAI.FillTransformationCombos(DeviceType.MLIO);

            for (int i = 0; i < 4; i++)
            {
                writeLimitsAI.m_trans_combos[i].Visible = true;
                writeLimitsAI.m_input_buttons[i].Visible = true;
                writeLimitsAI.m_trans_combos[i].Items.AddRange(new TransformationNodeWrapper[]{
                    new TransformationNodeWrapper("0..100 (0..10 V)", "VOLT100_AI_TRANS", 2, MCIOBoxEditorForm.CreateAIVoltageTransform100()),
                    new TransformationNodeWrapper("0..10 V", "V0..10", 2, null),
                    new TransformationNodeWrapper("0..10000 (0..10 V) user transform", "", 2, null),
                    new TransformationNodeWrapper("0..50000 (0..5000 Ohm) user transform", "", 3, null)});


            }

            // AO part
            writeLimitsAO.tbExtraProperties.TabPages.Remove(writeLimitsAO.pgDigitalTransformations);
            writeLimitsAO.AnalogVariables = GetAnalogVariables(6, 1);
            writeLimitsAO.EditDelegates = editDelegates;
            writeLimitsAO.lbWriteHysteresis.Visible = true;
            for (int i = 0; i < 1; i++)
            {
                writeLimitsAO.m_chk_freq[i].Visible = true;
                writeLimitsAO.m_input_buttons[i].Visible = true;
                writeLimitsAO.m_nm_frequencies[i].Visible = true;
                writeLimitsAO.m_chk_hysteresis[i].Visible = true;
                writeLimitsAO.m_nm_hysteresies[i].Visible = true;

                writeLimitsAO.m_trans_combos[i].Visible = true;

                writeLimitsAO.m_trans_combos[i].Items.Clear();
                writeLimitsAO.m_trans_combos[i].Items.AddRange(new TransformationNodeWrapper[]{
                    new TransformationNodeWrapper("0..10 (0..10 V)", "VOLTS_10_TO_10", 0, CreateAOVoltageTransform10_TO_10()),
                    new TransformationNodeWrapper("0..100 (0..10 V)", "VOLT_10_TO_100_TRANS", 0, CreateAOVoltageTransform10_TO_100()),
                    new TransformationNodeWrapper("0..100 user transform (0..10 V)", "", 0, null)});
            }
            
        }

        internal static Data.LinearInterpolation CreateAOVoltageTransform10_TO_10()
        {
            Data.LinearInterpolation result = new Data.LinearInterpolation();
            result.AddPoint(new Data.InterpolationPoint(-10, 0));
            result.AddPoint(new Data.InterpolationPoint(0, 0));
            result.AddPoint(new Data.InterpolationPoint(100, 10));
            result.AddPoint(new Data.InterpolationPoint(110, 10));
            return result;
        }

        internal static Data.LinearInterpolation CreateAOVoltageTransform10_TO_100()
        {
            Data.LinearInterpolation result = new Data.LinearInterpolation();
            result.AddPoint(new Data.InterpolationPoint(-10, 0));
            result.AddPoint(new Data.InterpolationPoint(0, 0));
            result.AddPoint(new Data.InterpolationPoint(100, 100));
            result.AddPoint(new Data.InterpolationPoint(110, 100));
            return result;
        }

        private Data.CommunicationVariable[] GetAnalogVariables(int index, int count)
        {
            Data.CommunicationVariable[] result = new Data.CommunicationVariable[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = m_EditedCommunicationVariables[i + index];
            }

            return result;
        }

        private void MMIOBoxEditorForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            LastSelectedTabIndex = this.tbMMIOModule.SelectedIndex;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.tbAI4 = new System.Windows.Forms.TextBox();
            this.tbAI3 = new System.Windows.Forms.TextBox();
            this.tbAI2 = new System.Windows.Forms.TextBox();
            this.tbMMIOModule = new Janus.Windows.UI.Tab.UITab();
            this.pgDO = new Janus.Windows.UI.Tab.UITabPage();
            this.writeLimitsDO = new RALROVO.AlvoTix.HW.Interface.Editors.Caldelio.ModbusWriteLimitationsAndTransforms();
            this.tbDO2 = new System.Windows.Forms.TextBox();
            this.tbDO1 = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.pgAI = new Janus.Windows.UI.Tab.UITabPage();
            this.writeLimitsAI = new RALROVO.AlvoTix.HW.Interface.Editors.Caldelio.ModbusWriteLimitationsAndTransforms();
            this.tbAI1 = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.pgAO = new Janus.Windows.UI.Tab.UITabPage();
            this.writeLimitsAO = new RALROVO.AlvoTix.HW.Interface.Editors.Caldelio.ModbusWriteLimitationsAndTransforms();
            this.tbAO1 = new System.Windows.Forms.TextBox();
            this.label25 = new System.Windows.Forms.Label();
            this.nmModuleAddress = new Janus.Windows.GridEX.EditControls.IntegerUpDown();
            this.label8 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.tbMMIOModule)).BeginInit();
            this.tbMMIOModule.SuspendLayout();
            this.pgDO.SuspendLayout();
            this.pgAI.SuspendLayout();
            this.pgAO.SuspendLayout();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(456, 320);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 13;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(376, 320);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 12;
            this.btOK.Text = "OK";
            // 
            // tbAI4
            // 
            this.tbAI4.Location = new System.Drawing.Point(104, 136);
            this.tbAI4.Name = "tbAI4";
            this.tbAI4.Size = new System.Drawing.Size(168, 20);
            this.tbAI4.TabIndex = 3;
            this.tbAI4.Text = "AI 4";
            // 
            // tbAI3
            // 
            this.tbAI3.Location = new System.Drawing.Point(104, 112);
            this.tbAI3.Name = "tbAI3";
            this.tbAI3.Size = new System.Drawing.Size(168, 20);
            this.tbAI3.TabIndex = 2;
            this.tbAI3.Text = "AI 3";
            // 
            // tbAI2
            // 
            this.tbAI2.Location = new System.Drawing.Point(104, 88);
            this.tbAI2.Name = "tbAI2";
            this.tbAI2.Size = new System.Drawing.Size(168, 20);
            this.tbAI2.TabIndex = 1;
            this.tbAI2.Text = "AI 2";
            // 
            // tbMMIOModule
            // 
            this.tbMMIOModule.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbMMIOModule.Location = new System.Drawing.Point(0, 32);
            this.tbMMIOModule.Name = "tbMMIOModule";
            this.tbMMIOModule.Size = new System.Drawing.Size(536, 280);
            this.tbMMIOModule.TabIndex = 18;
            this.tbMMIOModule.TabPages.AddRange(new Janus.Windows.UI.Tab.UITabPage[] {
                    this.pgDO,
                    this.pgAI,
                    this.pgAO});
            this.tbMMIOModule.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Office2007;
            // 
            // pgDO
            // 
            this.pgDO.Controls.Add(this.writeLimitsDO);
            this.pgDO.Controls.Add(this.tbDO2);
            this.pgDO.Controls.Add(this.tbDO1);
            this.pgDO.Controls.Add(this.label9);
            this.pgDO.Controls.Add(this.label10);
            this.pgDO.Location = new System.Drawing.Point(1, 21);
            this.pgDO.Name = "pgDO";
            this.pgDO.Size = new System.Drawing.Size(532, 256);
            this.pgDO.TabStop = true;
            this.pgDO.Text = "2x DO";
            // 
            // writeLimitsDO
            // 
            this.writeLimitsDO.Location = new System.Drawing.Point(278, 9);
            this.writeLimitsDO.Name = "writeLimitsDO";
            this.writeLimitsDO.Size = new System.Drawing.Size(248, 248);
            this.writeLimitsDO.TabIndex = 45;
            this.writeLimitsDO.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Standard;
            // 
            // tbDO2
            // 
            this.tbDO2.Location = new System.Drawing.Point(104, 88);
            this.tbDO2.Name = "tbDO2";
            this.tbDO2.Size = new System.Drawing.Size(168, 20);
            this.tbDO2.TabIndex = 1;
            this.tbDO2.Text = "DO 2";
            // 
            // tbDO1
            // 
            this.tbDO1.Location = new System.Drawing.Point(104, 64);
            this.tbDO1.Name = "tbDO1";
            this.tbDO1.Size = new System.Drawing.Size(168, 20);
            this.tbDO1.TabIndex = 0;
            this.tbDO1.Text = "DO 1";
            // 
            // label9
            // 
            this.label9.BackColor = System.Drawing.Color.Transparent;
            this.label9.Location = new System.Drawing.Point(8, 64);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(128, 16);
            this.label9.TabIndex = 33;
            this.label9.Text = "DO 1";
            // 
            // label10
            // 
            this.label10.BackColor = System.Drawing.Color.Transparent;
            this.label10.Location = new System.Drawing.Point(8, 88);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(128, 16);
            this.label10.TabIndex = 35;
            this.label10.Text = "DO 2";
            // 
            // pgAI
            // 
            this.pgAI.Controls.Add(this.writeLimitsAI);
            this.pgAI.Controls.Add(this.tbAI4);
            this.pgAI.Controls.Add(this.tbAI3);
            this.pgAI.Controls.Add(this.tbAI2);
            this.pgAI.Controls.Add(this.tbAI1);
            this.pgAI.Controls.Add(this.label12);
            this.pgAI.Controls.Add(this.label16);
            this.pgAI.Controls.Add(this.label17);
            this.pgAI.Controls.Add(this.label18);
            this.pgAI.Location = new System.Drawing.Point(1, 21);
            this.pgAI.Name = "pgAI";
            this.pgAI.Size = new System.Drawing.Size(532, 256);
            this.pgAI.TabStop = true;
            this.pgAI.Text = "4x AI";
            // 
            // writeLimitsAI
            // 
            this.writeLimitsAI.Location = new System.Drawing.Point(281, 9);
            this.writeLimitsAI.Name = "writeLimitsAI";
            this.writeLimitsAI.Size = new System.Drawing.Size(248, 248);
            this.writeLimitsAI.TabIndex = 45;
            this.writeLimitsAI.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Standard;
            // 
            // tbAI1
            // 
            this.tbAI1.Location = new System.Drawing.Point(104, 64);
            this.tbAI1.Name = "tbAI1";
            this.tbAI1.Size = new System.Drawing.Size(168, 20);
            this.tbAI1.TabIndex = 0;
            this.tbAI1.Text = "AI 1";
            // 
            // label12
            // 
            this.label12.BackColor = System.Drawing.Color.Transparent;
            this.label12.Location = new System.Drawing.Point(8, 137);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(128, 16);
            this.label12.TabIndex = 40;
            this.label12.Text = "AI 4";
            // 
            // label16
            // 
            this.label16.BackColor = System.Drawing.Color.Transparent;
            this.label16.Location = new System.Drawing.Point(8, 113);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(128, 16);
            this.label16.TabIndex = 37;
            this.label16.Text = "AI 3";
            // 
            // label17
            // 
            this.label17.BackColor = System.Drawing.Color.Transparent;
            this.label17.Location = new System.Drawing.Point(8, 65);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(128, 16);
            this.label17.TabIndex = 33;
            this.label17.Text = "AI 1";
            // 
            // label18
            // 
            this.label18.BackColor = System.Drawing.Color.Transparent;
            this.label18.Location = new System.Drawing.Point(8, 89);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(128, 16);
            this.label18.TabIndex = 35;
            this.label18.Text = "AI 2";
            // 
            // pgAO
            // 
            this.pgAO.Controls.Add(this.writeLimitsAO);
            this.pgAO.Controls.Add(this.tbAO1);
            this.pgAO.Controls.Add(this.label25);
            this.pgAO.Location = new System.Drawing.Point(1, 21);
            this.pgAO.Name = "pgAO";
            this.pgAO.Size = new System.Drawing.Size(532, 256);
            this.pgAO.TabStop = true;
            this.pgAO.Text = "1x AO";
            // 
            // writeLimitsAO
            // 
            this.writeLimitsAO.Location = new System.Drawing.Point(276, 10);
            this.writeLimitsAO.Name = "writeLimitsAO";
            this.writeLimitsAO.Outputs = true;
            this.writeLimitsAO.Size = new System.Drawing.Size(248, 248);
            this.writeLimitsAO.TabIndex = 42;
            this.writeLimitsAO.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Standard;
            // 
            // tbAO1
            // 
            this.tbAO1.Location = new System.Drawing.Point(104, 64);
            this.tbAO1.Name = "tbAO1";
            this.tbAO1.Size = new System.Drawing.Size(168, 20);
            this.tbAO1.TabIndex = 0;
            this.tbAO1.Text = "AO 1";
            // 
            // label25
            // 
            this.label25.BackColor = System.Drawing.Color.Transparent;
            this.label25.Location = new System.Drawing.Point(8, 65);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(128, 16);
            this.label25.TabIndex = 33;
            this.label25.Text = "AO 1";
            // 
            // nmModuleAddress
            // 
            this.nmModuleAddress.Location = new System.Drawing.Point(128, 6);
            this.nmModuleAddress.Maximum = 255;
            this.nmModuleAddress.Name = "nmModuleAddress";
            this.nmModuleAddress.Size = new System.Drawing.Size(48, 20);
            this.nmModuleAddress.TabIndex = 17;
            this.nmModuleAddress.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            this.nmModuleAddress.Value = 1;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(8, 8);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(128, 16);
            this.label8.TabIndex = 19;
            this.label8.Text = "Module address";
            // 
            // MLIOBoxEditorForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(538, 351);
            this.Controls.Add(this.tbMMIOModule);
            this.Controls.Add(this.nmModuleAddress);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MLIOBoxEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Caldelio MLIO module";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MMIOBoxEditorForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.tbMMIOModule)).EndInit();
            this.tbMMIOModule.ResumeLayout(false);
            this.pgDO.ResumeLayout(false);
            this.pgDO.PerformLayout();
            this.pgAI.ResumeLayout(false);
            this.pgAI.PerformLayout();
            this.pgAO.ResumeLayout(false);
            this.pgAO.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
