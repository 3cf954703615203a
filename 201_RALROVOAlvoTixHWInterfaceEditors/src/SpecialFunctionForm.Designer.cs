namespace RALROVO.AlvoTix.HW.Interface.Editors.Sbus {
    partial class SpecialFunctionForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btClose = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.cbType = new System.Windows.Forms.CheckBox();
            this.udFilterBySN = new System.Windows.Forms.NumericUpDown();
            this.cbFilterBySN = new System.Windows.Forms.CheckBox();
            this.btShowVars = new System.Windows.Forms.Button();
            this.cmbDataType = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbFilter = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cbElemLimitForce = new System.Windows.Forms.CheckBox();
            this.cbSetUpdatePeriod = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.udLimitElemCount = new System.Windows.Forms.NumericUpDown();
            this.cbLimitElemCount = new System.Windows.Forms.CheckBox();
            this.udStationNumber = new System.Windows.Forms.NumericUpDown();
            this.btExecute = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.cbSetStationNumber = new System.Windows.Forms.CheckBox();
            this.btProcessDuplicates = new System.Windows.Forms.Button();
            this.udUpdatePeriod = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udFilterBySN)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udLimitElemCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udStationNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udUpdatePeriod)).BeginInit();
            this.SuspendLayout();
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.Location = new System.Drawing.Point(577, 292);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 0;
            this.btClose.Text = "Close";
            this.btClose.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbType);
            this.groupBox1.Controls.Add(this.cbType);
            this.groupBox1.Controls.Add(this.udFilterBySN);
            this.groupBox1.Controls.Add(this.cbFilterBySN);
            this.groupBox1.Controls.Add(this.btShowVars);
            this.groupBox1.Controls.Add(this.cmbDataType);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.tbFilter);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(640, 75);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Variable filter";
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.FormattingEnabled = true;
            this.cmbType.Items.AddRange(new object[] {
            "I",
            "F",
            "R",
            "S"});
            this.cmbType.Location = new System.Drawing.Point(299, 43);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(121, 21);
            this.cmbType.TabIndex = 11;
            // 
            // cbType
            // 
            this.cbType.AutoSize = true;
            this.cbType.Location = new System.Drawing.Point(196, 45);
            this.cbType.Name = "cbType";
            this.cbType.Size = new System.Drawing.Size(91, 17);
            this.cbType.TabIndex = 10;
            this.cbType.Text = "Element Type";
            this.cbType.UseVisualStyleBackColor = true;
            // 
            // udFilterBySN
            // 
            this.udFilterBySN.Location = new System.Drawing.Point(112, 44);
            this.udFilterBySN.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.udFilterBySN.Name = "udFilterBySN";
            this.udFilterBySN.Size = new System.Drawing.Size(78, 20);
            this.udFilterBySN.TabIndex = 9;
            // 
            // cbFilterBySN
            // 
            this.cbFilterBySN.AutoSize = true;
            this.cbFilterBySN.Location = new System.Drawing.Point(9, 45);
            this.cbFilterBySN.Name = "cbFilterBySN";
            this.cbFilterBySN.Size = new System.Drawing.Size(97, 17);
            this.cbFilterBySN.TabIndex = 4;
            this.cbFilterBySN.Text = "Station number";
            this.cbFilterBySN.UseVisualStyleBackColor = true;
            // 
            // btShowVars
            // 
            this.btShowVars.Location = new System.Drawing.Point(588, 17);
            this.btShowVars.Name = "btShowVars";
            this.btShowVars.Size = new System.Drawing.Size(46, 23);
            this.btShowVars.TabIndex = 3;
            this.btShowVars.Text = "Show";
            this.btShowVars.UseVisualStyleBackColor = true;
            this.btShowVars.Click += new System.EventHandler(this.btShowVars_Click);
            // 
            // cmbDataType
            // 
            this.cmbDataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDataType.FormattingEnabled = true;
            this.cmbDataType.Items.AddRange(new object[] {
            "All",
            "Double64",
            "Int64",
            "Boolean",
            "String"});
            this.cmbDataType.Location = new System.Drawing.Point(485, 19);
            this.cmbDataType.Name = "cmbDataType";
            this.cmbDataType.Size = new System.Drawing.Size(97, 21);
            this.cmbDataType.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Name [regex]";
            // 
            // tbFilter
            // 
            this.tbFilter.Location = new System.Drawing.Point(82, 19);
            this.tbFilter.Name = "tbFilter";
            this.tbFilter.Size = new System.Drawing.Size(397, 20);
            this.tbFilter.TabIndex = 0;
            this.tbFilter.Text = "*";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox2.Controls.Add(this.cbElemLimitForce);
            this.groupBox2.Controls.Add(this.cbSetUpdatePeriod);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.udUpdatePeriod);
            this.groupBox2.Controls.Add(this.udLimitElemCount);
            this.groupBox2.Controls.Add(this.cbLimitElemCount);
            this.groupBox2.Controls.Add(this.udStationNumber);
            this.groupBox2.Controls.Add(this.btExecute);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.cbSetStationNumber);
            this.groupBox2.Location = new System.Drawing.Point(12, 106);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(640, 138);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Action";
            // 
            // cbElemLimitForce
            // 
            this.cbElemLimitForce.AutoSize = true;
            this.cbElemLimitForce.Location = new System.Drawing.Point(384, 59);
            this.cbElemLimitForce.Name = "cbElemLimitForce";
            this.cbElemLimitForce.Size = new System.Drawing.Size(53, 17);
            this.cbElemLimitForce.TabIndex = 12;
            this.cbElemLimitForce.Text = "Force";
            this.cbElemLimitForce.UseVisualStyleBackColor = true;
            // 
            // cbSetUpdatePeriod
            // 
            this.cbSetUpdatePeriod.AutoSize = true;
            this.cbSetUpdatePeriod.Location = new System.Drawing.Point(6, 82);
            this.cbSetUpdatePeriod.Name = "cbSetUpdatePeriod";
            this.cbSetUpdatePeriod.Size = new System.Drawing.Size(184, 17);
            this.cbSetUpdatePeriod.TabIndex = 11;
            this.cbSetUpdatePeriod.Text = "Set UpdatePeriod for groups read";
            this.cbSetUpdatePeriod.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(139, 60);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(112, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Max element available";
            // 
            // udLimitElemCount
            // 
            this.udLimitElemCount.Location = new System.Drawing.Point(257, 58);
            this.udLimitElemCount.Maximum = new decimal(new int[] {
            256,
            0,
            0,
            0});
            this.udLimitElemCount.Name = "udLimitElemCount";
            this.udLimitElemCount.Size = new System.Drawing.Size(121, 20);
            this.udLimitElemCount.TabIndex = 9;
            // 
            // cbLimitElemCount
            // 
            this.cbLimitElemCount.AutoSize = true;
            this.cbLimitElemCount.Location = new System.Drawing.Point(6, 59);
            this.cbLimitElemCount.Name = "cbLimitElemCount";
            this.cbLimitElemCount.Size = new System.Drawing.Size(117, 17);
            this.cbLimitElemCount.TabIndex = 8;
            this.cbLimitElemCount.Text = "Limit element count";
            this.cbLimitElemCount.UseVisualStyleBackColor = true;
            // 
            // udStationNumber
            // 
            this.udStationNumber.Location = new System.Drawing.Point(142, 35);
            this.udStationNumber.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.udStationNumber.Name = "udStationNumber";
            this.udStationNumber.Size = new System.Drawing.Size(121, 20);
            this.udStationNumber.TabIndex = 7;
            // 
            // btExecute
            // 
            this.btExecute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btExecute.Location = new System.Drawing.Point(374, 109);
            this.btExecute.Name = "btExecute";
            this.btExecute.Size = new System.Drawing.Size(112, 23);
            this.btExecute.TabIndex = 4;
            this.btExecute.Text = "Execute";
            this.btExecute.UseVisualStyleBackColor = true;
            this.btExecute.Click += new System.EventHandler(this.btExecute_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(53, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(23, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Set";
            // 
            // cbSetStationNumber
            // 
            this.cbSetStationNumber.AutoSize = true;
            this.cbSetStationNumber.Location = new System.Drawing.Point(6, 36);
            this.cbSetStationNumber.Name = "cbSetStationNumber";
            this.cbSetStationNumber.Size = new System.Drawing.Size(97, 17);
            this.cbSetStationNumber.TabIndex = 0;
            this.cbSetStationNumber.Text = "Station number";
            this.cbSetStationNumber.UseVisualStyleBackColor = true;
            this.cbSetStationNumber.CheckedChanged += new System.EventHandler(this.cbSetStationNumber_CheckedChanged);
            // 
            // btProcessDuplicates
            // 
            this.btProcessDuplicates.Location = new System.Drawing.Point(12, 250);
            this.btProcessDuplicates.Name = "btProcessDuplicates";
            this.btProcessDuplicates.Size = new System.Drawing.Size(123, 23);
            this.btProcessDuplicates.TabIndex = 4;
            this.btProcessDuplicates.Text = "Process duplicates";
            this.btProcessDuplicates.UseVisualStyleBackColor = true;
            this.btProcessDuplicates.Click += new System.EventHandler(this.btProcessDuplicates_Click);
            // 
            // udUpdatePeriod
            // 
            this.udUpdatePeriod.Location = new System.Drawing.Point(196, 81);
            this.udUpdatePeriod.Maximum = new decimal(new int[] {
            40,
            0,
            0,
            0});
            this.udUpdatePeriod.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.udUpdatePeriod.Name = "udUpdatePeriod";
            this.udUpdatePeriod.Size = new System.Drawing.Size(67, 20);
            this.udUpdatePeriod.TabIndex = 9;
            this.udUpdatePeriod.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(269, 83);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(23, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "min";
            // 
            // SpecialFunctionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btClose;
            this.ClientSize = new System.Drawing.Size(664, 327);
            this.Controls.Add(this.btProcessDuplicates);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SpecialFunctionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SpecialFunctionForm";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udFilterBySN)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udLimitElemCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udStationNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udUpdatePeriod)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbFilter;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cbSetStationNumber;
        private System.Windows.Forms.Button btExecute;
        private System.Windows.Forms.Button btShowVars;
        private System.Windows.Forms.ComboBox cmbDataType;
        private System.Windows.Forms.NumericUpDown udStationNumber;
        private System.Windows.Forms.NumericUpDown udFilterBySN;
        private System.Windows.Forms.CheckBox cbFilterBySN;
        private System.Windows.Forms.CheckBox cbSetUpdatePeriod;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown udLimitElemCount;
        private System.Windows.Forms.CheckBox cbLimitElemCount;
        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.CheckBox cbType;
        private System.Windows.Forms.CheckBox cbElemLimitForce;
        private System.Windows.Forms.Button btProcessDuplicates;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown udUpdatePeriod;
    }
}
