/*
 * Implements an on-screen numeric keypad that types into a read-only text box, which shows stars
 * unless ShowEditedText is set. The digit buttons and the dot button share one click handler,
 * which appends the button's caption to the text. The X button clears the text, and the +/- button
 * adds or removes a leading minus. Callers read or preset the typed value through Password.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Touchscreen
{
	/// <summary>
	/// On-screen numeric keypad for entering passwords or values.
	/// </summary>
	public class LoginKeyboard : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button bt7;
		private System.Windows.Forms.Button bt8;
		private System.Windows.Forms.Button bt9;
		private System.Windows.Forms.Button bt4;
		private System.Windows.Forms.Button bt5;
		private System.Windows.Forms.Button bt6;
		private System.Windows.Forms.Button bt1;
		private System.Windows.Forms.Button bt2;
		private System.Windows.Forms.Button bt3;
		private System.Windows.Forms.Button bt0;
		private System.Windows.Forms.Button btRst;
		private System.Windows.Forms.TextBox tbPasswd;
		private System.Windows.Forms.Button btDot;
		private System.Windows.Forms.Button btSign;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public string Password
		{
			get{return this.tbPasswd.Text;}
			set{this.tbPasswd.Text = value;}
		}

		public bool ShowEditedText
		{
			// PasswordChar '\0' shows the text as typed, so true means unmasked; the setter
			// switches between that and '*'.
			get{return (this.tbPasswd.PasswordChar == '\0');}
			set{this.tbPasswd.PasswordChar = (value) ? '\0' : '*';}
		}

		public bool ValueButtonsVisible
		{
			get{return this.btSign.Visible;}
			// Dot and sign share one flag, and the getter reads only btSign, so setting it always
			// moves both together.
			set{this.btSign.Visible = this.btDot.Visible = value;}
		}

		public LoginKeyboard()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.bt7 = new System.Windows.Forms.Button();
			this.bt8 = new System.Windows.Forms.Button();
			this.bt9 = new System.Windows.Forms.Button();
			this.bt4 = new System.Windows.Forms.Button();
			this.bt5 = new System.Windows.Forms.Button();
			this.bt6 = new System.Windows.Forms.Button();
			this.bt1 = new System.Windows.Forms.Button();
			this.bt2 = new System.Windows.Forms.Button();
			this.bt3 = new System.Windows.Forms.Button();
			this.bt0 = new System.Windows.Forms.Button();
			this.btRst = new System.Windows.Forms.Button();
			this.tbPasswd = new System.Windows.Forms.TextBox();
			this.btDot = new System.Windows.Forms.Button();
			this.btSign = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// bt7
			// 
			this.bt7.FlatStyle = FlatStyle.Flat;
			this.bt7.Location = new System.Drawing.Point(8, 8);
			this.bt7.Name = "bt7";
			this.bt7.Size = new System.Drawing.Size(64, 64);
			this.bt7.TabIndex = 0;
			this.bt7.Tag = "11";
			this.bt7.Text = "7";
			this.bt7.Click += new System.EventHandler(this.bt0_Click);
			// 
			// bt8
			// 
			this.bt8.FlatStyle = FlatStyle.Flat;
			this.bt8.Location = new System.Drawing.Point(88, 8);
			this.bt8.Name = "bt8";
			this.bt8.Size = new System.Drawing.Size(64, 64);
			this.bt8.TabIndex = 1;
			this.bt8.Tag = "11";
			this.bt8.Text = "8";
			this.bt8.Click += new System.EventHandler(this.bt0_Click);
			// 
			// bt9
			// 
			this.bt9.FlatStyle = FlatStyle.Flat;
			this.bt9.Location = new System.Drawing.Point(168, 8);
			this.bt9.Name = "bt9";
			this.bt9.Size = new System.Drawing.Size(64, 64);
			this.bt9.TabIndex = 2;
			this.bt9.Tag = "11";
			this.bt9.Text = "9";
			this.bt9.Click += new System.EventHandler(this.bt0_Click);
			// 
			// bt4
			// 
			this.bt4.FlatStyle = FlatStyle.Flat;
			this.bt4.Location = new System.Drawing.Point(8, 88);
			this.bt4.Name = "bt4";
			this.bt4.Size = new System.Drawing.Size(64, 64);
			this.bt4.TabIndex = 3;
			this.bt4.Tag = "11";
			this.bt4.Text = "4";
			this.bt4.Click += new System.EventHandler(this.bt0_Click);
			// 
			// bt5
			// 
			this.bt5.FlatStyle = FlatStyle.Flat;
			this.bt5.Location = new System.Drawing.Point(88, 88);
			this.bt5.Name = "bt5";
			this.bt5.Size = new System.Drawing.Size(64, 64);
			this.bt5.TabIndex = 4;
			this.bt5.Tag = "11";
			this.bt5.Text = "5";
			this.bt5.Click += new System.EventHandler(this.bt0_Click);
			// 
			// bt6
			// 
			this.bt6.FlatStyle = FlatStyle.Flat;
			this.bt6.Location = new System.Drawing.Point(168, 88);
			this.bt6.Name = "bt6";
			this.bt6.Size = new System.Drawing.Size(64, 64);
			this.bt6.TabIndex = 5;
			this.bt6.Tag = "11";
			this.bt6.Text = "6";
			this.bt6.Click += new System.EventHandler(this.bt0_Click);
			// 
			// bt1
			// 
			this.bt1.FlatStyle = FlatStyle.Flat;
			this.bt1.Location = new System.Drawing.Point(8, 168);
			this.bt1.Name = "bt1";
			this.bt1.Size = new System.Drawing.Size(64, 64);
			this.bt1.TabIndex = 6;
			this.bt1.Tag = "11";
			this.bt1.Text = "1";
			this.bt1.Click += new System.EventHandler(this.bt0_Click);
			// 
			// bt2
			// 
			this.bt2.FlatStyle = FlatStyle.Flat;
			this.bt2.Location = new System.Drawing.Point(88, 168);
			this.bt2.Name = "bt2";
			this.bt2.Size = new System.Drawing.Size(64, 64);
			this.bt2.TabIndex = 7;
			this.bt2.Tag = "11";
			this.bt2.Text = "2";
			this.bt2.Click += new System.EventHandler(this.bt0_Click);
			// 
			// bt3
			// 
			this.bt3.FlatStyle = FlatStyle.Flat;
			this.bt3.Location = new System.Drawing.Point(168, 168);
			this.bt3.Name = "bt3";
			this.bt3.Size = new System.Drawing.Size(64, 64);
			this.bt3.TabIndex = 8;
			this.bt3.Tag = "11";
			this.bt3.Text = "3";
			this.bt3.Click += new System.EventHandler(this.bt0_Click);
			// 
			// bt0
			// 
			this.bt0.FlatStyle = FlatStyle.Flat;
			this.bt0.Location = new System.Drawing.Point(88, 248);
			this.bt0.Name = "bt0";
			this.bt0.Size = new System.Drawing.Size(64, 64);
			this.bt0.TabIndex = 9;
			this.bt0.Tag = "11";
			this.bt0.Text = "0";
			this.bt0.Click += new System.EventHandler(this.bt0_Click);
			// 
			// btRst
			// 
			this.btRst.FlatStyle = FlatStyle.Flat;
			this.btRst.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(238)));
			this.btRst.Location = new System.Drawing.Point(8, 248);
			this.btRst.Name = "btRst";
			this.btRst.Size = new System.Drawing.Size(64, 64);
			this.btRst.TabIndex = 11;
			this.btRst.Tag = "0";
			this.btRst.Text = "X";
			this.btRst.Click += new System.EventHandler(this.btRst_Click);
			// 
			// tbPasswd
			// 
			this.tbPasswd.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(238)));
			this.tbPasswd.Location = new System.Drawing.Point(8, 320);
			this.tbPasswd.Name = "tbPasswd";
			this.tbPasswd.PasswordChar = '*';
			this.tbPasswd.ReadOnly = true;
			this.tbPasswd.Size = new System.Drawing.Size(224, 26);
			this.tbPasswd.TabIndex = 12;
			this.tbPasswd.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// btDot
			// 
			this.btDot.FlatStyle = FlatStyle.Flat;
			this.btDot.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(238)));
			this.btDot.Location = new System.Drawing.Point(168, 284);
			this.btDot.Name = "btDot";
			this.btDot.Size = new System.Drawing.Size(64, 28);
			this.btDot.TabIndex = 13;
			this.btDot.Tag = "0";
			this.btDot.Text = ".";
			this.btDot.Click += new System.EventHandler(this.bt0_Click);
			// 
			// btSign
			// 
			this.btSign.FlatStyle = FlatStyle.Flat;
			this.btSign.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(238)));
			this.btSign.Location = new System.Drawing.Point(168, 248);
			this.btSign.Name = "btSign";
			this.btSign.Size = new System.Drawing.Size(64, 28);
			this.btSign.TabIndex = 14;
			this.btSign.Tag = "0";
			this.btSign.Text = "+/-";
			this.btSign.Click += new EventHandler(this.btSign_Click);
			// 
			// LoginKeyboard
			// 
			this.Controls.Add(this.btSign);
			this.Controls.Add(this.btDot);
			this.Controls.Add(this.tbPasswd);
			this.Controls.Add(this.btRst);
			this.Controls.Add(this.bt0);
			this.Controls.Add(this.bt3);
			this.Controls.Add(this.bt2);
			this.Controls.Add(this.bt1);
			this.Controls.Add(this.bt6);
			this.Controls.Add(this.bt5);
			this.Controls.Add(this.bt4);
			this.Controls.Add(this.bt9);
			this.Controls.Add(this.bt8);
			this.Controls.Add(this.bt7);
			this.Name = "LoginKeyboard";
			this.Size = new System.Drawing.Size(240, 352);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Appends the pressed button's Text with no length or format check, e.g. "12" then
		/// pressing "5" gives "125", and pressing "." twice gives "12..".
		/// </summary>
		private void bt0_Click(object sender, System.EventArgs e)
		{
			if(sender is Button)
				this.tbPasswd.Text = String.Format("{0}{1}", tbPasswd.Text, (sender as Button).Text);
		}

		private void btRst_Click(object sender, System.EventArgs e)
		{
			this.tbPasswd.Text = "";
		}

		private void btSign_Click(object sender, EventArgs e)
		{
			// Toggles the sign by the first character only: "-12" becomes "12", "12" becomes
			// "-12", and empty text becomes "-".
			if(this.tbPasswd.Text.IndexOf('-') == 0)
				this.tbPasswd.Text = this.tbPasswd.Text.Remove(0, 1);
			else
				this.tbPasswd.Text = this.tbPasswd.Text.Insert(0, "-");
		}
	}
}
