namespace RALROVO.AlvoTix.HW.Interface.Editors.IEC62056
{
    partial class EMU30x7RSForm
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
            this.gbGeneral = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbDeviceAddress = new System.Windows.Forms.TextBox();
            this.gbGeneralVariables = new System.Windows.Forms.GroupBox();
            this.tbMainsFrequency = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tbPhaseShiftL1 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbPhaseShiftL2 = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbPhaseShiftL3 = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.btAddDeviceAddressToNames = new System.Windows.Forms.Button();
            this.btRemoveDeviceAddressFromNames = new System.Windows.Forms.Button();
            this.gbVoltageVariables = new System.Windows.Forms.GroupBox();
            this.tbVoltageL3 = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tbVoltageL2 = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.tbVoltageL1 = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.tbVoltageL1L3 = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.tbVoltageL2L3 = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.tbVoltageL1L2 = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.bgActivePower = new System.Windows.Forms.GroupBox();
            this.tbMaxPowerTarif2 = new System.Windows.Forms.TextBox();
            this.label35 = new System.Windows.Forms.Label();
            this.tbMaxPowerTarif1 = new System.Windows.Forms.TextBox();
            this.label36 = new System.Windows.Forms.Label();
            this.tbActiveConsumptionTarif2 = new System.Windows.Forms.TextBox();
            this.label30 = new System.Windows.Forms.Label();
            this.tbActiveConsumptionTarif1 = new System.Windows.Forms.TextBox();
            this.label31 = new System.Windows.Forms.Label();
            this.tbActiveConsumptionTotal = new System.Windows.Forms.TextBox();
            this.label32 = new System.Windows.Forms.Label();
            this.label33 = new System.Windows.Forms.Label();
            this.label34 = new System.Windows.Forms.Label();
            this.tbActivePowerL3 = new System.Windows.Forms.TextBox();
            this.label29 = new System.Windows.Forms.Label();
            this.tbActivePowerTarif2Time = new System.Windows.Forms.TextBox();
            this.label23 = new System.Windows.Forms.Label();
            this.tbActivePowerTarif2 = new System.Windows.Forms.TextBox();
            this.label28 = new System.Windows.Forms.Label();
            this.tbActivePowerL2 = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.tbActivePowerL1 = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.tbActivePowerTotal = new System.Windows.Forms.TextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.tbActivePowerTarif1Time = new System.Windows.Forms.TextBox();
            this.label24 = new System.Windows.Forms.Label();
            this.tbActivePowerTarif1 = new System.Windows.Forms.TextBox();
            this.label25 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.gbCurrent = new System.Windows.Forms.GroupBox();
            this.tbCurrentL3 = new System.Windows.Forms.TextBox();
            this.label37 = new System.Windows.Forms.Label();
            this.tbCurrentL2 = new System.Windows.Forms.TextBox();
            this.label38 = new System.Windows.Forms.Label();
            this.tbCurrentL1 = new System.Windows.Forms.TextBox();
            this.label39 = new System.Windows.Forms.Label();
            this.label40 = new System.Windows.Forms.Label();
            this.label41 = new System.Windows.Forms.Label();
            this.tbCurrentTotal = new System.Windows.Forms.TextBox();
            this.label42 = new System.Windows.Forms.Label();
            this.gbReactivePower = new System.Windows.Forms.GroupBox();
            this.tbReactiveConsumptionTarif2 = new System.Windows.Forms.TextBox();
            this.label45 = new System.Windows.Forms.Label();
            this.tbReactiveConsumptionTarif1 = new System.Windows.Forms.TextBox();
            this.label46 = new System.Windows.Forms.Label();
            this.tbReactiveConsumptionTotal = new System.Windows.Forms.TextBox();
            this.label47 = new System.Windows.Forms.Label();
            this.label48 = new System.Windows.Forms.Label();
            this.label49 = new System.Windows.Forms.Label();
            this.tbReactivePowerL3 = new System.Windows.Forms.TextBox();
            this.label50 = new System.Windows.Forms.Label();
            this.tbReactivePowerL2 = new System.Windows.Forms.TextBox();
            this.label53 = new System.Windows.Forms.Label();
            this.tbReactivePowerL1 = new System.Windows.Forms.TextBox();
            this.label54 = new System.Windows.Forms.Label();
            this.tbReactivePowerTotal = new System.Windows.Forms.TextBox();
            this.label55 = new System.Windows.Forms.Label();
            this.label56 = new System.Windows.Forms.Label();
            this.label57 = new System.Windows.Forms.Label();
            this.gbApparentPower = new System.Windows.Forms.GroupBox();
            this.tbApparentConsumptionTarif2 = new System.Windows.Forms.TextBox();
            this.label43 = new System.Windows.Forms.Label();
            this.tbApparentConsumptionTarif1 = new System.Windows.Forms.TextBox();
            this.label44 = new System.Windows.Forms.Label();
            this.tbApparentConsumptionTotal = new System.Windows.Forms.TextBox();
            this.label51 = new System.Windows.Forms.Label();
            this.label52 = new System.Windows.Forms.Label();
            this.label58 = new System.Windows.Forms.Label();
            this.tbApparentPowerL3 = new System.Windows.Forms.TextBox();
            this.label59 = new System.Windows.Forms.Label();
            this.tbApparentPowerL2 = new System.Windows.Forms.TextBox();
            this.label60 = new System.Windows.Forms.Label();
            this.tbApparentPowerL1 = new System.Windows.Forms.TextBox();
            this.label61 = new System.Windows.Forms.Label();
            this.tbApparentPowerTotal = new System.Windows.Forms.TextBox();
            this.label62 = new System.Windows.Forms.Label();
            this.label63 = new System.Windows.Forms.Label();
            this.label64 = new System.Windows.Forms.Label();
            this.gbGeneral.SuspendLayout();
            this.gbGeneralVariables.SuspendLayout();
            this.gbVoltageVariables.SuspendLayout();
            this.bgActivePower.SuspendLayout();
            this.gbCurrent.SuspendLayout();
            this.gbReactivePower.SuspendLayout();
            this.gbApparentPower.SuspendLayout();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(644, 676);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 11;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(562, 676);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 10;
            this.btOK.Text = "OK";
            // 
            // gbGeneral
            // 
            this.gbGeneral.Controls.Add(this.btRemoveDeviceAddressFromNames);
            this.gbGeneral.Controls.Add(this.btAddDeviceAddressToNames);
            this.gbGeneral.Controls.Add(this.tbDeviceAddress);
            this.gbGeneral.Controls.Add(this.label1);
            this.gbGeneral.Location = new System.Drawing.Point(12, 12);
            this.gbGeneral.Name = "gbGeneral";
            this.gbGeneral.Size = new System.Drawing.Size(544, 45);
            this.gbGeneral.TabIndex = 0;
            this.gbGeneral.TabStop = false;
            this.gbGeneral.Text = "General";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Device address";
            // 
            // tbDeviceAddress
            // 
            this.tbDeviceAddress.Location = new System.Drawing.Point(95, 16);
            this.tbDeviceAddress.Name = "tbDeviceAddress";
            this.tbDeviceAddress.Size = new System.Drawing.Size(75, 20);
            this.tbDeviceAddress.TabIndex = 1;
            // 
            // gbGeneralVariables
            // 
            this.gbGeneralVariables.Controls.Add(this.tbPhaseShiftL3);
            this.gbGeneralVariables.Controls.Add(this.label7);
            this.gbGeneralVariables.Controls.Add(this.tbPhaseShiftL2);
            this.gbGeneralVariables.Controls.Add(this.label6);
            this.gbGeneralVariables.Controls.Add(this.tbPhaseShiftL1);
            this.gbGeneralVariables.Controls.Add(this.label5);
            this.gbGeneralVariables.Controls.Add(this.label4);
            this.gbGeneralVariables.Controls.Add(this.label3);
            this.gbGeneralVariables.Controls.Add(this.tbMainsFrequency);
            this.gbGeneralVariables.Controls.Add(this.label2);
            this.gbGeneralVariables.Location = new System.Drawing.Point(12, 63);
            this.gbGeneralVariables.Name = "gbGeneralVariables";
            this.gbGeneralVariables.Size = new System.Drawing.Size(230, 144);
            this.gbGeneralVariables.TabIndex = 1;
            this.gbGeneralVariables.TabStop = false;
            this.gbGeneralVariables.Text = "General variables";
            // 
            // tbMainsFrequency
            // 
            this.tbMainsFrequency.Location = new System.Drawing.Point(95, 36);
            this.tbMainsFrequency.Name = "tbMainsFrequency";
            this.tbMainsFrequency.Size = new System.Drawing.Size(126, 20);
            this.tbMainsFrequency.TabIndex = 1;
            this.tbMainsFrequency.Tag = "0";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Mains frequency";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(45, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Variable";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(92, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(35, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Name";
            // 
            // tbPhaseShiftL1
            // 
            this.tbPhaseShiftL1.Location = new System.Drawing.Point(95, 66);
            this.tbPhaseShiftL1.Name = "tbPhaseShiftL1";
            this.tbPhaseShiftL1.Size = new System.Drawing.Size(126, 20);
            this.tbPhaseShiftL1.TabIndex = 2;
            this.tbPhaseShiftL1.Tag = "38";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 70);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(74, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Phase shift L1";
            // 
            // tbPhaseShiftL2
            // 
            this.tbPhaseShiftL2.Location = new System.Drawing.Point(95, 92);
            this.tbPhaseShiftL2.Name = "tbPhaseShiftL2";
            this.tbPhaseShiftL2.Size = new System.Drawing.Size(126, 20);
            this.tbPhaseShiftL2.TabIndex = 3;
            this.tbPhaseShiftL2.Tag = "39";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(7, 96);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(74, 13);
            this.label6.TabIndex = 6;
            this.label6.Text = "Phase shift L2";
            // 
            // tbPhaseShiftL3
            // 
            this.tbPhaseShiftL3.Location = new System.Drawing.Point(95, 119);
            this.tbPhaseShiftL3.Name = "tbPhaseShiftL3";
            this.tbPhaseShiftL3.Size = new System.Drawing.Size(126, 20);
            this.tbPhaseShiftL3.TabIndex = 4;
            this.tbPhaseShiftL3.Tag = "40";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(7, 123);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(74, 13);
            this.label7.TabIndex = 8;
            this.label7.Text = "Phase shift L3";
            // 
            // btAddDeviceAddressToNames
            // 
            this.btAddDeviceAddressToNames.Location = new System.Drawing.Point(178, 14);
            this.btAddDeviceAddressToNames.Name = "btAddDeviceAddressToNames";
            this.btAddDeviceAddressToNames.Size = new System.Drawing.Size(157, 23);
            this.btAddDeviceAddressToNames.TabIndex = 2;
            this.btAddDeviceAddressToNames.Text = "Add device address to names";
            this.btAddDeviceAddressToNames.Click += new System.EventHandler(this.btAddDeviceAddressToNames_Click);
            // 
            // btRemoveDeviceAddressFromNames
            // 
            this.btRemoveDeviceAddressFromNames.Location = new System.Drawing.Point(341, 14);
            this.btRemoveDeviceAddressFromNames.Name = "btRemoveDeviceAddressFromNames";
            this.btRemoveDeviceAddressFromNames.Size = new System.Drawing.Size(196, 23);
            this.btRemoveDeviceAddressFromNames.TabIndex = 3;
            this.btRemoveDeviceAddressFromNames.Text = "Remove device address from names";
            this.btRemoveDeviceAddressFromNames.Click += new System.EventHandler(this.btRemoveDeviceAddressFromNames_Click);
            // 
            // gbVoltageVariables
            // 
            this.gbVoltageVariables.Controls.Add(this.tbVoltageL1L3);
            this.gbVoltageVariables.Controls.Add(this.label13);
            this.gbVoltageVariables.Controls.Add(this.tbVoltageL2L3);
            this.gbVoltageVariables.Controls.Add(this.label14);
            this.gbVoltageVariables.Controls.Add(this.tbVoltageL1L2);
            this.gbVoltageVariables.Controls.Add(this.label15);
            this.gbVoltageVariables.Controls.Add(this.label16);
            this.gbVoltageVariables.Controls.Add(this.label17);
            this.gbVoltageVariables.Controls.Add(this.tbVoltageL3);
            this.gbVoltageVariables.Controls.Add(this.label8);
            this.gbVoltageVariables.Controls.Add(this.tbVoltageL2);
            this.gbVoltageVariables.Controls.Add(this.label9);
            this.gbVoltageVariables.Controls.Add(this.tbVoltageL1);
            this.gbVoltageVariables.Controls.Add(this.label10);
            this.gbVoltageVariables.Controls.Add(this.label11);
            this.gbVoltageVariables.Controls.Add(this.label12);
            this.gbVoltageVariables.Location = new System.Drawing.Point(248, 63);
            this.gbVoltageVariables.Name = "gbVoltageVariables";
            this.gbVoltageVariables.Size = new System.Drawing.Size(471, 144);
            this.gbVoltageVariables.TabIndex = 2;
            this.gbVoltageVariables.TabStop = false;
            this.gbVoltageVariables.Text = "Voltage variables";
            // 
            // tbVoltageL3
            // 
            this.tbVoltageL3.Location = new System.Drawing.Point(71, 90);
            this.tbVoltageL3.Name = "tbVoltageL3";
            this.tbVoltageL3.Size = new System.Drawing.Size(149, 20);
            this.tbVoltageL3.TabIndex = 4;
            this.tbVoltageL3.Tag = "3";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(7, 93);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(58, 13);
            this.label8.TabIndex = 8;
            this.label8.Text = "L3 Voltage";
            // 
            // tbVoltageL2
            // 
            this.tbVoltageL2.Location = new System.Drawing.Point(71, 63);
            this.tbVoltageL2.Name = "tbVoltageL2";
            this.tbVoltageL2.Size = new System.Drawing.Size(149, 20);
            this.tbVoltageL2.TabIndex = 2;
            this.tbVoltageL2.Tag = "2";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(7, 66);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(58, 13);
            this.label9.TabIndex = 6;
            this.label9.Text = "L2 Voltage";
            // 
            // tbVoltageL1
            // 
            this.tbVoltageL1.Location = new System.Drawing.Point(71, 37);
            this.tbVoltageL1.Name = "tbVoltageL1";
            this.tbVoltageL1.Size = new System.Drawing.Size(149, 20);
            this.tbVoltageL1.TabIndex = 0;
            this.tbVoltageL1.Tag = "1";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(7, 40);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(58, 13);
            this.label10.TabIndex = 4;
            this.label10.Text = "L1 Voltage";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(68, 17);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(35, 13);
            this.label11.TabIndex = 3;
            this.label11.Text = "Name";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(7, 16);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(45, 13);
            this.label12.TabIndex = 2;
            this.label12.Text = "Variable";
            // 
            // tbVoltageL1L3
            // 
            this.tbVoltageL1L3.Location = new System.Drawing.Point(314, 89);
            this.tbVoltageL1L3.Name = "tbVoltageL1L3";
            this.tbVoltageL1L3.Size = new System.Drawing.Size(149, 20);
            this.tbVoltageL1L3.TabIndex = 5;
            this.tbVoltageL1L3.Tag = "6";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(236, 92);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(73, 13);
            this.label13.TabIndex = 16;
            this.label13.Text = "L1-L3 Voltage";
            // 
            // tbVoltageL2L3
            // 
            this.tbVoltageL2L3.Location = new System.Drawing.Point(314, 62);
            this.tbVoltageL2L3.Name = "tbVoltageL2L3";
            this.tbVoltageL2L3.Size = new System.Drawing.Size(149, 20);
            this.tbVoltageL2L3.TabIndex = 3;
            this.tbVoltageL2L3.Tag = "5";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(236, 65);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(73, 13);
            this.label14.TabIndex = 14;
            this.label14.Text = "L2-L3 Voltage";
            // 
            // tbVoltageL1L2
            // 
            this.tbVoltageL1L2.Location = new System.Drawing.Point(314, 36);
            this.tbVoltageL1L2.Name = "tbVoltageL1L2";
            this.tbVoltageL1L2.Size = new System.Drawing.Size(149, 20);
            this.tbVoltageL1L2.TabIndex = 1;
            this.tbVoltageL1L2.Tag = "4";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(236, 39);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(73, 13);
            this.label15.TabIndex = 12;
            this.label15.Text = "L1-L2 Voltage";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(311, 16);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(35, 13);
            this.label16.TabIndex = 11;
            this.label16.Text = "Name";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(236, 15);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(45, 13);
            this.label17.TabIndex = 10;
            this.label17.Text = "Variable";
            // 
            // bgActivePower
            // 
            this.bgActivePower.Controls.Add(this.tbMaxPowerTarif2);
            this.bgActivePower.Controls.Add(this.label35);
            this.bgActivePower.Controls.Add(this.tbMaxPowerTarif1);
            this.bgActivePower.Controls.Add(this.label36);
            this.bgActivePower.Controls.Add(this.tbActiveConsumptionTarif2);
            this.bgActivePower.Controls.Add(this.label30);
            this.bgActivePower.Controls.Add(this.tbActiveConsumptionTarif1);
            this.bgActivePower.Controls.Add(this.label31);
            this.bgActivePower.Controls.Add(this.tbActiveConsumptionTotal);
            this.bgActivePower.Controls.Add(this.label32);
            this.bgActivePower.Controls.Add(this.label33);
            this.bgActivePower.Controls.Add(this.label34);
            this.bgActivePower.Controls.Add(this.tbActivePowerL3);
            this.bgActivePower.Controls.Add(this.label29);
            this.bgActivePower.Controls.Add(this.tbActivePowerTarif2Time);
            this.bgActivePower.Controls.Add(this.label23);
            this.bgActivePower.Controls.Add(this.tbActivePowerTarif2);
            this.bgActivePower.Controls.Add(this.label28);
            this.bgActivePower.Controls.Add(this.tbActivePowerL2);
            this.bgActivePower.Controls.Add(this.label18);
            this.bgActivePower.Controls.Add(this.tbActivePowerL1);
            this.bgActivePower.Controls.Add(this.label19);
            this.bgActivePower.Controls.Add(this.tbActivePowerTotal);
            this.bgActivePower.Controls.Add(this.label20);
            this.bgActivePower.Controls.Add(this.label21);
            this.bgActivePower.Controls.Add(this.label22);
            this.bgActivePower.Controls.Add(this.tbActivePowerTarif1Time);
            this.bgActivePower.Controls.Add(this.label24);
            this.bgActivePower.Controls.Add(this.tbActivePowerTarif1);
            this.bgActivePower.Controls.Add(this.label25);
            this.bgActivePower.Controls.Add(this.label26);
            this.bgActivePower.Controls.Add(this.label27);
            this.bgActivePower.Location = new System.Drawing.Point(12, 213);
            this.bgActivePower.Name = "bgActivePower";
            this.bgActivePower.Size = new System.Drawing.Size(707, 163);
            this.bgActivePower.TabIndex = 3;
            this.bgActivePower.TabStop = false;
            this.bgActivePower.Text = "Active power";
            // 
            // tbMaxPowerTarif2
            // 
            this.tbMaxPowerTarif2.Location = new System.Drawing.Point(550, 138);
            this.tbMaxPowerTarif2.Name = "tbMaxPowerTarif2";
            this.tbMaxPowerTarif2.Size = new System.Drawing.Size(149, 20);
            this.tbMaxPowerTarif2.TabIndex = 12;
            this.tbMaxPowerTarif2.Tag = "20";
            // 
            // label35
            // 
            this.label35.AutoSize = true;
            this.label35.Location = new System.Drawing.Point(448, 142);
            this.label35.Name = "label35";
            this.label35.Size = new System.Drawing.Size(91, 13);
            this.label35.TabIndex = 34;
            this.label35.Text = "Max. power tarif 2";
            // 
            // tbMaxPowerTarif1
            // 
            this.tbMaxPowerTarif1.Location = new System.Drawing.Point(550, 111);
            this.tbMaxPowerTarif1.Name = "tbMaxPowerTarif1";
            this.tbMaxPowerTarif1.Size = new System.Drawing.Size(149, 20);
            this.tbMaxPowerTarif1.TabIndex = 11;
            this.tbMaxPowerTarif1.Tag = "19";
            // 
            // label36
            // 
            this.label36.AutoSize = true;
            this.label36.Location = new System.Drawing.Point(448, 115);
            this.label36.Name = "label36";
            this.label36.Size = new System.Drawing.Size(91, 13);
            this.label36.TabIndex = 32;
            this.label36.Text = "Max. power tarif 1";
            // 
            // tbActiveConsumptionTarif2
            // 
            this.tbActiveConsumptionTarif2.Location = new System.Drawing.Point(550, 85);
            this.tbActiveConsumptionTarif2.Name = "tbActiveConsumptionTarif2";
            this.tbActiveConsumptionTarif2.Size = new System.Drawing.Size(149, 20);
            this.tbActiveConsumptionTarif2.TabIndex = 8;
            this.tbActiveConsumptionTarif2.Tag = "23";
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.Location = new System.Drawing.Point(448, 89);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(97, 13);
            this.label30.TabIndex = 30;
            this.label30.Text = "Consumption tarif 2";
            // 
            // tbActiveConsumptionTarif1
            // 
            this.tbActiveConsumptionTarif1.Location = new System.Drawing.Point(550, 58);
            this.tbActiveConsumptionTarif1.Name = "tbActiveConsumptionTarif1";
            this.tbActiveConsumptionTarif1.Size = new System.Drawing.Size(149, 20);
            this.tbActiveConsumptionTarif1.TabIndex = 5;
            this.tbActiveConsumptionTarif1.Tag = "22";
            // 
            // label31
            // 
            this.label31.AutoSize = true;
            this.label31.Location = new System.Drawing.Point(448, 62);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(97, 13);
            this.label31.TabIndex = 28;
            this.label31.Text = "Consumption tarif 1";
            // 
            // tbActiveConsumptionTotal
            // 
            this.tbActiveConsumptionTotal.Location = new System.Drawing.Point(550, 32);
            this.tbActiveConsumptionTotal.Name = "tbActiveConsumptionTotal";
            this.tbActiveConsumptionTotal.Size = new System.Drawing.Size(149, 20);
            this.tbActiveConsumptionTotal.TabIndex = 2;
            this.tbActiveConsumptionTotal.Tag = "21";
            // 
            // label32
            // 
            this.label32.AutoSize = true;
            this.label32.Location = new System.Drawing.Point(448, 36);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(94, 13);
            this.label32.TabIndex = 26;
            this.label32.Text = "Total consumption";
            // 
            // label33
            // 
            this.label33.AutoSize = true;
            this.label33.Location = new System.Drawing.Point(547, 12);
            this.label33.Name = "label33";
            this.label33.Size = new System.Drawing.Size(35, 13);
            this.label33.TabIndex = 25;
            this.label33.Text = "Name";
            // 
            // label34
            // 
            this.label34.AutoSize = true;
            this.label34.Location = new System.Drawing.Point(448, 12);
            this.label34.Name = "label34";
            this.label34.Size = new System.Drawing.Size(45, 13);
            this.label34.TabIndex = 24;
            this.label34.Text = "Variable";
            // 
            // tbActivePowerL3
            // 
            this.tbActivePowerL3.Location = new System.Drawing.Point(290, 115);
            this.tbActivePowerL3.Name = "tbActivePowerL3";
            this.tbActivePowerL3.Size = new System.Drawing.Size(149, 20);
            this.tbActivePowerL3.TabIndex = 10;
            this.tbActivePowerL3.Tag = "14";
            // 
            // label29
            // 
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point(236, 118);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(19, 13);
            this.label29.TabIndex = 22;
            this.label29.Text = "L3";
            // 
            // tbActivePowerTarif2Time
            // 
            this.tbActivePowerTarif2Time.Location = new System.Drawing.Point(71, 115);
            this.tbActivePowerTarif2Time.Name = "tbActivePowerTarif2Time";
            this.tbActivePowerTarif2Time.Size = new System.Drawing.Size(149, 20);
            this.tbActivePowerTarif2Time.TabIndex = 9;
            this.tbActivePowerTarif2Time.Tag = "10";
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(7, 118);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(59, 13);
            this.label23.TabIndex = 20;
            this.label23.Text = "Tarif 2 time";
            // 
            // tbActivePowerTarif2
            // 
            this.tbActivePowerTarif2.Location = new System.Drawing.Point(71, 89);
            this.tbActivePowerTarif2.Name = "tbActivePowerTarif2";
            this.tbActivePowerTarif2.Size = new System.Drawing.Size(149, 20);
            this.tbActivePowerTarif2.TabIndex = 6;
            this.tbActivePowerTarif2.Tag = "9";
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(7, 92);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(37, 13);
            this.label28.TabIndex = 18;
            this.label28.Text = "Tarif 2";
            // 
            // tbActivePowerL2
            // 
            this.tbActivePowerL2.Location = new System.Drawing.Point(290, 89);
            this.tbActivePowerL2.Name = "tbActivePowerL2";
            this.tbActivePowerL2.Size = new System.Drawing.Size(149, 20);
            this.tbActivePowerL2.TabIndex = 7;
            this.tbActivePowerL2.Tag = "13";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(236, 92);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(19, 13);
            this.label18.TabIndex = 16;
            this.label18.Text = "L2";
            // 
            // tbActivePowerL1
            // 
            this.tbActivePowerL1.Location = new System.Drawing.Point(290, 62);
            this.tbActivePowerL1.Name = "tbActivePowerL1";
            this.tbActivePowerL1.Size = new System.Drawing.Size(149, 20);
            this.tbActivePowerL1.TabIndex = 4;
            this.tbActivePowerL1.Tag = "12";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(236, 65);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(19, 13);
            this.label19.TabIndex = 14;
            this.label19.Text = "L1";
            // 
            // tbActivePowerTotal
            // 
            this.tbActivePowerTotal.Location = new System.Drawing.Point(290, 36);
            this.tbActivePowerTotal.Name = "tbActivePowerTotal";
            this.tbActivePowerTotal.Size = new System.Drawing.Size(149, 20);
            this.tbActivePowerTotal.TabIndex = 1;
            this.tbActivePowerTotal.Tag = "11";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(236, 39);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(31, 13);
            this.label20.TabIndex = 12;
            this.label20.Text = "Total";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(287, 16);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(35, 13);
            this.label21.TabIndex = 11;
            this.label21.Text = "Name";
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(236, 15);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(45, 13);
            this.label22.TabIndex = 10;
            this.label22.Text = "Variable";
            // 
            // tbActivePowerTarif1Time
            // 
            this.tbActivePowerTarif1Time.Location = new System.Drawing.Point(71, 63);
            this.tbActivePowerTarif1Time.Name = "tbActivePowerTarif1Time";
            this.tbActivePowerTarif1Time.Size = new System.Drawing.Size(149, 20);
            this.tbActivePowerTarif1Time.TabIndex = 3;
            this.tbActivePowerTarif1Time.Tag = "8";
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(7, 66);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(59, 13);
            this.label24.TabIndex = 6;
            this.label24.Text = "Tarif 1 time";
            // 
            // tbActivePowerTarif1
            // 
            this.tbActivePowerTarif1.Location = new System.Drawing.Point(71, 37);
            this.tbActivePowerTarif1.Name = "tbActivePowerTarif1";
            this.tbActivePowerTarif1.Size = new System.Drawing.Size(149, 20);
            this.tbActivePowerTarif1.TabIndex = 0;
            this.tbActivePowerTarif1.Tag = "7";
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(7, 40);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(37, 13);
            this.label25.TabIndex = 4;
            this.label25.Text = "Tarif 1";
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(68, 17);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(35, 13);
            this.label26.TabIndex = 3;
            this.label26.Text = "Name";
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(7, 16);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(45, 13);
            this.label27.TabIndex = 2;
            this.label27.Text = "Variable";
            // 
            // gbCurrent
            // 
            this.gbCurrent.Controls.Add(this.tbCurrentL3);
            this.gbCurrent.Controls.Add(this.label37);
            this.gbCurrent.Controls.Add(this.tbCurrentL2);
            this.gbCurrent.Controls.Add(this.label38);
            this.gbCurrent.Controls.Add(this.tbCurrentL1);
            this.gbCurrent.Controls.Add(this.label39);
            this.gbCurrent.Controls.Add(this.label40);
            this.gbCurrent.Controls.Add(this.label41);
            this.gbCurrent.Controls.Add(this.tbCurrentTotal);
            this.gbCurrent.Controls.Add(this.label42);
            this.gbCurrent.Location = new System.Drawing.Point(12, 382);
            this.gbCurrent.Name = "gbCurrent";
            this.gbCurrent.Size = new System.Drawing.Size(220, 140);
            this.gbCurrent.TabIndex = 4;
            this.gbCurrent.TabStop = false;
            this.gbCurrent.Text = "Current";
            // 
            // tbCurrentL3
            // 
            this.tbCurrentL3.Location = new System.Drawing.Point(60, 116);
            this.tbCurrentL3.Name = "tbCurrentL3";
            this.tbCurrentL3.Size = new System.Drawing.Size(154, 20);
            this.tbCurrentL3.TabIndex = 3;
            this.tbCurrentL3.Tag = "18";
            // 
            // label37
            // 
            this.label37.AutoSize = true;
            this.label37.Location = new System.Drawing.Point(7, 119);
            this.label37.Name = "label37";
            this.label37.Size = new System.Drawing.Size(19, 13);
            this.label37.TabIndex = 8;
            this.label37.Text = "L3";
            // 
            // tbCurrentL2
            // 
            this.tbCurrentL2.Location = new System.Drawing.Point(60, 89);
            this.tbCurrentL2.Name = "tbCurrentL2";
            this.tbCurrentL2.Size = new System.Drawing.Size(154, 20);
            this.tbCurrentL2.TabIndex = 2;
            this.tbCurrentL2.Tag = "17";
            // 
            // label38
            // 
            this.label38.AutoSize = true;
            this.label38.Location = new System.Drawing.Point(7, 92);
            this.label38.Name = "label38";
            this.label38.Size = new System.Drawing.Size(19, 13);
            this.label38.TabIndex = 6;
            this.label38.Text = "L2";
            // 
            // tbCurrentL1
            // 
            this.tbCurrentL1.Location = new System.Drawing.Point(60, 63);
            this.tbCurrentL1.Name = "tbCurrentL1";
            this.tbCurrentL1.Size = new System.Drawing.Size(154, 20);
            this.tbCurrentL1.TabIndex = 1;
            this.tbCurrentL1.Tag = "16";
            // 
            // label39
            // 
            this.label39.AutoSize = true;
            this.label39.Location = new System.Drawing.Point(7, 66);
            this.label39.Name = "label39";
            this.label39.Size = new System.Drawing.Size(19, 13);
            this.label39.TabIndex = 4;
            this.label39.Text = "L1";
            // 
            // label40
            // 
            this.label40.AutoSize = true;
            this.label40.Location = new System.Drawing.Point(57, 17);
            this.label40.Name = "label40";
            this.label40.Size = new System.Drawing.Size(35, 13);
            this.label40.TabIndex = 3;
            this.label40.Text = "Name";
            // 
            // label41
            // 
            this.label41.AutoSize = true;
            this.label41.Location = new System.Drawing.Point(7, 16);
            this.label41.Name = "label41";
            this.label41.Size = new System.Drawing.Size(45, 13);
            this.label41.TabIndex = 2;
            this.label41.Text = "Variable";
            // 
            // tbCurrentTotal
            // 
            this.tbCurrentTotal.Location = new System.Drawing.Point(60, 37);
            this.tbCurrentTotal.Name = "tbCurrentTotal";
            this.tbCurrentTotal.Size = new System.Drawing.Size(154, 20);
            this.tbCurrentTotal.TabIndex = 0;
            this.tbCurrentTotal.Tag = "15";
            // 
            // label42
            // 
            this.label42.AutoSize = true;
            this.label42.Location = new System.Drawing.Point(7, 40);
            this.label42.Name = "label42";
            this.label42.Size = new System.Drawing.Size(31, 13);
            this.label42.TabIndex = 0;
            this.label42.Text = "Total";
            // 
            // gbReactivePower
            // 
            this.gbReactivePower.Controls.Add(this.tbReactiveConsumptionTarif2);
            this.gbReactivePower.Controls.Add(this.label45);
            this.gbReactivePower.Controls.Add(this.tbReactiveConsumptionTarif1);
            this.gbReactivePower.Controls.Add(this.label46);
            this.gbReactivePower.Controls.Add(this.tbReactiveConsumptionTotal);
            this.gbReactivePower.Controls.Add(this.label47);
            this.gbReactivePower.Controls.Add(this.label48);
            this.gbReactivePower.Controls.Add(this.label49);
            this.gbReactivePower.Controls.Add(this.tbReactivePowerL3);
            this.gbReactivePower.Controls.Add(this.label50);
            this.gbReactivePower.Controls.Add(this.tbReactivePowerL2);
            this.gbReactivePower.Controls.Add(this.label53);
            this.gbReactivePower.Controls.Add(this.tbReactivePowerL1);
            this.gbReactivePower.Controls.Add(this.label54);
            this.gbReactivePower.Controls.Add(this.tbReactivePowerTotal);
            this.gbReactivePower.Controls.Add(this.label55);
            this.gbReactivePower.Controls.Add(this.label56);
            this.gbReactivePower.Controls.Add(this.label57);
            this.gbReactivePower.Location = new System.Drawing.Point(238, 382);
            this.gbReactivePower.Name = "gbReactivePower";
            this.gbReactivePower.Size = new System.Drawing.Size(481, 140);
            this.gbReactivePower.TabIndex = 5;
            this.gbReactivePower.TabStop = false;
            this.gbReactivePower.Text = "Reactive power";
            // 
            // tbReactiveConsumptionTarif2
            // 
            this.tbReactiveConsumptionTarif2.Location = new System.Drawing.Point(324, 87);
            this.tbReactiveConsumptionTarif2.Name = "tbReactiveConsumptionTarif2";
            this.tbReactiveConsumptionTarif2.Size = new System.Drawing.Size(149, 20);
            this.tbReactiveConsumptionTarif2.TabIndex = 5;
            this.tbReactiveConsumptionTarif2.Tag = "30";
            // 
            // label45
            // 
            this.label45.AutoSize = true;
            this.label45.Location = new System.Drawing.Point(222, 91);
            this.label45.Name = "label45";
            this.label45.Size = new System.Drawing.Size(97, 13);
            this.label45.TabIndex = 30;
            this.label45.Text = "Consumption tarif 2";
            // 
            // tbReactiveConsumptionTarif1
            // 
            this.tbReactiveConsumptionTarif1.Location = new System.Drawing.Point(324, 60);
            this.tbReactiveConsumptionTarif1.Name = "tbReactiveConsumptionTarif1";
            this.tbReactiveConsumptionTarif1.Size = new System.Drawing.Size(149, 20);
            this.tbReactiveConsumptionTarif1.TabIndex = 3;
            this.tbReactiveConsumptionTarif1.Tag = "29";
            // 
            // label46
            // 
            this.label46.AutoSize = true;
            this.label46.Location = new System.Drawing.Point(222, 64);
            this.label46.Name = "label46";
            this.label46.Size = new System.Drawing.Size(97, 13);
            this.label46.TabIndex = 28;
            this.label46.Text = "Consumption tarif 1";
            // 
            // tbReactiveConsumptionTotal
            // 
            this.tbReactiveConsumptionTotal.Location = new System.Drawing.Point(324, 34);
            this.tbReactiveConsumptionTotal.Name = "tbReactiveConsumptionTotal";
            this.tbReactiveConsumptionTotal.Size = new System.Drawing.Size(149, 20);
            this.tbReactiveConsumptionTotal.TabIndex = 1;
            this.tbReactiveConsumptionTotal.Tag = "28";
            // 
            // label47
            // 
            this.label47.AutoSize = true;
            this.label47.Location = new System.Drawing.Point(222, 38);
            this.label47.Name = "label47";
            this.label47.Size = new System.Drawing.Size(94, 13);
            this.label47.TabIndex = 26;
            this.label47.Text = "Total consumption";
            // 
            // label48
            // 
            this.label48.AutoSize = true;
            this.label48.Location = new System.Drawing.Point(321, 14);
            this.label48.Name = "label48";
            this.label48.Size = new System.Drawing.Size(35, 13);
            this.label48.TabIndex = 25;
            this.label48.Text = "Name";
            // 
            // label49
            // 
            this.label49.AutoSize = true;
            this.label49.Location = new System.Drawing.Point(222, 14);
            this.label49.Name = "label49";
            this.label49.Size = new System.Drawing.Size(45, 13);
            this.label49.TabIndex = 24;
            this.label49.Text = "Variable";
            // 
            // tbReactivePowerL3
            // 
            this.tbReactivePowerL3.Location = new System.Drawing.Point(64, 117);
            this.tbReactivePowerL3.Name = "tbReactivePowerL3";
            this.tbReactivePowerL3.Size = new System.Drawing.Size(149, 20);
            this.tbReactivePowerL3.TabIndex = 6;
            this.tbReactivePowerL3.Tag = "27";
            // 
            // label50
            // 
            this.label50.AutoSize = true;
            this.label50.Location = new System.Drawing.Point(10, 120);
            this.label50.Name = "label50";
            this.label50.Size = new System.Drawing.Size(19, 13);
            this.label50.TabIndex = 22;
            this.label50.Text = "L3";
            // 
            // tbReactivePowerL2
            // 
            this.tbReactivePowerL2.Location = new System.Drawing.Point(64, 91);
            this.tbReactivePowerL2.Name = "tbReactivePowerL2";
            this.tbReactivePowerL2.Size = new System.Drawing.Size(149, 20);
            this.tbReactivePowerL2.TabIndex = 4;
            this.tbReactivePowerL2.Tag = "26";
            // 
            // label53
            // 
            this.label53.AutoSize = true;
            this.label53.Location = new System.Drawing.Point(10, 94);
            this.label53.Name = "label53";
            this.label53.Size = new System.Drawing.Size(19, 13);
            this.label53.TabIndex = 16;
            this.label53.Text = "L2";
            // 
            // tbReactivePowerL1
            // 
            this.tbReactivePowerL1.Location = new System.Drawing.Point(64, 64);
            this.tbReactivePowerL1.Name = "tbReactivePowerL1";
            this.tbReactivePowerL1.Size = new System.Drawing.Size(149, 20);
            this.tbReactivePowerL1.TabIndex = 2;
            this.tbReactivePowerL1.Tag = "25";
            // 
            // label54
            // 
            this.label54.AutoSize = true;
            this.label54.Location = new System.Drawing.Point(10, 67);
            this.label54.Name = "label54";
            this.label54.Size = new System.Drawing.Size(19, 13);
            this.label54.TabIndex = 14;
            this.label54.Text = "L1";
            // 
            // tbReactivePowerTotal
            // 
            this.tbReactivePowerTotal.Location = new System.Drawing.Point(64, 38);
            this.tbReactivePowerTotal.Name = "tbReactivePowerTotal";
            this.tbReactivePowerTotal.Size = new System.Drawing.Size(149, 20);
            this.tbReactivePowerTotal.TabIndex = 0;
            this.tbReactivePowerTotal.Tag = "24";
            // 
            // label55
            // 
            this.label55.AutoSize = true;
            this.label55.Location = new System.Drawing.Point(10, 41);
            this.label55.Name = "label55";
            this.label55.Size = new System.Drawing.Size(31, 13);
            this.label55.TabIndex = 12;
            this.label55.Text = "Total";
            // 
            // label56
            // 
            this.label56.AutoSize = true;
            this.label56.Location = new System.Drawing.Point(61, 18);
            this.label56.Name = "label56";
            this.label56.Size = new System.Drawing.Size(35, 13);
            this.label56.TabIndex = 11;
            this.label56.Text = "Name";
            // 
            // label57
            // 
            this.label57.AutoSize = true;
            this.label57.Location = new System.Drawing.Point(10, 17);
            this.label57.Name = "label57";
            this.label57.Size = new System.Drawing.Size(45, 13);
            this.label57.TabIndex = 10;
            this.label57.Text = "Variable";
            // 
            // gbApparentPower
            // 
            this.gbApparentPower.Controls.Add(this.tbApparentConsumptionTarif2);
            this.gbApparentPower.Controls.Add(this.label43);
            this.gbApparentPower.Controls.Add(this.tbApparentConsumptionTarif1);
            this.gbApparentPower.Controls.Add(this.label44);
            this.gbApparentPower.Controls.Add(this.tbApparentConsumptionTotal);
            this.gbApparentPower.Controls.Add(this.label51);
            this.gbApparentPower.Controls.Add(this.label52);
            this.gbApparentPower.Controls.Add(this.label58);
            this.gbApparentPower.Controls.Add(this.tbApparentPowerL3);
            this.gbApparentPower.Controls.Add(this.label59);
            this.gbApparentPower.Controls.Add(this.tbApparentPowerL2);
            this.gbApparentPower.Controls.Add(this.label60);
            this.gbApparentPower.Controls.Add(this.tbApparentPowerL1);
            this.gbApparentPower.Controls.Add(this.label61);
            this.gbApparentPower.Controls.Add(this.tbApparentPowerTotal);
            this.gbApparentPower.Controls.Add(this.label62);
            this.gbApparentPower.Controls.Add(this.label63);
            this.gbApparentPower.Controls.Add(this.label64);
            this.gbApparentPower.Location = new System.Drawing.Point(12, 528);
            this.gbApparentPower.Name = "gbApparentPower";
            this.gbApparentPower.Size = new System.Drawing.Size(479, 140);
            this.gbApparentPower.TabIndex = 6;
            this.gbApparentPower.TabStop = false;
            this.gbApparentPower.Text = "Apparent power";
            // 
            // tbApparentConsumptionTarif2
            // 
            this.tbApparentConsumptionTarif2.Location = new System.Drawing.Point(325, 87);
            this.tbApparentConsumptionTarif2.Name = "tbApparentConsumptionTarif2";
            this.tbApparentConsumptionTarif2.Size = new System.Drawing.Size(149, 20);
            this.tbApparentConsumptionTarif2.TabIndex = 5;
            this.tbApparentConsumptionTarif2.Tag = "37";
            // 
            // label43
            // 
            this.label43.AutoSize = true;
            this.label43.Location = new System.Drawing.Point(222, 91);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size(97, 13);
            this.label43.TabIndex = 30;
            this.label43.Text = "Consumption tarif 2";
            // 
            // tbApparentConsumptionTarif1
            // 
            this.tbApparentConsumptionTarif1.Location = new System.Drawing.Point(325, 60);
            this.tbApparentConsumptionTarif1.Name = "tbApparentConsumptionTarif1";
            this.tbApparentConsumptionTarif1.Size = new System.Drawing.Size(149, 20);
            this.tbApparentConsumptionTarif1.TabIndex = 3;
            this.tbApparentConsumptionTarif1.Tag = "36";
            // 
            // label44
            // 
            this.label44.AutoSize = true;
            this.label44.Location = new System.Drawing.Point(222, 64);
            this.label44.Name = "label44";
            this.label44.Size = new System.Drawing.Size(97, 13);
            this.label44.TabIndex = 28;
            this.label44.Text = "Consumption tarif 1";
            // 
            // tbApparentConsumptionTotal
            // 
            this.tbApparentConsumptionTotal.Location = new System.Drawing.Point(325, 34);
            this.tbApparentConsumptionTotal.Name = "tbApparentConsumptionTotal";
            this.tbApparentConsumptionTotal.Size = new System.Drawing.Size(149, 20);
            this.tbApparentConsumptionTotal.TabIndex = 1;
            this.tbApparentConsumptionTotal.Tag = "35";
            // 
            // label51
            // 
            this.label51.AutoSize = true;
            this.label51.Location = new System.Drawing.Point(222, 38);
            this.label51.Name = "label51";
            this.label51.Size = new System.Drawing.Size(94, 13);
            this.label51.TabIndex = 26;
            this.label51.Text = "Total consumption";
            // 
            // label52
            // 
            this.label52.AutoSize = true;
            this.label52.Location = new System.Drawing.Point(322, 14);
            this.label52.Name = "label52";
            this.label52.Size = new System.Drawing.Size(35, 13);
            this.label52.TabIndex = 25;
            this.label52.Text = "Name";
            // 
            // label58
            // 
            this.label58.AutoSize = true;
            this.label58.Location = new System.Drawing.Point(222, 14);
            this.label58.Name = "label58";
            this.label58.Size = new System.Drawing.Size(45, 13);
            this.label58.TabIndex = 24;
            this.label58.Text = "Variable";
            // 
            // tbApparentPowerL3
            // 
            this.tbApparentPowerL3.Location = new System.Drawing.Point(64, 117);
            this.tbApparentPowerL3.Name = "tbApparentPowerL3";
            this.tbApparentPowerL3.Size = new System.Drawing.Size(149, 20);
            this.tbApparentPowerL3.TabIndex = 6;
            this.tbApparentPowerL3.Tag = "34";
            // 
            // label59
            // 
            this.label59.AutoSize = true;
            this.label59.Location = new System.Drawing.Point(10, 120);
            this.label59.Name = "label59";
            this.label59.Size = new System.Drawing.Size(19, 13);
            this.label59.TabIndex = 22;
            this.label59.Text = "L3";
            // 
            // tbApparentPowerL2
            // 
            this.tbApparentPowerL2.Location = new System.Drawing.Point(64, 91);
            this.tbApparentPowerL2.Name = "tbApparentPowerL2";
            this.tbApparentPowerL2.Size = new System.Drawing.Size(149, 20);
            this.tbApparentPowerL2.TabIndex = 4;
            this.tbApparentPowerL2.Tag = "33";
            // 
            // label60
            // 
            this.label60.AutoSize = true;
            this.label60.Location = new System.Drawing.Point(10, 94);
            this.label60.Name = "label60";
            this.label60.Size = new System.Drawing.Size(19, 13);
            this.label60.TabIndex = 16;
            this.label60.Text = "L2";
            // 
            // tbApparentPowerL1
            // 
            this.tbApparentPowerL1.Location = new System.Drawing.Point(64, 64);
            this.tbApparentPowerL1.Name = "tbApparentPowerL1";
            this.tbApparentPowerL1.Size = new System.Drawing.Size(149, 20);
            this.tbApparentPowerL1.TabIndex = 2;
            this.tbApparentPowerL1.Tag = "32";
            // 
            // label61
            // 
            this.label61.AutoSize = true;
            this.label61.Location = new System.Drawing.Point(10, 67);
            this.label61.Name = "label61";
            this.label61.Size = new System.Drawing.Size(19, 13);
            this.label61.TabIndex = 14;
            this.label61.Text = "L1";
            // 
            // tbApparentPowerTotal
            // 
            this.tbApparentPowerTotal.Location = new System.Drawing.Point(64, 38);
            this.tbApparentPowerTotal.Name = "tbApparentPowerTotal";
            this.tbApparentPowerTotal.Size = new System.Drawing.Size(149, 20);
            this.tbApparentPowerTotal.TabIndex = 0;
            this.tbApparentPowerTotal.Tag = "31";
            // 
            // label62
            // 
            this.label62.AutoSize = true;
            this.label62.Location = new System.Drawing.Point(10, 41);
            this.label62.Name = "label62";
            this.label62.Size = new System.Drawing.Size(31, 13);
            this.label62.TabIndex = 12;
            this.label62.Text = "Total";
            // 
            // label63
            // 
            this.label63.AutoSize = true;
            this.label63.Location = new System.Drawing.Point(61, 18);
            this.label63.Name = "label63";
            this.label63.Size = new System.Drawing.Size(35, 13);
            this.label63.TabIndex = 11;
            this.label63.Text = "Name";
            // 
            // label64
            // 
            this.label64.AutoSize = true;
            this.label64.Location = new System.Drawing.Point(10, 17);
            this.label64.Name = "label64";
            this.label64.Size = new System.Drawing.Size(45, 13);
            this.label64.TabIndex = 10;
            this.label64.Text = "Variable";
            // 
            // EMU30x7RSForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(723, 702);
            this.Controls.Add(this.gbApparentPower);
            this.Controls.Add(this.gbReactivePower);
            this.Controls.Add(this.gbCurrent);
            this.Controls.Add(this.bgActivePower);
            this.Controls.Add(this.gbVoltageVariables);
            this.Controls.Add(this.gbGeneralVariables);
            this.Controls.Add(this.gbGeneral);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EMU30x7RSForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "EMU 30x7RS Configuration";
            this.gbGeneral.ResumeLayout(false);
            this.gbGeneral.PerformLayout();
            this.gbGeneralVariables.ResumeLayout(false);
            this.gbGeneralVariables.PerformLayout();
            this.gbVoltageVariables.ResumeLayout(false);
            this.gbVoltageVariables.PerformLayout();
            this.bgActivePower.ResumeLayout(false);
            this.bgActivePower.PerformLayout();
            this.gbCurrent.ResumeLayout(false);
            this.gbCurrent.PerformLayout();
            this.gbReactivePower.ResumeLayout(false);
            this.gbReactivePower.PerformLayout();
            this.gbApparentPower.ResumeLayout(false);
            this.gbApparentPower.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.GroupBox gbGeneral;
        private System.Windows.Forms.TextBox tbDeviceAddress;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox gbGeneralVariables;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbMainsFrequency;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btAddDeviceAddressToNames;
        private System.Windows.Forms.TextBox tbPhaseShiftL3;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbPhaseShiftL2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbPhaseShiftL1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btRemoveDeviceAddressFromNames;
        private System.Windows.Forms.GroupBox gbVoltageVariables;
        private System.Windows.Forms.TextBox tbVoltageL3;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tbVoltageL2;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tbVoltageL1;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox tbVoltageL1L3;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox tbVoltageL2L3;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox tbVoltageL1L2;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.GroupBox bgActivePower;
        private System.Windows.Forms.TextBox tbActivePowerL2;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox tbActivePowerL1;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TextBox tbActivePowerTotal;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TextBox tbActivePowerL3;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.TextBox tbActiveConsumptionTarif2;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.TextBox tbActiveConsumptionTarif1;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.TextBox tbActiveConsumptionTotal;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.TextBox tbMaxPowerTarif2;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.TextBox tbMaxPowerTarif1;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.GroupBox gbCurrent;
        private System.Windows.Forms.TextBox tbCurrentL3;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.TextBox tbCurrentL2;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.TextBox tbCurrentL1;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.TextBox tbCurrentTotal;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.TextBox tbActivePowerTarif2Time;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TextBox tbActivePowerTarif2;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.TextBox tbActivePowerTarif1Time;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.TextBox tbActivePowerTarif1;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.GroupBox gbReactivePower;
        private System.Windows.Forms.TextBox tbReactiveConsumptionTarif2;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.TextBox tbReactiveConsumptionTarif1;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.TextBox tbReactiveConsumptionTotal;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.TextBox tbReactivePowerL3;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.TextBox tbReactivePowerL2;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.TextBox tbReactivePowerL1;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.TextBox tbReactivePowerTotal;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.Label label57;
        private System.Windows.Forms.GroupBox gbApparentPower;
        private System.Windows.Forms.TextBox tbApparentConsumptionTarif2;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.TextBox tbApparentConsumptionTarif1;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.TextBox tbApparentConsumptionTotal;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.Label label52;
        private System.Windows.Forms.Label label58;
        private System.Windows.Forms.TextBox tbApparentPowerL3;
        private System.Windows.Forms.Label label59;
        private System.Windows.Forms.TextBox tbApparentPowerL2;
        private System.Windows.Forms.Label label60;
        private System.Windows.Forms.TextBox tbApparentPowerL1;
        private System.Windows.Forms.Label label61;
        private System.Windows.Forms.TextBox tbApparentPowerTotal;
        private System.Windows.Forms.Label label62;
        private System.Windows.Forms.Label label63;
        private System.Windows.Forms.Label label64;
    }
}
