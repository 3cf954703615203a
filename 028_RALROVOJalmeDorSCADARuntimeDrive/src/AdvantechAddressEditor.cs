/*
 * Modal dialog that edits an AdvantechHWAddress in place. The constructor keeps the passed
 * address, and FillData copies its fields into the controls. While the user types, the TextChanged
 * handlers rebuild read-only previews of the outgoing and acknowledge command strings. Nothing is
 * written back until the caller invokes GetData after ShowDialog returns OK, so cancelling leaves
 * the address as it was.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Advantech4000.Editor{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	internal class AdvantechAddressEditor : System.Windows.Forms.Form {
		/// <summary>
		/// Address being edited, shared with the caller, so GetData changes the caller's own
		/// instance.
		/// </summary>
		private AdvantechHWAddress m_hw_address;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbAddressSeparator;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbAddress;
		private System.Windows.Forms.TextBox tbCommand;
		private System.Windows.Forms.TextBox tbAddressResult;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox cmbAnswerChar;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox chkAnswerContainsAddress;
		private System.Windows.Forms.GroupBox gbElement;
		private System.Windows.Forms.CheckBox chkACKAnswer;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox tbACKAddres;
		private System.Windows.Forms.TextBox tbACKCommand;
		private System.Windows.Forms.TextBox tbACKResult;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox cmbACKSeparator;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.GroupBox gbACK;
		private System.Windows.Forms.RadioButton rbDigital;
		private System.Windows.Forms.RadioButton rbD0;
		private System.Windows.Forms.RadioButton rbD1;
		private System.Windows.Forms.RadioButton rbD3;
		private System.Windows.Forms.RadioButton rbD2;
		private System.Windows.Forms.RadioButton rbD7;
		private System.Windows.Forms.RadioButton rbD6;
		private System.Windows.Forms.RadioButton rbD5;
		private System.Windows.Forms.RadioButton rbD4;
		private System.Windows.Forms.RadioButton rbAnalogValue;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first so the controls exist, and the address must not be
		/// null because FillData reads its members immediately.
		/// </summary>
		public AdvantechAddressEditor(AdvantechHWAddress address) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_hw_address = address;
			FillData();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbAddressSeparator = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.tbAddress = new System.Windows.Forms.TextBox();
			this.tbCommand = new System.Windows.Forms.TextBox();
			this.tbAddressResult = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.cmbAnswerChar = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.chkAnswerContainsAddress = new System.Windows.Forms.CheckBox();
			this.gbElement = new System.Windows.Forms.GroupBox();
			this.rbAnalogValue = new System.Windows.Forms.RadioButton();
			this.rbD7 = new System.Windows.Forms.RadioButton();
			this.rbD6 = new System.Windows.Forms.RadioButton();
			this.rbD5 = new System.Windows.Forms.RadioButton();
			this.rbD4 = new System.Windows.Forms.RadioButton();
			this.rbD3 = new System.Windows.Forms.RadioButton();
			this.rbD2 = new System.Windows.Forms.RadioButton();
			this.rbD1 = new System.Windows.Forms.RadioButton();
			this.rbD0 = new System.Windows.Forms.RadioButton();
			this.rbDigital = new System.Windows.Forms.RadioButton();
			this.gbACK = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tbACKAddres = new System.Windows.Forms.TextBox();
			this.tbACKCommand = new System.Windows.Forms.TextBox();
			this.tbACKResult = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.cmbACKSeparator = new System.Windows.Forms.ComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.chkACKAnswer = new System.Windows.Forms.CheckBox();
			this.gbElement.SuspendLayout();
			this.gbACK.SuspendLayout();
			this.SuspendLayout();
			// 
			// btOK
			// 
			this.btOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(176, 304);
			this.btOK.Name = "btOK";
			this.btOK.TabIndex = 3;
			this.btOK.Text = "OK";
			// 
			// btCancel
			// 
			this.btCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(256, 304);
			this.btCancel.Name = "btCancel";
			this.btCancel.TabIndex = 4;
			this.btCancel.Text = "Cancel";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Separator";
			// 
			// cmbAddressSeparator
			// 
			this.cmbAddressSeparator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbAddressSeparator.Items.AddRange(new object[] {
																	 "#",
																	 "@",
																	 "$",
																	 "%"});
			this.cmbAddressSeparator.Location = new System.Drawing.Point(8, 32);
			this.cmbAddressSeparator.Name = "cmbAddressSeparator";
			this.cmbAddressSeparator.Size = new System.Drawing.Size(40, 21);
			this.cmbAddressSeparator.TabIndex = 0;
			this.cmbAddressSeparator.TextChanged += new System.EventHandler(this.tbAddress_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(88, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "Address";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(168, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "Command";
			// 
			// tbAddress
			// 
			this.tbAddress.Location = new System.Drawing.Point(88, 32);
			this.tbAddress.MaxLength = 2;
			this.tbAddress.Name = "tbAddress";
			this.tbAddress.Size = new System.Drawing.Size(40, 20);
			this.tbAddress.TabIndex = 1;
			this.tbAddress.Text = "00";
			this.tbAddress.TextChanged += new System.EventHandler(this.tbAddress_TextChanged);
			// 
			// tbCommand
			// 
			this.tbCommand.Location = new System.Drawing.Point(168, 32);
			this.tbCommand.MaxLength = 32;
			this.tbCommand.Name = "tbCommand";
			this.tbCommand.Size = new System.Drawing.Size(56, 20);
			this.tbCommand.TabIndex = 2;
			this.tbCommand.Text = "0";
			this.tbCommand.TextChanged += new System.EventHandler(this.tbAddress_TextChanged);
			// 
			// tbAddressResult
			// 
			this.tbAddressResult.Location = new System.Drawing.Point(264, 32);
			this.tbAddressResult.MaxLength = 32;
			this.tbAddressResult.Name = "tbAddressResult";
			this.tbAddressResult.ReadOnly = true;
			this.tbAddressResult.Size = new System.Drawing.Size(48, 20);
			this.tbAddressResult.TabIndex = 3;
			this.tbAddressResult.Text = "#000";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(240, 34);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(16, 16);
			this.label4.TabIndex = 8;
			this.label4.Text = "=";
			// 
			// cmbAnswerChar
			// 
			this.cmbAnswerChar.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbAnswerChar.Items.AddRange(new object[] {
															   ">",
															   "!",
															   "?"});
			this.cmbAnswerChar.Location = new System.Drawing.Point(8, 160);
			this.cmbAnswerChar.Name = "cmbAnswerChar";
			this.cmbAnswerChar.Size = new System.Drawing.Size(40, 21);
			this.cmbAnswerChar.TabIndex = 14;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 144);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 16);
			this.label5.TabIndex = 10;
			this.label5.Text = "Answer char";
			// 
			// chkAnswerContainsAddress
			// 
			this.chkAnswerContainsAddress.Location = new System.Drawing.Point(88, 162);
			this.chkAnswerContainsAddress.Name = "chkAnswerContainsAddress";
			this.chkAnswerContainsAddress.Size = new System.Drawing.Size(192, 16);
			this.chkAnswerContainsAddress.TabIndex = 15;
			this.chkAnswerContainsAddress.Text = "Answer contains the address";
			// 
			// gbElement
			// 
			this.gbElement.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.rbAnalogValue,
																					this.rbD7,
																					this.rbD6,
																					this.rbD5,
																					this.rbD4,
																					this.rbD3,
																					this.rbD2,
																					this.rbD1,
																					this.rbD0,
																					this.rbDigital,
																					this.label1,
																					this.tbAddress,
																					this.tbCommand,
																					this.tbAddressResult,
																					this.label3,
																					this.label2,
																					this.cmbAddressSeparator,
																					this.label4,
																					this.cmbAnswerChar,
																					this.chkAnswerContainsAddress,
																					this.label5});
			this.gbElement.Location = new System.Drawing.Point(8, 8);
			this.gbElement.Name = "gbElement";
			this.gbElement.Size = new System.Drawing.Size(320, 192);
			this.gbElement.TabIndex = 0;
			this.gbElement.TabStop = false;
			this.gbElement.Text = "Element";
			// 
			// rbAnalogValue
			// 
			this.rbAnalogValue.Checked = true;
			this.rbAnalogValue.Location = new System.Drawing.Point(16, 64);
			this.rbAnalogValue.Name = "rbAnalogValue";
			this.rbAnalogValue.Size = new System.Drawing.Size(88, 16);
			this.rbAnalogValue.TabIndex = 4;
			this.rbAnalogValue.TabStop = true;
			this.rbAnalogValue.Text = "Analog value";
			// 
			// rbD7
			// 
			this.rbD7.Location = new System.Drawing.Point(184, 112);
			this.rbD7.Name = "rbD7";
			this.rbD7.Size = new System.Drawing.Size(40, 16);
			this.rbD7.TabIndex = 13;
			this.rbD7.Text = "D7";
			// 
			// rbD6
			// 
			this.rbD6.Location = new System.Drawing.Point(128, 112);
			this.rbD6.Name = "rbD6";
			this.rbD6.Size = new System.Drawing.Size(40, 16);
			this.rbD6.TabIndex = 12;
			this.rbD6.Text = "D6";
			// 
			// rbD5
			// 
			this.rbD5.Location = new System.Drawing.Point(72, 112);
			this.rbD5.Name = "rbD5";
			this.rbD5.Size = new System.Drawing.Size(40, 16);
			this.rbD5.TabIndex = 11;
			this.rbD5.Text = "D5";
			// 
			// rbD4
			// 
			this.rbD4.Location = new System.Drawing.Point(16, 112);
			this.rbD4.Name = "rbD4";
			this.rbD4.Size = new System.Drawing.Size(40, 16);
			this.rbD4.TabIndex = 10;
			this.rbD4.Text = "D4";
			// 
			// rbD3
			// 
			this.rbD3.Location = new System.Drawing.Point(184, 88);
			this.rbD3.Name = "rbD3";
			this.rbD3.Size = new System.Drawing.Size(40, 16);
			this.rbD3.TabIndex = 9;
			this.rbD3.Text = "D3";
			// 
			// rbD2
			// 
			this.rbD2.Location = new System.Drawing.Point(128, 88);
			this.rbD2.Name = "rbD2";
			this.rbD2.Size = new System.Drawing.Size(40, 16);
			this.rbD2.TabIndex = 8;
			this.rbD2.Text = "D2";
			// 
			// rbD1
			// 
			this.rbD1.Location = new System.Drawing.Point(72, 88);
			this.rbD1.Name = "rbD1";
			this.rbD1.Size = new System.Drawing.Size(40, 16);
			this.rbD1.TabIndex = 7;
			this.rbD1.Text = "D1";
			// 
			// rbD0
			// 
			this.rbD0.Location = new System.Drawing.Point(16, 88);
			this.rbD0.Name = "rbD0";
			this.rbD0.Size = new System.Drawing.Size(40, 16);
			this.rbD0.TabIndex = 6;
			this.rbD0.Text = "D0";
			// 
			// rbDigital
			// 
			this.rbDigital.Location = new System.Drawing.Point(128, 64);
			this.rbDigital.Name = "rbDigital";
			this.rbDigital.Size = new System.Drawing.Size(88, 16);
			this.rbDigital.TabIndex = 5;
			this.rbDigital.Text = "Digital value";
			// 
			// gbACK
			// 
			this.gbACK.Controls.AddRange(new System.Windows.Forms.Control[] {
																				this.label6,
																				this.tbACKAddres,
																				this.tbACKCommand,
																				this.tbACKResult,
																				this.label7,
																				this.label8,
																				this.cmbACKSeparator,
																				this.label9});
			this.gbACK.Location = new System.Drawing.Point(8, 232);
			this.gbACK.Name = "gbACK";
			this.gbACK.Size = new System.Drawing.Size(320, 64);
			this.gbACK.TabIndex = 2;
			this.gbACK.TabStop = false;
			this.gbACK.Text = "Answer ack";
			this.gbACK.Visible = false;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 16);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(56, 16);
			this.label6.TabIndex = 11;
			this.label6.Text = "Separator";
			// 
			// tbACKAddres
			// 
			this.tbACKAddres.Location = new System.Drawing.Point(88, 32);
			this.tbACKAddres.MaxLength = 2;
			this.tbACKAddres.Name = "tbACKAddres";
			this.tbACKAddres.Size = new System.Drawing.Size(40, 20);
			this.tbACKAddres.TabIndex = 1;
			this.tbACKAddres.Text = "00";
			this.tbACKAddres.Visible = false;
			this.tbACKAddres.TextChanged += new System.EventHandler(this.tbAddress_TextChanged);
			// 
			// tbACKCommand
			// 
			this.tbACKCommand.Location = new System.Drawing.Point(168, 32);
			this.tbACKCommand.MaxLength = 32;
			this.tbACKCommand.Name = "tbACKCommand";
			this.tbACKCommand.Size = new System.Drawing.Size(56, 20);
			this.tbACKCommand.TabIndex = 2;
			this.tbACKCommand.Text = "0";
			this.tbACKCommand.TextChanged += new System.EventHandler(this.tbAddress_TextChanged);
			// 
			// tbACKResult
			// 
			this.tbACKResult.Location = new System.Drawing.Point(264, 32);
			this.tbACKResult.MaxLength = 32;
			this.tbACKResult.Name = "tbACKResult";
			this.tbACKResult.ReadOnly = true;
			this.tbACKResult.Size = new System.Drawing.Size(48, 20);
			this.tbACKResult.TabIndex = 3;
			this.tbACKResult.Text = "#000";
			this.tbACKResult.TextChanged += new System.EventHandler(this.tbAddress_TextChanged);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(168, 16);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(56, 16);
			this.label7.TabIndex = 15;
			this.label7.Text = "Command";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(88, 16);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(56, 16);
			this.label8.TabIndex = 14;
			this.label8.Text = "Address";
			this.label8.Visible = false;
			// 
			// cmbACKSeparator
			// 
			this.cmbACKSeparator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbACKSeparator.Items.AddRange(new object[] {
																 "#",
																 "@",
																 "$",
																 "%"});
			this.cmbACKSeparator.Location = new System.Drawing.Point(8, 32);
			this.cmbACKSeparator.Name = "cmbACKSeparator";
			this.cmbACKSeparator.Size = new System.Drawing.Size(40, 21);
			this.cmbACKSeparator.TabIndex = 0;
			this.cmbACKSeparator.TextChanged += new System.EventHandler(this.tbAddress_TextChanged);
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(240, 34);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(16, 16);
			this.label9.TabIndex = 16;
			this.label9.Text = "=";
			// 
			// chkACKAnswer
			// 
			this.chkACKAnswer.Location = new System.Drawing.Point(16, 208);
			this.chkACKAnswer.Name = "chkACKAnswer";
			this.chkACKAnswer.Size = new System.Drawing.Size(192, 16);
			this.chkACKAnswer.TabIndex = 1;
			this.chkACKAnswer.Text = "Answer must be acknowledged";
			this.chkACKAnswer.Visible = false;
			this.chkACKAnswer.CheckedChanged += new System.EventHandler(this.chkACKAnswer_CheckedChanged);
			// 
			// AdvantechAddressEditor
			// 
			this.AcceptButton = this.btOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(338, 335);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.chkACKAnswer,
																		  this.gbACK,
																		  this.gbElement,
																		  this.btCancel,
																		  this.btOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdvantechAddressEditor";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Advantech address definition";
			this.gbElement.ResumeLayout(false);
			this.gbACK.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Each Text assignment on a wired control raises TextChanged and re-runs ShowAddress, so
		/// the previews refresh several times before the final explicit call.
		/// </summary>
		private void FillData() {
			this.cmbAddressSeparator.Text = this.m_hw_address.DelimiterOut.ToString();
			this.tbAddress.Text = this.m_hw_address.StationNumber;
			this.tbCommand.Text = this.m_hw_address.CommandOut;
			this.cmbAnswerChar.Text = this.m_hw_address.ResponseChar.ToString();
			this.chkAnswerContainsAddress.Checked = this.m_hw_address.ResponseWithAddr;
			// The ten radio buttons share gbElement, so at most one stays checked. If ValueType
			// matches none of them, every button ends up cleared, including the default Analog
			// one.
			this.rbAnalogValue.Checked = (this.m_hw_address.ValueType == AdvantechValueType.Analog);
			this.rbDigital.Checked = (this.m_hw_address.ValueType == AdvantechValueType.Digital);
			this.rbD0.Checked = (this.m_hw_address.ValueType == AdvantechValueType.D0);
			this.rbD1.Checked = (this.m_hw_address.ValueType == AdvantechValueType.D1);
			this.rbD2.Checked = (this.m_hw_address.ValueType == AdvantechValueType.D2);
			this.rbD3.Checked = (this.m_hw_address.ValueType == AdvantechValueType.D3);
			this.rbD4.Checked = (this.m_hw_address.ValueType == AdvantechValueType.D4);
			this.rbD5.Checked = (this.m_hw_address.ValueType == AdvantechValueType.D5);
			this.rbD6.Checked = (this.m_hw_address.ValueType == AdvantechValueType.D6);
			this.rbD7.Checked = (this.m_hw_address.ValueType == AdvantechValueType.D7);
			this.chkACKAnswer.Checked = this.m_hw_address.UseAckCmd;
			this.cmbACKSeparator.Text =  this.m_hw_address.DelimiterAck.ToString();
			this.tbACKAddres.Text =  this.m_hw_address.StationNumber;
			this.tbACKCommand.Text =  this.m_hw_address.CommandAck;
			this.ShowAddress();
			// Called directly because CheckedChanged fires only on a change. When UseAckCmd is
			// false the box was already unchecked, so without this call gbACK would stay enabled.
			this.chkACKAnswer_CheckedChanged(null,null);
		}

		/// <summary>
		/// Call only after the dialog is accepted. The separator and answer characters go through
		/// AdvantechHWAddress.GetChar, with '#', '&gt;' and '!' passed as fallbacks.
		/// </summary>
		internal void GetData() {
			this.m_hw_address.DelimiterOut = AdvantechHWAddress.GetChar(this.cmbAddressSeparator.Text,'#');
			this.m_hw_address.StationNumber  = this.tbAddress.Text;
			this.m_hw_address.CommandOut = this.tbCommand.Text;
			this.m_hw_address.ResponseChar = AdvantechHWAddress.GetChar(this.cmbAnswerChar.Text,'>');
			this.m_hw_address.ResponseWithAddr=this.chkAnswerContainsAddress.Checked;
			// If no value-type button is checked, no test passes and ValueType keeps its previous
			// value.
			if (this.rbDigital.Checked) this.m_hw_address.ValueType = AdvantechValueType.Digital;
			if (this.rbAnalogValue.Checked) this.m_hw_address.ValueType = AdvantechValueType.Analog;
			if (this.rbD0.Checked) this.m_hw_address.ValueType = AdvantechValueType.D0;
			if (this.rbD1.Checked) this.m_hw_address.ValueType = AdvantechValueType.D1;
			if (this.rbD2.Checked) this.m_hw_address.ValueType = AdvantechValueType.D2;
			if (this.rbD3.Checked) this.m_hw_address.ValueType = AdvantechValueType.D3;
			if (this.rbD4.Checked) this.m_hw_address.ValueType = AdvantechValueType.D4;
			if (this.rbD5.Checked) this.m_hw_address.ValueType = AdvantechValueType.D5;
			if (this.rbD6.Checked) this.m_hw_address.ValueType = AdvantechValueType.D6;
			if (this.rbD7.Checked) this.m_hw_address.ValueType = AdvantechValueType.D7;
			this.m_hw_address.UseAckCmd = this.chkACKAnswer.Checked;
			this.m_hw_address.DelimiterAck = AdvantechHWAddress.GetChar(this.cmbACKSeparator.Text,'!');
			this.m_hw_address.CommandAck  = this.tbACKCommand.Text;
		}
		/// <summary>
		/// Each preview joins separator, station number and command, e.g. "#" + "01" + "6" gives
		/// "#016". The acknowledge preview also takes the station number from tbAddress, not from
		/// the hidden ACK address box.
		/// </summary>
		private void ShowAddress() {
			this.tbAddressResult.Text = this.cmbAddressSeparator.Text+this.tbAddress.Text +this.tbCommand.Text;
			this.tbACKResult.Text = this.cmbACKSeparator.Text + this.tbAddress.Text + this.tbACKCommand.Text;
		}

		/// <summary>
		/// Shared by the separator combos and the address and command boxes of both groups, so any
		/// edit refreshes both previews.
		/// </summary>
		private void tbAddress_TextChanged(object sender, System.EventArgs e) {
			this.ShowAddress();
		}

		/// <summary>
		/// The sender and arguments are ignored, which lets FillData call this with nulls.
		/// </summary>
		private void chkACKAnswer_CheckedChanged(object sender, System.EventArgs e) {
			this.gbACK.Enabled = this.chkACKAnswer.Checked;
		}
	}
}
