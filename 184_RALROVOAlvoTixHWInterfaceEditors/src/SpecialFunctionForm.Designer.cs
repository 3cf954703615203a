namespace RALROVO.AlvoTix.HW.Interface.Editors.Bacnet
{
    partial class SpecialFunctionForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.btClose = new System.Windows.Forms.Button();
            this.btUpdateObjectId = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btShowVars = new System.Windows.Forms.Button();
            this.cmbDataType = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbFilter = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cmbCancelPriorityVariable = new System.Windows.Forms.ComboBox();
            this.cmbPriority = new System.Windows.Forms.ComboBox();
            this.cbSubscribeCOV = new System.Windows.Forms.CheckBox();
            this.cbSetSubscribeCOV = new System.Windows.Forms.CheckBox();
            this.btExecute = new System.Windows.Forms.Button();
            this.pnCancel = new System.Windows.Forms.Panel();
            this.rbLocal = new System.Windows.Forms.RadioButton();
            this.rbGlobal = new System.Windows.Forms.RadioButton();
            this.rbNone = new System.Windows.Forms.RadioButton();
            this.cbUseName = new System.Windows.Forms.CheckBox();
            this.cbUseDevice = new System.Windows.Forms.CheckBox();
            this.cbAutoCreateDevice = new System.Windows.Forms.CheckBox();
            this.cbSetPriority = new System.Windows.Forms.CheckBox();
            this.cbSetCancel = new System.Windows.Forms.CheckBox();
            this.cbSetUseName = new System.Windows.Forms.CheckBox();
            this.cbSetUseDevice = new System.Windows.Forms.CheckBox();
            this.pnDevice = new System.Windows.Forms.Panel();
            this.tbDeviceName = new System.Windows.Forms.TextBox();
            this.rbFixedName = new System.Windows.Forms.RadioButton();
            this.rbAutomaticName = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.cbSetDeviceName = new System.Windows.Forms.CheckBox();
            this.lbLog = new System.Windows.Forms.ListBox();
            this.btCopyLog = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.pnCancel.SuspendLayout();
            this.pnDevice.SuspendLayout();
            this.SuspendLayout();
            // 
            // btClose
            // 
            this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.Location = new System.Drawing.Point(579, 414);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(75, 23);
            this.btClose.TabIndex = 0;
            this.btClose.Text = "Close";
            this.btClose.UseVisualStyleBackColor = true;
            // 
            // btUpdateObjectId
            // 
            this.btUpdateObjectId.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btUpdateObjectId.Location = new System.Drawing.Point(12, 414);
            this.btUpdateObjectId.Name = "btUpdateObjectId";
            this.btUpdateObjectId.Size = new System.Drawing.Size(112, 23);
            this.btUpdateObjectId.TabIndex = 1;
            this.btUpdateObjectId.Text = "Update \"ObjectId\"";
            this.btUpdateObjectId.UseVisualStyleBackColor = true;
            this.btUpdateObjectId.Click += new System.EventHandler(this.btUpdateObjectId_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.btShowVars);
            this.groupBox1.Controls.Add(this.cmbDataType);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.tbFilter);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(642, 52);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Variable filter";
            // 
            // btShowVars
            // 
            this.btShowVars.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btShowVars.Location = new System.Drawing.Point(590, 17);
            this.btShowVars.Name = "btShowVars";
            this.btShowVars.Size = new System.Drawing.Size(46, 23);
            this.btShowVars.TabIndex = 3;
            this.btShowVars.Text = "Show";
            this.btShowVars.UseVisualStyleBackColor = true;
            this.btShowVars.Click += new System.EventHandler(this.btShowVars_Click);
            // 
            // cmbDataType
            // 
            this.cmbDataType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbDataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDataType.FormattingEnabled = true;
            this.cmbDataType.Items.AddRange(new object[] {
            "All",
            "Double64",
            "Int64",
            "Boolean",
            "String"});
            this.cmbDataType.Location = new System.Drawing.Point(487, 19);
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
            this.tbFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbFilter.Location = new System.Drawing.Point(82, 19);
            this.tbFilter.Name = "tbFilter";
            this.tbFilter.Size = new System.Drawing.Size(399, 20);
            this.tbFilter.TabIndex = 0;
            this.tbFilter.Text = "*";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.cmbPriority);
            this.groupBox2.Controls.Add(this.cbSubscribeCOV);
            this.groupBox2.Controls.Add(this.cbSetSubscribeCOV);
            this.groupBox2.Controls.Add(this.btExecute);
            this.groupBox2.Controls.Add(this.pnCancel);
            this.groupBox2.Controls.Add(this.cbUseName);
            this.groupBox2.Controls.Add(this.cbUseDevice);
            this.groupBox2.Controls.Add(this.cbAutoCreateDevice);
            this.groupBox2.Controls.Add(this.cbSetPriority);
            this.groupBox2.Controls.Add(this.cbSetCancel);
            this.groupBox2.Controls.Add(this.cbSetUseName);
            this.groupBox2.Controls.Add(this.cbSetUseDevice);
            this.groupBox2.Controls.Add(this.pnDevice);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.cbSetDeviceName);
            this.groupBox2.Location = new System.Drawing.Point(12, 71);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(642, 242);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Action";
            // 
            // cmbCancelPriorityVariable
            // 
            this.cmbCancelPriorityVariable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbCancelPriorityVariable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCancelPriorityVariable.FormattingEnabled = true;
            this.cmbCancelPriorityVariable.Location = new System.Drawing.Point(185, 4);
            this.cmbCancelPriorityVariable.MaxDropDownItems = 25;
            this.cmbCancelPriorityVariable.Name = "cmbCancelPriorityVariable";
            this.cmbCancelPriorityVariable.Size = new System.Drawing.Size(304, 21);
            this.cmbCancelPriorityVariable.TabIndex = 8;
            // 
            // cmbPriority
            // 
            this.cmbPriority.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPriority.Enabled = false;
            this.cmbPriority.FormattingEnabled = true;
            this.cmbPriority.Location = new System.Drawing.Point(142, 178);
            this.cmbPriority.Name = "cmbPriority";
            this.cmbPriority.Size = new System.Drawing.Size(178, 21);
            this.cmbPriority.TabIndex = 7;
            // 
            // cbSubscribeCOV
            // 
            this.cbSubscribeCOV.AutoSize = true;
            this.cbSubscribeCOV.Enabled = false;
            this.cbSubscribeCOV.Location = new System.Drawing.Point(144, 114);
            this.cbSubscribeCOV.Name = "cbSubscribeCOV";
            this.cbSubscribeCOV.Size = new System.Drawing.Size(59, 17);
            this.cbSubscribeCOV.TabIndex = 6;
            this.cbSubscribeCOV.Text = "Enable";
            this.cbSubscribeCOV.UseVisualStyleBackColor = true;
            // 
            // cbSetSubscribeCOV
            // 
            this.cbSetSubscribeCOV.AutoSize = true;
            this.cbSetSubscribeCOV.Location = new System.Drawing.Point(6, 114);
            this.cbSetSubscribeCOV.Name = "cbSetSubscribeCOV";
            this.cbSetSubscribeCOV.Size = new System.Drawing.Size(98, 17);
            this.cbSetSubscribeCOV.TabIndex = 5;
            this.cbSetSubscribeCOV.Text = "Subscribe COV";
            this.cbSetSubscribeCOV.UseVisualStyleBackColor = true;
            this.cbSetSubscribeCOV.CheckedChanged += new System.EventHandler(this.cbSetSubscribeCOV_CheckedChanged);
            // 
            // btExecute
            // 
            this.btExecute.Location = new System.Drawing.Point(374, 209);
            this.btExecute.Name = "btExecute";
            this.btExecute.Size = new System.Drawing.Size(112, 23);
            this.btExecute.TabIndex = 4;
            this.btExecute.Text = "Execute";
            this.btExecute.UseVisualStyleBackColor = true;
            this.btExecute.Click += new System.EventHandler(this.btExecute_Click);
            // 
            // pnCancel
            // 
            this.pnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnCancel.Controls.Add(this.cmbCancelPriorityVariable);
            this.pnCancel.Controls.Add(this.rbLocal);
            this.pnCancel.Controls.Add(this.rbGlobal);
            this.pnCancel.Controls.Add(this.rbNone);
            this.pnCancel.Enabled = false;
            this.pnCancel.Location = new System.Drawing.Point(144, 150);
            this.pnCancel.Name = "pnCancel";
            this.pnCancel.Size = new System.Drawing.Size(492, 28);
            this.pnCancel.TabIndex = 4;
            // 
            // rbLocal
            // 
            this.rbLocal.AutoSize = true;
            this.rbLocal.Location = new System.Drawing.Point(125, 5);
            this.rbLocal.Name = "rbLocal";
            this.rbLocal.Size = new System.Drawing.Size(51, 17);
            this.rbLocal.TabIndex = 0;
            this.rbLocal.TabStop = true;
            this.rbLocal.Text = "Local";
            this.rbLocal.UseVisualStyleBackColor = true;
            // 
            // rbGlobal
            // 
            this.rbGlobal.AutoSize = true;
            this.rbGlobal.Location = new System.Drawing.Point(64, 5);
            this.rbGlobal.Name = "rbGlobal";
            this.rbGlobal.Size = new System.Drawing.Size(55, 17);
            this.rbGlobal.TabIndex = 0;
            this.rbGlobal.TabStop = true;
            this.rbGlobal.Text = "Global";
            this.rbGlobal.UseVisualStyleBackColor = true;
            // 
            // rbNone
            // 
            this.rbNone.AutoSize = true;
            this.rbNone.Location = new System.Drawing.Point(7, 5);
            this.rbNone.Name = "rbNone";
            this.rbNone.Size = new System.Drawing.Size(51, 17);
            this.rbNone.TabIndex = 0;
            this.rbNone.TabStop = true;
            this.rbNone.Text = "None";
            this.rbNone.UseVisualStyleBackColor = true;
            // 
            // cbUseName
            // 
            this.cbUseName.AutoSize = true;
            this.cbUseName.Enabled = false;
            this.cbUseName.Location = new System.Drawing.Point(144, 91);
            this.cbUseName.Name = "cbUseName";
            this.cbUseName.Size = new System.Drawing.Size(59, 17);
            this.cbUseName.TabIndex = 3;
            this.cbUseName.Text = "Enable";
            this.cbUseName.UseVisualStyleBackColor = true;
            this.cbUseName.CheckedChanged += new System.EventHandler(this.cbUseDevice_CheckedChanged);
            // 
            // cbUseDevice
            // 
            this.cbUseDevice.AutoSize = true;
            this.cbUseDevice.Enabled = false;
            this.cbUseDevice.Location = new System.Drawing.Point(144, 68);
            this.cbUseDevice.Name = "cbUseDevice";
            this.cbUseDevice.Size = new System.Drawing.Size(59, 17);
            this.cbUseDevice.TabIndex = 3;
            this.cbUseDevice.Text = "Enable";
            this.cbUseDevice.UseVisualStyleBackColor = true;
            this.cbUseDevice.CheckedChanged += new System.EventHandler(this.cbUseDevice_CheckedChanged);
            // 
            // cbAutoCreateDevice
            // 
            this.cbAutoCreateDevice.AutoSize = true;
            this.cbAutoCreateDevice.Checked = true;
            this.cbAutoCreateDevice.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAutoCreateDevice.Location = new System.Drawing.Point(6, 213);
            this.cbAutoCreateDevice.Name = "cbAutoCreateDevice";
            this.cbAutoCreateDevice.Size = new System.Drawing.Size(149, 17);
            this.cbAutoCreateDevice.TabIndex = 3;
            this.cbAutoCreateDevice.Text = "Automatic device creation";
            this.cbAutoCreateDevice.UseVisualStyleBackColor = true;
            this.cbAutoCreateDevice.CheckedChanged += new System.EventHandler(this.cbSetCancel_CheckedChanged);
            // 
            // cbSetPriority
            // 
            this.cbSetPriority.AutoSize = true;
            this.cbSetPriority.Location = new System.Drawing.Point(6, 180);
            this.cbSetPriority.Name = "cbSetPriority";
            this.cbSetPriority.Size = new System.Drawing.Size(57, 17);
            this.cbSetPriority.TabIndex = 3;
            this.cbSetPriority.Text = "Priority";
            this.cbSetPriority.UseVisualStyleBackColor = true;
            this.cbSetPriority.CheckedChanged += new System.EventHandler(this.cbSetPriority_CheckedChanged);
            // 
            // cbSetCancel
            // 
            this.cbSetCancel.AutoSize = true;
            this.cbSetCancel.Location = new System.Drawing.Point(6, 156);
            this.cbSetCancel.Name = "cbSetCancel";
            this.cbSetCancel.Size = new System.Drawing.Size(92, 17);
            this.cbSetCancel.TabIndex = 3;
            this.cbSetCancel.Text = "Cancel priority";
            this.cbSetCancel.UseVisualStyleBackColor = true;
            this.cbSetCancel.CheckedChanged += new System.EventHandler(this.cbSetCancel_CheckedChanged);
            // 
            // cbSetUseName
            // 
            this.cbSetUseName.AutoSize = true;
            this.cbSetUseName.Location = new System.Drawing.Point(6, 91);
            this.cbSetUseName.Name = "cbSetUseName";
            this.cbSetUseName.Size = new System.Drawing.Size(106, 17);
            this.cbSetUseName.TabIndex = 3;
            this.cbSetUseName.Text = "Use object name";
            this.cbSetUseName.UseVisualStyleBackColor = true;
            this.cbSetUseName.CheckedChanged += new System.EventHandler(this.cbSetUseName_CheckedChanged);
            // 
            // cbSetUseDevice
            // 
            this.cbSetUseDevice.AutoSize = true;
            this.cbSetUseDevice.Location = new System.Drawing.Point(6, 68);
            this.cbSetUseDevice.Name = "cbSetUseDevice";
            this.cbSetUseDevice.Size = new System.Drawing.Size(80, 17);
            this.cbSetUseDevice.TabIndex = 3;
            this.cbSetUseDevice.Text = "Use device";
            this.cbSetUseDevice.UseVisualStyleBackColor = true;
            this.cbSetUseDevice.CheckedChanged += new System.EventHandler(this.cbSetUseDevice_CheckedChanged);
            // 
            // pnDevice
            // 
            this.pnDevice.Controls.Add(this.tbDeviceName);
            this.pnDevice.Controls.Add(this.rbFixedName);
            this.pnDevice.Controls.Add(this.rbAutomaticName);
            this.pnDevice.Enabled = false;
            this.pnDevice.Location = new System.Drawing.Point(144, 29);
            this.pnDevice.Name = "pnDevice";
            this.pnDevice.Size = new System.Drawing.Size(341, 28);
            this.pnDevice.TabIndex = 2;
            // 
            // tbDeviceName
            // 
            this.tbDeviceName.Location = new System.Drawing.Point(137, 4);
            this.tbDeviceName.Name = "tbDeviceName";
            this.tbDeviceName.Size = new System.Drawing.Size(201, 20);
            this.tbDeviceName.TabIndex = 1;
            // 
            // rbFixedName
            // 
            this.rbFixedName.AutoSize = true;
            this.rbFixedName.Location = new System.Drawing.Point(81, 5);
            this.rbFixedName.Name = "rbFixedName";
            this.rbFixedName.Size = new System.Drawing.Size(53, 17);
            this.rbFixedName.TabIndex = 0;
            this.rbFixedName.Text = "Fixed:";
            this.rbFixedName.UseVisualStyleBackColor = true;
            // 
            // rbAutomaticName
            // 
            this.rbAutomaticName.AutoSize = true;
            this.rbAutomaticName.Checked = true;
            this.rbAutomaticName.Location = new System.Drawing.Point(3, 5);
            this.rbAutomaticName.Name = "rbAutomaticName";
            this.rbAutomaticName.Size = new System.Drawing.Size(72, 17);
            this.rbAutomaticName.TabIndex = 0;
            this.rbAutomaticName.TabStop = true;
            this.rbAutomaticName.Text = "Automatic";
            this.rbAutomaticName.UseVisualStyleBackColor = true;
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
            // cbSetDeviceName
            // 
            this.cbSetDeviceName.AutoSize = true;
            this.cbSetDeviceName.Location = new System.Drawing.Point(6, 36);
            this.cbSetDeviceName.Name = "cbSetDeviceName";
            this.cbSetDeviceName.Size = new System.Drawing.Size(89, 17);
            this.cbSetDeviceName.TabIndex = 0;
            this.cbSetDeviceName.Text = "Device name";
            this.cbSetDeviceName.UseVisualStyleBackColor = true;
            this.cbSetDeviceName.CheckedChanged += new System.EventHandler(this.cbSetDeviceName_CheckedChanged);
            // 
            // lbLog
            // 
            this.lbLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbLog.FormattingEnabled = true;
            this.lbLog.Location = new System.Drawing.Point(12, 319);
            this.lbLog.Name = "lbLog";
            this.lbLog.Size = new System.Drawing.Size(641, 82);
            this.lbLog.TabIndex = 4;
            this.lbLog.DoubleClick += new System.EventHandler(this.lbLog_DoubleClick);
            // 
            // btCopyLog
            // 
            this.btCopyLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btCopyLog.Location = new System.Drawing.Point(139, 414);
            this.btCopyLog.Name = "btCopyLog";
            this.btCopyLog.Size = new System.Drawing.Size(75, 23);
            this.btCopyLog.TabIndex = 5;
            this.btCopyLog.Text = "Copy log";
            this.btCopyLog.UseVisualStyleBackColor = true;
            this.btCopyLog.Click += new System.EventHandler(this.btCopyLog_Click);
            // 
            // SpecialFunctionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btClose;
            this.ClientSize = new System.Drawing.Size(666, 449);
            this.Controls.Add(this.btCopyLog);
            this.Controls.Add(this.lbLog);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btUpdateObjectId);
            this.Controls.Add(this.btClose);
            this.MinimizeBox = false;
            this.Name = "SpecialFunctionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SpecialFunctionForm";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.pnCancel.ResumeLayout(false);
            this.pnCancel.PerformLayout();
            this.pnDevice.ResumeLayout(false);
            this.pnDevice.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Button btUpdateObjectId;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbFilter;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cbSetDeviceName;
        private System.Windows.Forms.CheckBox cbSetUseDevice;
        private System.Windows.Forms.Panel pnDevice;
        private System.Windows.Forms.TextBox tbDeviceName;
        private System.Windows.Forms.RadioButton rbFixedName;
        private System.Windows.Forms.RadioButton rbAutomaticName;
        private System.Windows.Forms.CheckBox cbUseDevice;
        private System.Windows.Forms.CheckBox cbSetUseName;
        private System.Windows.Forms.CheckBox cbUseName;
        private System.Windows.Forms.Panel pnCancel;
        private System.Windows.Forms.CheckBox cbSetCancel;
        private System.Windows.Forms.RadioButton rbLocal;
        private System.Windows.Forms.RadioButton rbGlobal;
        private System.Windows.Forms.RadioButton rbNone;
        private System.Windows.Forms.Button btExecute;
        private System.Windows.Forms.CheckBox cbAutoCreateDevice;
        private System.Windows.Forms.Button btShowVars;
        private System.Windows.Forms.ComboBox cmbDataType;
        private System.Windows.Forms.CheckBox cbSubscribeCOV;
        private System.Windows.Forms.CheckBox cbSetSubscribeCOV;
        private System.Windows.Forms.ListBox lbLog;
        private System.Windows.Forms.ComboBox cmbPriority;
        private System.Windows.Forms.CheckBox cbSetPriority;
        private System.Windows.Forms.ComboBox cmbCancelPriorityVariable;
        private System.Windows.Forms.Button btCopyLog;
    }
}
