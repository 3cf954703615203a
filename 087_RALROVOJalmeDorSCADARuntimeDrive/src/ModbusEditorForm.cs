/*
 * A modal dialog for editing one Modbus hardware address: station, read and write function codes
 * with their addresses and quantity, byte order, sign and analog type. The caller sets ValueAccess
 * and HWAddress before showing it, and the HWAddress setter copies the object's values into the
 * controls. On OK the checks run in a fixed order: empty fields, address range, parameter bounds,
 * then read span. The first failure shows a message and keeps the dialog open. Only when every
 * check passes does FillValues write the controls back into that same ModbusHWAddress object and
 * close with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.Editor
{
	class ModbusEditorForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// A function code whose integer value contains every bit of this mask is shown as "[xNN]"
		/// using its low byte, and CheckReadQuantity accepts it without any quantity limit.
		/// </summary>
		private const int MINI_PLC_BIT_MASK = 0x940000;

		/// <summary>
		/// Built once by the static constructor and indexed by position in FillControls.
		/// </summary>
		private static string[] m_combobox_types;
		private System.ComponentModel.Container components;
		private System.Windows.Forms.GroupBox gb_write;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox comboWriteType;
		private System.Windows.Forms.ComboBox comboReadType;
		private System.Windows.Forms.GroupBox gb_read;
		private System.Windows.Forms.Label lbReadQuantity;
		private System.Windows.Forms.Label lbReadAddr;
		private System.Windows.Forms.Label lbReadType;
		private System.Windows.Forms.Label lbStation;
		private System.Windows.Forms.Button btOk;

		private Janus.Windows.GridEX.EditControls.NumericEditBox nb_station;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nb_read_quantity;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nb_write_addr;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nb_read_addr;
		private System.Windows.Forms.RadioButton rad_hilo;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.CheckBox chkSigned;
		/// <summary>
		/// The object being edited; FillValues changes it in place instead of replacing it.
		/// </summary>
		private ModbusHWAddress m_hw_address;
		private System.Windows.Forms.GroupBox gbAnalogProperties;
		private System.Windows.Forms.RadioButton rad_lohi;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbAnalogType;
		private System.Windows.Forms.CheckBox chkRealRW;
		/// <summary>
		/// Set true by FillValues and false by the constructor and Cancel; read through
		/// ChangedParameters.
		/// </summary>
		private bool m_changed;
		/// <summary>
		/// Selects which of the read and write groups are validated and saved.
		/// </summary>
		private ValueAccess m_value_access;

		/// <summary>
		/// A null value is stored without touching the controls. Stored addresses are zero-based
		/// and shown plus one, so ReadStartingAddress 0 appears as "1". Standard codes below 10 get
		/// a leading zero, so code 3 becomes "[03] Name", the same text FillControls puts in the
		/// lists. BigEndian maps to the Lo-Hi radio button. An AnalogType outside the list throws
		/// when assigned to SelectedIndex and falls back to entry 0.
		/// </summary>
		public ModbusHWAddress HWAddress { get { return m_hw_address; } set { m_hw_address = value; if (m_hw_address != null) { this.nb_read_addr.Text = (m_hw_address.ReadStartingAddress + 1).ToString(); this.nb_read_quantity.Text = m_hw_address.ReadQuantityInputs.ToString(); this.nb_station.Text = m_hw_address.StationNumber.ToString(); this.nb_write_addr.Text = (m_hw_address.WriteStartingAddress + 1).ToString(); chkRealRW.Checked = m_hw_address.RealRW; if (((int)m_hw_address.ReadFunctionCode & MINI_PLC_BIT_MASK) == MINI_PLC_BIT_MASK) { comboReadType.Text = String.Format("[x{0:D2}] {1}", ((int)m_hw_address.ReadFunctionCode & 0xff), m_hw_address.ReadFunctionCode.ToString()); } else { string _tmp = ((int)m_hw_address.ReadFunctionCode < 10) ? "0" : ""; this.comboReadType.Text = "[" + _tmp + ((int)m_hw_address.ReadFunctionCode).ToString() + "] " + m_hw_address.ReadFunctionCode.ToString(); } if (((int)m_hw_address.WriteFunctionCode & MINI_PLC_BIT_MASK) == MINI_PLC_BIT_MASK) { comboWriteType.Text = String.Format("[x{0:D2}] {1}", ((int)m_hw_address.WriteFunctionCode & 0xff), m_hw_address.WriteFunctionCode.ToString()); } else { string _tmp = ((int)m_hw_address.WriteFunctionCode < 10) ? "0" : ""; this.comboWriteType.Text = "[" + _tmp + ((int)m_hw_address.WriteFunctionCode).ToString() + "] " + m_hw_address.WriteFunctionCode.ToString(); } if(m_hw_address.BigEndian) rad_lohi.Checked = true; else rad_hilo.Checked = true; this.chkSigned.Checked = m_hw_address.SignedNumber; try { this.cmbAnalogType.SelectedIndex = (int)m_hw_address.AnalogType; } catch { this.cmbAnalogType.SelectedIndex = 0; } } }}
		public bool ChangedParameters { get { return m_changed; } }
		public ValueAccess ValueAccess { get { return m_value_access; } set { m_value_access = value; } }

		static ModbusEditorForm()
		{
			// One name per value, sorted by value (the enum also holds other parts' names for the
			// same codes). The fixed indexes in FillControls depend on that order, so adding or
			// renumbering a FunctionCode value shifts them.
			m_combobox_types = Enum.GetValues( typeof(FunctionCode) ).Cast<FunctionCode>().Distinct().Select( c => c.ToString() ).ToArray();
		}

		public ModbusEditorForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent, which creates the combo boxes this fills.
			FillControls();
			m_changed = false;
			
		}

		/// <summary>
		/// The prefixes here must match the format the HWAddress setter builds. FillValues and
		/// CheckReadQuantity parse the text after the first space with Enum.Parse, so that part
		/// must be an exact FunctionCode name.
		/// </summary>
		private void FillControls()
		{
			// Indexes refer to the position of each name in the FunctionCode enum
			this.comboWriteType.Items.AddRange( new object[] {			
																  "[05] " + m_combobox_types[4].ToString(),
																  "[06] " + m_combobox_types[5].ToString(), 
																  "[15] " + m_combobox_types[6].ToString(),
																  "[16] " + m_combobox_types[7].ToString(),
																  "[x01] " + m_combobox_types[15].ToString(),
																  "[x03] " + m_combobox_types[17].ToString(),
																  "[x05] " + m_combobox_types[19].ToString()
															  });
																  
			this.comboReadType.Items.AddRange( new object[] 
															  {			
																  "[01] " + m_combobox_types[0].ToString(),
																  "[02] " + m_combobox_types[1].ToString(), 
																  "[03] " + m_combobox_types[2].ToString(),
																  "[04] " + m_combobox_types[3].ToString(),
																  "[x02] " + m_combobox_types[16].ToString(),
																  "[x04] " + m_combobox_types[18].ToString()
															  });
			// Enum.GetNames lists the names in value order. FillValues casts SelectedIndex
			// straight back to AnalogType, so this assumes the values run 0, 1, 2 with no gaps.
			foreach (string s in Enum.GetNames(typeof(AnalogType)))
				this.cmbAnalogType.Items.Add(s);

		}

		private void EnableAccess()
		{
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btCancel = new System.Windows.Forms.Button();
			this.gb_write = new System.Windows.Forms.GroupBox();
			this.chkRealRW = new System.Windows.Forms.CheckBox();
			this.nb_write_addr = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.comboWriteType = new System.Windows.Forms.ComboBox();
			this.gb_read = new System.Windows.Forms.GroupBox();
			this.nb_read_addr = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nb_read_quantity = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.lbReadQuantity = new System.Windows.Forms.Label();
			this.lbReadAddr = new System.Windows.Forms.Label();
			this.lbReadType = new System.Windows.Forms.Label();
			this.comboReadType = new System.Windows.Forms.ComboBox();
			this.lbStation = new System.Windows.Forms.Label();
			this.btOk = new System.Windows.Forms.Button();
			this.nb_station = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.rad_hilo = new System.Windows.Forms.RadioButton();
			this.rad_lohi = new System.Windows.Forms.RadioButton();
			this.chkSigned = new System.Windows.Forms.CheckBox();
			this.gbAnalogProperties = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbAnalogType = new System.Windows.Forms.ComboBox();
			this.gb_write.SuspendLayout();
			this.gb_read.SuspendLayout();
			this.gbAnalogProperties.SuspendLayout();
			this.SuspendLayout();
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(173, 407);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 11;
			this.btCancel.Text = "Cancel";
			this.btCancel.Click += new System.EventHandler(this.btClose_Click);
			// 
			// gb_write
			// 
			this.gb_write.Controls.Add(this.chkRealRW);
			this.gb_write.Controls.Add(this.nb_write_addr);
			this.gb_write.Controls.Add(this.label5);
			this.gb_write.Controls.Add(this.label6);
			this.gb_write.Controls.Add(this.comboWriteType);
			this.gb_write.Location = new System.Drawing.Point(12, 159);
			this.gb_write.Name = "gb_write";
			this.gb_write.Size = new System.Drawing.Size(236, 107);
			this.gb_write.TabIndex = 2;
			this.gb_write.TabStop = false;
			this.gb_write.Text = "Write";
			// 
			// chkRealRW
			// 
			this.chkRealRW.Location = new System.Drawing.Point(7, 81);
			this.chkRealRW.Name = "chkRealRW";
			this.chkRealRW.Size = new System.Drawing.Size(223, 20);
			this.chkRealRW.TabIndex = 2;
			this.chkRealRW.Text = "Real Read-Write on MiniPLC";
			// 
			// nb_write_addr
			// 
			this.nb_write_addr.EditMode = Janus.Windows.GridEX.NumericEditMode.CustomFormat;
			this.nb_write_addr.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.General;
			this.nb_write_addr.Location = new System.Drawing.Point(104, 46);
			this.nb_write_addr.MaxLength = 5;
			this.nb_write_addr.Name = "nb_write_addr";
			this.nb_write_addr.Size = new System.Drawing.Size(120, 20);
			this.nb_write_addr.TabIndex = 1;
			this.nb_write_addr.Text = "0";
			this.nb_write_addr.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nb_write_addr.ValueType = Janus.Windows.GridEX.NumericEditValueType.UnsignedInt;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 17);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 24);
			this.label5.TabIndex = 6;
			this.label5.Text = "Element type";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 45);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(96, 23);
			this.label6.TabIndex = 7;
			this.label6.Text = "Output address";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboWriteType
			// 
			this.comboWriteType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboWriteType.Location = new System.Drawing.Point(88, 19);
			this.comboWriteType.Name = "comboWriteType";
			this.comboWriteType.Size = new System.Drawing.Size(136, 21);
			this.comboWriteType.TabIndex = 0;
			// 
			// gb_read
			// 
			this.gb_read.Controls.Add(this.nb_read_addr);
			this.gb_read.Controls.Add(this.nb_read_quantity);
			this.gb_read.Controls.Add(this.lbReadQuantity);
			this.gb_read.Controls.Add(this.lbReadAddr);
			this.gb_read.Controls.Add(this.lbReadType);
			this.gb_read.Controls.Add(this.comboReadType);
			this.gb_read.Location = new System.Drawing.Point(12, 37);
			this.gb_read.Name = "gb_read";
			this.gb_read.Size = new System.Drawing.Size(236, 106);
			this.gb_read.TabIndex = 1;
			this.gb_read.TabStop = false;
			this.gb_read.Text = "Read";
			// 
			// nb_read_addr
			// 
			this.nb_read_addr.EditMode = Janus.Windows.GridEX.NumericEditMode.CustomFormat;
			this.nb_read_addr.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.General;
			this.nb_read_addr.Location = new System.Drawing.Point(106, 47);
			this.nb_read_addr.MaxLength = 5;
			this.nb_read_addr.Name = "nb_read_addr";
			this.nb_read_addr.Size = new System.Drawing.Size(120, 20);
			this.nb_read_addr.TabIndex = 1;
			this.nb_read_addr.Text = "0";
			this.nb_read_addr.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nb_read_addr.ValueType = Janus.Windows.GridEX.NumericEditValueType.UnsignedInt;
			// 
			// nb_read_quantity
			// 
			this.nb_read_quantity.EditMode = Janus.Windows.GridEX.NumericEditMode.CustomFormat;
			this.nb_read_quantity.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.General;
			this.nb_read_quantity.Location = new System.Drawing.Point(106, 74);
			this.nb_read_quantity.MaxLength = 4;
			this.nb_read_quantity.Name = "nb_read_quantity";
			this.nb_read_quantity.Size = new System.Drawing.Size(120, 20);
			this.nb_read_quantity.TabIndex = 2;
			this.nb_read_quantity.Text = "0";
			this.nb_read_quantity.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nb_read_quantity.ValueType = Janus.Windows.GridEX.NumericEditValueType.UnsignedInt;
			// 
			// lbReadQuantity
			// 
			this.lbReadQuantity.Location = new System.Drawing.Point(10, 72);
			this.lbReadQuantity.Name = "lbReadQuantity";
			this.lbReadQuantity.Size = new System.Drawing.Size(96, 24);
			this.lbReadQuantity.TabIndex = 10;
			this.lbReadQuantity.Text = "Quantity of inputs";
			this.lbReadQuantity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbReadAddr
			// 
			this.lbReadAddr.Location = new System.Drawing.Point(8, 47);
			this.lbReadAddr.Name = "lbReadAddr";
			this.lbReadAddr.Size = new System.Drawing.Size(96, 23);
			this.lbReadAddr.TabIndex = 9;
			this.lbReadAddr.Text = "Starting address";
			this.lbReadAddr.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbReadType
			// 
			this.lbReadType.Location = new System.Drawing.Point(10, 19);
			this.lbReadType.Name = "lbReadType";
			this.lbReadType.Size = new System.Drawing.Size(80, 24);
			this.lbReadType.TabIndex = 7;
			this.lbReadType.Text = "Element type";
			this.lbReadType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboReadType
			// 
			this.comboReadType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboReadType.ItemHeight = 13;
			this.comboReadType.Location = new System.Drawing.Point(90, 21);
			this.comboReadType.Name = "comboReadType";
			this.comboReadType.Size = new System.Drawing.Size(136, 21);
			this.comboReadType.TabIndex = 0;
			// 
			// lbStation
			// 
			this.lbStation.Location = new System.Drawing.Point(9, 8);
			this.lbStation.Name = "lbStation";
			this.lbStation.Size = new System.Drawing.Size(88, 23);
			this.lbStation.TabIndex = 15;
			this.lbStation.Text = "Server address";
			this.lbStation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btOk
			// 
			this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btOk.Location = new System.Drawing.Point(93, 407);
			this.btOk.Name = "btOk";
			this.btOk.Size = new System.Drawing.Size(75, 23);
			this.btOk.TabIndex = 10;
			this.btOk.Text = "OK";
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// nb_station
			// 
			this.nb_station.EditMode = Janus.Windows.GridEX.NumericEditMode.CustomFormat;
			this.nb_station.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.General;
			this.nb_station.Location = new System.Drawing.Point(93, 12);
			this.nb_station.MaxLength = 5;
			this.nb_station.Name = "nb_station";
			this.nb_station.Size = new System.Drawing.Size(64, 20);
			this.nb_station.TabIndex = 0;
			this.nb_station.Text = "0";
			this.nb_station.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nb_station.ValueType = Janus.Windows.GridEX.NumericEditValueType.UnsignedInt;
			// 
			// rad_hilo
			// 
			this.rad_hilo.Checked = true;
			this.rad_hilo.Location = new System.Drawing.Point(8, 19);
			this.rad_hilo.Name = "rad_hilo";
			this.rad_hilo.Size = new System.Drawing.Size(56, 24);
			this.rad_hilo.TabIndex = 0;
			this.rad_hilo.TabStop = true;
			this.rad_hilo.Text = "Hi-Lo";
			// 
			// rad_lohi
			// 
			this.rad_lohi.Location = new System.Drawing.Point(64, 19);
			this.rad_lohi.Name = "rad_lohi";
			this.rad_lohi.Size = new System.Drawing.Size(56, 24);
			this.rad_lohi.TabIndex = 1;
			this.rad_lohi.Text = "Lo-Hi";
			// 
			// chkSigned
			// 
			this.chkSigned.Location = new System.Drawing.Point(128, 21);
			this.chkSigned.Name = "chkSigned";
			this.chkSigned.Size = new System.Drawing.Size(83, 20);
			this.chkSigned.TabIndex = 2;
			this.chkSigned.Text = "Signed";
			// 
			// gbAnalogProperties
			// 
			this.gbAnalogProperties.Controls.Add(this.label1);
			this.gbAnalogProperties.Controls.Add(this.cmbAnalogType);
			this.gbAnalogProperties.Controls.Add(this.rad_lohi);
			this.gbAnalogProperties.Controls.Add(this.chkSigned);
			this.gbAnalogProperties.Controls.Add(this.rad_hilo);
			this.gbAnalogProperties.Location = new System.Drawing.Point(12, 284);
			this.gbAnalogProperties.Name = "gbAnalogProperties";
			this.gbAnalogProperties.Size = new System.Drawing.Size(236, 102);
			this.gbAnalogProperties.TabIndex = 3;
			this.gbAnalogProperties.TabStop = false;
			this.gbAnalogProperties.Text = "Analog properties";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 46);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 23);
			this.label1.TabIndex = 16;
			this.label1.Text = "Analog type";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbAnalogType
			// 
			this.cmbAnalogType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbAnalogType.FormattingEnabled = true;
			this.cmbAnalogType.Location = new System.Drawing.Point(24, 72);
			this.cmbAnalogType.Name = "cmbAnalogType";
			this.cmbAnalogType.Size = new System.Drawing.Size(200, 21);
			this.cmbAnalogType.TabIndex = 3;
			// 
			// ModbusEditorForm
			// 
			this.AcceptButton = this.btOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(258, 433);
			this.Controls.Add(this.gbAnalogProperties);
			this.Controls.Add(this.nb_station);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.gb_read);
			this.Controls.Add(this.gb_write);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.lbStation);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ModbusEditorForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Modbus parameters";
			this.Load += new System.EventHandler(this.ModbusEditorForm_Load);
			this.gb_write.ResumeLayout(false);
			this.gb_write.PerformLayout();
			this.gb_read.ResumeLayout(false);
			this.gb_read.PerformLayout();
			this.gbAnalogProperties.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void ModbusEditorForm_Load(object sender, System.EventArgs e)
		{
			EnableAccess();
		}

		/// <summary>
		/// Each check reads the edit boxes directly, and a failure returns before FillValues, so
		/// HWAddress stays untouched.
		/// </summary>
		private void btOk_Click(object sender, System.EventArgs e)
		{
			// Verifica campos obligatorios
			if(!CheckEmptyFields())
			{
				MessageBox.Show(this,"ERROR: Missing Arguments!");
				return;
			}

			// Verifica rango de direcciones
			if(!CheckAddress())
			{
				MessageBox.Show(this,"ERROR: Address beetween 1 - 65536!");				
				return;
			}

			// Verifica rango de parámetros
			if(!CheckParameters())
			{
				MessageBox.Show(this,"ERROR: Value out of bounds!");
				return;
			}

			// Verifica el límite de registros a leer
			if((m_value_access == ValueAccess.Read) || (m_value_access == ValueAccess.ReadWrite))
			{
				// Skipped for Write, because the read boxes are not part of the edit then.
				if(!CheckLimitReadQuantity())
				{
					MessageBox.Show(this,"ERROR: To many registers requested!");
					return;
				}
			}

			// Runs only after every check has passed, so the byte and enum conversions inside it
			// see values already known to be in range.
			FillValues();
			// closes the dialog as confirmed, which the editor reports as parameters set
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// The Cancel button's DialogResult is Cancel, so the dialog closes with that result.
		/// </summary>
		private void btClose_Click(object sender, System.EventArgs e)
		{
			m_changed = false;
			Close();
		}

		private void FillValues()
		{
			HWAddress.StationNumber = Convert.ToByte( nb_station.Value );
			if((m_value_access == ValueAccess.Read) || (m_value_access == ValueAccess.ReadWrite))
			{
				string _sReadType = comboReadType.Text.Trim();
				// Removes everything up to and including the first space, e.g. "[03]
				// ReadHoldingRegisters" becomes "ReadHoldingRegisters". If what remains is not an
				// enum name, Enum.Parse throws.
				_sReadType = _sReadType.Substring(_sReadType.IndexOf(' ')+1,_sReadType.Length-(_sReadType.IndexOf(' ')+1));
				HWAddress.ReadFunctionCode = (FunctionCode) Enum.Parse(typeof(FunctionCode), _sReadType);
				// Turns the one-based entry back into zero-based: 1 stores 0 and 65536 stores
				// 65535.
				HWAddress.ReadStartingAddress = Convert.ToInt32( nb_read_addr.Value ) - 1;
				HWAddress.ReadQuantityInputs = Convert.ToInt32( nb_read_quantity.Value );
			}
			m_changed = true;
			if((m_value_access == ValueAccess.Write) || (m_value_access == ValueAccess.ReadWrite))
			{
				string _sWriteType = comboWriteType.Text.Trim();
				_sWriteType = _sWriteType.Substring(_sWriteType.IndexOf(' ')+1,_sWriteType.Length-(_sWriteType.IndexOf(' ')+1));
				HWAddress.WriteFunctionCode = (FunctionCode) Enum.Parse(typeof(FunctionCode), _sWriteType);
				HWAddress.WriteStartingAddress = Convert.ToInt32( nb_write_addr.Value ) - 1;
			}
			HWAddress.RealRW = chkRealRW.Checked;
			m_changed = true;
			// The reverse of the setter: Hi-Lo stores BigEndian false and Lo-Hi stores true.
			if(rad_hilo.Checked)
				HWAddress.BigEndian = false;
			if(rad_lohi.Checked)
				HWAddress.BigEndian = true;
			HWAddress.SignedNumber = chkSigned.Checked;
			HWAddress.AnalogType = (AnalogType) cmbAnalogType.SelectedIndex;
		}

		/// <summary>
		/// ReadWrite needs both groups filled in. Any other ValueAccess value returns false, so OK
		/// can never succeed with it.
		/// </summary>
		private bool CheckEmptyFields()
		{
			if(m_value_access == ValueAccess.Read)
				return CheckReadEmptyFields();
			else if(m_value_access == ValueAccess.Write)
				return CheckWriteEmptyFields();
			else if(m_value_access == ValueAccess.ReadWrite)
			{
				if(!CheckReadEmptyFields())
					return false;

				if(!CheckWriteEmptyFields())
					return false;
			}
			else
				return false;
			return true;
		}

		private bool CheckReadEmptyFields()
		{
			if(		nb_station.Text.Trim().Equals(string.Empty) ||
				nb_read_addr.Text.Trim().Equals(string.Empty) ||
				nb_read_quantity.Text.Trim().Equals(string.Empty) ||
				comboReadType.Text.Trim().Equals(string.Empty))
				return false;
			else
				return true;		
		}

		private bool CheckWriteEmptyFields()
		{
			if(		nb_station.Text.Trim().Equals(string.Empty) ||
				nb_write_addr.Text.Trim().Equals(string.Empty) ||
				comboWriteType.Text.Trim().Equals(string.Empty))
				return false;
			else
				return true;
		}

		private bool CheckAddress()
		{
			if(m_value_access == ValueAccess.Read)
				return VerifyAddress(Convert.ToInt32(nb_read_addr.Value));
			else if(m_value_access == ValueAccess.Write)
				return VerifyAddress(Convert.ToInt32(nb_write_addr.Value));
			else if(m_value_access == ValueAccess.ReadWrite)
			{
				if(!VerifyAddress(Convert.ToInt32(nb_read_addr.Value)))
					return false;
				if(!VerifyAddress(Convert.ToInt32(nb_write_addr.Value)))
					return false;
				return true;
			}			
			return false;
		}

		/// <summary>
		/// Valid one-based addresses are 1 to 65536, which become zero-based 0 to 65535 once
		/// FillValues subtracts one.
		/// </summary>
		private bool VerifyAddress(int addr)
		{
			if(addr > 0 && addr <= 65536)
				return true;
			return false;
		}

		private bool CheckParameters()
		{
			// Anything above 255 would overflow Convert.ToByte in FillValues.
			if(Convert.ToInt32( nb_station.Value ) > 255)
				return false;
			if((m_value_access == ValueAccess.Read) || (m_value_access == ValueAccess.ReadWrite))
				if(!CheckReadQuantity())
					return false;
			return true;
		}

		/// <summary>
		/// Coils and discrete inputs allow 1 to 2000 items, and holding or input registers allow 1
		/// to 125. Any other name passes only if it parses to a code carrying every mask bit, with
		/// no quantity bound. Text that does not parse returns false.
		/// </summary>
		private bool CheckReadQuantity()
		{
			int quantity = Convert.ToInt32( nb_read_quantity.Value );

			string _sReadType = comboReadType.Text.Trim();
			_sReadType = _sReadType.Substring(_sReadType.IndexOf(' ')+1,_sReadType.Length-(_sReadType.IndexOf(' ')+1));

			if(_sReadType.Equals(FunctionCode.ReadCoil.ToString()) || _sReadType.Equals(FunctionCode.ReadDiscreteInputs.ToString()))
			{
				if(quantity>2000 || quantity <1)
					return false;
			}
			else if(_sReadType.Equals(FunctionCode.ReadHoldingRegisters.ToString()) || _sReadType.Equals(FunctionCode.ReadInputRegister.ToString()))
			{
				if((int)Convert.ToInt32( nb_read_quantity.Value ) >125 || (int)Convert.ToInt32( nb_read_quantity.Value ) < 1)
					return false;
			}
			else
			{
				try
				{
					FunctionCode _tmp_read_code = (FunctionCode) Enum.Parse(typeof(FunctionCode), _sReadType);
					if(((int)_tmp_read_code & MINI_PLC_BIT_MASK) != MINI_PLC_BIT_MASK)
						return false;
				}
				catch
				{
					return false;
				}
			}
			return true;
		}

		private bool CheckLimitReadQuantity()
		{
			int start_read_addr = Convert.ToInt32(nb_read_addr.Value);
			int quantity = Convert.ToInt32( nb_read_quantity.Value );

			// The start is one-based, so the last address read is start plus quantity minus 1, and
			// the limit keeps that at or below 65536. Start 65500 with quantity 37 gives 65537 and
			// is accepted; quantity 38 gives 65538 and is rejected.
			if((start_read_addr + quantity) > 65537)
				return false;
			return true;
		}
	}
}
