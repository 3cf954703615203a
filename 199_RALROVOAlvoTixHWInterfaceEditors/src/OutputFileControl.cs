/*
 * Edits one MPCDriverOutputFile: a path box, an Append check box and a multiline write template
 * mirror FileName, Append and WriteTemplate. Assigning OutputFile loads the controls under
 * m_LockGui, and each later user edit writes into the held object and then raises
 * OnOutputFileChanged. Two combo boxes, filled through the write-only WeatherVariables and
 * SchemaVariables properties, supply names that the buttons insert into the template at the caret,
 * with WeatherPrefix or SchemaPrefix in front.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.MPC
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC;
    using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather;

    public class OutputFileControl : UserControl
    {
        private IContainer components;
        private Label label1;
        private CheckBox cbAppend;
        private TextBox tbOutTemplate;
        private TextBox tbOutPath;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Button btAddWeather;
        private ComboBox cbWeatherVariables;
        private Button btAddShemaVariable;
        private ComboBox cbSchemaVariables;
        private Label label2;

        public event OutputFileChanged OnOutputFileChanged;

        public delegate void OutputFileChanged();

        private MPCDriverOutputFile m_OutputFile;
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
            this.label1 = new Label();
            this.cbAppend = new CheckBox();
            this.tbOutTemplate = new TextBox();
            this.tbOutPath = new TextBox();
            this.groupBox1 = new GroupBox();
            this.groupBox2 = new GroupBox();
            this.btAddShemaVariable = new Button();
            this.cbSchemaVariables = new ComboBox();
            this.btAddWeather = new Button();
            this.cbWeatherVariables = new ComboBox();
            this.label2 = new Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 0x40);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x1d, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Path";
            this.cbAppend.AutoSize = true;
            this.cbAppend.Location = new Point(0x3f, 0x57);
            this.cbAppend.Name = "cbAppend";
            this.cbAppend.Size = new Size(0x3f, 0x11);
            this.cbAppend.TabIndex = 12;
            this.cbAppend.Text = "Append";
            this.cbAppend.UseVisualStyleBackColor = true;
            this.cbAppend.CheckedChanged += new EventHandler(this.cbAppend_CheckedChanged);
            this.tbOutTemplate.AcceptsReturn = true;
            this.tbOutTemplate.AcceptsTab = true;
            this.tbOutTemplate.Anchor = AnchorStyles.Bottom | (AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right));
            this.tbOutTemplate.Location = new Point(6, 0x3a);
            this.tbOutTemplate.Multiline = true;
            this.tbOutTemplate.Name = "tbOutTemplate";
            this.tbOutTemplate.Size = new Size(0x2b5, 0x95);
            this.tbOutTemplate.TabIndex = 10;
            this.tbOutTemplate.TextChanged += new EventHandler(this.tbOutTemplate_TextChanged);
            this.tbOutPath.Anchor = AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right);
            this.tbOutPath.Location = new Point(0x3f, 0x3d);
            this.tbOutPath.Name = "tbOutPath";
            this.tbOutPath.Size = new Size(0x28b, 20);
            this.tbOutPath.TabIndex = 8;
            this.tbOutPath.TextChanged += new EventHandler(this.tbOutPath_TextChanged);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.tbOutPath);
            this.groupBox1.Controls.Add(this.cbAppend);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(720, 0x152);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "gbGeneral";
            this.groupBox2.Anchor = AnchorStyles.Bottom | (AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right));
            this.groupBox2.Controls.Add(this.btAddShemaVariable);
            this.groupBox2.Controls.Add(this.cbSchemaVariables);
            this.groupBox2.Controls.Add(this.btAddWeather);
            this.groupBox2.Controls.Add(this.cbWeatherVariables);
            this.groupBox2.Controls.Add(this.tbOutTemplate);
            this.groupBox2.Location = new Point(9, 0x77);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(0x2c1, 0xd5);
            this.groupBox2.TabIndex = 13;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Template";
            this.btAddShemaVariable.Location = new Point(560, 0x11);
            this.btAddShemaVariable.Name = "btAddShemaVariable";
            this.btAddShemaVariable.Size = new Size(0x8b, 0x17);
            this.btAddShemaVariable.TabIndex = 14;
            this.btAddShemaVariable.Text = "Add weather variable";
            this.btAddShemaVariable.UseVisualStyleBackColor = true;
            this.btAddShemaVariable.Click += new EventHandler(this.btAddShemaVariable_Click);
            this.cbSchemaVariables.FormattingEnabled = true;
            this.cbSchemaVariables.Location = new Point(0x180, 0x13);
            this.cbSchemaVariables.Name = "cbSchemaVariables";
            this.cbSchemaVariables.Size = new Size(170, 0x15);
            this.cbSchemaVariables.TabIndex = 13;
            this.btAddWeather.Location = new Point(0xb6, 0x11);
            this.btAddWeather.Name = "btAddWeather";
            this.btAddWeather.Size = new Size(0x8b, 0x17);
            this.btAddWeather.TabIndex = 12;
            this.btAddWeather.Text = "Add weather variable";
            this.btAddWeather.UseVisualStyleBackColor = true;
            this.btAddWeather.Click += new EventHandler(this.btAddWeather_Click);
            this.cbWeatherVariables.FormattingEnabled = true;
            this.cbWeatherVariables.Location = new Point(6, 0x13);
            this.cbWeatherVariables.Name = "cbWeatherVariables";
            this.cbWeatherVariables.Size = new Size(170, 0x15);
            this.cbWeatherVariables.TabIndex = 11;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(6, 0x17);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x19f, 0x1a);
            this.label2.TabIndex = 14;
            this.label2.Text = "Output files should have extension \"in\" because they are input file for solver.\r\nAll input files for Scilab shall end with new line, otherwise the last line woun't be loaded.";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.groupBox1);
            base.Name = "OutputFileControl";
            base.Size = new Size(720, 0x152);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Write-only; replaces the combo items with the first element that ParseCommonName returns
        /// for each name. A null list throws as soon as foreach reads it.
        /// </summary>
        public List<string> WeatherVariables
        {
            set
            {
                this.cbWeatherVariables.Items.Clear();
                foreach (string variableName in value)
                {
                    this.cbWeatherVariables.Items.Add(RcWeatherImplementation.ParseCommonName(variableName)[0]);
                }
            }
        }

        /// <summary>
        /// Write-only; copies the names unchanged, replacing any earlier items.
        /// </summary>
        public List<string> SchemaVariables
        {
            set
            {
                this.cbSchemaVariables.Items.Clear();
                foreach (string variableName in value)
                {
                    this.cbSchemaVariables.Items.Add(variableName);
                }
            }
        }

        public MPCDriverOutputFile OutputFile
        {
            get
            {
                return this.m_OutputFile;
            }
            set
            {
                // Locks before loading, so the TextChanged and CheckedChanged handlers fired by
                // these assignments do not copy values back or raise OnOutputFileChanged.
                this.m_LockGui = true;
                this.m_OutputFile = value;
                if (value != null)
                {
                    this.tbOutPath.Text = value.FileName;
                    this.tbOutTemplate.Text = value.WriteTemplate;
                    this.cbAppend.Checked = value.Append;
                    this.groupBox1.Text = value.ToString();
                }
                else
                {
                    this.tbOutPath.Text = "";
                    this.tbOutTemplate.Text = "";
                    this.cbAppend.Checked = false;
                    this.groupBox1.Text = "no file";
                }
                this.m_LockGui = false;
            }
        }

        public OutputFileControl()
        {
            this.InitializeComponent();
            // Goes through the OutputFile setter, so the controls start filled from a new
            // MPCDriverOutputFile built with a null driver argument, and the caption shows its
            // ToString().
            this.OutputFile = new MPCDriverOutputFile((MPCDriverImplementation)null);
            this.m_LockGui = false;
        }

        private void tbOutPath_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_OutputFile != null)
            {
                // Only the path edit refreshes the group caption from ToString().
                this.m_OutputFile.FileName = this.tbOutPath.Text;
                this.groupBox1.Text = this.m_OutputFile.ToString();
                if (this.OnOutputFileChanged != null)
                {
                    this.OnOutputFileChanged();
                }
            }
        }

        private void cbAppend_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_OutputFile != null)
            {
                this.m_OutputFile.Append = this.cbAppend.Checked;
                if (this.OnOutputFileChanged != null)
                {
                    this.OnOutputFileChanged();
                }
            }
        }

        private void tbOutTemplate_TextChanged(object sender, EventArgs e)
        {
            if (!this.m_LockGui && this.m_OutputFile != null)
            {
                this.m_OutputFile.WriteTemplate = this.tbOutTemplate.Text;
                if (this.OnOutputFileChanged != null)
                {
                    this.OnOutputFileChanged();
                }
            }
        }

        private void btAddWeather_Click(object sender, EventArgs e)
        {
            // Rebuilds the text with the prefixed name spliced in at SelectionStart; for example,
            // "ab" with the caret at 1 becomes "a" + WeatherPrefix + name + "b". Setting Text
            // fires tbOutTemplate_TextChanged, which stores the new template and raises
            // OnOutputFileChanged. An empty combo text inserts only the prefix.
            this.tbOutTemplate.Text = this.tbOutTemplate.Text.Insert(this.tbOutTemplate.SelectionStart, MPCDriverOutputFile.WeatherPrefix + this.cbWeatherVariables.Text);
        }

        private void btAddShemaVariable_Click(object sender, EventArgs e)
        {
            // Same splice as the weather button, using SchemaPrefix and the schema combo text.
            this.tbOutTemplate.Text = this.tbOutTemplate.Text.Insert(this.tbOutTemplate.SelectionStart, MPCDriverOutputFile.SchemaPrefix + this.cbSchemaVariables.Text);
        }
    }
}
