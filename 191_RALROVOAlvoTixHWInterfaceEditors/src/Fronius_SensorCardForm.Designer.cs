namespace RALROVO.AlvoTix.HW.Interface.Editors.Fronius
{
    /// <summary>
    /// Fronius Sensor card var editor Form
    /// </summary>
    public partial class Fronius_SensorCardForm : System.Windows.Forms.Form
    {
        System.ComponentModel.IContainer components = null;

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

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btRemoveAddressPrefix = new System.Windows.Forms.Button();
            this.gbValues = new System.Windows.Forms.GroupBox();
            this.tbValue6 = new System.Windows.Forms.TextBox();
            this.lbValue7 = new System.Windows.Forms.Label();
            this.lbValue6 = new System.Windows.Forms.Label();
            this.tbValue7 = new System.Windows.Forms.TextBox();
            this.tbValue3 = new System.Windows.Forms.TextBox();
            this.tbValue1 = new System.Windows.Forms.TextBox();
            this.lbValue1 = new System.Windows.Forms.Label();
            this.tbValue2 = new System.Windows.Forms.TextBox();
            this.lbValue2 = new System.Windows.Forms.Label();
            this.lbValue3 = new System.Windows.Forms.Label();
            this.tbValue4 = new System.Windows.Forms.TextBox();
            this.lbValue4 = new System.Windows.Forms.Label();
            this.tbValue5 = new System.Windows.Forms.TextBox();
            this.lbValue5 = new System.Windows.Forms.Label();
            this.btAddAddressPrefix = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.udAddress = new System.Windows.Forms.NumericUpDown();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.gbValues.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udAddress)).BeginInit();
            this.SuspendLayout();
            // 
            // btRemoveAddressPrefix
            // 
            this.btRemoveAddressPrefix.Location = new System.Drawing.Point(309, 7);
            this.btRemoveAddressPrefix.Name = "btRemoveAddressPrefix";
            this.btRemoveAddressPrefix.Size = new System.Drawing.Size(182, 23);
            this.btRemoveAddressPrefix.TabIndex = 49;
            this.btRemoveAddressPrefix.Text = "Remove device address prefix";
            this.btRemoveAddressPrefix.UseVisualStyleBackColor = true;
            this.btRemoveAddressPrefix.Click += new System.EventHandler(this.btRemoveAddressPrefix_Click);
            // 
            // gbValues
            // 
            this.gbValues.Controls.Add(this.tbValue6);
            this.gbValues.Controls.Add(this.lbValue7);
            this.gbValues.Controls.Add(this.lbValue6);
            this.gbValues.Controls.Add(this.tbValue7);
            this.gbValues.Controls.Add(this.tbValue3);
            this.gbValues.Controls.Add(this.tbValue1);
            this.gbValues.Controls.Add(this.lbValue1);
            this.gbValues.Controls.Add(this.tbValue2);
            this.gbValues.Controls.Add(this.lbValue2);
            this.gbValues.Controls.Add(this.lbValue3);
            this.gbValues.Controls.Add(this.tbValue4);
            this.gbValues.Controls.Add(this.lbValue4);
            this.gbValues.Controls.Add(this.tbValue5);
            this.gbValues.Controls.Add(this.lbValue5);
            this.gbValues.Location = new System.Drawing.Point(12, 36);
            this.gbValues.Name = "gbValues";
            this.gbValues.Size = new System.Drawing.Size(560, 215);
            this.gbValues.TabIndex = 53;
            this.gbValues.TabStop = false;
            this.gbValues.Text = "Invertor variables";
            // 
            // tbValue6
            // 
            this.tbValue6.Location = new System.Drawing.Point(277, 157);
            this.tbValue6.Name = "tbValue6";
            this.tbValue6.Size = new System.Drawing.Size(220, 20);
            this.tbValue6.TabIndex = 36;
            // 
            // lbValue7
            // 
            this.lbValue7.AutoSize = true;
            this.lbValue7.Location = new System.Drawing.Point(32, 186);
            this.lbValue7.Name = "lbValue7";
            this.lbValue7.Size = new System.Drawing.Size(43, 13);
            this.lbValue7.TabIndex = 39;
            this.lbValue7.Text = "Value 7";
            // 
            // lbValue6
            // 
            this.lbValue6.AutoSize = true;
            this.lbValue6.Location = new System.Drawing.Point(32, 160);
            this.lbValue6.Name = "lbValue6";
            this.lbValue6.Size = new System.Drawing.Size(43, 13);
            this.lbValue6.TabIndex = 38;
            this.lbValue6.Text = "Value 6";
            // 
            // tbValue7
            // 
            this.tbValue7.Location = new System.Drawing.Point(277, 183);
            this.tbValue7.Name = "tbValue7";
            this.tbValue7.Size = new System.Drawing.Size(220, 20);
            this.tbValue7.TabIndex = 37;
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
            // lbValue5
            // 
            this.lbValue5.AutoSize = true;
            this.lbValue5.Location = new System.Drawing.Point(32, 134);
            this.lbValue5.Name = "lbValue5";
            this.lbValue5.Size = new System.Drawing.Size(43, 13);
            this.lbValue5.TabIndex = 31;
            this.lbValue5.Text = "Value 5";
            // 
            // btAddAddressPrefix
            // 
            this.btAddAddressPrefix.Location = new System.Drawing.Point(159, 7);
            this.btAddAddressPrefix.Name = "btAddAddressPrefix";
            this.btAddAddressPrefix.Size = new System.Drawing.Size(144, 23);
            this.btAddAddressPrefix.TabIndex = 48;
            this.btAddAddressPrefix.Text = "Add device address prefix";
            this.btAddAddressPrefix.UseVisualStyleBackColor = true;
            this.btAddAddressPrefix.Click += new System.EventHandler(this.btAddDevice_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 12);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 13);
            this.label2.TabIndex = 52;
            this.label2.Text = "Device Address";
            // 
            // udAddress
            // 
            this.udAddress.Location = new System.Drawing.Point(102, 10);
            this.udAddress.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.udAddress.Name = "udAddress";
            this.udAddress.Size = new System.Drawing.Size(42, 20);
            this.udAddress.TabIndex = 47;
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(497, 266);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 25;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(415, 266);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 24;
            this.btOK.Text = "OK";
            // 
            // Fronius_SensorCardForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(580, 301);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.btRemoveAddressPrefix);
            this.Controls.Add(this.gbValues);
            this.Controls.Add(this.btAddAddressPrefix);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.udAddress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Fronius_SensorCardForm";
            this.Text = "Fronius Sensor card";
            this.gbValues.ResumeLayout(false);
            this.gbValues.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udAddress)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        private System.Windows.Forms.Button btRemoveAddressPrefix;
        private System.Windows.Forms.GroupBox gbValues;
        private System.Windows.Forms.TextBox tbValue3;
        private System.Windows.Forms.TextBox tbValue1;
        private System.Windows.Forms.Label lbValue1;
        private System.Windows.Forms.TextBox tbValue2;
        private System.Windows.Forms.Label lbValue2;
        private System.Windows.Forms.Label lbValue3;
        private System.Windows.Forms.TextBox tbValue4;
        private System.Windows.Forms.Label lbValue4;
        private System.Windows.Forms.TextBox tbValue5;
        private System.Windows.Forms.Label lbValue5;
        private System.Windows.Forms.Button btAddAddressPrefix;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown udAddress;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.TextBox tbValue6;
        private System.Windows.Forms.Label lbValue7;
        private System.Windows.Forms.Label lbValue6;
        private System.Windows.Forms.TextBox tbValue7;
    }
}
