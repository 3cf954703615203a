/*
 * Dialog that edits the names of up to nine read-only KACO inverter variables and one shared
 * device address. SetControls fills the label and text box pairs from the constant variable table
 * and the given variables. GetControls writes the edited names and the address back into the same
 * array. Both methods walk the table with the same filter, so position n-1 in the array pairs with
 * the n-th matching table entry. The two prefix buttons add or strip an address prefix on all nine
 * name boxes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO.Editor;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.KACO
{
	/// <summary>
	/// Summary description for Powador00xiForm.
	/// </summary>
	public class Powador00xiForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components=null;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Label lbValue8;
		private System.Windows.Forms.TextBox tbValue8;
		private System.Windows.Forms.Label lbValue7;
		private System.Windows.Forms.TextBox tbValue7;
		private System.Windows.Forms.Label lbValue6;
		private System.Windows.Forms.TextBox tbValue6;
		private System.Windows.Forms.Label lbValue5;
		private System.Windows.Forms.TextBox tbValue5;
		private System.Windows.Forms.Label lbValue4;
		private System.Windows.Forms.TextBox tbValue4;
		private System.Windows.Forms.Label lbValue3;
		private System.Windows.Forms.TextBox tbValue3;
		private System.Windows.Forms.Label lbValue2;
		private System.Windows.Forms.TextBox tbValue2;
		private System.Windows.Forms.Label lbValue1;
		private System.Windows.Forms.TextBox tbValue1;
		private System.Windows.Forms.Button btAddDeviceAddressPrefix;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Ranges from 0 to 255, as set in InitializeComponent, so the cast to byte in GetControls
		/// cannot overflow.
		/// </summary>
		private System.Windows.Forms.NumericUpDown udDeviceAddress;
		private System.Windows.Forms.GroupBox gbValues;
		private System.Windows.Forms.Label lbValue9;
		private System.Windows.Forms.TextBox tbValue9;
		private System.Windows.Forms.Button btRemoveAddressPrefix;
		
		public Powador00xiForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
	
		/// <summary>
		/// The address is read only from the first variable, because GetControls writes that same
		/// address to each variable.
		/// </summary>
		internal void SetControls(CommunicationVariable[] variables){
			if (variables[0]!=null && variables[0].CommunicationParameters!=null){
				KACOHWAddress kACOAddress = variables[0].CommunicationParameters as KACOHWAddress;
				udDeviceAddress.Value = kACOAddress.DeviceAddress;
			}
			int ind=0;
			for (int i=0; i<KACOConstantsDefinition.VariableArray.Length;i++){
				KACOValue value = KACOConstantsDefinition.VariableArray[i];
				// Keeps entries flagged for this device family that are not writable. ind counts
				// only these entries, so it is both the 1-based row number and the array index
				// plus one.
				if ((value.DeviceType & KACODeviceType.Powador00xi) == KACODeviceType.Powador00xi && !value.IsWritable){
					ind++;
					if (ind<=9){				
						// Controls are looked up by their Name property, so renaming one in the
						// designer makes the lookup return null and leaves that row unchanged.
						Label lb = gbValues.Controls["lbValue" + ind] as Label;
						TextBox tb = gbValues.Controls["tbValue"+ind] as TextBox;
						if (lb!=null && tb!=null){
							lb.Text = value.ValueName;
							tb.Text = variables[ind - 1].Name;
						}
					}
				}
			}

		}
	
		internal void GetControls(CommunicationVariable[] variables){
			int ind = 0;
			for (int i=0; i<KACOConstantsDefinition.VariableArray.Length;i++){
				KACOValue value = KACOConstantsDefinition.VariableArray[i];
				if ((value.DeviceType & KACODeviceType.Powador00xi) == KACODeviceType.Powador00xi && !value.IsWritable){
					ind++;
					// A tenth match looks for tbValue10, which does not exist, so it gets null and
					// is skipped.
					if (ind<=10){
						TextBox tb = gbValues.Controls["tbValue"+ind] as TextBox;
						if (tb!=null){
							variables[ind-1].Name = tb.Text;
							if (variables[ind-1].CommunicationParameters!=null){				
								KACOHWAddress kACOAddress = variables[ind-1].CommunicationParameters as KACOHWAddress;
								// The same spin box value goes to each variable that has
								// communication parameters.
								kACOAddress.DeviceAddress = (byte)udDeviceAddress.Value;
							}
						}
					}
				}
			}
		}
		
		private void btAddDevice_Click(object sender, EventArgs e)
		{
			for (int i=1;i<=9;i++){
				TextBox tb = gbValues.Controls["tbValue"+i] as TextBox;
				if (tb!=null){
					// For address 5 and the text Power this gives 05_Power. Pressing the button
					// again stacks the prefixes as 05_05_Power.
					tb.Text = string.Format("{0:D2}_{1}",(int)udDeviceAddress.Value, tb.Text);
				}
			}
		}
		
		private void btRemoveAddressPrefix_Click(object sender, EventArgs e)
		{
			for (int i=1;i<=9;i++){
				TextBox tb = gbValues.Controls["tbValue"+i] as TextBox;
				if (tb!=null){
					// Strips one leading run of 1 to 3 digits plus an underscore, so 05_05_Power
					// becomes 05_Power and 255_Power becomes Power. Any name that happens to start
					// this way loses those characters too.
					tb.Text = Regex.Replace(tb.Text,@"^\d{1,3}_","");
				}
			}
		}
	
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a disposing call releases the designer components; a finalizer call goes
			// straight to the base class.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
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
			this.lbValue8 = new System.Windows.Forms.Label();
			this.tbValue8 = new System.Windows.Forms.TextBox();
			this.lbValue7 = new System.Windows.Forms.Label();
			this.tbValue7 = new System.Windows.Forms.TextBox();
			this.lbValue6 = new System.Windows.Forms.Label();
			this.tbValue6 = new System.Windows.Forms.TextBox();
			this.lbValue5 = new System.Windows.Forms.Label();
			this.tbValue5 = new System.Windows.Forms.TextBox();
			this.lbValue4 = new System.Windows.Forms.Label();
			this.tbValue4 = new System.Windows.Forms.TextBox();
			this.lbValue3 = new System.Windows.Forms.Label();
			this.tbValue3 = new System.Windows.Forms.TextBox();
			this.lbValue2 = new System.Windows.Forms.Label();
			this.tbValue2 = new System.Windows.Forms.TextBox();
			this.lbValue1 = new System.Windows.Forms.Label();
			this.tbValue1 = new System.Windows.Forms.TextBox();
			this.btAddDeviceAddressPrefix = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.udDeviceAddress = new System.Windows.Forms.NumericUpDown();
			this.gbValues = new System.Windows.Forms.GroupBox();
			this.lbValue9 = new System.Windows.Forms.Label();
			this.tbValue9 = new System.Windows.Forms.TextBox();
			this.btRemoveAddressPrefix = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.udDeviceAddress)).BeginInit();
			this.gbValues.SuspendLayout();
			this.SuspendLayout();
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(497, 336);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 14;
			this.btCancel.Text = "Cancel";
			// 
			// btOK
			// 
			this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(415, 336);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 23);
			this.btOK.TabIndex = 13;
			this.btOK.Text = "OK";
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
			// tbValue8
			// 
			this.tbValue8.Location = new System.Drawing.Point(277, 209);
			this.tbValue8.Name = "tbValue8";
			this.tbValue8.Size = new System.Drawing.Size(220, 20);
			this.tbValue8.TabIndex = 11;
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
			// tbValue7
			// 
			this.tbValue7.Location = new System.Drawing.Point(277, 183);
			this.tbValue7.Name = "tbValue7";
			this.tbValue7.Size = new System.Drawing.Size(220, 20);
			this.tbValue7.TabIndex = 10;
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
			// tbValue6
			// 
			this.tbValue6.Location = new System.Drawing.Point(277, 157);
			this.tbValue6.Name = "tbValue6";
			this.tbValue6.Size = new System.Drawing.Size(220, 20);
			this.tbValue6.TabIndex = 9;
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
			// tbValue5
			// 
			this.tbValue5.Location = new System.Drawing.Point(277, 131);
			this.tbValue5.Name = "tbValue5";
			this.tbValue5.Size = new System.Drawing.Size(220, 20);
			this.tbValue5.TabIndex = 8;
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
			// tbValue4
			// 
			this.tbValue4.Location = new System.Drawing.Point(277, 105);
			this.tbValue4.Name = "tbValue4";
			this.tbValue4.Size = new System.Drawing.Size(220, 20);
			this.tbValue4.TabIndex = 7;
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
			// tbValue3
			// 
			this.tbValue3.Location = new System.Drawing.Point(277, 79);
			this.tbValue3.Name = "tbValue3";
			this.tbValue3.Size = new System.Drawing.Size(220, 20);
			this.tbValue3.TabIndex = 6;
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
			// tbValue2
			// 
			this.tbValue2.Location = new System.Drawing.Point(277, 53);
			this.tbValue2.Name = "tbValue2";
			this.tbValue2.Size = new System.Drawing.Size(220, 20);
			this.tbValue2.TabIndex = 5;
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
			// tbValue1
			// 
			this.tbValue1.Location = new System.Drawing.Point(277, 27);
			this.tbValue1.Name = "tbValue1";
			this.tbValue1.Size = new System.Drawing.Size(220, 20);
			this.tbValue1.TabIndex = 4;
			// 
			// btAddDeviceAddressPrefix
			// 
			this.btAddDeviceAddressPrefix.Location = new System.Drawing.Point(213, 11);
			this.btAddDeviceAddressPrefix.Name = "btAddDeviceAddressPrefix";
			this.btAddDeviceAddressPrefix.Size = new System.Drawing.Size(144, 23);
			this.btAddDeviceAddressPrefix.TabIndex = 2;
			this.btAddDeviceAddressPrefix.Text = "Add device address prefix";
			this.btAddDeviceAddressPrefix.UseVisualStyleBackColor = true;
			this.btAddDeviceAddressPrefix.Click += new System.EventHandler(this.btAddDevice_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(68, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(82, 13);
			this.label2.TabIndex = 42;
			this.label2.Text = "Device Address";
			// 
			// udDeviceAddress
			// 
			this.udDeviceAddress.Location = new System.Drawing.Point(156, 14);
			this.udDeviceAddress.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
			this.udDeviceAddress.Name = "udDeviceAddress";
			this.udDeviceAddress.Size = new System.Drawing.Size(42, 20);
			this.udDeviceAddress.TabIndex = 1;
			// 
			// gbValues
			// 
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
			this.gbValues.Location = new System.Drawing.Point(12, 54);
			this.gbValues.Name = "gbValues";
			this.gbValues.Size = new System.Drawing.Size(560, 270);
			this.gbValues.TabIndex = 46;
			this.gbValues.TabStop = false;
			this.gbValues.Text = "Invertor variables";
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
			// btRemoveAddressPrefix
			// 
			this.btRemoveAddressPrefix.Location = new System.Drawing.Point(363, 11);
			this.btRemoveAddressPrefix.Name = "btRemoveAddressPrefix";
			this.btRemoveAddressPrefix.Size = new System.Drawing.Size(182, 23);
			this.btRemoveAddressPrefix.TabIndex = 3;
			this.btRemoveAddressPrefix.Text = "Remove device address prefix";
			this.btRemoveAddressPrefix.UseVisualStyleBackColor = true;
			this.btRemoveAddressPrefix.Click += new System.EventHandler(this.btRemoveAddressPrefix_Click);
			// 
			// Powador00xiForm
			// 
			this.AcceptButton = this.btOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(587, 371);
			this.Controls.Add(this.btRemoveAddressPrefix);
			this.Controls.Add(this.gbValues);
			this.Controls.Add(this.btAddDeviceAddressPrefix);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.udDeviceAddress);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Powador_00xiForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Powador 00xi/01xi/100k/XP Configuration";
			((System.ComponentModel.ISupportInitialize)(this.udDeviceAddress)).EndInit();
			this.gbValues.ResumeLayout(false);
			this.gbValues.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion	
	}
}
