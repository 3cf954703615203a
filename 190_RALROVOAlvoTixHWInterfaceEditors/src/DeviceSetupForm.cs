/*
 * Dialog that shows a detected device's station address and baud rate and writes a new value for
 * either back to the device through a Modbus driver. The constructor splits the device's
 * CommStatus word into its low byte (the address) and its high byte (a baud code equal to the
 * combo index plus 10). Each button builds a two-item batch for the device's current station: a
 * true coil at 32 from CreateWriteEnabler, then register 3 holding a new CommStatus that keeps the
 * byte not being changed. WriteAndReadResult sends the batch in order, and any failure shows an
 * error box instead of the restart notice.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	internal class DeviceSetupForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// May be null; WriteAndReadResult then writes nothing.
		/// </summary>
		private RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusUpdateDriver m_driver;
		/// <summary>
		/// Supplies the current station number and the CommStatus word. Both setters take the byte
		/// they don't change from this CommStatus, and this form never refreshes it after a write.
		/// </summary>
		private DetectedDevice m_detected_device;

		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btSetAddress;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmAddress;
		private System.Windows.Forms.GroupBox gbDevice;
		private System.Windows.Forms.Button btSetBaudRate;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbBaudRate;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// With a null device the controls keep their designer defaults: address 0 and no baud rate
		/// selected.
		/// </summary>
		public DeviceSetupForm(DetectedDevice detected_device, RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusUpdateDriver driver)
		{
            // 
            // Required for Windows Form Designer support
            //
			InitializeComponent();
			
            m_driver = driver; 
			m_detected_device = detected_device;

			if (detected_device != null)
			{
				this.Text = this.Text + " - " + m_detected_device.Device;
				gbDevice.Text = m_detected_device.Device;
				nmAddress.Value = m_detected_device.Address;

                // The high byte of CommStatus is a baud code offset by 10 from the combo index.
                // For example, 0x0D05 gives 13 - 10 = 3, which selects "9600".
                int cur_baud_rate = (int) (m_detected_device.CommStatus >> 8) - 10;
                DeviceType devtype = m_detected_device.DeviceType;
                // Only PBUS devices get the three faster rates, which become indices 5 to 7 after
                // the five added in InitializeComponent.
                if (devtype == DeviceType.PBUS)
                {
                    cmbBaudRate.Items.AddRange(new object[] {"38400", "57600", "115200"});
                }
                // A code outside the list, such as a PBUS-only rate on another device type, falls
                // back to index 0.
                if ((cur_baud_rate >= 0) && (cur_baud_rate < cmbBaudRate.Items.Count))
                {
                    cmbBaudRate.SelectedIndex = cur_baud_rate;
                }
                else
                {
                    cmbBaudRate.SelectedIndex = 0;
                }

            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			btCancel = new System.Windows.Forms.Button();
			label2 = new System.Windows.Forms.Label();
			nmAddress = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			btSetAddress = new System.Windows.Forms.Button();
			gbDevice = new System.Windows.Forms.GroupBox();
			btSetBaudRate = new System.Windows.Forms.Button();
			label1 = new System.Windows.Forms.Label();
			cmbBaudRate = new System.Windows.Forms.ComboBox();
			gbDevice.SuspendLayout();
			this.SuspendLayout();
			// 
			// btCancel
			// 
			btCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btCancel.Location = new System.Drawing.Point(194, 98);
			btCancel.Name = "btCancel";
			btCancel.TabIndex = 10;
			btCancel.Text = "Leave";
			// 
			// label2
			// 
			label2.Location = new System.Drawing.Point(16, 19);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(100, 16);
			label2.TabIndex = 9;
			label2.Text = "Address";
			// 
			// nmAddress
			// 
			nmAddress.AutoScrollMargin = new System.Drawing.Size(0, 0);
			nmAddress.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			nmAddress.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Integer;
			nmAddress.Location = new System.Drawing.Point(104, 17);
			nmAddress.Name = "nmAddress";
			nmAddress.Size = new System.Drawing.Size(56, 20);
			nmAddress.TabIndex = 0;
			nmAddress.Text = "0";
			nmAddress.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			nmAddress.Value = ((byte)(0));
			nmAddress.ValueType = Janus.Windows.GridEX.NumericEditValueType.Byte;
			// 
			// btSetAddress
			// 
			btSetAddress.Location = new System.Drawing.Point(168, 16);
			btSetAddress.Name = "btSetAddress";
			btSetAddress.Size = new System.Drawing.Size(80, 23);
			btSetAddress.TabIndex = 11;
			btSetAddress.Text = "Set address";
			btSetAddress.Click += new System.EventHandler(this.btSetAddress_Click);
			// 
			// gbDevice
			// 
			gbDevice.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			gbDevice.Controls.AddRange(new System.Windows.Forms.Control[] {
																			   cmbBaudRate,
																			   btSetBaudRate,
																			   label1,
																			   btSetAddress,
																			   nmAddress,
																			   label2});
			gbDevice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			gbDevice.Location = new System.Drawing.Point(8, 8);
			gbDevice.Name = "gbDevice";
			gbDevice.Size = new System.Drawing.Size(264, 80);
			gbDevice.TabIndex = 12;
			gbDevice.TabStop = false;
			// 
			// btSetBaudRate
			// 
			btSetBaudRate.Location = new System.Drawing.Point(168, 48);
			btSetBaudRate.Name = "btSetBaudRate";
			btSetBaudRate.Size = new System.Drawing.Size(80, 23);
			btSetBaudRate.TabIndex = 13;
			btSetBaudRate.Text = "Set baudrate";
			btSetBaudRate.Click += new System.EventHandler(this.btSetBaudRate_Click);
			// 
			// label1
			// 
			label1.Location = new System.Drawing.Point(16, 51);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(100, 16);
			label1.TabIndex = 12;
			label1.Text = "Baudrate";
			// 
			// cmbBaudRate
			// 
			cmbBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbBaudRate.Items.AddRange(new object[] {
														"1200",
														"2400",
														"4800",
														"9600",
														"19200"});
			cmbBaudRate.Location = new System.Drawing.Point(104, 48);
			cmbBaudRate.Name = "cmbBaudRate";
			cmbBaudRate.Size = new System.Drawing.Size(56, 21);
			cmbBaudRate.TabIndex = 14;
			// 
			// DeviceSetupForm
			// 
			AcceptButton = btCancel;
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			CancelButton = btCancel;
			ClientSize = new System.Drawing.Size(274, 127);
			Controls.AddRange(new System.Windows.Forms.Control[] {
																	  gbDevice,
																	  btCancel});
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DeviceSetupForm";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Device setup";
			gbDevice.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void	WriteAndReadResult(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] variables_to_write)
		{
			// With no driver the method returns without writing or throwing, so the caller goes on
			// to show the restart notice.
			if (m_driver != null)
			{
				try
				{
					// The driver is started for each batch and always stopped in the finally
					// block, even when a write throws. A write the device doesn't confirm, and any
					// error, is passed on to the caller.
					m_driver.InitDriver(null);
					try
					{
						for (int I = 0; I < variables_to_write.Length; I++)
						{
							RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item = new RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem(variables_to_write[I]);
							// Stops at the first unconfirmed write, so later items in the batch
							// are not sent.
							if (!m_driver.WriteItem(item))
								throw new InvalidOperationException("The device did not confirm the write.");
						}
					}
					finally
					{
						m_driver.StopDriver();
					}
				}
				catch
				{
					throw;
				}
			}
		}

        /// <summary>
        /// Builds a write-only bool variable set to true for coil 32 at the given station, sent
        /// with WriteMultipleCoils. Both setters put it first in their batch, so it goes out before
        /// the register write.
        /// </summary>
        internal static RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable CreateWriteEnabler(byte old_address)
        {
            RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress enabler_address = new RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress();
            enabler_address.StationNumber = old_address;
            enabler_address.WriteFunctionCode = FunctionCode.WriteMultipleCoils;
            enabler_address.WriteStartingAddress = 32;
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable enabler = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.BoolCommunicationVariable("enabler", "", RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.Write, true, Guid.Empty);
            enabler.CommunicationParameters = enabler_address;
            return enabler;
        }

        private void	SetAddress(byte old_address, byte new_address)
		{
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] variables_to_write = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[2];

            variables_to_write[0] = CreateWriteEnabler(old_address);

            // Keeps the baud byte and replaces the address byte. For example, CommStatus 0x0D05
            // with new address 7 gives 0x0D07.
            ushort preserve_bits = (ushort)(m_detected_device.CommStatus & 0xff00);
            preserve_bits |= (ushort)(new_address & 0xff);

            variables_to_write[1] = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.Int64CommunicationVariable("address", "", RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.Write, preserve_bits, Guid.Empty);
			RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress comm_status_address = new RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress();
			// Sent to the old station number, because that is the address the device answers to
			// when the write is made.
			comm_status_address.StationNumber = old_address;
			comm_status_address.WriteFunctionCode = FunctionCode.WriteMultipleRegisters;
			comm_status_address.WriteStartingAddress = 3;
			variables_to_write[1].CommunicationParameters	= comm_status_address;

			WriteAndReadResult(variables_to_write);
		}

        private void	SetBaudrate(byte old_address, int baud_rate)
		{
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] variables_to_write = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[2];

            variables_to_write[0] = CreateWriteEnabler(old_address);

            // Keeps the address byte and puts the baud code in the high byte. For example, code 12
            // with address 5 gives 0x0C05; masking with 0xff00 keeps only the low byte of the
            // code.
            ushort preserve_bits = (ushort)(m_detected_device.CommStatus & 0xff);
            preserve_bits |= (ushort)((baud_rate << 8) & 0xff00);

            variables_to_write[1] = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.Int64CommunicationVariable("baud rate", "", RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.Write, preserve_bits, Guid.Empty);
			RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress comm_status_address = new RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress();
			comm_status_address.StationNumber = old_address;
			comm_status_address.WriteFunctionCode = FunctionCode.WriteMultipleRegisters;
			comm_status_address.WriteStartingAddress = 3;
            variables_to_write[1].CommunicationParameters = comm_status_address;

            WriteAndReadResult(variables_to_write);
		}

		private void	ShowReinitMessage()
		{
			MessageBox.Show("It is necessary to switch off and switch on the device to take changes into account.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}

        /// <summary>
        /// The restart message is shown only when the write succeeded.
        /// </summary>
        private void btSetAddress_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The edit box is typed as Byte, so the cast keeps the value's full range of 0 to
                // 255.
                SetAddress(m_detected_device.Address, (byte) nmAddress.Value);
                ShowReinitMessage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btSetBaudRate_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Adds back the offset of 10 that the constructor removed, so index 2 ("4800") is
                // sent as code 12.
                SetBaudrate(m_detected_device.Address, 10 + cmbBaudRate.SelectedIndex);
                ShowReinitMessage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

    }
}
