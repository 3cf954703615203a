/*
 * Shows a fixed-size dialog for editing four integer performance settings, and hands them back as
 * a PerformanceParameters value. The constructor builds the controls and loads the given values.
 * GetPerformanceParameters reads the edited values back. Each setting pairs a numeric box with a
 * "Use default" check box, and event handlers keep the two in step: ticking the box writes the
 * default, and any change to the number ticks or clears the box by comparing it with the default.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.ConfigTool.WinForms
{
    public class PerformanceSettingsForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// These are the defaults that the "Use default" boxes write, and the values compared when
        /// loading and on every change. The suffix gives the unit: milliseconds for execution
        /// sleep, seconds for the rest.
        /// </summary>
        private const int EXECUTION_TIME_DEFAULT_MS = 10;
        private const int EVALUATION_TIMEOUT_DEFAULT_S = 5;
        private const int MIN_COMM_PENALTY_DEFAULT_S = 1;
        private const int MAX_COMM_PENALTY_DEFAULT_S = 60;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.GroupBox gbTiming;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkExecutionSleepDefault;
        /// <summary>
        /// One tooltip component serves all labels and numeric boxes. It is created inside the
        /// components container, so Dispose releases it.
        /// </summary>
        private System.Windows.Forms.ToolTip ttExecutionSleep;
        private System.Windows.Forms.NumericUpDown udExecutionSleepTime;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown udEvaluationTimeout;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox chkEvaluationTimeoutDefault;
        private GroupBox gbCommunicationSettings;
        private Label label7;
        private NumericUpDown nmMaxCommPenalty;
        private Label label8;
        private CheckBox cbUseDefaultMaxCommPenalty;
        private Label label5;
        private NumericUpDown nmMinCommPenalty;
        private Label label6;
        private CheckBox cbUseDefaultMinCommPenalty;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first, because it creates the controls and wires the
        /// handlers that FillControls depends on to sync each box with its value.
        /// </summary>
        public PerformanceSettingsForm(PerformanceParameters settings)
        {
            InitializeComponent();
            FillControls(settings);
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
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.gbTiming = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.udEvaluationTimeout = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.chkEvaluationTimeoutDefault = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.udExecutionSleepTime = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.chkExecutionSleepDefault = new System.Windows.Forms.CheckBox();
            this.ttExecutionSleep = new System.Windows.Forms.ToolTip(this.components);
            this.gbCommunicationSettings = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.nmMinCommPenalty = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.cbUseDefaultMinCommPenalty = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.nmMaxCommPenalty = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.cbUseDefaultMaxCommPenalty = new System.Windows.Forms.CheckBox();
            this.gbTiming.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udEvaluationTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udExecutionSleepTime)).BeginInit();
            this.gbCommunicationSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nmMinCommPenalty)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nmMaxCommPenalty)).BeginInit();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(344, 177);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 23;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(262, 177);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 22;
            this.btOK.Text = "OK";
            // 
            // gbTiming
            // 
            this.gbTiming.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbTiming.Controls.Add(this.label3);
            this.gbTiming.Controls.Add(this.udEvaluationTimeout);
            this.gbTiming.Controls.Add(this.label4);
            this.gbTiming.Controls.Add(this.chkEvaluationTimeoutDefault);
            this.gbTiming.Controls.Add(this.label2);
            this.gbTiming.Controls.Add(this.udExecutionSleepTime);
            this.gbTiming.Controls.Add(this.label1);
            this.gbTiming.Controls.Add(this.chkExecutionSleepDefault);
            this.gbTiming.Location = new System.Drawing.Point(8, 8);
            this.gbTiming.Name = "gbTiming";
            this.gbTiming.Size = new System.Drawing.Size(411, 78);
            this.gbTiming.TabIndex = 24;
            this.gbTiming.TabStop = false;
            this.gbTiming.Text = "Timing and priorities";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(251, 44);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 16);
            this.label3.TabIndex = 9;
            this.label3.Text = "[s]";
            // 
            // udEvaluationTimeout
            // 
            this.udEvaluationTimeout.Location = new System.Drawing.Point(171, 44);
            this.udEvaluationTimeout.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.udEvaluationTimeout.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.udEvaluationTimeout.Name = "udEvaluationTimeout";
            this.udEvaluationTimeout.Size = new System.Drawing.Size(80, 20);
            this.udEvaluationTimeout.TabIndex = 8;
            this.ttExecutionSleep.SetToolTip(this.udEvaluationTimeout, "Specifies the sleep time in milliseconds that occurrs after every computational c" +
                    "ycle. Operatin system doesn\'t guarantee that the waiting time will be exact.");
            this.udEvaluationTimeout.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.udEvaluationTimeout.ValueChanged += new System.EventHandler(this.udEvaluationTimeout_ValueChanged);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 45);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(136, 16);
            this.label4.TabIndex = 7;
            this.label4.Text = "Evaluation startup timeout";
            this.ttExecutionSleep.SetToolTip(this.label4, "The communication with IO starts first. This value specifies the maximal time in s" +
                    "econds that the evaluation will wait for all the data to be read from IO.");
            // 
            // chkEvaluationTimeoutDefault
            // 
            this.chkEvaluationTimeoutDefault.Location = new System.Drawing.Point(299, 44);
            this.chkEvaluationTimeoutDefault.Name = "chkEvaluationTimeoutDefault";
            this.chkEvaluationTimeoutDefault.Size = new System.Drawing.Size(104, 16);
            this.chkEvaluationTimeoutDefault.TabIndex = 6;
            this.chkEvaluationTimeoutDefault.Text = "Use default";
            this.chkEvaluationTimeoutDefault.CheckedChanged += new System.EventHandler(this.chkEvaluationTimeoutDefault_CheckedChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(251, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(36, 16);
            this.label2.TabIndex = 5;
            this.label2.Text = "[ms]";
            // 
            // udExecutionSleepTime
            // 
            this.udExecutionSleepTime.Location = new System.Drawing.Point(171, 18);
            this.udExecutionSleepTime.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.udExecutionSleepTime.Name = "udExecutionSleepTime";
            this.udExecutionSleepTime.Size = new System.Drawing.Size(80, 20);
            this.udExecutionSleepTime.TabIndex = 4;
            this.ttExecutionSleep.SetToolTip(this.udExecutionSleepTime, "Specifies the sleep time in milliseconds that occurrs after every computational c" +
                    "ycle. Operatin system doesn\'t guarantee that the waiting time will be exact.");
            this.udExecutionSleepTime.ValueChanged += new System.EventHandler(this.udExecutionSleepTime_ValueChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "Execution step sleep";
            this.ttExecutionSleep.SetToolTip(this.label1, "Specifies the sleep time in milliseconds that occurrs after every computational c" +
                    "ycle. Operatin system doesn\'t guarantee that the waiting time will be exact.");
            // 
            // chkExecutionSleepDefault
            // 
            this.chkExecutionSleepDefault.Location = new System.Drawing.Point(299, 20);
            this.chkExecutionSleepDefault.Name = "chkExecutionSleepDefault";
            this.chkExecutionSleepDefault.Size = new System.Drawing.Size(104, 16);
            this.chkExecutionSleepDefault.TabIndex = 0;
            this.chkExecutionSleepDefault.Text = "Use default";
            this.chkExecutionSleepDefault.CheckedChanged += new System.EventHandler(this.chkExecutionSleepDefault_CheckedChanged);
            // 
            // gbCommunicationSettings
            // 
            this.gbCommunicationSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbCommunicationSettings.Controls.Add(this.label7);
            this.gbCommunicationSettings.Controls.Add(this.nmMaxCommPenalty);
            this.gbCommunicationSettings.Controls.Add(this.label8);
            this.gbCommunicationSettings.Controls.Add(this.cbUseDefaultMaxCommPenalty);
            this.gbCommunicationSettings.Controls.Add(this.label5);
            this.gbCommunicationSettings.Controls.Add(this.nmMinCommPenalty);
            this.gbCommunicationSettings.Controls.Add(this.label6);
            this.gbCommunicationSettings.Controls.Add(this.cbUseDefaultMinCommPenalty);
            this.gbCommunicationSettings.Location = new System.Drawing.Point(8, 92);
            this.gbCommunicationSettings.Name = "gbCommunicationSettings";
            this.gbCommunicationSettings.Size = new System.Drawing.Size(411, 78);
            this.gbCommunicationSettings.TabIndex = 25;
            this.gbCommunicationSettings.TabStop = false;
            this.gbCommunicationSettings.Text = "Communication settings";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(251, 20);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(36, 16);
            this.label5.TabIndex = 9;
            this.label5.Text = "[s]";
            // 
            // nmMinCommPenalty
            // 
            this.nmMinCommPenalty.Location = new System.Drawing.Point(171, 18);
            this.nmMinCommPenalty.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nmMinCommPenalty.Name = "nmMinCommPenalty";
            this.nmMinCommPenalty.Size = new System.Drawing.Size(80, 20);
            this.nmMinCommPenalty.TabIndex = 8;
            this.ttExecutionSleep.SetToolTip(this.nmMinCommPenalty, "Specifies the sleep time in milliseconds that occurrs after every computational c" +
                    "ycle. Operatin system doesn\'t guarantee that the waiting time will be exact.");
            this.nmMinCommPenalty.ValueChanged += new System.EventHandler(this.nmMinCommPenalty_ValueChanged);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(8, 21);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(136, 16);
            this.label6.TabIndex = 7;
            this.label6.Text = "Min communication penalty";
            this.ttExecutionSleep.SetToolTip(this.label6, "Minimal time of \"no communication\" with a device that does not respond (set after" +
                    " first error). In seconds.");
            // 
            // cbUseDefaultMinCommPenalty
            // 
            this.cbUseDefaultMinCommPenalty.Location = new System.Drawing.Point(299, 20);
            this.cbUseDefaultMinCommPenalty.Name = "cbUseDefaultMinCommPenalty";
            this.cbUseDefaultMinCommPenalty.Size = new System.Drawing.Size(104, 16);
            this.cbUseDefaultMinCommPenalty.TabIndex = 6;
            this.cbUseDefaultMinCommPenalty.Text = "Use default";
            this.cbUseDefaultMinCommPenalty.CheckedChanged += new System.EventHandler(this.cbUseDefaultMinCommPenalty_CheckedChanged);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(251, 46);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(36, 16);
            this.label7.TabIndex = 13;
            this.label7.Text = "[s]";
            // 
            // nmMaxCommPenalty
            // 
            this.nmMaxCommPenalty.Location = new System.Drawing.Point(171, 44);
            this.nmMaxCommPenalty.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nmMaxCommPenalty.Name = "nmMaxCommPenalty";
            this.nmMaxCommPenalty.Size = new System.Drawing.Size(80, 20);
            this.nmMaxCommPenalty.TabIndex = 12;
            this.ttExecutionSleep.SetToolTip(this.nmMaxCommPenalty, "Specifies the sleep time in milliseconds that occurrs after every computational c" +
                    "ycle. Operatin system doesn\'t guarantee that the waiting time will be exact.");
            this.nmMaxCommPenalty.ValueChanged += new System.EventHandler(this.nmMaxCommPenalty_ValueChanged);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(8, 47);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(148, 16);
            this.label8.TabIndex = 11;
            this.label8.Text = "Max communication penalty";
            this.ttExecutionSleep.SetToolTip(this.label8, "Maximal time of \"no communication\" with a device that does not respond (set after" +
                    " first error). In seconds.");
            // 
            // cbUseDefaultMaxCommPenalty
            // 
            this.cbUseDefaultMaxCommPenalty.Location = new System.Drawing.Point(299, 46);
            this.cbUseDefaultMaxCommPenalty.Name = "cbUseDefaultMaxCommPenalty";
            this.cbUseDefaultMaxCommPenalty.Size = new System.Drawing.Size(104, 16);
            this.cbUseDefaultMaxCommPenalty.TabIndex = 10;
            this.cbUseDefaultMaxCommPenalty.Text = "Use default";
            this.cbUseDefaultMaxCommPenalty.CheckedChanged += new System.EventHandler(this.cbUseDefaultMaxCommPenalty_CheckedChanged);
            // 
            // PerformanceSettingsForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(429, 206);
            this.Controls.Add(this.gbCommunicationSettings);
            this.Controls.Add(this.gbTiming);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PerformanceSettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Performance settings";
            this.gbTiming.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.udEvaluationTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udExecutionSleepTime)).EndInit();
            this.gbCommunicationSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nmMinCommPenalty)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nmMaxCommPenalty)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// For each setting, ticks the box when the stored value equals the default, then copies
        /// the value in. Ticking fires the CheckedChanged handler, which may write the default
        /// first; the later Value assignment repeats or replaces it, and ValueChanged then re-syncs
        /// the box.
        /// </summary>
        private void FillControls(PerformanceParameters settings) 
        {
            // Execution Time
            chkExecutionSleepDefault.Checked = settings.ExecutionSleep == EXECUTION_TIME_DEFAULT_MS;
            // NumericUpDown throws on a value outside Minimum..Maximum, so an out-of-range value
            // falls back to the minimum. For example, 20000 exceeds 10000 and loads as 0, with the
            // box left unticked.
            try
            {
                udExecutionSleepTime.Value = (decimal) settings.ExecutionSleep;
            }
            catch
            {
                udExecutionSleepTime.Value = udExecutionSleepTime.Minimum;
            }

            // Evaluation Timeout
            chkEvaluationTimeoutDefault.Checked = settings.EvaluationTimeout == EVALUATION_TIMEOUT_DEFAULT_S;
            // The range here is 1..30, so a stored 0 or 45 loads as 1 and clears the default box.
            try
            {
                udEvaluationTimeout.Value = (decimal) settings.EvaluationTimeout;
            }
            catch
            {
                udEvaluationTimeout.Value = udEvaluationTimeout.Minimum;
            }

            // Min communication penalty
            cbUseDefaultMinCommPenalty.Checked = settings.MinCommPenalty == MIN_COMM_PENALTY_DEFAULT_S;
            // Both penalty boxes accept 0..10000, so a stored -1 loads as 0.
            try
            {
                nmMinCommPenalty.Value = (decimal)settings.MinCommPenalty;
            }
            catch
            {
                nmMinCommPenalty.Value = nmMinCommPenalty.Minimum;
            }

            // Max communication penalty
            cbUseDefaultMaxCommPenalty.Checked = settings.MaxCommPenalty == MAX_COMM_PENALTY_DEFAULT_S;
            try
            {
                nmMaxCommPenalty.Value = (decimal)settings.MaxCommPenalty;
            }
            catch
            {
                nmMaxCommPenalty.Value = nmMaxCommPenalty.Minimum;
            }
        } 

        /// <summary>
        /// Every field is assigned, which lets the unassigned struct local be returned. The cast to
        /// int drops any fractional part of the decimal value.
        /// </summary>
        public PerformanceParameters GetPerformanceParameters()
        {
            PerformanceParameters parameters;
            parameters.ExecutionSleep = (int)udExecutionSleepTime.Value;
            parameters.EvaluationTimeout = (int)udEvaluationTimeout.Value;
            parameters.MinCommPenalty = (int)nmMinCommPenalty.Value;
            parameters.MaxCommPenalty = (int)nmMaxCommPenalty.Value;
            return parameters;
        }

        #region Events handling 
        /// <summary>
        /// Only a tick acts, by forcing the default value; clearing the box keeps the current value
        /// for the user to edit.
        /// </summary>
        private void chkExecutionSleepDefault_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkExecutionSleepDefault.Checked && udExecutionSleepTime.Value != EXECUTION_TIME_DEFAULT_MS)
            {
                udExecutionSleepTime.Value = EXECUTION_TIME_DEFAULT_MS;
            }
        }

        /// <summary>
        /// Ticks the box only when the value equals the default: typing 10 ticks it, and 11 clears
        /// it. Assigning only on a real change lets this handler and the check box handler settle
        /// after one round.
        /// </summary>
        private void udExecutionSleepTime_ValueChanged(object sender, System.EventArgs e)
        {
            bool newSelectionValue = udExecutionSleepTime.Value == EXECUTION_TIME_DEFAULT_MS;
            if (chkExecutionSleepDefault.Checked != newSelectionValue)
            {
                chkExecutionSleepDefault.Checked = newSelectionValue;
            }
        }
  
        /// <summary>
        /// Same rule as the execution sleep box, with a default of 5 seconds.
        /// </summary>
        private void chkEvaluationTimeoutDefault_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkEvaluationTimeoutDefault.Checked && udEvaluationTimeout.Value != EVALUATION_TIMEOUT_DEFAULT_S)
            {
                udEvaluationTimeout.Value = EVALUATION_TIMEOUT_DEFAULT_S;
            }
        }

        /// <summary>
        /// For example, 5 ticks the box and 6 clears it.
        /// </summary>
        private void udEvaluationTimeout_ValueChanged(object sender, System.EventArgs e)
        {
            bool newSelectionValue = udEvaluationTimeout.Value == EVALUATION_TIMEOUT_DEFAULT_S;
            if (chkEvaluationTimeoutDefault.Checked != newSelectionValue)
            {
                chkEvaluationTimeoutDefault.Checked = newSelectionValue;
            }
        }

        /// <summary>
        /// A tick sets the minimum penalty to 1 second.
        /// </summary>
        private void cbUseDefaultMinCommPenalty_CheckedChanged(object sender, System.EventArgs e)
        {
            if (cbUseDefaultMinCommPenalty.Checked && nmMinCommPenalty.Value != MIN_COMM_PENALTY_DEFAULT_S)
            {
                nmMinCommPenalty.Value = MIN_COMM_PENALTY_DEFAULT_S;
            }
        }

        /// <summary>
        /// A tick sets the maximum penalty to 60 seconds.
        /// </summary>
        private void cbUseDefaultMaxCommPenalty_CheckedChanged(object sender, System.EventArgs e)
        {
            if (cbUseDefaultMaxCommPenalty.Checked && nmMaxCommPenalty.Value != MAX_COMM_PENALTY_DEFAULT_S)
            {
                nmMaxCommPenalty.Value = MAX_COMM_PENALTY_DEFAULT_S;
            }
        }

        /// <summary>
        /// The box is ticked only at exactly 1.
        /// </summary>
        private void nmMinCommPenalty_ValueChanged(object sender, System.EventArgs e)
        {
            bool newSelectionValue = nmMinCommPenalty.Value == MIN_COMM_PENALTY_DEFAULT_S;
            if (cbUseDefaultMinCommPenalty.Checked != newSelectionValue)
            {
                cbUseDefaultMinCommPenalty.Checked = newSelectionValue;
            }
        }

        /// <summary>
        /// The box is ticked only at exactly 60.
        /// </summary>
        private void nmMaxCommPenalty_ValueChanged(object sender, System.EventArgs e)
        {
            bool newSelectionValue = nmMaxCommPenalty.Value == MAX_COMM_PENALTY_DEFAULT_S;
            if (cbUseDefaultMaxCommPenalty.Checked != newSelectionValue)
            {
                cbUseDefaultMaxCommPenalty.Checked = newSelectionValue;
            }
        }
        #endregion
    }

    /// <summary>
    /// A plain value carrier, copied on return. The form's labels show ExecutionSleep in
    /// milliseconds and the other three in seconds.
    /// </summary>
    public struct PerformanceParameters
    {
        public int ExecutionSleep;
        public int EvaluationTimeout;
        public int MinCommPenalty;
        public int MaxCommPenalty;
    }

    /// <summary>
    /// Holds a string key and value set by the constructor; both fields stay public and writable.
    /// </summary>
    internal class KeyAndValue
    {
        public string Key;
        public string Value;

        public KeyAndValue(string p_key, string p_value)
        {
            Key = p_key;
            Value = p_value;
        }
    }
}
