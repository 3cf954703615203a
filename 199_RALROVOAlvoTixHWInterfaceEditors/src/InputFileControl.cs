/*
 * Edits one MPCDriverInputFile: a path box and two multiline regex boxes mirror its FileName,
 * ReadingRegex and ReadingRegexVariables. Assigning InputFlie fills the boxes under m_LockGui, and
 * each later user edit writes straight into the held object and then raises OnInputFileChanged.
 * Subscribers get no arguments and read the edited object back through InputFlie.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.MPC
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC;

    public class InputFileControl : UserControl
    {
        private IContainer components;
        private GroupBox gbGeneral;
        private Label label1;
        private TextBox tbInPath;
        private Label label3;
        private TextBox tbRegEx;
        private Label label2;
        private TextBox tbRegExParams;

        /// <summary>
        /// Raised after each user edit that reached the held object; it carries no data.
        /// </summary>
        public event InputFileChanged OnInputFileChanged;

        public delegate void InputFileChanged();

        private MPCDriverInputFile m_InputFlie;
        /// <summary>
        /// True only inside the InputFlie setter, so the TextChanged events fired by its own Text
        /// assignments neither write back into the object nor raise OnInputFileChanged.
        /// </summary>
        private bool m_LockGui;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.gbGeneral = new GroupBox();
            this.label2 = new Label();
            this.tbRegExParams = new TextBox();
            this.label1 = new Label();
            this.tbInPath = new TextBox();
            this.label3 = new Label();
            this.tbRegEx = new TextBox();
            this.gbGeneral.SuspendLayout();
            base.SuspendLayout();
            this.gbGeneral.Controls.Add(this.tbRegExParams);
            this.gbGeneral.Controls.Add(this.tbRegEx);
            this.gbGeneral.Controls.Add(this.label1);
            this.gbGeneral.Controls.Add(this.tbInPath);
            this.gbGeneral.Controls.Add(this.label3);
            this.gbGeneral.Controls.Add(this.label2);
            this.gbGeneral.Dock = DockStyle.Fill;
            this.gbGeneral.Location = new Point(0, 0);
            this.gbGeneral.Name = "gbGeneral";
            this.gbGeneral.Size = new Size(0x25e, 0x14d);
            this.gbGeneral.TabIndex = 0;
            this.gbGeneral.TabStop = false;
            this.gbGeneral.Text = "gbGeneral";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(7, 0xc6);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x84, 13);
            this.label2.TabIndex = 0x12;
            this.label2.Text = "Readin RegEx Parameters";
            this.tbRegExParams.Anchor = AnchorStyles.Bottom | (AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right));
            this.tbRegExParams.Location = new Point(10, 0xd6);
            this.tbRegExParams.Multiline = true;
            this.tbRegExParams.Name = "tbRegExParams";
            this.tbRegExParams.Size = new Size(590, 0x71);
            this.tbRegExParams.TabIndex = 0x11;
            this.tbRegExParams.TextChanged += new EventHandler(this.tbRegExParams_TextChanged);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(7, 0x22);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x1d, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Path";
            this.tbInPath.Anchor = AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right);
            this.tbInPath.Location = new Point(0x2a, 0x1f);
            this.tbInPath.Name = "tbInPath";
            this.tbInPath.Size = new Size(0x22e, 20);
            this.tbInPath.TabIndex = 13;
            this.tbInPath.TextChanged += new EventHandler(this.tbInPath_TextChanged);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(7, 0x42);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x4c, 13);
            this.label3.TabIndex = 0x10;
            this.label3.Text = "Readin RegEx";
            this.tbRegEx.Anchor = AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right);
            this.tbRegEx.Location = new Point(10, 0x52);
            this.tbRegEx.Multiline = true;
            this.tbRegEx.Name = "tbRegEx";
            this.tbRegEx.Size = new Size(590, 100);
            this.tbRegEx.TabIndex = 15;
            this.tbRegEx.TextChanged += new EventHandler(this.tbRegEx_TextChanged);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.gbGeneral);
            base.Name = "InputFileControl";
            base.Size = new Size(0x25e, 0x14d);
            this.gbGeneral.ResumeLayout(false);
            this.gbGeneral.PerformLayout();
            base.ResumeLayout(false);
        }

        public MPCDriverInputFile InputFlie
        {
            get
            {
                return this.m_InputFlie;
            }
            set
            {
                // Set before any Text assignment, because each assignment fires a TextChanged
                // handler that would otherwise copy values into the new object and notify
                // listeners while it is still loading.
                this.m_LockGui = true;
                this.m_InputFlie = value;
                if (value != null)
                {
                    this.tbInPath.Text = value.FileName;
                    this.tbRegEx.Text = value.ReadingRegex;
                    this.tbRegExParams.Text = value.ReadingRegexVariables;
                    this.gbGeneral.Text = value.ToString();
                }
                else
                {
                    // With null the boxes are emptied, and later edits are dropped because every
                    // handler checks m_InputFlie for null.
                    this.tbInPath.Text = "";
                    this.tbRegEx.Text = "";
                    this.tbRegExParams.Text = "";
                    this.gbGeneral.Text = "no file";
                }
                this.m_LockGui = false;
            }
        }

        public InputFileControl()
        {
            this.InitializeComponent();
            // Assigns the field directly rather than through InputFlie, so the boxes keep their
            // empty designer state and the caption keeps its designer text until a file is
            // assigned.
            this.m_InputFlie = new MPCDriverInputFile();
            this.m_LockGui = false;
        }

        private void tbInPath_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_InputFlie != null)
            {
                this.m_InputFlie.FileName = this.tbInPath.Text;
                // Only the path handler refreshes the caption from ToString(); the two regex
                // handlers leave it as it is.
                this.gbGeneral.Text = this.m_InputFlie.ToString();
                if (this.OnInputFileChanged != null)
                {
                    this.OnInputFileChanged();
                }
            }
        }

        private void tbRegEx_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_InputFlie != null)
            {
                this.m_InputFlie.ReadingRegex = this.tbRegEx.Text;
                if (this.OnInputFileChanged != null)
                {
                    this.OnInputFileChanged();
                }
            }
        }

        private void tbRegExParams_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_InputFlie != null)
            {
                this.m_InputFlie.ReadingRegexVariables = this.tbRegExParams.Text;
                if (this.OnInputFileChanged != null)
                {
                    this.OnInputFileChanged();
                }
            }
        }
    }
}
