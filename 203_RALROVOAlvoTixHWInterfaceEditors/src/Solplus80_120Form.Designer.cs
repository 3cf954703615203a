namespace RALROVO.AlvoTix.HW.Interface.Editors.Solutronic
{
    public partial class Solplus80_120Form : System.Windows.Forms.Form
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
			this.udDeviceAddress = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.btAddDevicePrefix = new System.Windows.Forms.Button();
			this.btRemoveDevicePrefix = new System.Windows.Forms.Button();
			this.tcTabs = new System.Windows.Forms.TabControl();
			this.tpAC_Output = new System.Windows.Forms.TabPage();
			this.lbValue1_21 = new System.Windows.Forms.Label();
			this.tbValue1_21 = new System.Windows.Forms.TextBox();
			this.lbValue1_20 = new System.Windows.Forms.Label();
			this.tbValue1_20 = new System.Windows.Forms.TextBox();
			this.lbValue1_19 = new System.Windows.Forms.Label();
			this.tbValue1_19 = new System.Windows.Forms.TextBox();
			this.lbValue1_18 = new System.Windows.Forms.Label();
			this.tbValue1_18 = new System.Windows.Forms.TextBox();
			this.tbValue1_12 = new System.Windows.Forms.TextBox();
			this.tbValue1_10 = new System.Windows.Forms.TextBox();
			this.lbValue1_10 = new System.Windows.Forms.Label();
			this.tbValue1_11 = new System.Windows.Forms.TextBox();
			this.lbValue1_11 = new System.Windows.Forms.Label();
			this.lbValue1_12 = new System.Windows.Forms.Label();
			this.tbValue1_13 = new System.Windows.Forms.TextBox();
			this.lbValue1_13 = new System.Windows.Forms.Label();
			this.tbValue1_14 = new System.Windows.Forms.TextBox();
			this.lbValue1_17 = new System.Windows.Forms.Label();
			this.lbValue1_14 = new System.Windows.Forms.Label();
			this.tbValue1_17 = new System.Windows.Forms.TextBox();
			this.tbValue1_15 = new System.Windows.Forms.TextBox();
			this.lbValue1_16 = new System.Windows.Forms.Label();
			this.lbValue1_15 = new System.Windows.Forms.Label();
			this.tbValue1_16 = new System.Windows.Forms.TextBox();
			this.lbValue1_9 = new System.Windows.Forms.Label();
			this.tbValue1_9 = new System.Windows.Forms.TextBox();
			this.tbValue1_3 = new System.Windows.Forms.TextBox();
			this.tbValue1_1 = new System.Windows.Forms.TextBox();
			this.lbValue1_1 = new System.Windows.Forms.Label();
			this.tbValue1_2 = new System.Windows.Forms.TextBox();
			this.lbValue1_2 = new System.Windows.Forms.Label();
			this.lbValue1_3 = new System.Windows.Forms.Label();
			this.tbValue1_4 = new System.Windows.Forms.TextBox();
			this.lbValue1_4 = new System.Windows.Forms.Label();
			this.tbValue1_5 = new System.Windows.Forms.TextBox();
			this.lbValue1_8 = new System.Windows.Forms.Label();
			this.lbValue1_5 = new System.Windows.Forms.Label();
			this.tbValue1_8 = new System.Windows.Forms.TextBox();
			this.tbValue1_6 = new System.Windows.Forms.TextBox();
			this.lbValue1_7 = new System.Windows.Forms.Label();
			this.lbValue1_6 = new System.Windows.Forms.Label();
			this.tbValue1_7 = new System.Windows.Forms.TextBox();
			this.tpDC_Input = new System.Windows.Forms.TabPage();
			this.lbValue2_9 = new System.Windows.Forms.Label();
			this.tbValue2_9 = new System.Windows.Forms.TextBox();
			this.tbValue2_3 = new System.Windows.Forms.TextBox();
			this.tbValue2_1 = new System.Windows.Forms.TextBox();
			this.lbValue2_1 = new System.Windows.Forms.Label();
			this.tbValue2_2 = new System.Windows.Forms.TextBox();
			this.lbValue2_2 = new System.Windows.Forms.Label();
			this.lbValue2_3 = new System.Windows.Forms.Label();
			this.tbValue2_4 = new System.Windows.Forms.TextBox();
			this.lbValue2_4 = new System.Windows.Forms.Label();
			this.tbValue2_5 = new System.Windows.Forms.TextBox();
			this.lbValue2_8 = new System.Windows.Forms.Label();
			this.lbValue2_5 = new System.Windows.Forms.Label();
			this.tbValue2_8 = new System.Windows.Forms.TextBox();
			this.tbValue2_6 = new System.Windows.Forms.TextBox();
			this.lbValue2_7 = new System.Windows.Forms.Label();
			this.lbValue2_6 = new System.Windows.Forms.Label();
			this.tbValue2_7 = new System.Windows.Forms.TextBox();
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
			this.lbValue3_8 = new System.Windows.Forms.Label();
			this.lbValue3_5 = new System.Windows.Forms.Label();
			this.tbValue3_8 = new System.Windows.Forms.TextBox();
			this.tbValue3_6 = new System.Windows.Forms.TextBox();
			this.lbValue3_7 = new System.Windows.Forms.Label();
			this.lbValue3_6 = new System.Windows.Forms.Label();
			this.tbValue3_7 = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.udDeviceAddress)).BeginInit();
			this.tcTabs.SuspendLayout();
			this.tpAC_Output.SuspendLayout();
			this.tpDC_Input.SuspendLayout();
			this.tpOther.SuspendLayout();
			this.SuspendLayout();
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(442, 727);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 15;
			this.btCancel.Text = "Cancel";
			// 
			// btOK
			// 
			this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(358, 727);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 23);
			this.btOK.TabIndex = 14;
			this.btOK.Text = "OK";
			// 
			// udDeviceAddress
			// 
			this.udDeviceAddress.Location = new System.Drawing.Point(118, 15);
			this.udDeviceAddress.Maximum = new decimal(new int[] {65535, 0, 0, 0});
			this.udDeviceAddress.Name = "udDeviceAddress";
			this.udDeviceAddress.Size = new System.Drawing.Size(69, 20);
			this.udDeviceAddress.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(30, 17);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(82, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Device Address";
			// 
			// btAddDevicePrefix
			// 
			this.btAddDevicePrefix.Location = new System.Drawing.Point(193, 12);
			this.btAddDevicePrefix.Name = "btAddDevicePrefix";
			this.btAddDevicePrefix.Size = new System.Drawing.Size(144, 23);
			this.btAddDevicePrefix.TabIndex = 3;
			this.btAddDevicePrefix.Text = "Add device prefix";
			this.btAddDevicePrefix.UseVisualStyleBackColor = true;
			this.btAddDevicePrefix.Click += new System.EventHandler(this.btAddDevicePrefix_Click);
			// 
			// btRemoveDevicePrefix
			// 
			this.btRemoveDevicePrefix.Location = new System.Drawing.Point(343, 12);
			this.btRemoveDevicePrefix.Name = "btRemoveDevicePrefix";
			this.btRemoveDevicePrefix.Size = new System.Drawing.Size(144, 23);
			this.btRemoveDevicePrefix.TabIndex = 4;
			this.btRemoveDevicePrefix.Text = "Remove device prefix";
			this.btRemoveDevicePrefix.UseVisualStyleBackColor = true;
			this.btRemoveDevicePrefix.Click += new System.EventHandler(this.btRemoveDevicePrefix_Click);
			// 
			// tcTabs
			// 
			this.tcTabs.Controls.Add(this.tpAC_Output);
			this.tcTabs.Controls.Add(this.tpDC_Input);
			this.tcTabs.Controls.Add(this.tpOther);
			this.tcTabs.Location = new System.Drawing.Point(12, 62);
			this.tcTabs.Name = "tcTabs";
			this.tcTabs.SelectedIndex = 0;
			this.tcTabs.Size = new System.Drawing.Size(494, 610);
			this.tcTabs.TabIndex = 17;
			// 
			// tpAC_Output
			// 
			this.tpAC_Output.Controls.Add(this.lbValue1_21);
			this.tpAC_Output.Controls.Add(this.tbValue1_21);
			this.tpAC_Output.Controls.Add(this.lbValue1_20);
			this.tpAC_Output.Controls.Add(this.tbValue1_20);
			this.tpAC_Output.Controls.Add(this.lbValue1_19);
			this.tpAC_Output.Controls.Add(this.tbValue1_19);
			this.tpAC_Output.Controls.Add(this.lbValue1_18);
			this.tpAC_Output.Controls.Add(this.tbValue1_18);
			this.tpAC_Output.Controls.Add(this.tbValue1_12);
			this.tpAC_Output.Controls.Add(this.tbValue1_10);
			this.tpAC_Output.Controls.Add(this.lbValue1_10);
			this.tpAC_Output.Controls.Add(this.tbValue1_11);
			this.tpAC_Output.Controls.Add(this.lbValue1_11);
			this.tpAC_Output.Controls.Add(this.lbValue1_12);
			this.tpAC_Output.Controls.Add(this.tbValue1_13);
			this.tpAC_Output.Controls.Add(this.lbValue1_13);
			this.tpAC_Output.Controls.Add(this.tbValue1_14);
			this.tpAC_Output.Controls.Add(this.lbValue1_17);
			this.tpAC_Output.Controls.Add(this.lbValue1_14);
			this.tpAC_Output.Controls.Add(this.tbValue1_17);
			this.tpAC_Output.Controls.Add(this.tbValue1_15);
			this.tpAC_Output.Controls.Add(this.lbValue1_16);
			this.tpAC_Output.Controls.Add(this.lbValue1_15);
			this.tpAC_Output.Controls.Add(this.tbValue1_16);
			this.tpAC_Output.Controls.Add(this.lbValue1_9);
			this.tpAC_Output.Controls.Add(this.tbValue1_9);
			this.tpAC_Output.Controls.Add(this.tbValue1_3);
			this.tpAC_Output.Controls.Add(this.tbValue1_1);
			this.tpAC_Output.Controls.Add(this.lbValue1_1);
			this.tpAC_Output.Controls.Add(this.tbValue1_2);
			this.tpAC_Output.Controls.Add(this.lbValue1_2);
			this.tpAC_Output.Controls.Add(this.lbValue1_3);
			this.tpAC_Output.Controls.Add(this.tbValue1_4);
			this.tpAC_Output.Controls.Add(this.lbValue1_4);
			this.tpAC_Output.Controls.Add(this.tbValue1_5);
			this.tpAC_Output.Controls.Add(this.lbValue1_8);
			this.tpAC_Output.Controls.Add(this.lbValue1_5);
			this.tpAC_Output.Controls.Add(this.tbValue1_8);
			this.tpAC_Output.Controls.Add(this.tbValue1_6);
			this.tpAC_Output.Controls.Add(this.lbValue1_7);
			this.tpAC_Output.Controls.Add(this.lbValue1_6);
			this.tpAC_Output.Controls.Add(this.tbValue1_7);
			this.tpAC_Output.Location = new System.Drawing.Point(4, 22);
			this.tpAC_Output.Name = "tpAC_Output";
			this.tpAC_Output.Padding = new System.Windows.Forms.Padding(3);
			this.tpAC_Output.Size = new System.Drawing.Size(486, 584);
			this.tpAC_Output.TabIndex = 0;
			this.tpAC_Output.Text = "AC Output";
			this.tpAC_Output.UseVisualStyleBackColor = true;
			// 
			// lbValue1_21
			// 
			this.lbValue1_21.AutoSize = true;
			this.lbValue1_21.Location = new System.Drawing.Point(9, 548);
			this.lbValue1_21.Name = "lbValue1_21";
			this.lbValue1_21.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_21.TabIndex = 87;
			this.lbValue1_21.Text = "Value 21";
			// 
			// tbValue1_21
			// 
			this.tbValue1_21.Location = new System.Drawing.Point(254, 545);
			this.tbValue1_21.Name = "tbValue1_21";
			this.tbValue1_21.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_21.TabIndex = 86;
			// 
			// lbValue1_20
			// 
			this.lbValue1_20.AutoSize = true;
			this.lbValue1_20.Location = new System.Drawing.Point(9, 522);
			this.lbValue1_20.Name = "lbValue1_20";
			this.lbValue1_20.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_20.TabIndex = 85;
			this.lbValue1_20.Text = "Value 20";
			// 
			// tbValue1_20
			// 
			this.tbValue1_20.Location = new System.Drawing.Point(254, 519);
			this.tbValue1_20.Name = "tbValue1_20";
			this.tbValue1_20.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_20.TabIndex = 84;
			// 
			// lbValue1_19
			// 
			this.lbValue1_19.AutoSize = true;
			this.lbValue1_19.Location = new System.Drawing.Point(9, 496);
			this.lbValue1_19.Name = "lbValue1_19";
			this.lbValue1_19.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_19.TabIndex = 83;
			this.lbValue1_19.Text = "Value 19";
			// 
			// tbValue1_19
			// 
			this.tbValue1_19.Location = new System.Drawing.Point(254, 493);
			this.tbValue1_19.Name = "tbValue1_19";
			this.tbValue1_19.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_19.TabIndex = 82;
			// 
			// lbValue1_18
			// 
			this.lbValue1_18.AutoSize = true;
			this.lbValue1_18.Location = new System.Drawing.Point(9, 470);
			this.lbValue1_18.Name = "lbValue1_18";
			this.lbValue1_18.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_18.TabIndex = 79;
			this.lbValue1_18.Text = "Value 18";
			// 
			// tbValue1_18
			// 
			this.tbValue1_18.Location = new System.Drawing.Point(254, 467);
			this.tbValue1_18.Name = "tbValue1_18";
			this.tbValue1_18.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_18.TabIndex = 70;
			// 
			// tbValue1_12
			// 
			this.tbValue1_12.Location = new System.Drawing.Point(254, 311);
			this.tbValue1_12.Name = "tbValue1_12";
			this.tbValue1_12.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_12.TabIndex = 64;
			// 
			// tbValue1_10
			// 
			this.tbValue1_10.Location = new System.Drawing.Point(254, 259);
			this.tbValue1_10.Name = "tbValue1_10";
			this.tbValue1_10.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_10.TabIndex = 62;
			// 
			// lbValue1_10
			// 
			this.lbValue1_10.AutoSize = true;
			this.lbValue1_10.Location = new System.Drawing.Point(9, 262);
			this.lbValue1_10.Name = "lbValue1_10";
			this.lbValue1_10.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_10.TabIndex = 71;
			this.lbValue1_10.Text = "Value 10";
			// 
			// tbValue1_11
			// 
			this.tbValue1_11.Location = new System.Drawing.Point(254, 285);
			this.tbValue1_11.Name = "tbValue1_11";
			this.tbValue1_11.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_11.TabIndex = 63;
			// 
			// lbValue1_11
			// 
			this.lbValue1_11.AutoSize = true;
			this.lbValue1_11.Location = new System.Drawing.Point(9, 288);
			this.lbValue1_11.Name = "lbValue1_11";
			this.lbValue1_11.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_11.TabIndex = 72;
			this.lbValue1_11.Text = "Value 11";
			// 
			// lbValue1_12
			// 
			this.lbValue1_12.AutoSize = true;
			this.lbValue1_12.Location = new System.Drawing.Point(9, 314);
			this.lbValue1_12.Name = "lbValue1_12";
			this.lbValue1_12.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_12.TabIndex = 73;
			this.lbValue1_12.Text = "Value 12";
			// 
			// tbValue1_13
			// 
			this.tbValue1_13.Location = new System.Drawing.Point(254, 337);
			this.tbValue1_13.Name = "tbValue1_13";
			this.tbValue1_13.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_13.TabIndex = 65;
			// 
			// lbValue1_13
			// 
			this.lbValue1_13.AutoSize = true;
			this.lbValue1_13.Location = new System.Drawing.Point(9, 340);
			this.lbValue1_13.Name = "lbValue1_13";
			this.lbValue1_13.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_13.TabIndex = 74;
			this.lbValue1_13.Text = "Value 13";
			// 
			// tbValue1_14
			// 
			this.tbValue1_14.Location = new System.Drawing.Point(254, 363);
			this.tbValue1_14.Name = "tbValue1_14";
			this.tbValue1_14.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_14.TabIndex = 66;
			// 
			// lbValue1_17
			// 
			this.lbValue1_17.AutoSize = true;
			this.lbValue1_17.Location = new System.Drawing.Point(9, 444);
			this.lbValue1_17.Name = "lbValue1_17";
			this.lbValue1_17.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_17.TabIndex = 78;
			this.lbValue1_17.Text = "Value 17";
			// 
			// lbValue1_14
			// 
			this.lbValue1_14.AutoSize = true;
			this.lbValue1_14.Location = new System.Drawing.Point(9, 366);
			this.lbValue1_14.Name = "lbValue1_14";
			this.lbValue1_14.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_14.TabIndex = 75;
			this.lbValue1_14.Text = "Value 14";
			// 
			// tbValue1_17
			// 
			this.tbValue1_17.Location = new System.Drawing.Point(254, 441);
			this.tbValue1_17.Name = "tbValue1_17";
			this.tbValue1_17.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_17.TabIndex = 69;
			// 
			// tbValue1_15
			// 
			this.tbValue1_15.Location = new System.Drawing.Point(254, 389);
			this.tbValue1_15.Name = "tbValue1_15";
			this.tbValue1_15.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_15.TabIndex = 67;
			// 
			// lbValue1_16
			// 
			this.lbValue1_16.AutoSize = true;
			this.lbValue1_16.Location = new System.Drawing.Point(9, 418);
			this.lbValue1_16.Name = "lbValue1_16";
			this.lbValue1_16.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_16.TabIndex = 77;
			this.lbValue1_16.Text = "Value 16";
			// 
			// lbValue1_15
			// 
			this.lbValue1_15.AutoSize = true;
			this.lbValue1_15.Location = new System.Drawing.Point(9, 392);
			this.lbValue1_15.Name = "lbValue1_15";
			this.lbValue1_15.Size = new System.Drawing.Size(49, 13);
			this.lbValue1_15.TabIndex = 76;
			this.lbValue1_15.Text = "Value 15";
			// 
			// tbValue1_16
			// 
			this.tbValue1_16.Location = new System.Drawing.Point(254, 415);
			this.tbValue1_16.Name = "tbValue1_16";
			this.tbValue1_16.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_16.TabIndex = 68;
			// 
			// lbValue1_9
			// 
			this.lbValue1_9.AutoSize = true;
			this.lbValue1_9.Location = new System.Drawing.Point(9, 235);
			this.lbValue1_9.Name = "lbValue1_9";
			this.lbValue1_9.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_9.TabIndex = 61;
			this.lbValue1_9.Text = "Value 9";
			// 
			// tbValue1_9
			// 
			this.tbValue1_9.Location = new System.Drawing.Point(254, 232);
			this.tbValue1_9.Name = "tbValue1_9";
			this.tbValue1_9.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_9.TabIndex = 13;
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
			// lbValue1_8
			// 
			this.lbValue1_8.AutoSize = true;
			this.lbValue1_8.Location = new System.Drawing.Point(9, 209);
			this.lbValue1_8.Name = "lbValue1_8";
			this.lbValue1_8.Size = new System.Drawing.Size(43, 13);
			this.lbValue1_8.TabIndex = 59;
			this.lbValue1_8.Text = "Value 8";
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
			// tbValue1_8
			// 
			this.tbValue1_8.Location = new System.Drawing.Point(254, 206);
			this.tbValue1_8.Name = "tbValue1_8";
			this.tbValue1_8.Size = new System.Drawing.Size(220, 20);
			this.tbValue1_8.TabIndex = 12;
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
			this.tpDC_Input.Controls.Add(this.lbValue2_9);
			this.tpDC_Input.Controls.Add(this.tbValue2_9);
			this.tpDC_Input.Controls.Add(this.tbValue2_3);
			this.tpDC_Input.Controls.Add(this.tbValue2_1);
			this.tpDC_Input.Controls.Add(this.lbValue2_1);
			this.tpDC_Input.Controls.Add(this.tbValue2_2);
			this.tpDC_Input.Controls.Add(this.lbValue2_2);
			this.tpDC_Input.Controls.Add(this.lbValue2_3);
			this.tpDC_Input.Controls.Add(this.tbValue2_4);
			this.tpDC_Input.Controls.Add(this.lbValue2_4);
			this.tpDC_Input.Controls.Add(this.tbValue2_5);
			this.tpDC_Input.Controls.Add(this.lbValue2_8);
			this.tpDC_Input.Controls.Add(this.lbValue2_5);
			this.tpDC_Input.Controls.Add(this.tbValue2_8);
			this.tpDC_Input.Controls.Add(this.tbValue2_6);
			this.tpDC_Input.Controls.Add(this.lbValue2_7);
			this.tpDC_Input.Controls.Add(this.lbValue2_6);
			this.tpDC_Input.Controls.Add(this.tbValue2_7);
			this.tpDC_Input.Location = new System.Drawing.Point(4, 22);
			this.tpDC_Input.Name = "tpDC_Input";
			this.tpDC_Input.Padding = new System.Windows.Forms.Padding(3);
			this.tpDC_Input.Size = new System.Drawing.Size(486, 584);
			this.tpDC_Input.TabIndex = 1;
			this.tpDC_Input.Text = "DC Input";
			this.tpDC_Input.UseVisualStyleBackColor = true;
			// 
			// lbValue2_9
			// 
			this.lbValue2_9.AutoSize = true;
			this.lbValue2_9.Location = new System.Drawing.Point(9, 235);
			this.lbValue2_9.Name = "lbValue2_9";
			this.lbValue2_9.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_9.TabIndex = 59;
			this.lbValue2_9.Text = "Value 9";
			// 
			// tbValue2_9
			// 
			this.tbValue2_9.Location = new System.Drawing.Point(254, 232);
			this.tbValue2_9.Name = "tbValue2_9";
			this.tbValue2_9.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_9.TabIndex = 58;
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
			// tbValue2_4
			// 
			this.tbValue2_4.Location = new System.Drawing.Point(254, 102);
			this.tbValue2_4.Name = "tbValue2_4";
			this.tbValue2_4.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_4.TabIndex = 48;
			// 
			// lbValue2_4
			// 
			this.lbValue2_4.AutoSize = true;
			this.lbValue2_4.Location = new System.Drawing.Point(9, 105);
			this.lbValue2_4.Name = "lbValue2_4";
			this.lbValue2_4.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_4.TabIndex = 49;
			this.lbValue2_4.Text = "Value 4";
			// 
			// tbValue2_5
			// 
			this.tbValue2_5.Location = new System.Drawing.Point(254, 128);
			this.tbValue2_5.Name = "tbValue2_5";
			this.tbValue2_5.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_5.TabIndex = 50;
			// 
			// lbValue2_8
			// 
			this.lbValue2_8.AutoSize = true;
			this.lbValue2_8.Location = new System.Drawing.Point(9, 209);
			this.lbValue2_8.Name = "lbValue2_8";
			this.lbValue2_8.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_8.TabIndex = 57;
			this.lbValue2_8.Text = "Value 8";
			// 
			// lbValue2_5
			// 
			this.lbValue2_5.AutoSize = true;
			this.lbValue2_5.Location = new System.Drawing.Point(9, 131);
			this.lbValue2_5.Name = "lbValue2_5";
			this.lbValue2_5.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_5.TabIndex = 51;
			this.lbValue2_5.Text = "Value 5";
			// 
			// tbValue2_8
			// 
			this.tbValue2_8.Location = new System.Drawing.Point(254, 206);
			this.tbValue2_8.Name = "tbValue2_8";
			this.tbValue2_8.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_8.TabIndex = 56;
			// 
			// tbValue2_6
			// 
			this.tbValue2_6.Location = new System.Drawing.Point(254, 154);
			this.tbValue2_6.Name = "tbValue2_6";
			this.tbValue2_6.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_6.TabIndex = 52;
			// 
			// lbValue2_7
			// 
			this.lbValue2_7.AutoSize = true;
			this.lbValue2_7.Location = new System.Drawing.Point(9, 183);
			this.lbValue2_7.Name = "lbValue2_7";
			this.lbValue2_7.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_7.TabIndex = 55;
			this.lbValue2_7.Text = "Value 7";
			// 
			// lbValue2_6
			// 
			this.lbValue2_6.AutoSize = true;
			this.lbValue2_6.Location = new System.Drawing.Point(9, 157);
			this.lbValue2_6.Name = "lbValue2_6";
			this.lbValue2_6.Size = new System.Drawing.Size(43, 13);
			this.lbValue2_6.TabIndex = 53;
			this.lbValue2_6.Text = "Value 6";
			// 
			// tbValue2_7
			// 
			this.tbValue2_7.Location = new System.Drawing.Point(254, 180);
			this.tbValue2_7.Name = "tbValue2_7";
			this.tbValue2_7.Size = new System.Drawing.Size(220, 20);
			this.tbValue2_7.TabIndex = 54;
			// 
			// tpOther
			// 
			this.tpOther.Controls.Add(this.tbValue3_3);
			this.tpOther.Controls.Add(this.tbValue3_1);
			this.tpOther.Controls.Add(this.lbValue3_1);
			this.tpOther.Controls.Add(this.tbValue3_2);
			this.tpOther.Controls.Add(this.lbValue3_2);
			this.tpOther.Controls.Add(this.lbValue3_3);
			this.tpOther.Controls.Add(this.tbValue3_4);
			this.tpOther.Controls.Add(this.lbValue3_4);
			this.tpOther.Controls.Add(this.tbValue3_5);
			this.tpOther.Controls.Add(this.lbValue3_8);
			this.tpOther.Controls.Add(this.lbValue3_5);
			this.tpOther.Controls.Add(this.tbValue3_8);
			this.tpOther.Controls.Add(this.tbValue3_6);
			this.tpOther.Controls.Add(this.lbValue3_7);
			this.tpOther.Controls.Add(this.lbValue3_6);
			this.tpOther.Controls.Add(this.tbValue3_7);
			this.tpOther.Location = new System.Drawing.Point(4, 22);
			this.tpOther.Name = "tpOther";
			this.tpOther.Size = new System.Drawing.Size(486, 584);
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
			// lbValue3_8
			// 
			this.lbValue3_8.AutoSize = true;
			this.lbValue3_8.Location = new System.Drawing.Point(9, 209);
			this.lbValue3_8.Name = "lbValue3_8";
			this.lbValue3_8.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_8.TabIndex = 57;
			this.lbValue3_8.Text = "Value 8";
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
			// tbValue3_8
			// 
			this.tbValue3_8.Location = new System.Drawing.Point(254, 206);
			this.tbValue3_8.Name = "tbValue3_8";
			this.tbValue3_8.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_8.TabIndex = 56;
			// 
			// tbValue3_6
			// 
			this.tbValue3_6.Location = new System.Drawing.Point(254, 154);
			this.tbValue3_6.Name = "tbValue3_6";
			this.tbValue3_6.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_6.TabIndex = 52;
			// 
			// lbValue3_7
			// 
			this.lbValue3_7.AutoSize = true;
			this.lbValue3_7.Location = new System.Drawing.Point(9, 183);
			this.lbValue3_7.Name = "lbValue3_7";
			this.lbValue3_7.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_7.TabIndex = 55;
			this.lbValue3_7.Text = "Value 7";
			// 
			// lbValue3_6
			// 
			this.lbValue3_6.AutoSize = true;
			this.lbValue3_6.Location = new System.Drawing.Point(9, 157);
			this.lbValue3_6.Name = "lbValue3_6";
			this.lbValue3_6.Size = new System.Drawing.Size(43, 13);
			this.lbValue3_6.TabIndex = 53;
			this.lbValue3_6.Text = "Value 6";
			// 
			// tbValue3_7
			// 
			this.tbValue3_7.Location = new System.Drawing.Point(254, 180);
			this.tbValue3_7.Name = "tbValue3_7";
			this.tbValue3_7.Size = new System.Drawing.Size(220, 20);
			this.tbValue3_7.TabIndex = 54;
			// 
			// Solplus80_120Form
			// 
			this.AcceptButton = this.btOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(533, 762);
			this.Controls.Add(this.tcTabs);
			this.Controls.Add(this.btRemoveDevicePrefix);
			this.Controls.Add(this.btAddDevicePrefix);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.udDeviceAddress);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Solplus80_120Form";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Solplus 80-120 configuration";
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
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.NumericUpDown udDeviceAddress;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btAddDevicePrefix;
        private System.Windows.Forms.Button btRemoveDevicePrefix;

        private System.Windows.Forms.TabControl tcTabs;
        
        private System.Windows.Forms.TabPage tpAC_Output;
        private System.Windows.Forms.Label lbValue1_21;
        private System.Windows.Forms.TextBox tbValue1_21;
        private System.Windows.Forms.Label lbValue1_20;
        private System.Windows.Forms.TextBox tbValue1_20;
        private System.Windows.Forms.Label lbValue1_19;
        private System.Windows.Forms.TextBox tbValue1_19;
        private System.Windows.Forms.Label lbValue1_18;
        private System.Windows.Forms.TextBox tbValue1_18;
        private System.Windows.Forms.TextBox tbValue1_12;
        private System.Windows.Forms.TextBox tbValue1_10;
        private System.Windows.Forms.Label lbValue1_10;
        private System.Windows.Forms.TextBox tbValue1_11;
        private System.Windows.Forms.Label lbValue1_11;
        private System.Windows.Forms.Label lbValue1_12;
        private System.Windows.Forms.TextBox tbValue1_13;
        private System.Windows.Forms.Label lbValue1_13;
        private System.Windows.Forms.TextBox tbValue1_14;
        private System.Windows.Forms.Label lbValue1_17;
        private System.Windows.Forms.Label lbValue1_14;
        private System.Windows.Forms.TextBox tbValue1_17;
        private System.Windows.Forms.TextBox tbValue1_15;
        private System.Windows.Forms.Label lbValue1_16;
        private System.Windows.Forms.Label lbValue1_15;
        private System.Windows.Forms.TextBox tbValue1_16;
        private System.Windows.Forms.Label lbValue1_9;
        private System.Windows.Forms.TextBox tbValue1_9;
        private System.Windows.Forms.TextBox tbValue1_3;
        private System.Windows.Forms.TextBox tbValue1_1;
        private System.Windows.Forms.Label lbValue1_1;
        private System.Windows.Forms.TextBox tbValue1_2;
        private System.Windows.Forms.Label lbValue1_2;
        private System.Windows.Forms.Label lbValue1_3;
        private System.Windows.Forms.TextBox tbValue1_4;
        private System.Windows.Forms.Label lbValue1_4;
        private System.Windows.Forms.TextBox tbValue1_5;
        private System.Windows.Forms.Label lbValue1_8;
        private System.Windows.Forms.Label lbValue1_5;
        private System.Windows.Forms.TextBox tbValue1_8;
        private System.Windows.Forms.TextBox tbValue1_6;
        private System.Windows.Forms.Label lbValue1_7;
        private System.Windows.Forms.Label lbValue1_6;
        private System.Windows.Forms.TextBox tbValue1_7;
        
        private System.Windows.Forms.TabPage tpDC_Input;
        private System.Windows.Forms.Label lbValue2_9;
        private System.Windows.Forms.TextBox tbValue2_9;
        private System.Windows.Forms.TextBox tbValue2_3;
        private System.Windows.Forms.TextBox tbValue2_1;
        private System.Windows.Forms.Label lbValue2_1;
        private System.Windows.Forms.TextBox tbValue2_2;
        private System.Windows.Forms.Label lbValue2_2;
        private System.Windows.Forms.Label lbValue2_3;
        private System.Windows.Forms.TextBox tbValue2_4;
        private System.Windows.Forms.Label lbValue2_4;
        private System.Windows.Forms.TextBox tbValue2_5;
        private System.Windows.Forms.Label lbValue2_8;
        private System.Windows.Forms.Label lbValue2_5;
        private System.Windows.Forms.TextBox tbValue2_8;
        private System.Windows.Forms.TextBox tbValue2_6;
        private System.Windows.Forms.Label lbValue2_7;
        private System.Windows.Forms.Label lbValue2_6;
        private System.Windows.Forms.TextBox tbValue2_7;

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
        private System.Windows.Forms.Label lbValue3_8;
        private System.Windows.Forms.Label lbValue3_5;
        private System.Windows.Forms.TextBox tbValue3_8;
        private System.Windows.Forms.TextBox tbValue3_6;
        private System.Windows.Forms.Label lbValue3_7;
        private System.Windows.Forms.Label lbValue3_6;
        private System.Windows.Forms.TextBox tbValue3_7;

    }
}
