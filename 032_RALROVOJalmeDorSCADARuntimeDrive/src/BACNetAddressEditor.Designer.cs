namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Editor
{
    partial class BACNetAddressEditor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.edDNet = new Janus.Windows.GridEX.EditControls.EditBox();
            this.edDAddr = new Janus.Windows.GridEX.EditControls.EditBox();
            this.udObjId = new Janus.Windows.GridEX.EditControls.IntegerUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.cmbObjType = new System.Windows.Forms.ComboBox();
            this.cmbPropId = new System.Windows.Forms.ComboBox();
            this.cmbPropType = new System.Windows.Forms.ComboBox();
            this.cmbPriority = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbDeviceInfo = new System.Windows.Forms.Label();
            this.cmbDevice = new System.Windows.Forms.ComboBox();
            this.rbAddress = new System.Windows.Forms.RadioButton();
            this.rbDevice = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cbSubscribeCOV = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cmbReadAction = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cmbCancelVariable = new System.Windows.Forms.ComboBox();
            this.rbSelectedCancel = new System.Windows.Forms.RadioButton();
            this.rbNone = new System.Windows.Forms.RadioButton();
            this.rbGlobalCancel = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.rbObjectId = new System.Windows.Forms.RadioButton();
            this.rbObjectName = new System.Windows.Forms.RadioButton();
            this.tbObjName = new Janus.Windows.GridEX.EditControls.EditBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(502, 303);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 12;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(421, 303);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 11;
            this.btOK.Text = "OK";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(90, 45);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(106, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Destination Network:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(269, 45);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(104, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Destination Address:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(318, 43);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(68, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "Object Type:";
            // 
            // edDNet
            // 
            this.edDNet.Enabled = false;
            this.edDNet.Location = new System.Drawing.Point(202, 42);
            this.edDNet.Name = "edDNet";
            this.edDNet.Size = new System.Drawing.Size(61, 20);
            this.edDNet.TabIndex = 17;
            this.edDNet.Text = "1";
            this.edDNet.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            // 
            // edDAddr
            // 
            this.edDAddr.Enabled = false;
            this.edDAddr.Location = new System.Drawing.Point(379, 42);
            this.edDAddr.Name = "edDAddr";
            this.edDAddr.Size = new System.Drawing.Size(98, 20);
            this.edDAddr.TabIndex = 18;
            this.edDAddr.Text = "257";
            this.edDAddr.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            // 
            // udObjId
            // 
            this.udObjId.Location = new System.Drawing.Point(119, 40);
            this.udObjId.Maximum = 10000000;
            this.udObjId.Name = "udObjId";
            this.udObjId.Size = new System.Drawing.Size(145, 20);
            this.udObjId.TabIndex = 19;
            this.udObjId.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(50, 96);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(63, 13);
            this.label5.TabIndex = 21;
            this.label5.Text = "Property ID:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(318, 96);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(76, 13);
            this.label6.TabIndex = 22;
            this.label6.Text = "Property Type:";
            // 
            // cmbObjType
            // 
            this.cmbObjType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbObjType.FormattingEnabled = true;
            this.cmbObjType.Location = new System.Drawing.Point(409, 40);
            this.cmbObjType.Name = "cmbObjType";
            this.cmbObjType.Size = new System.Drawing.Size(150, 21);
            this.cmbObjType.TabIndex = 26;
            // 
            // cmbPropId
            // 
            this.cmbPropId.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPropId.FormattingEnabled = true;
            this.cmbPropId.Location = new System.Drawing.Point(119, 93);
            this.cmbPropId.Name = "cmbPropId";
            this.cmbPropId.Size = new System.Drawing.Size(182, 21);
            this.cmbPropId.TabIndex = 27;
            this.cmbPropId.SelectedIndexChanged += new System.EventHandler(this.cmbPropId_SelectedIndexChanged_1);
            // 
            // cmbPropType
            // 
            this.cmbPropType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPropType.FormattingEnabled = true;
            this.cmbPropType.Location = new System.Drawing.Point(409, 93);
            this.cmbPropType.Name = "cmbPropType";
            this.cmbPropType.Size = new System.Drawing.Size(150, 21);
            this.cmbPropType.TabIndex = 28;
            // 
            // cmbPriority
            // 
            this.cmbPriority.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPriority.FormattingEnabled = true;
            this.cmbPriority.Location = new System.Drawing.Point(119, 120);
            this.cmbPriority.Name = "cmbPriority";
            this.cmbPriority.Size = new System.Drawing.Size(182, 21);
            this.cmbPriority.TabIndex = 28;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(5, 123);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(41, 13);
            this.label7.TabIndex = 22;
            this.label7.Text = "Priority:";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(5, 144);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(473, 19);
            this.label8.TabIndex = 22;
            this.label8.Text = "Don\'t change priority, unless you know what are you doing";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbDeviceInfo);
            this.groupBox1.Controls.Add(this.cmbDevice);
            this.groupBox1.Controls.Add(this.rbAddress);
            this.groupBox1.Controls.Add(this.rbDevice);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.edDNet);
            this.groupBox1.Controls.Add(this.edDAddr);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(565, 75);
            this.groupBox1.TabIndex = 29;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Network properties";
            // 
            // lbDeviceInfo
            // 
            this.lbDeviceInfo.Location = new System.Drawing.Point(270, 10);
            this.lbDeviceInfo.Name = "lbDeviceInfo";
            this.lbDeviceInfo.Size = new System.Drawing.Size(289, 29);
            this.lbDeviceInfo.TabIndex = 35;
            this.lbDeviceInfo.Text = "?";
            // 
            // cmbDevice
            // 
            this.cmbDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDevice.Enabled = false;
            this.cmbDevice.FormattingEnabled = true;
            this.cmbDevice.Location = new System.Drawing.Point(93, 16);
            this.cmbDevice.Name = "cmbDevice";
            this.cmbDevice.Size = new System.Drawing.Size(171, 21);
            this.cmbDevice.TabIndex = 33;
            // 
            // rbAddress
            // 
            this.rbAddress.AutoSize = true;
            this.rbAddress.Checked = true;
            this.rbAddress.Location = new System.Drawing.Point(9, 43);
            this.rbAddress.Name = "rbAddress";
            this.rbAddress.Size = new System.Drawing.Size(66, 17);
            this.rbAddress.TabIndex = 34;
            this.rbAddress.TabStop = true;
            this.rbAddress.Text = "Address:";
            this.rbAddress.UseVisualStyleBackColor = true;
            this.rbAddress.CheckedChanged += new System.EventHandler(this.rbDevice_CheckedChanged);
            // 
            // rbDevice
            // 
            this.rbDevice.AutoSize = true;
            this.rbDevice.Location = new System.Drawing.Point(8, 20);
            this.rbDevice.Name = "rbDevice";
            this.rbDevice.Size = new System.Drawing.Size(62, 17);
            this.rbDevice.TabIndex = 33;
            this.rbDevice.Text = "Device:";
            this.rbDevice.UseVisualStyleBackColor = true;
            this.rbDevice.CheckedChanged += new System.EventHandler(this.rbDevice_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cbSubscribeCOV);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.cmbReadAction);
            this.groupBox2.Controls.Add(this.panel1);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.rbObjectId);
            this.groupBox2.Controls.Add(this.rbObjectName);
            this.groupBox2.Controls.Add(this.tbObjName);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.cmbPriority);
            this.groupBox2.Controls.Add(this.udObjId);
            this.groupBox2.Controls.Add(this.cmbPropType);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.cmbPropId);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.cmbObjType);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Location = new System.Drawing.Point(12, 93);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(565, 204);
            this.groupBox2.TabIndex = 30;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Object properties";
            // 
            // cbSubscribeCOV
            // 
            this.cbSubscribeCOV.AutoSize = true;
            this.cbSubscribeCOV.Location = new System.Drawing.Point(321, 68);
            this.cbSubscribeCOV.Name = "cbSubscribeCOV";
            this.cbSubscribeCOV.Size = new System.Drawing.Size(98, 17);
            this.cbSubscribeCOV.TabIndex = 40;
            this.cbSubscribeCOV.Text = "Subscribe COV";
            this.cbSubscribeCOV.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(5, 69);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(68, 13);
            this.label9.TabIndex = 39;
            this.label9.Text = "Read action:";
            // 
            // cmbReadAction
            // 
            this.cmbReadAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbReadAction.FormattingEnabled = true;
            this.cmbReadAction.Location = new System.Drawing.Point(119, 66);
            this.cmbReadAction.Name = "cmbReadAction";
            this.cmbReadAction.Size = new System.Drawing.Size(182, 21);
            this.cmbReadAction.TabIndex = 38;
            this.cmbReadAction.SelectedIndexChanged += new System.EventHandler(this.cmbReadAction_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cmbCancelVariable);
            this.panel1.Controls.Add(this.rbSelectedCancel);
            this.panel1.Controls.Add(this.rbNone);
            this.panel1.Controls.Add(this.rbGlobalCancel);
            this.panel1.Location = new System.Drawing.Point(119, 163);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(440, 35);
            this.panel1.TabIndex = 37;
            // 
            // cmbCancelVariable
            // 
            this.cmbCancelVariable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCancelVariable.DropDownWidth = 400;
            this.cmbCancelVariable.Enabled = false;
            this.cmbCancelVariable.FormattingEnabled = true;
            this.cmbCancelVariable.Location = new System.Drawing.Point(143, 9);
            this.cmbCancelVariable.Name = "cmbCancelVariable";
            this.cmbCancelVariable.Size = new System.Drawing.Size(297, 21);
            this.cmbCancelVariable.Sorted = true;
            this.cmbCancelVariable.TabIndex = 38;
            // 
            // rbSelectedCancel
            // 
            this.rbSelectedCancel.AutoSize = true;
            this.rbSelectedCancel.Location = new System.Drawing.Point(123, 12);
            this.rbSelectedCancel.Name = "rbSelectedCancel";
            this.rbSelectedCancel.Size = new System.Drawing.Size(14, 13);
            this.rbSelectedCancel.TabIndex = 37;
            this.rbSelectedCancel.UseVisualStyleBackColor = true;
            this.rbSelectedCancel.CheckedChanged += new System.EventHandler(this.rbGlobalCancel_CheckedChanged);
            // 
            // rbNone
            // 
            this.rbNone.AutoSize = true;
            this.rbNone.Checked = true;
            this.rbNone.Location = new System.Drawing.Point(5, 10);
            this.rbNone.Name = "rbNone";
            this.rbNone.Size = new System.Drawing.Size(51, 17);
            this.rbNone.TabIndex = 36;
            this.rbNone.TabStop = true;
            this.rbNone.Text = "None";
            this.rbNone.UseVisualStyleBackColor = true;
            this.rbNone.CheckedChanged += new System.EventHandler(this.rbGlobalCancel_CheckedChanged);
            // 
            // rbGlobalCancel
            // 
            this.rbGlobalCancel.AutoSize = true;
            this.rbGlobalCancel.Location = new System.Drawing.Point(62, 10);
            this.rbGlobalCancel.Name = "rbGlobalCancel";
            this.rbGlobalCancel.Size = new System.Drawing.Size(55, 17);
            this.rbGlobalCancel.TabIndex = 36;
            this.rbGlobalCancel.Text = "Global";
            this.rbGlobalCancel.UseVisualStyleBackColor = true;
            this.rbGlobalCancel.CheckedChanged += new System.EventHandler(this.rbGlobalCancel_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(5, 175);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(113, 13);
            this.label3.TabIndex = 36;
            this.label3.Text = "Cancel priority variable";
            // 
            // rbObjectId
            // 
            this.rbObjectId.AutoSize = true;
            this.rbObjectId.Checked = true;
            this.rbObjectId.Location = new System.Drawing.Point(9, 41);
            this.rbObjectId.Name = "rbObjectId";
            this.rbObjectId.Size = new System.Drawing.Size(39, 17);
            this.rbObjectId.TabIndex = 32;
            this.rbObjectId.TabStop = true;
            this.rbObjectId.Text = "ID:";
            this.rbObjectId.UseVisualStyleBackColor = true;
            this.rbObjectId.CheckedChanged += new System.EventHandler(this.rbDevice_CheckedChanged);
            // 
            // rbObjectName
            // 
            this.rbObjectName.AutoSize = true;
            this.rbObjectName.Location = new System.Drawing.Point(9, 18);
            this.rbObjectName.Name = "rbObjectName";
            this.rbObjectName.Size = new System.Drawing.Size(56, 17);
            this.rbObjectName.TabIndex = 31;
            this.rbObjectName.Text = "Name:";
            this.rbObjectName.UseVisualStyleBackColor = true;
            this.rbObjectName.CheckedChanged += new System.EventHandler(this.rbDevice_CheckedChanged);
            // 
            // tbObjName
            // 
            this.tbObjName.Enabled = false;
            this.tbObjName.Location = new System.Drawing.Point(119, 17);
            this.tbObjName.Name = "tbObjName";
            this.tbObjName.Size = new System.Drawing.Size(440, 20);
            this.tbObjName.TabIndex = 19;
            this.tbObjName.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            // 
            // BACNetAddressEditor
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(589, 338);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BACNetAddressEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BACNet Address Definition";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private Janus.Windows.GridEX.EditControls.EditBox edDNet;
        private Janus.Windows.GridEX.EditControls.EditBox edDAddr;
        private Janus.Windows.GridEX.EditControls.IntegerUpDown udObjId;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cmbObjType;
        private System.Windows.Forms.ComboBox cmbPropId;
        private System.Windows.Forms.ComboBox cmbPropType;
        private System.Windows.Forms.ComboBox cmbPriority;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rbObjectId;
        private System.Windows.Forms.RadioButton rbObjectName;
        private Janus.Windows.GridEX.EditControls.EditBox tbObjName;
        private System.Windows.Forms.ComboBox cmbDevice;
        private System.Windows.Forms.RadioButton rbAddress;
        private System.Windows.Forms.RadioButton rbDevice;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox cmbCancelVariable;
        private System.Windows.Forms.RadioButton rbSelectedCancel;
        private System.Windows.Forms.RadioButton rbGlobalCancel;
        private System.Windows.Forms.RadioButton rbNone;
        private System.Windows.Forms.ComboBox cmbReadAction;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox cbSubscribeCOV;
        private System.Windows.Forms.Label lbDeviceInfo;
    }
}
