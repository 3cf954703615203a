/*
 * Scans a range of bus addresses on a channel for devices that answer the Delta protocol, lists
 * them in a grid, and lets the user pick the ones to keep. Clicking Detect runs DetectDevices,
 * which opens the channel through PrepareDeltaCommunicationLayer and then calls DoDetection once
 * per address. DoDetection sends identification, software-version and capabilities requests.
 * Channel errors are stored by Channel_OnError and stop the scan. The Add button only keeps the
 * dialog open when no row is checked, and the caller reads the checked rows through dgFoundBoxes.
 */
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using static RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using Janus.Windows.GridEX;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Delta
{
	/// <summary>
	/// A fixed dialog with no control box. Both AcceptButton and CancelButton are btCancel, so
	/// Enter and Escape each leave the dialog without adding devices.
	/// </summary>
	public class DeltaSpecialFunctionsForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button btDetectDevices;

		/// <summary>
		/// Internal so the code that opened the dialog can read the checked rows after it returns
		/// OK.
		/// </summary>
		internal Janus.Windows.GridEX.GridEX dgFoundBoxes;

		private System.Windows.Forms.Button btAddDevices;

		private System.Windows.Forms.Button btCancel;

		private System.Windows.Forms.Label label1;

		private System.Windows.Forms.Label label2;

		private System.Windows.Forms.NumericUpDown udStartAddress;

		private System.Windows.Forms.NumericUpDown udEndAddress;

		private ChannelInfo m_ChannelInfo;

		private IHWEditorAutomation m_hw_editor_automation;

		/// <summary>
		/// Null means no channel error has been reported since PrepareDeltaCommunicationLayer last
		/// reset it.
		/// </summary>
		private string m_channel_error_during_detection;

		/// <summary>
		/// Rebuilt on every scan; DetectDevices uses its ClientChannel for closing and
		/// unsubscribing.
		/// </summary>
		private DeltaProtocolLayer m_ProtocolLayer;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(DeltaSpecialFunctionsForm));
			this.btDetectDevices = new System.Windows.Forms.Button();
			this.dgFoundBoxes = new Janus.Windows.GridEX.GridEX();
			this.btAddDevices = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.udStartAddress = new System.Windows.Forms.NumericUpDown();
			this.udEndAddress = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)this.dgFoundBoxes).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.udStartAddress).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.udEndAddress).BeginInit();
			base.SuspendLayout();
			this.btDetectDevices.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btDetectDevices.Location = new System.Drawing.Point(407, 9);
			this.btDetectDevices.Name = "btDetectDevices";
			this.btDetectDevices.Size = new System.Drawing.Size(157, 23);
			this.btDetectDevices.TabIndex = 1;
			this.btDetectDevices.Text = "Detect devices";
			this.btDetectDevices.UseVisualStyleBackColor = true;
			this.btDetectDevices.Click += new System.EventHandler(btDetectDevices_Click);
			this.dgFoundBoxes.AllowCardSizing = false;
			this.dgFoundBoxes.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.dgFoundBoxes.ColumnAutoResize = true;
			Janus.Windows.GridEX.GridEXLayout dgFoundBoxes_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
			dgFoundBoxes_DesignTimeLayout.LayoutString = componentResourceManager.GetString("dgFoundBoxes_DesignTimeLayout.LayoutString");
			this.dgFoundBoxes.DesignTimeLayout = dgFoundBoxes_DesignTimeLayout;
			this.dgFoundBoxes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f);
			this.dgFoundBoxes.GroupByBoxVisible = false;
			this.dgFoundBoxes.HideSelection = Janus.Windows.GridEX.HideSelection.HighlightInactive;
			this.dgFoundBoxes.Hierarchical = true;
			this.dgFoundBoxes.Location = new System.Drawing.Point(15, 38);
			this.dgFoundBoxes.Name = "dgFoundBoxes";
			this.dgFoundBoxes.Size = new System.Drawing.Size(549, 223);
			this.dgFoundBoxes.TabIndex = 2;
			this.btAddDevices.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.btAddDevices.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btAddDevices.Location = new System.Drawing.Point(12, 267);
			this.btAddDevices.Name = "btAddDevices";
			this.btAddDevices.Size = new System.Drawing.Size(129, 23);
			this.btAddDevices.TabIndex = 3;
			this.btAddDevices.Text = "Add devices to channel";
			this.btAddDevices.Click += new System.EventHandler(btAddDevices_Click);
			this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(489, 267);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 17;
			this.btCancel.Text = "Leave";
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 14);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(69, 13);
			this.label1.TabIndex = 16;
			this.label1.Text = "Start address";
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(140, 14);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(66, 13);
			this.label2.TabIndex = 18;
			this.label2.Text = "End address";
			this.udStartAddress.Location = new System.Drawing.Point(87, 12);
			int[] startMaximumBits = new int[4];
			startMaximumBits[0] = 255;
			this.udStartAddress.Maximum = new decimal(startMaximumBits);
			this.udStartAddress.Name = "udStartAddress";
			this.udStartAddress.Size = new System.Drawing.Size(47, 20);
			this.udStartAddress.TabIndex = 19;
			this.udEndAddress.Location = new System.Drawing.Point(212, 12);
			int[] endMaximumBits = new int[4];
			endMaximumBits[0] = 255;
			this.udEndAddress.Maximum = new decimal(endMaximumBits);
			this.udEndAddress.Name = "udEndAddress";
			this.udEndAddress.Size = new System.Drawing.Size(47, 20);
			this.udEndAddress.TabIndex = 20;
			int[] endValueBits = new int[4];
			endValueBits[0] = 255;
			this.udEndAddress.Value = new decimal(endValueBits);
			base.AcceptButton = this.btCancel;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.CancelButton = this.btCancel;
			base.ClientSize = new System.Drawing.Size(576, 311);
			base.ControlBox = false;
			base.Controls.Add(this.udEndAddress);
			base.Controls.Add(this.udStartAddress);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.btCancel);
			base.Controls.Add(this.btAddDevices);
			base.Controls.Add(this.dgFoundBoxes);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.btDetectDevices);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "DeltaSpecialFunctionsForm";
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Delta Special Functions";
			((System.ComponentModel.ISupportInitialize)this.dgFoundBoxes).EndInit();
			((System.ComponentModel.ISupportInitialize)this.udStartAddress).EndInit();
			((System.ComponentModel.ISupportInitialize)this.udEndAddress).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		public DeltaSpecialFunctionsForm(IHWEditorAutomation hw_editor_automation, ChannelInfo channel_info)
		{
			this.InitializeComponent();
			// Reading Driver makes a null channel_info throw at construction instead of during a
			// later scan.
			_ = channel_info.Driver;
			this.m_ChannelInfo = channel_info;
			this.m_hw_editor_automation = hw_editor_automation;
		}

		private void PrepareDeltaCommunicationLayer()
		{
			if (this.m_ChannelInfo != null)
			{
				IClientDataUpdateChannel clientDataUpdateChannel = this.m_ChannelInfo.Channel as IClientDataUpdateChannel;
				if (clientDataUpdateChannel != null)
				{
					clientDataUpdateChannel.Host = HostType.Controller;
					// Clears a message left by a previous scan so it cannot abort the new one.
					this.m_channel_error_during_detection = null;
					// Subscribed on every scan and removed in DetectDevices' outer finally, so
					// each scan adds and removes exactly one handler.
					clientDataUpdateChannel.OnError += this.Channel_OnError;
					try
					{
						// Exceptions from Open are discarded. The protocol layer is still built,
						// and the scan stops only if the channel reports through OnError.
						if (!clientDataUpdateChannel.Opened)
						{
							clientDataUpdateChannel.Open();
						}
					}
					catch
					{
					}
					// The result is null when the driver parameters are not DeltaDriverParameters.
					this.m_ProtocolLayer = new DeltaProtocolLayer(clientDataUpdateChannel, this.m_ChannelInfo.Driver.DriverParameters as DeltaDriverParameters);
				}
			}
		}

		private void btDetectDevices_Click(object sender, System.EventArgs e)
		{
			// Clearing the source first makes the grid drop the previous results before binding
			// the new list.
			this.dgFoundBoxes.DataSource = null;
			this.dgFoundBoxes.DataSource = this.DetectDevices();
		}

		private DetectedDevice DoDetection(byte address)
		{
			string name = null;
			byte[] version = new byte[3];
			byte variant = 0;
			byte type = 0;
			int dataLength = 0;
			ushort identificationCommandCode = DeltaProtocolLayer.ConvertRequestTypeToCommandCode(RequestType.Identification);
			int telegram_length = this.m_ProtocolLayer.SendRequestAndWaitForResponse(address, identificationCommandCode);
			// Identification is required. A zero-length reply, a failed check or an unparsable
			// telegram counts as no device at this address.
			if (telegram_length == 0 || !this.m_ProtocolLayer.CheckResponse(address, telegram_length, identificationCommandCode))
			{
				return null;
			}
			if (!this.m_ProtocolLayer.ParseIdentificationTelegram(out variant, out type, out name))
			{
				return null;
			}
			ushort versionCommandCode = DeltaProtocolLayer.ConvertRequestTypeToCommandCode(RequestType.SWVersionInformation);
			telegram_length = this.m_ProtocolLayer.SendRequestAndWaitForResponse(address, versionCommandCode);
			// The version is optional; when it fails, the device is still returned with the
			// version left at three zero bytes.
			if (telegram_length != 0 && this.m_ProtocolLayer.CheckResponse(address, telegram_length, versionCommandCode))
			{
				version = this.m_ProtocolLayer.ParseSWVersionTelegram();
			}
			ushort capabilitiesCommandCode = DeltaProtocolLayer.ConvertRequestTypeToCommandCode(RequestType.Capabilities);
			telegram_length = this.m_ProtocolLayer.SendRequestAndWaitForResponse(address, capabilitiesCommandCode);
			if (telegram_length != 0 && this.m_ProtocolLayer.CheckResponse(address, telegram_length, capabilitiesCommandCode))
			{
				// The fixed 9 is subtracted from the telegram length, so a 25-byte reply gives 16.
				// DataLength stays 0 if the capabilities request fails.
				dataLength = telegram_length - 9;
			}
			return new DetectedDevice
			{
				Address = address,
				Name = name,
				Variant = variant,
				Type = type,
				Version = version,
				DataLength = dataLength
			};
		}

		private System.Collections.Generic.List<DetectedDevice> DetectDevices()
		{
			this.PrepareDeltaCommunicationLayer();
			System.Collections.Generic.List<DetectedDevice> detectedDevices = new System.Collections.Generic.List<DetectedDevice>();
			try
			{
				int startAddress = (int)this.udStartAddress.Value;
				// Both controls range from 0 to 255, so each address fits the byte cast below. If
				// start is greater than end, the loop never runs and an empty list is returned.
				int endAddress = (int)this.udEndAddress.Value;
				using (ProgressDetectionForm progressDetectionForm = new ProgressDetectionForm(startAddress, endAddress))
				{
					progressDetectionForm.Show();
					progressDetectionForm.lbCount.Text = "0";
					try
					{
						for (int address = startAddress; address <= endAddress; address++)
						{
							// DoEvents lets the progress form handle its Cancel button.
							// Cancellation is checked only between addresses, never during a
							// DoDetection call.
							System.Windows.Forms.Application.DoEvents();
							if (progressDetectionForm.DialogResult == System.Windows.Forms.DialogResult.Cancel)
							{
								break;
							}
							progressDetectionForm.SetStatusValue(address);
							DetectedDevice detectedDevice = this.DoDetection((byte)address);
							// An error aborts the scan only when this address yielded nothing; a
							// device found despite an error is kept and scanning continues.
							if (this.m_channel_error_during_detection != null && detectedDevice == null)
							{
								System.Windows.Forms.MessageBox.Show(this.m_channel_error_during_detection, "JalmeDor AlvoTix", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1);
								break;
							}
							if (detectedDevice != null)
							{
								detectedDevices.Add(detectedDevice);
								progressDetectionForm.lbLastFound.Text = $"[{detectedDevice.Address}] {detectedDevice.Name}";
								progressDetectionForm.lbCount.Text = detectedDevices.Count.ToString();
							}
						}
					}
					finally
					{
						// Closes the channel on completion, cancel, error break or exception.
						this.m_ProtocolLayer.ClientChannel.Close();
					}
				}
			}
			finally
			{
				this.m_ProtocolLayer.ClientChannel.OnError -= this.Channel_OnError;
			}
			return detectedDevices;
		}

		private void Channel_OnError(IDataUpdateChannel channel, Exception exception)
		{
			// Only the message is kept, and it is inspected after each DoDetection call.
			this.m_channel_error_during_detection = exception.Message;
		}

		private void btAddDevices_Click(object sender, System.EventArgs e)
		{
			if (this.dgFoundBoxes.GetCheckedRows().Length == 0)
			{
				System.Windows.Forms.MessageBox.Show("No devices have been selected. Use the check row to select the devices that should be added.", "JalmeDor AlvoTix", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
				// btAddDevices has DialogResult OK and would close the form; resetting it to None
				// keeps the dialog open when nothing is checked.
				base.DialogResult = System.Windows.Forms.DialogResult.None;
			}
		}
	}
}
