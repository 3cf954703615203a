/*
 * Dialog for editing the names of up to 21 communication variables of one KACO inverter and the
 * device address they share. SetControls fills the label and text box rows from the KACOValue
 * entries flagged for Powador390TL3 and from the given variables. GetControls writes the text
 * boxes back into the array and copies the address selector into each KACOHWAddress. The two
 * prefix buttons add or strip a numeric device-address prefix on all rows at once. Rows are found
 * at run time by the names "lbValueN" and "tbValueN", so these names must stay in step with the
 * designer code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO.Editor;

namespace RALROVO.AlvoTix.HW.Interface.Editors.KACO
{
    /// <summary>
    /// Summary description for Powador390TL3Form.
    /// </summary>
    public class Powador390TL3Form : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btRemoveAddressPrefix;
        private System.Windows.Forms.GroupBox gbValues;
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
        private System.Windows.Forms.Button btAddDeviceAddressPrefix;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown udDeviceAddress;
        private System.Windows.Forms.Label lbValue18;
        private System.Windows.Forms.TextBox tbValue18;
        private System.Windows.Forms.TextBox tbValue12;
        private System.Windows.Forms.TextBox tbValue10;
        private System.Windows.Forms.Label lbValue10;
        private System.Windows.Forms.TextBox tbValue11;
        private System.Windows.Forms.Label lbValue11;
        private System.Windows.Forms.Label lbValue12;
        private System.Windows.Forms.TextBox tbValue13;
        private System.Windows.Forms.Label lbValue13;
        private System.Windows.Forms.TextBox tbValue14;
        private System.Windows.Forms.Label lbValue17;
        private System.Windows.Forms.Label lbValue14;
        private System.Windows.Forms.TextBox tbValue17;
        private System.Windows.Forms.TextBox tbValue15;
        private System.Windows.Forms.Label lbValue16;
        private System.Windows.Forms.Label lbValue15;
        private System.Windows.Forms.TextBox tbValue16;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Label lbValue19;
        private System.Windows.Forms.TextBox tbValue19;
        private System.Windows.Forms.Label lbValue20;
        private System.Windows.Forms.TextBox tbValue20;
        private System.Windows.Forms.Label lbValue21;
        private System.Windows.Forms.TextBox tbValue21;

        /// <summary>
        /// Default Class Constructor
        /// </summary>
        public Powador390TL3Form()
        {
            // This call must come before SetControls or GetControls, because it creates and names
            // the controls that those methods look up in gbValues.
            InitializeComponent();
        }

        internal void SetControls(CommunicationVariable[] variables)
        {
            // The device address is read from the first variable only, and the array must have at
            // least one element.
            if (variables[0] != null && variables[0].CommunicationParameters != null)
            {
                KACOHWAddress s7ha = variables[0].CommunicationParameters as KACOHWAddress;
                // NumericUpDown rejects values outside Minimum 0 to Maximum 255, so a larger
                // DeviceAddress would throw here.
                udDeviceAddress.Value = (decimal)s7ha.DeviceAddress;
            }

            int index = 0;
            for (int i = 0; i < KACOConstantsDefinition.VariableArray.Length; i++)
            {
                KACOValue value = KACOConstantsDefinition.VariableArray[i];
                // An entry is used only if its DeviceType contains every bit of Powador390TL3.
                if ((value.DeviceType & KACODeviceType.Powador390TL3) == KACODeviceType.Powador390TL3)
                {
                    // index counts only matching entries, so variables must be ordered like that
                    // filtered list. For example, if the third match sits at VariableArray
                    // position 7, it fills row 3 and reads variables[2]; a 22nd or later match is
                    // skipped because the form has only 21 rows.
                    index++;
                    if (index <= 21)
                    {
                        // Controls[string] finds a child by its Name and gives null if there is
                        // none, which the check below handles.
                        Label lb = gbValues.Controls["lbValue" + index] as Label;
                        TextBox tb = gbValues.Controls["tbValue" + index] as TextBox;
                        if (lb != null && tb != null)
                        {
                            lb.Text = value.ValueName;
                            tb.Text = variables[index - 1].Name;
                        }
                    }
                }
            }
        }

        internal void GetControls(CommunicationVariable[] variables)
        {
            int index = 0;
            for (int i = 0; i < KACOConstantsDefinition.VariableArray.Length; i++)
            {
                KACOValue value = KACOConstantsDefinition.VariableArray[i];
                // Here index advances for every entry of VariableArray, not only Powador390TL3
                // ones, so row n is written to variables[n-1].
                index++;
                if (index <= 21)
                {
                    TextBox tb = gbValues.Controls["tbValue" + index] as TextBox;
                    if (tb != null)
                    {
                        // The array needs at least as many elements as rows found, up to 21, or
                        // indexing throws.
                        variables[index-1].Name = tb.Text;

                        // Every variable that has parameters gets the same address. The byte cast
                        // cannot overflow because the selector's Maximum is 255.
                        if (variables[index-1].CommunicationParameters != null)
                        {
                            KACOHWAddress KaAddress = variables[index - 1].CommunicationParameters as KACOHWAddress;
                            KaAddress.DeviceAddress = (byte)udDeviceAddress.Value;
                        }
                    }
                }
            }
        }

        private void btAddDevice_Click(object sender, EventArgs e)
        {
            // D2 pads the address to at least two digits. With address 5 and text "Power", the
            // result is "05_Power", and address 123 gives "123_Power". Existing prefixes are not
            // checked, so pressing the button twice gives "05_05_Power".
            for (int i = 1; i <= 21; i++)
            {
                TextBox tb = gbValues.Controls["tbValue" + i] as TextBox;
                if (tb != null)
                    tb.Text = string.Format("{0:D2}_{1}", (int)udDeviceAddress.Value, tb.Text);
            }
        }

        private void btRemoveAddressPrefix_Click(object sender, EventArgs e)
        {
            // The pattern strips only one leading run of 1 to 3 digits and its underscore.
            // "05_05_Power" becomes "05_Power", while "1234_X" stays unchanged because four digits
            // do not match.
            for (int i = 1; i <= 21; i++)
            {
                TextBox tb = gbValues.Controls["tbValue" + i] as TextBox;
                if (tb != null)
                    tb.Text = Regex.Replace(tb.Text, @"^\d{1,3}_", "");
            }
        }

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Child components are released only on an explicit Dispose, not during finalization.
            if ( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btRemoveAddressPrefix = new System.Windows.Forms.Button();
            this.gbValues = new System.Windows.Forms.GroupBox();
            this.lbValue20 = new System.Windows.Forms.Label();
            this.tbValue20 = new System.Windows.Forms.TextBox();
            this.lbValue19 = new System.Windows.Forms.Label();
            this.tbValue19 = new System.Windows.Forms.TextBox();
            this.lbValue18 = new System.Windows.Forms.Label();
            this.tbValue18 = new System.Windows.Forms.TextBox();
            this.tbValue12 = new System.Windows.Forms.TextBox();
            this.tbValue10 = new System.Windows.Forms.TextBox();
            this.lbValue10 = new System.Windows.Forms.Label();
            this.tbValue11 = new System.Windows.Forms.TextBox();
            this.lbValue11 = new System.Windows.Forms.Label();
            this.lbValue12 = new System.Windows.Forms.Label();
            this.tbValue13 = new System.Windows.Forms.TextBox();
            this.lbValue13 = new System.Windows.Forms.Label();
            this.tbValue14 = new System.Windows.Forms.TextBox();
            this.lbValue17 = new System.Windows.Forms.Label();
            this.lbValue14 = new System.Windows.Forms.Label();
            this.tbValue17 = new System.Windows.Forms.TextBox();
            this.tbValue15 = new System.Windows.Forms.TextBox();
            this.lbValue16 = new System.Windows.Forms.Label();
            this.lbValue15 = new System.Windows.Forms.Label();
            this.tbValue16 = new System.Windows.Forms.TextBox();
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
            this.btAddDeviceAddressPrefix = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.udDeviceAddress = new System.Windows.Forms.NumericUpDown();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.lbValue21 = new System.Windows.Forms.Label();
            this.tbValue21 = new System.Windows.Forms.TextBox();
            this.gbValues.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udDeviceAddress)).BeginInit();
            this.SuspendLayout();
            // 
            // btRemoveAddressPrefix
            // 
            this.btRemoveAddressPrefix.Location = new System.Drawing.Point(370, 9);
            this.btRemoveAddressPrefix.Name = "btRemoveAddressPrefix";
            this.btRemoveAddressPrefix.Size = new System.Drawing.Size(182, 23);
            this.btRemoveAddressPrefix.TabIndex = 49;
            this.btRemoveAddressPrefix.Text = "Remove device address prefix";
            this.btRemoveAddressPrefix.UseVisualStyleBackColor = true;
            this.btRemoveAddressPrefix.Click += new System.EventHandler(this.btRemoveAddressPrefix_Click);
            // 
            // gbValues
            // 
            this.gbValues.Controls.Add(this.lbValue21);
            this.gbValues.Controls.Add(this.tbValue21);
            this.gbValues.Controls.Add(this.lbValue20);
            this.gbValues.Controls.Add(this.tbValue20);
            this.gbValues.Controls.Add(this.lbValue19);
            this.gbValues.Controls.Add(this.tbValue19);
            this.gbValues.Controls.Add(this.lbValue18);
            this.gbValues.Controls.Add(this.tbValue18);
            this.gbValues.Controls.Add(this.tbValue12);
            this.gbValues.Controls.Add(this.tbValue10);
            this.gbValues.Controls.Add(this.lbValue10);
            this.gbValues.Controls.Add(this.tbValue11);
            this.gbValues.Controls.Add(this.lbValue11);
            this.gbValues.Controls.Add(this.lbValue12);
            this.gbValues.Controls.Add(this.tbValue13);
            this.gbValues.Controls.Add(this.lbValue13);
            this.gbValues.Controls.Add(this.tbValue14);
            this.gbValues.Controls.Add(this.lbValue17);
            this.gbValues.Controls.Add(this.lbValue14);
            this.gbValues.Controls.Add(this.tbValue17);
            this.gbValues.Controls.Add(this.tbValue15);
            this.gbValues.Controls.Add(this.lbValue16);
            this.gbValues.Controls.Add(this.lbValue15);
            this.gbValues.Controls.Add(this.tbValue16);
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
            this.gbValues.Location = new System.Drawing.Point(19, 52);
            this.gbValues.Name = "gbValues";
            this.gbValues.Size = new System.Drawing.Size(560, 593);
            this.gbValues.TabIndex = 53;
            this.gbValues.TabStop = false;
            this.gbValues.Text = "Invertor variables";
            // 
            // lbValue20
            // 
            this.lbValue20.AutoSize = true;
            this.lbValue20.Location = new System.Drawing.Point(32, 524);
            this.lbValue20.Name = "lbValue20";
            this.lbValue20.Size = new System.Drawing.Size(49, 13);
            this.lbValue20.TabIndex = 63;
            this.lbValue20.Text = "Value 20";
            // 
            // tbValue20
            // 
            this.tbValue20.Location = new System.Drawing.Point(277, 521);
            this.tbValue20.Name = "tbValue20";
            this.tbValue20.Size = new System.Drawing.Size(220, 20);
            this.tbValue20.TabIndex = 23;
            // 
            // lbValue19
            // 
            this.lbValue19.AutoSize = true;
            this.lbValue19.Location = new System.Drawing.Point(32, 498);
            this.lbValue19.Name = "lbValue19";
            this.lbValue19.Size = new System.Drawing.Size(49, 13);
            this.lbValue19.TabIndex = 61;
            this.lbValue19.Text = "Value 19";
            // 
            // tbValue19
            // 
            this.tbValue19.Location = new System.Drawing.Point(277, 495);
            this.tbValue19.Name = "tbValue19";
            this.tbValue19.Size = new System.Drawing.Size(220, 20);
            this.tbValue19.TabIndex = 22;
            // 
            // lbValue18
            // 
            this.lbValue18.AutoSize = true;
            this.lbValue18.Location = new System.Drawing.Point(32, 472);
            this.lbValue18.Name = "lbValue18";
            this.lbValue18.Size = new System.Drawing.Size(49, 13);
            this.lbValue18.TabIndex = 59;
            this.lbValue18.Text = "Value 18";
            // 
            // tbValue18
            // 
            this.tbValue18.Location = new System.Drawing.Point(277, 469);
            this.tbValue18.Name = "tbValue18";
            this.tbValue18.Size = new System.Drawing.Size(220, 20);
            this.tbValue18.TabIndex = 21;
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
            // lbValue17
            // 
            this.lbValue17.AutoSize = true;
            this.lbValue17.Location = new System.Drawing.Point(32, 446);
            this.lbValue17.Name = "lbValue17";
            this.lbValue17.Size = new System.Drawing.Size(49, 13);
            this.lbValue17.TabIndex = 58;
            this.lbValue17.Text = "Value 17";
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
            // tbValue17
            // 
            this.tbValue17.Location = new System.Drawing.Point(277, 443);
            this.tbValue17.Name = "tbValue17";
            this.tbValue17.Size = new System.Drawing.Size(220, 20);
            this.tbValue17.TabIndex = 20;
            // 
            // tbValue15
            // 
            this.tbValue15.Location = new System.Drawing.Point(277, 391);
            this.tbValue15.Name = "tbValue15";
            this.tbValue15.Size = new System.Drawing.Size(220, 20);
            this.tbValue15.TabIndex = 18;
            // 
            // lbValue16
            // 
            this.lbValue16.AutoSize = true;
            this.lbValue16.Location = new System.Drawing.Point(32, 420);
            this.lbValue16.Name = "lbValue16";
            this.lbValue16.Size = new System.Drawing.Size(49, 13);
            this.lbValue16.TabIndex = 57;
            this.lbValue16.Text = "Value 16";
            // 
            // lbValue15
            // 
            this.lbValue15.AutoSize = true;
            this.lbValue15.Location = new System.Drawing.Point(32, 394);
            this.lbValue15.Name = "lbValue15";
            this.lbValue15.Size = new System.Drawing.Size(49, 13);
            this.lbValue15.TabIndex = 56;
            this.lbValue15.Text = "Value 15";
            // 
            // tbValue16
            // 
            this.tbValue16.Location = new System.Drawing.Point(277, 417);
            this.tbValue16.Name = "tbValue16";
            this.tbValue16.Size = new System.Drawing.Size(220, 20);
            this.tbValue16.TabIndex = 19;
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
            // btAddDeviceAddressPrefix
            // 
            this.btAddDeviceAddressPrefix.Location = new System.Drawing.Point(220, 9);
            this.btAddDeviceAddressPrefix.Name = "btAddDeviceAddressPrefix";
            this.btAddDeviceAddressPrefix.Size = new System.Drawing.Size(144, 23);
            this.btAddDeviceAddressPrefix.TabIndex = 48;
            this.btAddDeviceAddressPrefix.Text = "Add device address prefix";
            this.btAddDeviceAddressPrefix.UseVisualStyleBackColor = true;
            this.btAddDeviceAddressPrefix.Click += new System.EventHandler(this.btAddDevice_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(75, 14);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 13);
            this.label2.TabIndex = 52;
            this.label2.Text = "Device Address";
            // 
            // udDeviceAddress
            // 
            this.udDeviceAddress.Location = new System.Drawing.Point(163, 12);
            this.udDeviceAddress.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.udDeviceAddress.Name = "udDeviceAddress";
            this.udDeviceAddress.Size = new System.Drawing.Size(42, 20);
            this.udDeviceAddress.TabIndex = 47;
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(505, 660);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 25;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(423, 660);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 24;
            this.btOK.Text = "OK";
            // 
            // lbValue21
            // 
            this.lbValue21.AutoSize = true;
            this.lbValue21.Location = new System.Drawing.Point(32, 551);
            this.lbValue21.Name = "lbValue21";
            this.lbValue21.Size = new System.Drawing.Size(49, 13);
            this.lbValue21.TabIndex = 65;
            this.lbValue21.Text = "Value 21";
            // 
            // tbValue21
            // 
            this.tbValue21.Location = new System.Drawing.Point(277, 548);
            this.tbValue21.Name = "tbValue21";
            this.tbValue21.Size = new System.Drawing.Size(220, 20);
            this.tbValue21.TabIndex = 64;
            // 
            // Powador390TLForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(592, 695);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.btRemoveAddressPrefix);
            this.Controls.Add(this.gbValues);
            this.Controls.Add(this.btAddDeviceAddressPrefix);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.udDeviceAddress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Powador390TLForm";
            this.Text = "Powador 390 TL";
            this.gbValues.ResumeLayout(false);
            this.gbValues.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udDeviceAddress)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
