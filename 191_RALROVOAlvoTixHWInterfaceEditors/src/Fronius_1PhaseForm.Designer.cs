namespace RALROVO.AlvoTix.HW.Interface.Editors.Fronius
{
    partial class Fronius_1PhaseForm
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
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.udAddress = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.btAddDevicePrefix = new System.Windows.Forms.Button();
            this.btRemoveDevicePrefix = new System.Windows.Forms.Button();
            this.gbValues = new System.Windows.Forms.GroupBox();
            this.tbValue12 = new System.Windows.Forms.TextBox();
            this.tbValue10 = new System.Windows.Forms.TextBox();
            this.lbValue10 = new System.Windows.Forms.Label();
            this.tbValue11 = new System.Windows.Forms.TextBox();
            this.lbValue11 = new System.Windows.Forms.Label();
            this.lbValue12 = new System.Windows.Forms.Label();
            this.tbValue13 = new System.Windows.Forms.TextBox();
            this.lbValue13 = new System.Windows.Forms.Label();
            this.tbValue14 = new System.Windows.Forms.TextBox();
            this.lbValue14 = new System.Windows.Forms.Label();
            this.lbValue9 = new System.Windows.Forms.Label();
            this.tbValue9 = new System.Windows.Forms.TextBox();
            this.tbValue3 = new System.Windows.Forms.TextBox();
            this.tbValue1 = new System.Windows.Forms.TextBox();
            this.lbValue1 = new System.Windows.Forms.Label();
            this.tbValue2 = new System.Windows.Forms.TextBox();
            this.lbValue2 = new System.Windows.Forms.Label();
            this.lbValue3 = new System.Windows.Forms.Label();
            this.tbValue4 = new System.Windows.Forms.TextBox();
            this.lbValue4 = new System.Windows.Forms.Label();
            this.tbValue5 = new System.Windows.Forms.TextBox();
            this.lbValue8 = new System.Windows.Forms.Label();
            this.lbValue5 = new System.Windows.Forms.Label();
            this.tbValue8 = new System.Windows.Forms.TextBox();
            this.tbValue6 = new System.Windows.Forms.TextBox();
            this.lbValue7 = new System.Windows.Forms.Label();
            this.lbValue6 = new System.Windows.Forms.Label();
            this.tbValue7 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbDeviceType = new System.Windows.Forms.ComboBox();
            this.tbValue15 = new System.Windows.Forms.TextBox();
            this.lbValue15 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize) (this.udAddress)).BeginInit();
            this.gbValues.SuspendLayout();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(498, 525);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 15;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(414, 525);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 14;
            this.btOK.Text = "OK";
            // 
            // udAddress
            // 
            this.udAddress.Location = new System.Drawing.Point(97, 15);
            this.udAddress.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.udAddress.Name = "udAddress";
            this.udAddress.Size = new System.Drawing.Size(42, 20);
            this.udAddress.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Device Address";
            // 
            // btAddDevicePrefix
            // 
            this.btAddDevicePrefix.Location = new System.Drawing.Point(145, 12);
            this.btAddDevicePrefix.Name = "btAddDevicePrefix";
            this.btAddDevicePrefix.Size = new System.Drawing.Size(144, 23);
            this.btAddDevicePrefix.TabIndex = 3;
            this.btAddDevicePrefix.Text = "Add device prefix";
            this.btAddDevicePrefix.UseVisualStyleBackColor = true;
            this.btAddDevicePrefix.Click += new System.EventHandler(this.btAddDevice_Click);
            // 
            // btRemoveDevicePrefix
            // 
            this.btRemoveDevicePrefix.Location = new System.Drawing.Point(295, 12);
            this.btRemoveDevicePrefix.Name = "btRemoveDevicePrefix";
            this.btRemoveDevicePrefix.Size = new System.Drawing.Size(144, 23);
            this.btRemoveDevicePrefix.TabIndex = 4;
            this.btRemoveDevicePrefix.Text = "Remove device prefix";
            this.btRemoveDevicePrefix.UseVisualStyleBackColor = true;
            this.btRemoveDevicePrefix.Click += new System.EventHandler(this.btRemoveAddressPrefix_Click);
            // 
            // gbValues
            // 
            this.gbValues.Controls.Add(this.tbValue15);
            this.gbValues.Controls.Add(this.lbValue15);
            this.gbValues.Controls.Add(this.tbValue12);
            this.gbValues.Controls.Add(this.tbValue10);
            this.gbValues.Controls.Add(this.lbValue10);
            this.gbValues.Controls.Add(this.tbValue11);
            this.gbValues.Controls.Add(this.lbValue11);
            this.gbValues.Controls.Add(this.lbValue12);
            this.gbValues.Controls.Add(this.tbValue13);
            this.gbValues.Controls.Add(this.lbValue13);
            this.gbValues.Controls.Add(this.tbValue14);
            this.gbValues.Controls.Add(this.lbValue14);
            this.gbValues.Controls.Add(this.lbValue9);
            this.gbValues.Controls.Add(this.tbValue9);
            this.gbValues.Controls.Add(this.tbValue3);
            this.gbValues.Controls.Add(this.tbValue1);
            this.gbValues.Controls.Add(this.lbValue1);
            this.gbValues.Controls.Add(this.tbValue2);
            this.gbValues.Controls.Add(this.lbValue2);
            this.gbValues.Controls.Add(this.lbValue3);
            this.gbValues.Controls.Add(this.tbValue4);
            this.gbValues.Controls.Add(this.lbValue4);
            this.gbValues.Controls.Add(this.tbValue5);
            this.gbValues.Controls.Add(this.lbValue8);
            this.gbValues.Controls.Add(this.lbValue5);
            this.gbValues.Controls.Add(this.tbValue8);
            this.gbValues.Controls.Add(this.tbValue6);
            this.gbValues.Controls.Add(this.lbValue7);
            this.gbValues.Controls.Add(this.lbValue6);
            this.gbValues.Controls.Add(this.tbValue7);
            this.gbValues.Location = new System.Drawing.Point(12, 88);
            this.gbValues.Name = "gbValues";
            this.gbValues.Size = new System.Drawing.Size(560, 431);
            this.gbValues.TabIndex = 55;
            this.gbValues.TabStop = false;
            this.gbValues.Text = "Invertor variables";
            // 
            // tbValue12
            // 
            this.tbValue12.Location = new System.Drawing.Point(277, 313);
            this.tbValue12.Name = "tbValue12";
            this.tbValue12.Size = new System.Drawing.Size(220, 20);
            this.tbValue12.TabIndex = 15;
            // 
            // tbValue10
            // 
            this.tbValue10.Location = new System.Drawing.Point(277, 261);
            this.tbValue10.Name = "tbValue10";
            this.tbValue10.Size = new System.Drawing.Size(220, 20);
            this.tbValue10.TabIndex = 13;
            // 
            // lbValue10
            // 
            this.lbValue10.AutoSize = true;
            this.lbValue10.Location = new System.Drawing.Point(32, 264);
            this.lbValue10.Name = "lbValue10";
            this.lbValue10.Size = new System.Drawing.Size(49, 13);
            this.lbValue10.TabIndex = 51;
            this.lbValue10.Text = "Value 10";
            // 
            // tbValue11
            // 
            this.tbValue11.Location = new System.Drawing.Point(277, 287);
            this.tbValue11.Name = "tbValue11";
            this.tbValue11.Size = new System.Drawing.Size(220, 20);
            this.tbValue11.TabIndex = 14;
            // 
            // lbValue11
            // 
            this.lbValue11.AutoSize = true;
            this.lbValue11.Location = new System.Drawing.Point(32, 290);
            this.lbValue11.Name = "lbValue11";
            this.lbValue11.Size = new System.Drawing.Size(49, 13);
            this.lbValue11.TabIndex = 52;
            this.lbValue11.Text = "Value 11";
            // 
            // lbValue12
            // 
            this.lbValue12.AutoSize = true;
            this.lbValue12.Location = new System.Drawing.Point(32, 316);
            this.lbValue12.Name = "lbValue12";
            this.lbValue12.Size = new System.Drawing.Size(49, 13);
            this.lbValue12.TabIndex = 53;
            this.lbValue12.Text = "Value 12";
            // 
            // tbValue13
            // 
            this.tbValue13.Location = new System.Drawing.Point(277, 339);
            this.tbValue13.Name = "tbValue13";
            this.tbValue13.Size = new System.Drawing.Size(220, 20);
            this.tbValue13.TabIndex = 16;
            // 
            // lbValue13
            // 
            this.lbValue13.AutoSize = true;
            this.lbValue13.Location = new System.Drawing.Point(32, 342);
            this.lbValue13.Name = "lbValue13";
            this.lbValue13.Size = new System.Drawing.Size(49, 13);
            this.lbValue13.TabIndex = 54;
            this.lbValue13.Text = "Value 13";
            // 
            // tbValue14
            // 
            this.tbValue14.Location = new System.Drawing.Point(277, 365);
            this.tbValue14.Name = "tbValue14";
            this.tbValue14.Size = new System.Drawing.Size(220, 20);
            this.tbValue14.TabIndex = 17;
            // 
            // lbValue14
            // 
            this.lbValue14.AutoSize = true;
            this.lbValue14.Location = new System.Drawing.Point(32, 368);
            this.lbValue14.Name = "lbValue14";
            this.lbValue14.Size = new System.Drawing.Size(49, 13);
            this.lbValue14.TabIndex = 55;
            this.lbValue14.Text = "Value 14";
            // 
            // lbValue9
            // 
            this.lbValue9.AutoSize = true;
            this.lbValue9.Location = new System.Drawing.Point(32, 238);
            this.lbValue9.Name = "lbValue9";
            this.lbValue9.Size = new System.Drawing.Size(43, 13);
            this.lbValue9.TabIndex = 41;
            this.lbValue9.Text = "Value 9";
            // 
            // tbValue9
            // 
            this.tbValue9.Location = new System.Drawing.Point(277, 235);
            this.tbValue9.Name = "tbValue9";
            this.tbValue9.Size = new System.Drawing.Size(220, 20);
            this.tbValue9.TabIndex = 12;
            // 
            // tbValue3
            // 
            this.tbValue3.Location = new System.Drawing.Point(277, 79);
            this.tbValue3.Name = "tbValue3";
            this.tbValue3.Size = new System.Drawing.Size(220, 20);
            this.tbValue3.TabIndex = 6;
            // 
            // tbValue1
            // 
            this.tbValue1.Location = new System.Drawing.Point(277, 27);
            this.tbValue1.Name = "tbValue1";
            this.tbValue1.Size = new System.Drawing.Size(220, 20);
            this.tbValue1.TabIndex = 4;
            // 
            // lbValue1
            // 
            this.lbValue1.AutoSize = true;
            this.lbValue1.Location = new System.Drawing.Point(32, 30);
            this.lbValue1.Name = "lbValue1";
            this.lbValue1.Size = new System.Drawing.Size(43, 13);
            this.lbValue1.TabIndex = 23;
            this.lbValue1.Text = "Value 1";
            // 
            // tbValue2
            // 
            this.tbValue2.Location = new System.Drawing.Point(277, 53);
            this.tbValue2.Name = "tbValue2";
            this.tbValue2.Size = new System.Drawing.Size(220, 20);
            this.tbValue2.TabIndex = 5;
            // 
            // lbValue2
            // 
            this.lbValue2.AutoSize = true;
            this.lbValue2.Location = new System.Drawing.Point(32, 56);
            this.lbValue2.Name = "lbValue2";
            this.lbValue2.Size = new System.Drawing.Size(43, 13);
            this.lbValue2.TabIndex = 25;
            this.lbValue2.Text = "Value 2";
            // 
            // lbValue3
            // 
            this.lbValue3.AutoSize = true;
            this.lbValue3.Location = new System.Drawing.Point(32, 82);
            this.lbValue3.Name = "lbValue3";
            this.lbValue3.Size = new System.Drawing.Size(43, 13);
            this.lbValue3.TabIndex = 27;
            this.lbValue3.Text = "Value 3";
            // 
            // tbValue4
            // 
            this.tbValue4.Location = new System.Drawing.Point(277, 105);
            this.tbValue4.Name = "tbValue4";
            this.tbValue4.Size = new System.Drawing.Size(220, 20);
            this.tbValue4.TabIndex = 7;
            // 
            // lbValue4
            // 
            this.lbValue4.AutoSize = true;
            this.lbValue4.Location = new System.Drawing.Point(32, 108);
            this.lbValue4.Name = "lbValue4";
            this.lbValue4.Size = new System.Drawing.Size(43, 13);
            this.lbValue4.TabIndex = 29;
            this.lbValue4.Text = "Value 4";
            // 
            // tbValue5
            // 
            this.tbValue5.Location = new System.Drawing.Point(277, 131);
            this.tbValue5.Name = "tbValue5";
            this.tbValue5.Size = new System.Drawing.Size(220, 20);
            this.tbValue5.TabIndex = 8;
            // 
            // lbValue8
            // 
            this.lbValue8.AutoSize = true;
            this.lbValue8.Location = new System.Drawing.Point(32, 212);
            this.lbValue8.Name = "lbValue8";
            this.lbValue8.Size = new System.Drawing.Size(43, 13);
            this.lbValue8.TabIndex = 37;
            this.lbValue8.Text = "Value 8";
            // 
            // lbValue5
            // 
            this.lbValue5.AutoSize = true;
            this.lbValue5.Location = new System.Drawing.Point(32, 134);
            this.lbValue5.Name = "lbValue5";
            this.lbValue5.Size = new System.Drawing.Size(43, 13);
            this.lbValue5.TabIndex = 31;
            this.lbValue5.Text = "Value 5";
            // 
            // tbValue8
            // 
            this.tbValue8.Location = new System.Drawing.Point(277, 209);
            this.tbValue8.Name = "tbValue8";
            this.tbValue8.Size = new System.Drawing.Size(220, 20);
            this.tbValue8.TabIndex = 11;
            // 
            // tbValue6
            // 
            this.tbValue6.Location = new System.Drawing.Point(277, 157);
            this.tbValue6.Name = "tbValue6";
            this.tbValue6.Size = new System.Drawing.Size(220, 20);
            this.tbValue6.TabIndex = 9;
            // 
            // lbValue7
            // 
            this.lbValue7.AutoSize = true;
            this.lbValue7.Location = new System.Drawing.Point(32, 186);
            this.lbValue7.Name = "lbValue7";
            this.lbValue7.Size = new System.Drawing.Size(43, 13);
            this.lbValue7.TabIndex = 35;
            this.lbValue7.Text = "Value 7";
            // 
            // lbValue6
            // 
            this.lbValue6.AutoSize = true;
            this.lbValue6.Location = new System.Drawing.Point(32, 160);
            this.lbValue6.Name = "lbValue6";
            this.lbValue6.Size = new System.Drawing.Size(43, 13);
            this.lbValue6.TabIndex = 33;
            this.lbValue6.Text = "Value 6";
            // 
            // tbValue7
            // 
            this.tbValue7.Location = new System.Drawing.Point(277, 183);
            this.tbValue7.Name = "tbValue7";
            this.tbValue7.Size = new System.Drawing.Size(220, 20);
            this.tbValue7.TabIndex = 10;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 51);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 57;
            this.label1.Text = "Device Type";
            // 
            // cbDeviceType
            // 
            this.cbDeviceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDeviceType.FormattingEnabled = true;
            this.cbDeviceType.Location = new System.Drawing.Point(97, 48);
            this.cbDeviceType.Name = "cbDeviceType";
            this.cbDeviceType.Size = new System.Drawing.Size(121, 21);
            this.cbDeviceType.TabIndex = 56;
            // 
            // tbValue15
            // 
            this.tbValue15.Location = new System.Drawing.Point(277, 390);
            this.tbValue15.Name = "tbValue15";
            this.tbValue15.Size = new System.Drawing.Size(220, 20);
            this.tbValue15.TabIndex = 56;
            // 
            // lbValue15
            // 
            this.lbValue15.AutoSize = true;
            this.lbValue15.Location = new System.Drawing.Point(32, 393);
            this.lbValue15.Name = "lbValue15";
            this.lbValue15.Size = new System.Drawing.Size(49, 13);
            this.lbValue15.TabIndex = 57;
            this.lbValue15.Text = "Value 15";
            // 
            // Fronius_1PhaseForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(578, 560);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbDeviceType);
            this.Controls.Add(this.gbValues);
            this.Controls.Add(this.btRemoveDevicePrefix);
            this.Controls.Add(this.btAddDevicePrefix);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.udAddress);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Fronius_1PhaseForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fronius 1-Phase invertor";
            ((System.ComponentModel.ISupportInitialize) (this.udAddress)).EndInit();
            this.gbValues.ResumeLayout(false);
            this.gbValues.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.NumericUpDown udAddress;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btAddDevicePrefix;
        private System.Windows.Forms.Button btRemoveDevicePrefix;
        private System.Windows.Forms.GroupBox gbValues;
        private System.Windows.Forms.TextBox tbValue12;
        private System.Windows.Forms.TextBox tbValue10;
        private System.Windows.Forms.Label lbValue10;
        private System.Windows.Forms.TextBox tbValue11;
        private System.Windows.Forms.Label lbValue11;
        private System.Windows.Forms.Label lbValue12;
        private System.Windows.Forms.TextBox tbValue13;
        private System.Windows.Forms.Label lbValue13;
        private System.Windows.Forms.TextBox tbValue14;
        private System.Windows.Forms.Label lbValue14;
        private System.Windows.Forms.Label lbValue9;
        private System.Windows.Forms.TextBox tbValue9;
        private System.Windows.Forms.TextBox tbValue3;
        private System.Windows.Forms.TextBox tbValue1;
        private System.Windows.Forms.Label lbValue1;
        private System.Windows.Forms.TextBox tbValue2;
        private System.Windows.Forms.Label lbValue2;
        private System.Windows.Forms.Label lbValue3;
        private System.Windows.Forms.TextBox tbValue4;
        private System.Windows.Forms.Label lbValue4;
        private System.Windows.Forms.TextBox tbValue5;
        private System.Windows.Forms.Label lbValue8;
        private System.Windows.Forms.Label lbValue5;
        private System.Windows.Forms.TextBox tbValue8;
        private System.Windows.Forms.TextBox tbValue6;
        private System.Windows.Forms.Label lbValue7;
        private System.Windows.Forms.Label lbValue6;
        private System.Windows.Forms.TextBox tbValue7;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbDeviceType;
        private System.Windows.Forms.TextBox tbValue15;
        private System.Windows.Forms.Label lbValue15;
    }
}
