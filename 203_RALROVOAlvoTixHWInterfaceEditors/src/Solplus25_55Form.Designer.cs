namespace RALROVO.AlvoTix.HW.Interface.Editors.Solutronic
{
    partial class Solplus25_55Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btRemoveDevicePrefix;
        private System.Windows.Forms.Button btAddDevicePrefix;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown udDeviceAddress;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.TabControl tcTabs;
        private System.Windows.Forms.TabPage tpAC_Output;
        private System.Windows.Forms.TextBox tbValue1_3;
        private System.Windows.Forms.TextBox tbValue1_1;
        private System.Windows.Forms.Label lbValue1_1;
        private System.Windows.Forms.TextBox tbValue1_2;
        private System.Windows.Forms.Label lbValue1_2;
        private System.Windows.Forms.Label lbValue1_3;
        private System.Windows.Forms.TextBox tbValue1_4;
        private System.Windows.Forms.Label lbValue1_4;
        private System.Windows.Forms.TextBox tbValue1_5;
        private System.Windows.Forms.Label lbValue1_5;
        private System.Windows.Forms.TextBox tbValue1_6;
        private System.Windows.Forms.Label lbValue1_7;
        private System.Windows.Forms.Label lbValue1_6;
        private System.Windows.Forms.TextBox tbValue1_7;
        private System.Windows.Forms.TabPage tpDC_Input;
        private System.Windows.Forms.TextBox tbValue2_3;
        private System.Windows.Forms.TextBox tbValue2_1;
        private System.Windows.Forms.Label lbValue2_1;
        private System.Windows.Forms.TextBox tbValue2_2;
        private System.Windows.Forms.Label lbValue2_2;
        private System.Windows.Forms.Label lbValue2_3;
        private System.Windows.Forms.TabPage tpOther;
        private System.Windows.Forms.TextBox tbValue3_3;
        private System.Windows.Forms.TextBox tbValue3_1;
        private System.Windows.Forms.Label lbValue3_1;
        private System.Windows.Forms.TextBox tbValue3_2;
        private System.Windows.Forms.Label lbValue3_2;
        private System.Windows.Forms.Label lbValue3_3;
        private System.Windows.Forms.TextBox tbValue3_4;
        private System.Windows.Forms.Label lbValue3_4;
        private System.Windows.Forms.TextBox tbValue3_5;
        private System.Windows.Forms.Label lbValue3_5;
        private System.Windows.Forms.TextBox tbValue3_6;
        private System.Windows.Forms.Label lbValue3_6;


        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.btRemoveDevicePrefix = new System.Windows.Forms.Button();
            this.btAddDevicePrefix = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.udDeviceAddress = new System.Windows.Forms.NumericUpDown();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.tcTabs = new System.Windows.Forms.TabControl();
            this.tpAC_Output = new System.Windows.Forms.TabPage();
            this.tbValue1_3 = new System.Windows.Forms.TextBox();
            this.tbValue1_1 = new System.Windows.Forms.TextBox();
            this.lbValue1_1 = new System.Windows.Forms.Label();
            this.tbValue1_2 = new System.Windows.Forms.TextBox();
            this.lbValue1_2 = new System.Windows.Forms.Label();
            this.lbValue1_3 = new System.Windows.Forms.Label();
            this.tbValue1_4 = new System.Windows.Forms.TextBox();
            this.lbValue1_4 = new System.Windows.Forms.Label();
            this.tbValue1_5 = new System.Windows.Forms.TextBox();
            this.lbValue1_5 = new System.Windows.Forms.Label();
            this.tbValue1_6 = new System.Windows.Forms.TextBox();
            this.lbValue1_7 = new System.Windows.Forms.Label();
            this.lbValue1_6 = new System.Windows.Forms.Label();
            this.tbValue1_7 = new System.Windows.Forms.TextBox();
            this.tpDC_Input = new System.Windows.Forms.TabPage();
            this.tbValue2_3 = new System.Windows.Forms.TextBox();
            this.tbValue2_1 = new System.Windows.Forms.TextBox();
            this.lbValue2_1 = new System.Windows.Forms.Label();
            this.tbValue2_2 = new System.Windows.Forms.TextBox();
            this.lbValue2_2 = new System.Windows.Forms.Label();
            this.lbValue2_3 = new System.Windows.Forms.Label();
            this.tpOther = new System.Windows.Forms.TabPage();
            this.tbValue3_3 = new System.Windows.Forms.TextBox();
            this.tbValue3_1 = new System.Windows.Forms.TextBox();
            this.lbValue3_1 = new System.Windows.Forms.Label();
            this.tbValue3_2 = new System.Windows.Forms.TextBox();
            this.lbValue3_2 = new System.Windows.Forms.Label();
            this.lbValue3_3 = new System.Windows.Forms.Label();
            this.tbValue3_4 = new System.Windows.Forms.TextBox();
            this.lbValue3_4 = new System.Windows.Forms.Label();
            this.tbValue3_5 = new System.Windows.Forms.TextBox();
            this.lbValue3_5 = new System.Windows.Forms.Label();
            this.tbValue3_6 = new System.Windows.Forms.TextBox();
            this.lbValue3_6 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.udDeviceAddress)).BeginInit();
            this.tcTabs.SuspendLayout();
            this.tpAC_Output.SuspendLayout();
            this.tpDC_Input.SuspendLayout();
            this.tpOther.SuspendLayout();
            this.SuspendLayout();
            // 
            // btRemoveDevicePrefix
            // 
            this.btRemoveDevicePrefix.Location = new System.Drawing.Point(343, 12);
            this.btRemoveDevicePrefix.Name = "btRemoveDevicePrefix";
            this.btRemoveDevicePrefix.Size = new System.Drawing.Size(144, 23);
            this.btRemoveDevicePrefix.TabIndex = 20;
            this.btRemoveDevicePrefix.Text = "Remove device prefix";
            this.btRemoveDevicePrefix.UseVisualStyleBackColor = true;
            this.btRemoveDevicePrefix.Click += new System.EventHandler(this.btRemoveDevicePrefix_Click);
            // 
            // btAddDevicePrefix
            // 
            this.btAddDevicePrefix.Location = new System.Drawing.Point(193, 12);
            this.btAddDevicePrefix.Name = "btAddDevicePrefix";
            this.btAddDevicePrefix.Size = new System.Drawing.Size(144, 23);
            this.btAddDevicePrefix.TabIndex = 19;
            this.btAddDevicePrefix.Text = "Add device prefix";
            this.btAddDevicePrefix.UseVisualStyleBackColor = true;
            this.btAddDevicePrefix.Click += new System.EventHandler(this.btAddDevicePrefix_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(30, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 13);
            this.label2.TabIndex = 18;
            this.label2.Text = "Device Address";
            // 
            // udDeviceAddress
            // 
            this.udDeviceAddress.Location = new System.Drawing.Point(118, 15);
            this.udDeviceAddress.Maximum = new decimal(new int[] {65535, 0, 0, 0});
            this.udDeviceAddress.Name = "udDeviceAddress";
            this.udDeviceAddress.Size = new System.Drawing.Size(69, 20);
            this.udDeviceAddress.TabIndex = 17;
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(451, 337);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 22;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(367, 337);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 21;
            this.btOK.Text = "OK";
            // 
            // tcTabs
            // 
            this.tcTabs.Controls.Add(this.tpAC_Output);
            this.tcTabs.Controls.Add(this.tpDC_Input);
            this.tcTabs.Controls.Add(this.tpOther);
            this.tcTabs.Location = new System.Drawing.Point(23, 60);
            this.tcTabs.Name = "tcTabs";
            this.tcTabs.SelectedIndex = 0;
            this.tcTabs.Size = new System.Drawing.Size(494, 253);
            this.tcTabs.TabIndex = 16;
            // 
            // tpAC_Output
            // 
            this.tpAC_Output.Controls.Add(this.tbValue1_3);
            this.tpAC_Output.Controls.Add(this.tbValue1_1);
            this.tpAC_Output.Controls.Add(this.lbValue1_1);
            this.tpAC_Output.Controls.Add(this.tbValue1_2);
            this.tpAC_Output.Controls.Add(this.lbValue1_2);
            this.tpAC_Output.Controls.Add(this.lbValue1_3);
            this.tpAC_Output.Controls.Add(this.tbValue1_4);
            this.tpAC_Output.Controls.Add(this.lbValue1_4);
            this.tpAC_Output.Controls.Add(this.tbValue1_5);
            this.tpAC_Output.Controls.Add(this.lbValue1_5);
            this.tpAC_Output.Controls.Add(this.tbValue1_6);
            this.tpAC_Output.Controls.Add(this.lbValue1_7);
            this.tpAC_Output.Controls.Add(this.lbValue1_6);
            this.tpAC_Output.Controls.Add(this.tbValue1_7);
            this.tpAC_Output.Location = new System.Drawing.Point(4, 22);
            this.tpAC_Output.Name = "tpAC_Output";
            this.tpAC_Output.Padding = new System.Windows.Forms.Padding(3);
            this.tpAC_Output.Size = new System.Drawing.Size(486, 227);
            this.tpAC_Output.TabIndex = 0;
            this.tpAC_Output.Text = "AC Output";
            this.tpAC_Output.UseVisualStyleBackColor = true;
            // 
            // tbValue1_3
            // 
            this.tbValue1_3.Location = new System.Drawing.Point(254, 76);
            this.tbValue1_3.Name = "tbValue1_3";
            this.tbValue1_3.Size = new System.Drawing.Size(220, 20);
            this.tbValue1_3.TabIndex = 7;
            // 
            // tbValue1_1
            // 
            this.tbValue1_1.Location = new System.Drawing.Point(254, 24);
            this.tbValue1_1.Name = "tbValue1_1";
            this.tbValue1_1.Size = new System.Drawing.Size(220, 20);
            this.tbValue1_1.TabIndex = 5;
            // 
            // lbValue1_1
            // 
            this.lbValue1_1.AutoSize = true;
            this.lbValue1_1.Location = new System.Drawing.Point(9, 27);
            this.lbValue1_1.Name = "lbValue1_1";
            this.lbValue1_1.Size = new System.Drawing.Size(43, 13);
            this.lbValue1_1.TabIndex = 45;
            this.lbValue1_1.Text = "Value 1";
            // 
            // tbValue1_2
            // 
            this.tbValue1_2.Location = new System.Drawing.Point(254, 50);
            this.tbValue1_2.Name = "tbValue1_2";
            this.tbValue1_2.Size = new System.Drawing.Size(220, 20);
            this.tbValue1_2.TabIndex = 6;
            // 
            // lbValue1_2
            // 
            this.lbValue1_2.AutoSize = true;
            this.lbValue1_2.Location = new System.Drawing.Point(9, 53);
            this.lbValue1_2.Name = "lbValue1_2";
            this.lbValue1_2.Size = new System.Drawing.Size(43, 13);
            this.lbValue1_2.TabIndex = 47;
            this.lbValue1_2.Text = "Value 2";
            // 
            // lbValue1_3
            // 
            this.lbValue1_3.AutoSize = true;
            this.lbValue1_3.Location = new System.Drawing.Point(9, 79);
            this.lbValue1_3.Name = "lbValue1_3";
            this.lbValue1_3.Size = new System.Drawing.Size(43, 13);
            this.lbValue1_3.TabIndex = 49;
            this.lbValue1_3.Text = "Value 3";
            // 
            // tbValue1_4
            // 
            this.tbValue1_4.Location = new System.Drawing.Point(254, 102);
            this.tbValue1_4.Name = "tbValue1_4";
            this.tbValue1_4.Size = new System.Drawing.Size(220, 20);
            this.tbValue1_4.TabIndex = 8;
            // 
            // lbValue1_4
            // 
            this.lbValue1_4.AutoSize = true;
            this.lbValue1_4.Location = new System.Drawing.Point(9, 105);
            this.lbValue1_4.Name = "lbValue1_4";
            this.lbValue1_4.Size = new System.Drawing.Size(43, 13);
            this.lbValue1_4.TabIndex = 51;
            this.lbValue1_4.Text = "Value 4";
            // 
            // tbValue1_5
            // 
            this.tbValue1_5.Location = new System.Drawing.Point(254, 128);
            this.tbValue1_5.Name = "tbValue1_5";
            this.tbValue1_5.Size = new System.Drawing.Size(220, 20);
            this.tbValue1_5.TabIndex = 9;
            // 
            // lbValue1_5
            // 
            this.lbValue1_5.AutoSize = true;
            this.lbValue1_5.Location = new System.Drawing.Point(9, 131);
            this.lbValue1_5.Name = "lbValue1_5";
            this.lbValue1_5.Size = new System.Drawing.Size(43, 13);
            this.lbValue1_5.TabIndex = 53;
            this.lbValue1_5.Text = "Value 5";
            // 
            // tbValue1_6
            // 
            this.tbValue1_6.Location = new System.Drawing.Point(254, 154);
            this.tbValue1_6.Name = "tbValue1_6";
            this.tbValue1_6.Size = new System.Drawing.Size(220, 20);
            this.tbValue1_6.TabIndex = 10;
            // 
            // lbValue1_7
            // 
            this.lbValue1_7.AutoSize = true;
            this.lbValue1_7.Location = new System.Drawing.Point(9, 183);
            this.lbValue1_7.Name = "lbValue1_7";
            this.lbValue1_7.Size = new System.Drawing.Size(43, 13);
            this.lbValue1_7.TabIndex = 57;
            this.lbValue1_7.Text = "Value 7";
            // 
            // lbValue1_6
            // 
            this.lbValue1_6.AutoSize = true;
            this.lbValue1_6.Location = new System.Drawing.Point(9, 157);
            this.lbValue1_6.Name = "lbValue1_6";
            this.lbValue1_6.Size = new System.Drawing.Size(43, 13);
            this.lbValue1_6.TabIndex = 55;
            this.lbValue1_6.Text = "Value 6";
            // 
            // tbValue1_7
            // 
            this.tbValue1_7.Location = new System.Drawing.Point(254, 180);
            this.tbValue1_7.Name = "tbValue1_7";
            this.tbValue1_7.Size = new System.Drawing.Size(220, 20);
            this.tbValue1_7.TabIndex = 11;
            // 
            // tpDC_Input
            // 
            this.tpDC_Input.Controls.Add(this.tbValue2_3);
            this.tpDC_Input.Controls.Add(this.tbValue2_1);
            this.tpDC_Input.Controls.Add(this.lbValue2_1);
            this.tpDC_Input.Controls.Add(this.tbValue2_2);
            this.tpDC_Input.Controls.Add(this.lbValue2_2);
            this.tpDC_Input.Controls.Add(this.lbValue2_3);
            this.tpDC_Input.Location = new System.Drawing.Point(4, 22);
            this.tpDC_Input.Name = "tpDC_Input";
            this.tpDC_Input.Padding = new System.Windows.Forms.Padding(3);
            this.tpDC_Input.Size = new System.Drawing.Size(486, 227);
            this.tpDC_Input.TabIndex = 1;
            this.tpDC_Input.Text = "DC Input";
            this.tpDC_Input.UseVisualStyleBackColor = true;
            // 
            // tbValue2_3
            // 
            this.tbValue2_3.Location = new System.Drawing.Point(254, 76);
            this.tbValue2_3.Name = "tbValue2_3";
            this.tbValue2_3.Size = new System.Drawing.Size(220, 20);
            this.tbValue2_3.TabIndex = 46;
            // 
            // tbValue2_1
            // 
            this.tbValue2_1.Location = new System.Drawing.Point(254, 24);
            this.tbValue2_1.Name = "tbValue2_1";
            this.tbValue2_1.Size = new System.Drawing.Size(220, 20);
            this.tbValue2_1.TabIndex = 42;
            // 
            // lbValue2_1
            // 
            this.lbValue2_1.AutoSize = true;
            this.lbValue2_1.Location = new System.Drawing.Point(9, 27);
            this.lbValue2_1.Name = "lbValue2_1";
            this.lbValue2_1.Size = new System.Drawing.Size(43, 13);
            this.lbValue2_1.TabIndex = 43;
            this.lbValue2_1.Text = "Value 1";
            // 
            // tbValue2_2
            // 
            this.tbValue2_2.Location = new System.Drawing.Point(254, 50);
            this.tbValue2_2.Name = "tbValue2_2";
            this.tbValue2_2.Size = new System.Drawing.Size(220, 20);
            this.tbValue2_2.TabIndex = 44;
            // 
            // lbValue2_2
            // 
            this.lbValue2_2.AutoSize = true;
            this.lbValue2_2.Location = new System.Drawing.Point(9, 53);
            this.lbValue2_2.Name = "lbValue2_2";
            this.lbValue2_2.Size = new System.Drawing.Size(43, 13);
            this.lbValue2_2.TabIndex = 45;
            this.lbValue2_2.Text = "Value 2";
            // 
            // lbValue2_3
            // 
            this.lbValue2_3.AutoSize = true;
            this.lbValue2_3.Location = new System.Drawing.Point(9, 79);
            this.lbValue2_3.Name = "lbValue2_3";
            this.lbValue2_3.Size = new System.Drawing.Size(43, 13);
            this.lbValue2_3.TabIndex = 47;
            this.lbValue2_3.Text = "Value 3";
            // 
            // tpOther
            // 
            this.tpOther.Controls.Add(this.tbValue3_6);
            this.tpOther.Controls.Add(this.lbValue3_6);
            this.tpOther.Controls.Add(this.tbValue3_5);
            this.tpOther.Controls.Add(this.lbValue3_5);
            this.tpOther.Controls.Add(this.tbValue3_3);
            this.tpOther.Controls.Add(this.tbValue3_1);
            this.tpOther.Controls.Add(this.lbValue3_1);
            this.tpOther.Controls.Add(this.tbValue3_2);
            this.tpOther.Controls.Add(this.lbValue3_2);
            this.tpOther.Controls.Add(this.lbValue3_3);
            this.tpOther.Controls.Add(this.tbValue3_4);
            this.tpOther.Controls.Add(this.lbValue3_4);
            this.tpOther.Location = new System.Drawing.Point(4, 22);
            this.tpOther.Name = "tpOther";
            this.tpOther.Size = new System.Drawing.Size(486, 227);
            this.tpOther.TabIndex = 2;
            this.tpOther.Text = "Other";
            this.tpOther.UseVisualStyleBackColor = true;
            // 
            // tbValue3_3
            // 
            this.tbValue3_3.Location = new System.Drawing.Point(254, 76);
            this.tbValue3_3.Name = "tbValue3_3";
            this.tbValue3_3.Size = new System.Drawing.Size(220, 20);
            this.tbValue3_3.TabIndex = 46;
            // 
            // tbValue3_1
            // 
            this.tbValue3_1.Location = new System.Drawing.Point(254, 24);
            this.tbValue3_1.Name = "tbValue3_1";
            this.tbValue3_1.Size = new System.Drawing.Size(220, 20);
            this.tbValue3_1.TabIndex = 42;
            // 
            // lbValue3_1
            // 
            this.lbValue3_1.AutoSize = true;
            this.lbValue3_1.Location = new System.Drawing.Point(9, 27);
            this.lbValue3_1.Name = "lbValue3_1";
            this.lbValue3_1.Size = new System.Drawing.Size(43, 13);
            this.lbValue3_1.TabIndex = 43;
            this.lbValue3_1.Text = "Value 1";
            // 
            // tbValue3_2
            // 
            this.tbValue3_2.Location = new System.Drawing.Point(254, 50);
            this.tbValue3_2.Name = "tbValue3_2";
            this.tbValue3_2.Size = new System.Drawing.Size(220, 20);
            this.tbValue3_2.TabIndex = 44;
            // 
            // lbValue3_2
            // 
            this.lbValue3_2.AutoSize = true;
            this.lbValue3_2.Location = new System.Drawing.Point(9, 53);
            this.lbValue3_2.Name = "lbValue3_2";
            this.lbValue3_2.Size = new System.Drawing.Size(43, 13);
            this.lbValue3_2.TabIndex = 45;
            this.lbValue3_2.Text = "Value 2";
            // 
            // lbValue3_3
            // 
            this.lbValue3_3.AutoSize = true;
            this.lbValue3_3.Location = new System.Drawing.Point(9, 79);
            this.lbValue3_3.Name = "lbValue3_3";
            this.lbValue3_3.Size = new System.Drawing.Size(43, 13);
            this.lbValue3_3.TabIndex = 47;
            this.lbValue3_3.Text = "Value 3";
            // 
            // tbValue3_4
            // 
            this.tbValue3_4.Location = new System.Drawing.Point(254, 102);
            this.tbValue3_4.Name = "tbValue3_4";
            this.tbValue3_4.Size = new System.Drawing.Size(220, 20);
            this.tbValue3_4.TabIndex = 48;
            // 
            // lbValue3_4
            // 
            this.lbValue3_4.AutoSize = true;
            this.lbValue3_4.Location = new System.Drawing.Point(9, 105);
            this.lbValue3_4.Name = "lbValue3_4";
            this.lbValue3_4.Size = new System.Drawing.Size(43, 13);
            this.lbValue3_4.TabIndex = 49;
            this.lbValue3_4.Text = "Value 4";
            // 
            // tbValue3_5
            // 
            this.tbValue3_5.Location = new System.Drawing.Point(254, 128);
            this.tbValue3_5.Name = "tbValue3_5";
            this.tbValue3_5.Size = new System.Drawing.Size(220, 20);
            this.tbValue3_5.TabIndex = 50;
            // 
            // lbValue3_5
            // 
            this.lbValue3_5.AutoSize = true;
            this.lbValue3_5.Location = new System.Drawing.Point(9, 131);
            this.lbValue3_5.Name = "lbValue3_5";
            this.lbValue3_5.Size = new System.Drawing.Size(43, 13);
            this.lbValue3_5.TabIndex = 51;
            this.lbValue3_5.Text = "Value 5";
            // 
            // tbValue3_6
            // 
            this.tbValue3_6.Location = new System.Drawing.Point(254, 154);
            this.tbValue3_6.Name = "tbValue3_6";
            this.tbValue3_6.Size = new System.Drawing.Size(220, 20);
            this.tbValue3_6.TabIndex = 52;
            // 
            // lbValue3_6
            // 
            this.lbValue3_6.AutoSize = true;
            this.lbValue3_6.Location = new System.Drawing.Point(9, 157);
            this.lbValue3_6.Name = "lbValue3_6";
            this.lbValue3_6.Size = new System.Drawing.Size(43, 13);
            this.lbValue3_6.TabIndex = 53;
            this.lbValue3_6.Text = "Value 5";
            // 
            // Solplus25_55Form
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(541, 375);
            this.Controls.Add(this.btRemoveDevicePrefix);
            this.Controls.Add(this.btAddDevicePrefix);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.udDeviceAddress);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.tcTabs);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Solplus25_55Form";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Solplus25_55Form";
            ((System.ComponentModel.ISupportInitialize)(this.udDeviceAddress)).EndInit();
            this.tcTabs.ResumeLayout(false);
            this.tpAC_Output.ResumeLayout(false);
            this.tpAC_Output.PerformLayout();
            this.tpDC_Input.ResumeLayout(false);
            this.tpDC_Input.PerformLayout();
            this.tpOther.ResumeLayout(false);
            this.tpOther.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
