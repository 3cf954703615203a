/*
 * Edits one MPCDriverProcess: spinners and text boxes map onto its Order, ExecutablePath,
 * ExecutableArguments, WorkingDirectory and WaitBeforeKill. Assigning Process loads all the
 * controls under m_LockGui. Each later user edit writes only its one matching property and then
 * raises OnProcessChanged, which carries no data.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.MPC
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC;

    public class ProcessControl : UserControl
    {
        public event ProcessChanged OnProcessChanged;
        public delegate void ProcessChanged();
        private MPCDriverProcess m_Process;
        /// <summary>
        /// True only inside the Process setter, so change events fired by its own assignments are
        /// ignored.
        /// </summary>
        private bool m_LockGui;
        private IContainer components;
        private NumericUpDown nudWaitBeforeKill;
        private Label label1;
        private Label label4;
        private TextBox tbExecutablePath;
        private Label label3;
        private TextBox tbExecutableParams;
        private Label label2;
        private GroupBox groupBox1;
        private NumericUpDown nudOrder;
        private Label label5;
        private TextBox tbWorkingDir;
        private Label label6;

        public MPCDriverProcess Process
        {
            get
            {
                return this.m_Process;
            }
            set
            {
                this.m_Process = value;
                this.m_LockGui = true;
                // With null only the field is cleared and the controls keep what they showed;
                // every handler then skips its write because m_Process is null.
                if (value != null)
                {
                    this.tbExecutablePath.Text = value.ExecutablePath;
                    this.tbExecutableParams.Text = value.ExecutableArguments;
                    // NumericUpDown.Value throws ArgumentOutOfRangeException outside its range, so
                    // WaitBeforeKill must lie between 0 and int.MaxValue, and Order between 1 and
                    // int.MaxValue.
                    this.nudWaitBeforeKill.Value = (decimal)value.WaitBeforeKill;
                    this.tbWorkingDir.Text = value.WorkingDirectory;
                    this.groupBox1.Text = value.ToString();
                    this.nudOrder.Value = (decimal)value.Order;
                }
                this.m_LockGui = false;
            }
        }

        /// <summary>
        /// m_Process stays null until Process is assigned. The handlers write into it only while
        /// it is set.
        /// </summary>
        public ProcessControl()
        {
            this.InitializeComponent();
        }

        private void tbExecutablePath_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_Process != null)
            {
                this.m_Process.ExecutablePath = this.tbExecutablePath.Text;
                if (this.OnProcessChanged != null)
                {
                    this.OnProcessChanged();
                }
            }
        }

        private void tbExecutableParams_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_Process != null)
            {
                this.m_Process.ExecutableArguments = this.tbExecutableParams.Text;
                if (this.OnProcessChanged != null)
                {
                    this.OnProcessChanged();
                }
            }
        }

        private void nudWaitBeforeKill_ValueChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_Process != null)
            {
                // The cast back to int cannot overflow, because both spinners cap Maximum at
                // int.MaxValue.
                this.m_Process.WaitBeforeKill = (int)this.nudWaitBeforeKill.Value;
                if (this.OnProcessChanged != null)
                {
                    this.OnProcessChanged();
                }
            }
        }

        private void nudOrder_ValueChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_Process != null)
            {
                this.m_Process.Order = (int)this.nudOrder.Value;
                if (this.OnProcessChanged != null)
                {
                    this.OnProcessChanged();
                }
            }
        }

        /// <summary>
        /// Handles tbWorkingDir, to which InitializeComponent wires it, and stores that box's text
        /// as WorkingDirectory.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_Process != null)
            {
                this.m_Process.WorkingDirectory = this.tbWorkingDir.Text;
                if (this.OnProcessChanged != null)
                {
                    this.OnProcessChanged();
                }
            }
        }

        /// <summary>
        /// Disposes the designer container when present, then the base control, which also disposes
        /// its child controls.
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
        /// Both spinners are set up between BeginInit and EndInit. The wait spinner steps by 1000
        /// per click, matching its ms label, and the order spinner starts at its minimum of 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.nudWaitBeforeKill = new NumericUpDown();
            this.label1 = new Label();
            this.label4 = new Label();
            this.tbExecutablePath = new TextBox();
            this.label3 = new Label();
            this.tbExecutableParams = new TextBox();
            this.label2 = new Label();
            this.groupBox1 = new GroupBox();
            this.nudOrder = new NumericUpDown();
            this.label5 = new Label();
            this.tbWorkingDir = new TextBox();
            this.label6 = new Label();
            ((ISupportInitialize)this.nudWaitBeforeKill).BeginInit();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)this.nudOrder).BeginInit();
            base.SuspendLayout();
            this.nudWaitBeforeKill.Increment = new decimal(new int[] { 0x3e8, 0, 0, 0 });
            this.nudWaitBeforeKill.Location = new Point(0x7b, 120);
            this.nudWaitBeforeKill.Maximum = new decimal(new int[] { 0x7fffffff, 0, 0, 0 });
            this.nudWaitBeforeKill.Name = "nudWaitBeforeKill";
            this.nudWaitBeforeKill.Size = new Size(120, 20);
            this.nudWaitBeforeKill.TabIndex = 12;
            this.nudWaitBeforeKill.ValueChanged += new EventHandler(this.nudWaitBeforeKill_ValueChanged);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(13, 0x2d);
            this.label1.Name = "label1";
            this.label1.RightToLeft = RightToLeft.No;
            this.label1.Size = new Size(0x68, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Application file name";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(0xf9, 0x7a);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0x88, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "ms before killing application";
            this.tbExecutablePath.Anchor = AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right);
            this.tbExecutablePath.Location = new Point(0x7b, 0x2a);
            this.tbExecutablePath.Name = "tbExecutablePath";
            this.tbExecutablePath.Size = new Size(0x1c8, 20);
            this.tbExecutablePath.TabIndex = 6;
            this.tbExecutablePath.TextChanged += new EventHandler(this.tbExecutablePath_TextChanged);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(0x55, 0x7a);
            this.label3.Name = "label3";
            this.label3.RightToLeft = RightToLeft.No;
            this.label3.Size = new Size(0x20, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "Wait ";
            this.tbExecutableParams.Anchor = AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right);
            this.tbExecutableParams.Location = new Point(0x7b, 0x44);
            this.tbExecutableParams.Name = "tbExecutableParams";
            this.tbExecutableParams.Size = new Size(0x1c8, 20);
            this.tbExecutableParams.TabIndex = 8;
            this.tbExecutableParams.Text = "tbExecutableParams";
            this.tbExecutableParams.TextChanged += new EventHandler(this.tbExecutableParams_TextChanged);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(3, 0x47);
            this.label2.Name = "label2";
            this.label2.RightToLeft = RightToLeft.No;
            this.label2.Size = new Size(0x72, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Application parameters";
            this.groupBox1.Controls.Add(this.tbWorkingDir);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.nudOrder);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.tbExecutableParams);
            this.groupBox1.Controls.Add(this.tbExecutablePath);
            this.groupBox1.Controls.Add(this.nudWaitBeforeKill);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(0x249, 0xc9);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            this.nudOrder.Location = new Point(0x7b, 0x10);
            this.nudOrder.Maximum = new decimal(new int[] { 0x7fffffff, 0, 0, 0 });
            this.nudOrder.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudOrder.Name = "nudOrder";
            this.nudOrder.Size = new Size(120, 20);
            this.nudOrder.TabIndex = 14;
            this.nudOrder.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudOrder.ValueChanged += new EventHandler(this.nudOrder_ValueChanged);
            this.label5.AutoSize = true;
            this.label5.Location = new Point(0x24, 0x12);
            this.label5.Name = "label5";
            this.label5.RightToLeft = RightToLeft.No;
            this.label5.Size = new Size(0x51, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "Execution order";
            this.tbWorkingDir.Anchor = AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right);
            this.tbWorkingDir.Location = new Point(0x7b, 0x5e);
            this.tbWorkingDir.Name = "tbWorkingDir";
            this.tbWorkingDir.Size = new Size(0x1c8, 20);
            this.tbWorkingDir.TabIndex = 15;
            this.tbWorkingDir.Text = "tbWorkingDir";
            this.tbWorkingDir.TextChanged += new EventHandler(this.textBox1_TextChanged);
            this.label6.AutoSize = true;
            this.label6.Location = new Point(0x1b, 0x61);
            this.label6.Name = "label6";
            this.label6.RightToLeft = RightToLeft.No;
            this.label6.Size = new Size(90, 13);
            this.label6.TabIndex = 0x10;
            this.label6.Text = "Working directory";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.groupBox1);
            base.Name = "ProcessControl";
            base.Size = new Size(0x249, 0xc9);
            ((ISupportInitialize)this.nudWaitBeforeKill).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((ISupportInitialize)this.nudOrder).EndInit();
            base.ResumeLayout(false);
        }
    }
}
