/*
 * A modal dialog edits a set of communication variables that share one node and device address.
 * The constructor stores the array and calls SetControls, which reads the address from the first
 * variable and fills up to fourteen name rows, using labels taken from the device's variable
 * definitions. The prefix buttons and GetControls all go through DoActionOnTextBoxes, which maps
 * each text box's Tag to an array index. GetControls writes the edited names and the shared
 * address back into the variables. FormClosing blocks OK while the DeviceId text is not an
 * integer.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.Talnero
{
	internal class TalneroStringForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btRemovePrefix;
		private System.Windows.Forms.Button btAddDevicePrefix;
		private System.Windows.Forms.GroupBox gbVariables;
		private System.Windows.Forms.TextBox tbPrefix;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox gbGeneral;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbDeviceId;
		private System.Windows.Forms.NumericUpDown udNodeId;
		private System.Windows.Forms.Label label22;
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
		
		/// <summary>
		/// Variables being edited; entry i pairs with row i+1, that is lbValue(i+1) and the text
		/// box whose Tag is i+1.
		/// </summary>
		private RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] m_CommVars;




		#region Overrides

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

	


		#endregion

		#region Designer generated

		private void InitializeComponent()
		{
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.btRemovePrefix = new System.Windows.Forms.Button();
            this.btAddDevicePrefix = new System.Windows.Forms.Button();
            this.gbVariables = new System.Windows.Forms.GroupBox();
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
            this.tbPrefix = new System.Windows.Forms.TextBox();
            this.label21 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.gbGeneral = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbDeviceId = new System.Windows.Forms.TextBox();
            this.udNodeId = new System.Windows.Forms.NumericUpDown();
            this.label22 = new System.Windows.Forms.Label();
            this.gbVariables.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.gbGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udNodeId)).BeginInit();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(349, 574);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 20;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(264, 574);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 19;
            this.btOK.Text = "OK";
            // 
            // btRemovePrefix
            // 
            this.btRemovePrefix.Location = new System.Drawing.Point(221, 17);
            this.btRemovePrefix.Name = "btRemovePrefix";
            this.btRemovePrefix.Size = new System.Drawing.Size(88, 23);
            this.btRemovePrefix.TabIndex = 4;
            this.btRemovePrefix.Text = "Remove prefix";
            this.btRemovePrefix.Click += new System.EventHandler(this.btRemovePrefixFromNames_Click);
            // 
            // btAddDevicePrefix
            // 
            this.btAddDevicePrefix.Location = new System.Drawing.Point(127, 17);
            this.btAddDevicePrefix.Name = "btAddDevicePrefix";
            this.btAddDevicePrefix.Size = new System.Drawing.Size(88, 23);
            this.btAddDevicePrefix.TabIndex = 3;
            this.btAddDevicePrefix.Text = "Add Prefix";
            this.btAddDevicePrefix.Click += new System.EventHandler(this.btAddPrefixToNames_Click);
            // 
            // gbVariables
            // 
            this.gbVariables.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
            this.gbVariables.Controls.Add(this.tbValue12);
            this.gbVariables.Controls.Add(this.tbValue10);
            this.gbVariables.Controls.Add(this.lbValue10);
            this.gbVariables.Controls.Add(this.tbValue11);
            this.gbVariables.Controls.Add(this.lbValue11);
            this.gbVariables.Controls.Add(this.lbValue12);
            this.gbVariables.Controls.Add(this.tbValue13);
            this.gbVariables.Controls.Add(this.lbValue13);
            this.gbVariables.Controls.Add(this.tbValue14);
            this.gbVariables.Controls.Add(this.lbValue14);
            this.gbVariables.Controls.Add(this.lbValue9);
            this.gbVariables.Controls.Add(this.tbValue9);
            this.gbVariables.Controls.Add(this.tbValue3);
            this.gbVariables.Controls.Add(this.tbValue1);
            this.gbVariables.Controls.Add(this.lbValue1);
            this.gbVariables.Controls.Add(this.tbValue2);
            this.gbVariables.Controls.Add(this.lbValue2);
            this.gbVariables.Controls.Add(this.lbValue3);
            this.gbVariables.Controls.Add(this.tbValue4);
            this.gbVariables.Controls.Add(this.lbValue4);
            this.gbVariables.Controls.Add(this.tbValue5);
            this.gbVariables.Controls.Add(this.lbValue8);
            this.gbVariables.Controls.Add(this.lbValue5);
            this.gbVariables.Controls.Add(this.tbValue8);
            this.gbVariables.Controls.Add(this.tbValue6);
            this.gbVariables.Controls.Add(this.lbValue7);
            this.gbVariables.Controls.Add(this.lbValue6);
            this.gbVariables.Controls.Add(this.tbValue7);
            this.gbVariables.Location = new System.Drawing.Point(12, 157);
            this.gbVariables.Name = "gbVariables";
            this.gbVariables.Size = new System.Drawing.Size(412, 398);
            this.gbVariables.TabIndex = 51;
            this.gbVariables.TabStop = false;
            this.gbVariables.Text = "Variables";
            // 
            // tbValue12
            // 
            this.tbValue12.Location = new System.Drawing.Point(174, 311);
            this.tbValue12.Name = "tbValue12";
            this.tbValue12.Size = new System.Drawing.Size(220, 20);
            this.tbValue12.TabIndex = 16;
            this.tbValue12.Tag = "12";
            // 
            // tbValue10
            // 
            this.tbValue10.Location = new System.Drawing.Point(174, 259);
            this.tbValue10.Name = "tbValue10";
            this.tbValue10.Size = new System.Drawing.Size(220, 20);
            this.tbValue10.TabIndex = 14;
            this.tbValue10.Tag = "10";
            // 
            // lbValue10
            // 
            this.lbValue10.AutoSize = true;
            this.lbValue10.Location = new System.Drawing.Point(30, 262);
            this.lbValue10.Name = "lbValue10";
            this.lbValue10.Size = new System.Drawing.Size(49, 13);
            this.lbValue10.TabIndex = 81;
            this.lbValue10.Text = "Value 10";
            // 
            // tbValue11
            // 
            this.tbValue11.Location = new System.Drawing.Point(174, 285);
            this.tbValue11.Name = "tbValue11";
            this.tbValue11.Size = new System.Drawing.Size(220, 20);
            this.tbValue11.TabIndex = 15;
            this.tbValue11.Tag = "11";
            // 
            // lbValue11
            // 
            this.lbValue11.AutoSize = true;
            this.lbValue11.Location = new System.Drawing.Point(30, 288);
            this.lbValue11.Name = "lbValue11";
            this.lbValue11.Size = new System.Drawing.Size(49, 13);
            this.lbValue11.TabIndex = 82;
            this.lbValue11.Text = "Value 11";
            // 
            // lbValue12
            // 
            this.lbValue12.AutoSize = true;
            this.lbValue12.Location = new System.Drawing.Point(30, 314);
            this.lbValue12.Name = "lbValue12";
            this.lbValue12.Size = new System.Drawing.Size(49, 13);
            this.lbValue12.TabIndex = 83;
            this.lbValue12.Text = "Value 12";
            // 
            // tbValue13
            // 
            this.tbValue13.Location = new System.Drawing.Point(174, 337);
            this.tbValue13.Name = "tbValue13";
            this.tbValue13.Size = new System.Drawing.Size(220, 20);
            this.tbValue13.TabIndex = 17;
            this.tbValue13.Tag = "13";
            // 
            // lbValue13
            // 
            this.lbValue13.AutoSize = true;
            this.lbValue13.Location = new System.Drawing.Point(30, 340);
            this.lbValue13.Name = "lbValue13";
            this.lbValue13.Size = new System.Drawing.Size(49, 13);
            this.lbValue13.TabIndex = 84;
            this.lbValue13.Text = "Value 13";
            // 
            // tbValue14
            // 
            this.tbValue14.Location = new System.Drawing.Point(174, 363);
            this.tbValue14.Name = "tbValue14";
            this.tbValue14.Size = new System.Drawing.Size(220, 20);
            this.tbValue14.TabIndex = 18;
            this.tbValue14.Tag = "14";
            // 
            // lbValue14
            // 
            this.lbValue14.AutoSize = true;
            this.lbValue14.Location = new System.Drawing.Point(30, 366);
            this.lbValue14.Name = "lbValue14";
            this.lbValue14.Size = new System.Drawing.Size(49, 13);
            this.lbValue14.TabIndex = 85;
            this.lbValue14.Text = "Value 14";
            // 
            // lbValue9
            // 
            this.lbValue9.AutoSize = true;
            this.lbValue9.Location = new System.Drawing.Point(30, 236);
            this.lbValue9.Name = "lbValue9";
            this.lbValue9.Size = new System.Drawing.Size(43, 13);
            this.lbValue9.TabIndex = 80;
            this.lbValue9.Text = "Value 9";
            // 
            // tbValue9
            // 
            this.tbValue9.Location = new System.Drawing.Point(174, 233);
            this.tbValue9.Name = "tbValue9";
            this.tbValue9.Size = new System.Drawing.Size(220, 20);
            this.tbValue9.TabIndex = 13;
            this.tbValue9.Tag = "9";
            // 
            // tbValue3
            // 
            this.tbValue3.Location = new System.Drawing.Point(174, 77);
            this.tbValue3.Name = "tbValue3";
            this.tbValue3.Size = new System.Drawing.Size(220, 20);
            this.tbValue3.TabIndex = 7;
            this.tbValue3.Tag = "3";
            // 
            // tbValue1
            // 
            this.tbValue1.Location = new System.Drawing.Point(174, 25);
            this.tbValue1.Name = "tbValue1";
            this.tbValue1.Size = new System.Drawing.Size(220, 20);
            this.tbValue1.TabIndex = 5;
            this.tbValue1.Tag = "1";
            // 
            // lbValue1
            // 
            this.lbValue1.AutoSize = true;
            this.lbValue1.Location = new System.Drawing.Point(30, 28);
            this.lbValue1.Name = "lbValue1";
            this.lbValue1.Size = new System.Drawing.Size(43, 13);
            this.lbValue1.TabIndex = 72;
            this.lbValue1.Text = "Value 1";
            // 
            // tbValue2
            // 
            this.tbValue2.Location = new System.Drawing.Point(174, 51);
            this.tbValue2.Name = "tbValue2";
            this.tbValue2.Size = new System.Drawing.Size(220, 20);
            this.tbValue2.TabIndex = 6;
            this.tbValue2.Tag = "2";
            // 
            // lbValue2
            // 
            this.lbValue2.AutoSize = true;
            this.lbValue2.Location = new System.Drawing.Point(30, 54);
            this.lbValue2.Name = "lbValue2";
            this.lbValue2.Size = new System.Drawing.Size(43, 13);
            this.lbValue2.TabIndex = 73;
            this.lbValue2.Text = "Value 2";
            // 
            // lbValue3
            // 
            this.lbValue3.AutoSize = true;
            this.lbValue3.Location = new System.Drawing.Point(30, 80);
            this.lbValue3.Name = "lbValue3";
            this.lbValue3.Size = new System.Drawing.Size(43, 13);
            this.lbValue3.TabIndex = 74;
            this.lbValue3.Text = "Value 3";
            // 
            // tbValue4
            // 
            this.tbValue4.Location = new System.Drawing.Point(174, 103);
            this.tbValue4.Name = "tbValue4";
            this.tbValue4.Size = new System.Drawing.Size(220, 20);
            this.tbValue4.TabIndex = 8;
            this.tbValue4.Tag = "4";
            // 
            // lbValue4
            // 
            this.lbValue4.AutoSize = true;
            this.lbValue4.Location = new System.Drawing.Point(30, 106);
            this.lbValue4.Name = "lbValue4";
            this.lbValue4.Size = new System.Drawing.Size(43, 13);
            this.lbValue4.TabIndex = 75;
            this.lbValue4.Text = "Value 4";
            // 
            // tbValue5
            // 
            this.tbValue5.Location = new System.Drawing.Point(174, 129);
            this.tbValue5.Name = "tbValue5";
            this.tbValue5.Size = new System.Drawing.Size(220, 20);
            this.tbValue5.TabIndex = 9;
            this.tbValue5.Tag = "5";
            // 
            // lbValue8
            // 
            this.lbValue8.AutoSize = true;
            this.lbValue8.Location = new System.Drawing.Point(30, 210);
            this.lbValue8.Name = "lbValue8";
            this.lbValue8.Size = new System.Drawing.Size(43, 13);
            this.lbValue8.TabIndex = 79;
            this.lbValue8.Text = "Value 8";
            // 
            // lbValue5
            // 
            this.lbValue5.AutoSize = true;
            this.lbValue5.Location = new System.Drawing.Point(30, 132);
            this.lbValue5.Name = "lbValue5";
            this.lbValue5.Size = new System.Drawing.Size(43, 13);
            this.lbValue5.TabIndex = 76;
            this.lbValue5.Text = "Value 5";
            // 
            // tbValue8
            // 
            this.tbValue8.Location = new System.Drawing.Point(174, 207);
            this.tbValue8.Name = "tbValue8";
            this.tbValue8.Size = new System.Drawing.Size(220, 20);
            this.tbValue8.TabIndex = 12;
            this.tbValue8.Tag = "8";
            // 
            // tbValue6
            // 
            this.tbValue6.Location = new System.Drawing.Point(174, 155);
            this.tbValue6.Name = "tbValue6";
            this.tbValue6.Size = new System.Drawing.Size(220, 20);
            this.tbValue6.TabIndex = 10;
            this.tbValue6.Tag = "6";
            // 
            // lbValue7
            // 
            this.lbValue7.AutoSize = true;
            this.lbValue7.Location = new System.Drawing.Point(30, 184);
            this.lbValue7.Name = "lbValue7";
            this.lbValue7.Size = new System.Drawing.Size(43, 13);
            this.lbValue7.TabIndex = 78;
            this.lbValue7.Text = "Value 7";
            // 
            // lbValue6
            // 
            this.lbValue6.AutoSize = true;
            this.lbValue6.Location = new System.Drawing.Point(30, 158);
            this.lbValue6.Name = "lbValue6";
            this.lbValue6.Size = new System.Drawing.Size(43, 13);
            this.lbValue6.TabIndex = 77;
            this.lbValue6.Text = "Value 6";
            // 
            // tbValue7
            // 
            this.tbValue7.Location = new System.Drawing.Point(174, 181);
            this.tbValue7.Name = "tbValue7";
            this.tbValue7.Size = new System.Drawing.Size(220, 20);
            this.tbValue7.TabIndex = 11;
            this.tbValue7.Tag = "7";
            // 
            // tbPrefix
            // 
            this.tbPrefix.Location = new System.Drawing.Point(53, 19);
            this.tbPrefix.Name = "tbPrefix";
            this.tbPrefix.Size = new System.Drawing.Size(68, 20);
            this.tbPrefix.TabIndex = 2;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(14, 22);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(33, 13);
            this.label21.TabIndex = 14;
            this.label21.Text = "Prefix";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.label21);
            this.groupBox1.Controls.Add(this.tbPrefix);
            this.groupBox1.Controls.Add(this.btAddDevicePrefix);
            this.groupBox1.Controls.Add(this.btRemovePrefix);
            this.groupBox1.Location = new System.Drawing.Point(12, 96);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(412, 55);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Group function";
            // 
            // gbGeneral
            // 
            this.gbGeneral.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
            this.gbGeneral.Controls.Add(this.label1);
            this.gbGeneral.Controls.Add(this.tbDeviceId);
            this.gbGeneral.Controls.Add(this.udNodeId);
            this.gbGeneral.Controls.Add(this.label22);
            this.gbGeneral.Location = new System.Drawing.Point(14, 12);
            this.gbGeneral.Name = "gbGeneral";
            this.gbGeneral.Size = new System.Drawing.Size(410, 78);
            this.gbGeneral.TabIndex = 52;
            this.gbGeneral.TabStop = false;
            this.gbGeneral.Text = "General";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "DeviceId";
            // 
            // tbDeviceId
            // 
            this.tbDeviceId.Location = new System.Drawing.Point(77, 45);
            this.tbDeviceId.Name = "tbDeviceId";
            this.tbDeviceId.Size = new System.Drawing.Size(115, 20);
            this.tbDeviceId.TabIndex = 1;
            // 
            // udNodeId
            // 
            this.udNodeId.Location = new System.Drawing.Point(77, 19);
            this.udNodeId.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.udNodeId.Name = "udNodeId";
            this.udNodeId.Size = new System.Drawing.Size(68, 20);
            this.udNodeId.TabIndex = 0;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(28, 21);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(42, 13);
            this.label22.TabIndex = 9;
            this.label22.Text = "NodeId";
            // 
            // TalneroStringForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(430, 609);
            this.Controls.Add(this.gbGeneral);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.gbVariables);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TalneroStringForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Talnero String";
            this.gbVariables.ResumeLayout(false);
            this.gbVariables.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gbGeneral.ResumeLayout(false);
            this.gbGeneral.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udNodeId)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		
		public TalneroStringForm(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] comm_vars)
		{            
			InitializeComponent();
			m_CommVars=comm_vars;	
			
			// This must come after InitializeComponent, because SetControls finds the rows by
			// control name inside gbVariables.
			SetControls();
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TalneroStringForm_FormClosing);
		}
		
		#region Commands

		private void SetControls()
		{
			// comm_vars must be non-empty, and its first entry must carry a TalneroAddress.
			RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero.TalneroAddress address=m_CommVars[0].CommunicationParameters as RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero.TalneroAddress;
			udNodeId.Value=address.NodeId;
			tbDeviceId.Text=address.DeviceId.ToString();

			RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero.TalneroVariableDefinitionItem[] var_defs=RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero.TalneroVariableDefinition.GetDeviceVariables(RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero.DeviceType.TalneroString);

			// Definitions beyond the fourteen rows find no controls and are skipped. Each
			// definition that does have a row needs a matching entry in m_CommVars.
			for(int i=0;i<var_defs.Length;i++)
			{
				// Rows are looked up by Name, so i=2 finds lbValue3 and tbValue3.
				System.Windows.Forms.Label lb=gbVariables.Controls["lbValue"+(i+1).ToString()] as System.Windows.Forms.Label;
				System.Windows.Forms.TextBox tb=gbVariables.Controls["tbValue" + (i+1).ToString()] as System.Windows.Forms.TextBox;

				if(lb!=null && tb!=null)
				{
					lb.Text=var_defs[i].Name;
					tb.Text=m_CommVars[i].Name;
				}
			}
		}

		/// <summary>
		/// The comm_var argument lets an action read or write the variable paired with the box. The
		/// prefix actions ignore it and change only the text.
		/// </summary>
		delegate void ActionOnTextBox(System.Windows.Forms.TextBox tb,RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_var);
		private void DoActionOnTextBoxes(ActionOnTextBox action)
		{

			foreach(System.Windows.Forms.Control  c in gbVariables.Controls)
			{
				System.Windows.Forms.TextBox tb=c as System.Windows.Forms.TextBox;
				
				if(tb!=null)
				{
					int index;
					try
					{
						// Tag "5" gives index 4. A non-numeric Tag, or a Tag below 1 that gives a
						// negative index, throws. The catch then skips that box silently, and it
						// also swallows anything the action throws.
						index=System.Convert.ToInt32(tb.Tag)-1;					
						// This guard leaves extra rows alone: with 10 variables, tbValue11 to
						// tbValue14 are never touched.
						if(tb!=null && index<m_CommVars.Length)
						{
							action(tb,m_CommVars[index]);
						}
					}
					catch{}		
				}
			}		
		}

		
		internal void GetControls()
		{
			// The name is written after the address inside the same try. If
			// SetDeviceVariableAddress throws, that variable keeps its old name. udNodeId limits
			// NodeId to 0 through 255.
			DoActionOnTextBoxes(delegate(System.Windows.Forms.TextBox tb,RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_var ) 
			{
				try 
				{
					// Every variable gets the same node and device address. FormClosing keeps
					// OK from closing the form while the DeviceId text is not an integer.
					TalneroCommon.SetDeviceVariableAddress(comm_var,(int)udNodeId.Value,System.Convert.ToInt32(tbDeviceId.Text));
                    comm_var.Name = tb.Text;
				}
				catch{}
				return;
			}
			);
		}
		
		private void TalneroStringForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			int device_id;
			// The check runs only for OK, so Cancel or closing the window always goes through.
			if(DialogResult==System.Windows.Forms.DialogResult.OK && !int.TryParse(tbDeviceId.Text,out device_id))
			{
				System.Windows.Forms.MessageBox.Show(this,"DeviceId must be an integer.",Text,System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);
				e.Cancel=true;
			}
		}
		
		private void AddPrefix(System.Windows.Forms.TextBox tb,RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_var)
		{
			// Names that already start with the prefix are left alone, so repeated clicks don't
			// stack it. With prefix "A_", "Temp" becomes "A_Temp" once. An empty prefix matches
			// every name and adds nothing.
			if(!tb.Text.StartsWith(tbPrefix.Text))
			{
				tb.Text=tbPrefix.Text + tb.Text;
			}
		}
		
		private void btAddPrefixToNames_Click(object sender, System.EventArgs e)
		{
			DoActionOnTextBoxes(new ActionOnTextBox(AddPrefix));		
		}
		
		private void RemovePrefix(System.Windows.Forms.TextBox tb,RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_var)
		{
			// The name must be longer than the prefix, so a name equal to the prefix is never
			// emptied: prefix "A_" leaves "A_" as it is, but turns "A_Temp" into "Temp".
			if( tb.Text.StartsWith(tbPrefix.Text) && tbPrefix.Text.Length< tb.Text.Length )
			{
				tb.Text=tb.Text.Substring(tbPrefix.Text.Length);
			}
		}
		private void btRemovePrefixFromNames_Click(object sender, System.EventArgs e)
		{
			DoActionOnTextBoxes(new ActionOnTextBox(RemovePrefix));				
		}
		
		#endregion
	}
}
