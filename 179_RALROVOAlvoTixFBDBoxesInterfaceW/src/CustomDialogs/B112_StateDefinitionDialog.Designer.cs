namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.CustomDialogs
{
	partial class B112_StateDefinitionDialog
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
			this.btOK = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.tbStateTable = new System.Windows.Forms.TextBox();
			this.lbDimX = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tbDimX = new System.Windows.Forms.TextBox();
			this.tbDimY = new System.Windows.Forms.TextBox();
			this.btRefresh = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.chkDimX2OPC = new System.Windows.Forms.CheckBox();
			this.chkDimX2Outside = new System.Windows.Forms.CheckBox();
			this.chkDimX1OPC = new System.Windows.Forms.CheckBox();
			this.chkDimX1Outside = new System.Windows.Forms.CheckBox();
			this.chkYManual = new System.Windows.Forms.CheckBox();
			this.chkYOPC = new System.Windows.Forms.CheckBox();
			this.tbYManual = new System.Windows.Forms.TextBox();
			this.chkYOutside = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.chkX2Outside = new System.Windows.Forms.CheckBox();
			this.chkX1Outside = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// btOK
			// 
			this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(180, 431);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 23);
			this.btOK.TabIndex = 0;
			this.btOK.Text = "OK";
			this.btOK.UseVisualStyleBackColor = true;
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(261, 431);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 1;
			this.button2.Text = "Cancel";
			this.button2.UseVisualStyleBackColor = true;
			// 
			// tbStateTable
			// 
			this.tbStateTable.Location = new System.Drawing.Point(12, 12);
			this.tbStateTable.Multiline = true;
			this.tbStateTable.Name = "tbStateTable";
			this.tbStateTable.Size = new System.Drawing.Size(331, 212);
			this.tbStateTable.TabIndex = 2;
			// 
			// lbDimX
			// 
			this.lbDimX.AutoSize = true;
			this.lbDimX.Location = new System.Drawing.Point(7, 22);
			this.lbDimX.Name = "lbDimX";
			this.lbDimX.Size = new System.Drawing.Size(38, 13);
			this.lbDimX.TabIndex = 3;
			this.lbDimX.Text = "DimX1";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(7, 58);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(38, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "DimX2";
			// 
			// tbDimX
			// 
			this.tbDimX.Location = new System.Drawing.Point(45, 19);
			this.tbDimX.Name = "tbDimX";
			this.tbDimX.Size = new System.Drawing.Size(39, 20);
			this.tbDimX.TabIndex = 5;
			// 
			// tbDimY
			// 
			this.tbDimY.Location = new System.Drawing.Point(45, 55);
			this.tbDimY.Name = "tbDimY";
			this.tbDimY.Size = new System.Drawing.Size(39, 20);
			this.tbDimY.TabIndex = 6;
			// 
			// btRefresh
			// 
			this.btRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btRefresh.Location = new System.Drawing.Point(99, 431);
			this.btRefresh.Name = "btRefresh";
			this.btRefresh.Size = new System.Drawing.Size(75, 23);
			this.btRefresh.TabIndex = 7;
			this.btRefresh.Text = "Refresh";
			this.btRefresh.UseVisualStyleBackColor = true;
			this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(90, 21);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(62, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "(hr. max 16)";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(90, 58);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(62, 13);
			this.label3.TabIndex = 9;
			this.label3.Text = "(vr. max 16)";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.chkDimX2OPC);
			this.groupBox1.Controls.Add(this.chkDimX2Outside);
			this.groupBox1.Controls.Add(this.chkDimX1OPC);
			this.groupBox1.Controls.Add(this.chkDimX1Outside);
			this.groupBox1.Controls.Add(this.lbDimX);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.tbDimX);
			this.groupBox1.Controls.Add(this.tbDimY);
			this.groupBox1.Location = new System.Drawing.Point(12, 230);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(331, 85);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Parameters";
			// 
			// chkDimX2OPC
			// 
			this.chkDimX2OPC.AutoSize = true;
			this.chkDimX2OPC.Location = new System.Drawing.Point(221, 58);
			this.chkDimX2OPC.Name = "chkDimX2OPC";
			this.chkDimX2OPC.Size = new System.Drawing.Size(81, 17);
			this.chkDimX2OPC.TabIndex = 23;
			this.chkDimX2OPC.Text = "OPC Visible";
			this.chkDimX2OPC.UseVisualStyleBackColor = true;
			// 
			// chkDimX2Outside
			// 
			this.chkDimX2Outside.AutoSize = true;
			this.chkDimX2Outside.Location = new System.Drawing.Point(158, 58);
			this.chkDimX2Outside.Name = "chkDimX2Outside";
			this.chkDimX2Outside.Size = new System.Drawing.Size(62, 17);
			this.chkDimX2Outside.TabIndex = 22;
			this.chkDimX2Outside.Text = "Outside";
			this.chkDimX2Outside.UseVisualStyleBackColor = true;
			// 
			// chkDimX1OPC
			// 
			this.chkDimX1OPC.AutoSize = true;
			this.chkDimX1OPC.Location = new System.Drawing.Point(221, 20);
			this.chkDimX1OPC.Name = "chkDimX1OPC";
			this.chkDimX1OPC.Size = new System.Drawing.Size(81, 17);
			this.chkDimX1OPC.TabIndex = 21;
			this.chkDimX1OPC.Text = "OPC Visible";
			this.chkDimX1OPC.UseVisualStyleBackColor = true;
			// 
			// chkDimX1Outside
			// 
			this.chkDimX1Outside.AutoSize = true;
			this.chkDimX1Outside.Location = new System.Drawing.Point(158, 21);
			this.chkDimX1Outside.Name = "chkDimX1Outside";
			this.chkDimX1Outside.Size = new System.Drawing.Size(62, 17);
			this.chkDimX1Outside.TabIndex = 21;
			this.chkDimX1Outside.Text = "Outside";
			this.chkDimX1Outside.UseVisualStyleBackColor = true;
			// 
			// chkYManual
			// 
			this.chkYManual.AutoSize = true;
			this.chkYManual.Location = new System.Drawing.Point(168, 19);
			this.chkYManual.Name = "chkYManual";
			this.chkYManual.Size = new System.Drawing.Size(61, 17);
			this.chkYManual.TabIndex = 14;
			this.chkYManual.Text = "Manual";
			this.chkYManual.UseVisualStyleBackColor = true;
			// 
			// chkYOPC
			// 
			this.chkYOPC.AutoSize = true;
			this.chkYOPC.Location = new System.Drawing.Point(13, 19);
			this.chkYOPC.Name = "chkYOPC";
			this.chkYOPC.Size = new System.Drawing.Size(81, 17);
			this.chkYOPC.TabIndex = 11;
			this.chkYOPC.Text = "OPC Visible";
			this.chkYOPC.UseVisualStyleBackColor = true;
			// 
			// tbYManual
			// 
			this.tbYManual.Location = new System.Drawing.Point(235, 16);
			this.tbYManual.Name = "tbYManual";
			this.tbYManual.Size = new System.Drawing.Size(67, 20);
			this.tbYManual.TabIndex = 20;
			// 
			// chkYOutside
			// 
			this.chkYOutside.AutoSize = true;
			this.chkYOutside.Location = new System.Drawing.Point(100, 19);
			this.chkYOutside.Name = "chkYOutside";
			this.chkYOutside.Size = new System.Drawing.Size(62, 17);
			this.chkYOutside.TabIndex = 12;
			this.chkYOutside.Text = "Outside";
			this.chkYOutside.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.chkYManual);
			this.groupBox2.Controls.Add(this.chkYOPC);
			this.groupBox2.Controls.Add(this.tbYManual);
			this.groupBox2.Controls.Add(this.chkYOutside);
			this.groupBox2.Location = new System.Drawing.Point(12, 321);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(331, 47);
			this.groupBox2.TabIndex = 23;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Output terminal \"y\"";
			this.groupBox2.Enter += new System.EventHandler(this.groupBox2_Enter);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.chkX2Outside);
			this.groupBox3.Controls.Add(this.chkX1Outside);
			this.groupBox3.Location = new System.Drawing.Point(12, 374);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(335, 48);
			this.groupBox3.TabIndex = 24;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Inputs";
			// 
			// chkX2Outside
			// 
			this.chkX2Outside.AutoSize = true;
			this.chkX2Outside.Location = new System.Drawing.Point(105, 19);
			this.chkX2Outside.Name = "chkX2Outside";
			this.chkX2Outside.Size = new System.Drawing.Size(86, 17);
			this.chkX2Outside.TabIndex = 25;
			this.chkX2Outside.Text = "\"x2\" Outside";
			this.chkX2Outside.UseVisualStyleBackColor = true;
			// 
			// chkX1Outside
			// 
			this.chkX1Outside.AutoSize = true;
			this.chkX1Outside.Location = new System.Drawing.Point(13, 19);
			this.chkX1Outside.Name = "chkX1Outside";
			this.chkX1Outside.Size = new System.Drawing.Size(86, 17);
			this.chkX1Outside.TabIndex = 23;
			this.chkX1Outside.Text = "\"x1\" Outside";
			this.chkX1Outside.UseVisualStyleBackColor = true;
			// 
			// B112_StateDefinitionDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(348, 466);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btRefresh);
			this.Controls.Add(this.tbStateTable);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.btOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "B112_StateDefinitionDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "B112_StateDefinitionDialog";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.B112_StateDefinitionDialog_FormClosing);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.TextBox tbStateTable;
		private System.Windows.Forms.Label lbDimX;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbDimX;
		private System.Windows.Forms.TextBox tbDimY;
		private System.Windows.Forms.Button btRefresh;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox chkYOutside;
		private System.Windows.Forms.CheckBox chkYOPC;
		private System.Windows.Forms.CheckBox chkYManual;
		private System.Windows.Forms.TextBox tbYManual;
		private System.Windows.Forms.CheckBox chkDimX1Outside;
		private System.Windows.Forms.CheckBox chkDimX1OPC;
		private System.Windows.Forms.CheckBox chkDimX2OPC;
		private System.Windows.Forms.CheckBox chkDimX2Outside;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox chkX2Outside;
		private System.Windows.Forms.CheckBox chkX1Outside;
	}
}
