/*
 * Scans a Modbus channel for devices over a user-chosen station address range and lists them in a
 * grid. From the grid it can open a setup dialog for one device, or write analog range settings to
 * the checked devices. Detection builds six read items, points them at each address in turn, polls
 * the first one and turns a good reading into a DetectedDevice. Range setting matches checked rows
 * to the devices configured on the channel by station number, packs each channel's range code into
 * 4-bit fields of setter registers, and writes them after a write-enable item. Both paths hook
 * Channel_OnError around InitDriver so that a channel error aborts the run, and both stop the
 * driver afterwards.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using static RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using System.Xml;
using DataQualities = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality; // the quality flags under their older name

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	/// <summary>
	/// Summary description for CaldelioSpecialFunctionsForm.
	/// </summary>
	public class CaldelioSpecialFunctionsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Holds the message of the last error the channel reported. It is reset to null before
		/// each InitDriver and set by Channel_OnError; a non-null value after init aborts detection
		/// or range setting and is shown to the user.
		/// </summary>
		private string m_channel_error_during_detection;
		/// <summary>
		/// Gives access to the channel and its driver. When null, detection returns null and range
		/// setting does nothing after the checked-row test.
		/// </summary>
		private ChannelInfo m_channel_info;
		/// <summary>
		/// Supplies the devices configured on the channel, which SetAnalogRanges matches against
		/// the detected devices.
		/// </summary>
		private IHWEditorAutomation m_hw_editor_automation;
		private System.Windows.Forms.Button btCancel;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmFrom;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btDetectDevices;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmTo;
		private System.Windows.Forms.Button btAddDevices;
		/// <summary>
		/// Bound to an ArrayList of DetectedDevice. Each row's DataRow is cast back to
		/// DetectedDevice for setup and range setting, and checked rows select the devices to act
		/// on.
		/// </summary>
		internal Janus.Windows.GridEX.GridEX dgFoundBoxes;
		private System.Windows.Forms.Button btSetupDevice;
		private System.Windows.Forms.Button btSetAnalogRanges;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Restores the address range last used in this process from the static fields, which
		/// FormClosed updates.
		/// </summary>
		public CaldelioSpecialFunctionsForm(IHWEditorAutomation hw_editor_automation, ChannelInfo channel_info)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_hw_editor_automation = hw_editor_automation;
			m_channel_info = channel_info;
			nmFrom.Value = mNmFrom;
			nmTo.Value   = mNmTo;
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
			Janus.Windows.GridEX.GridEXLayout dgFoundBoxes_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CaldelioSpecialFunctionsForm));
			this.btCancel = new System.Windows.Forms.Button();
			this.btAddDevices = new System.Windows.Forms.Button();
			this.btDetectDevices = new System.Windows.Forms.Button();
			this.nmFrom = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmTo = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.dgFoundBoxes = new Janus.Windows.GridEX.GridEX();
			this.btSetupDevice = new System.Windows.Forms.Button();
			this.btSetAnalogRanges = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dgFoundBoxes)).BeginInit();
			this.SuspendLayout();
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(466, 232);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 10;
			this.btCancel.Text = "Leave";
			// 
			// btAddDevices
			// 
			this.btAddDevices.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btAddDevices.Location = new System.Drawing.Point(163, 232);
			this.btAddDevices.Name = "btAddDevices";
			this.btAddDevices.Size = new System.Drawing.Size(129, 23);
			this.btAddDevices.TabIndex = 5;
			this.btAddDevices.Text = "Add devices to channel";
			this.btAddDevices.Click += new System.EventHandler(this.btAddDevices_Click);
			// 
			// btDetectDevices
			// 
			this.btDetectDevices.Location = new System.Drawing.Point(235, 8);
			this.btDetectDevices.Name = "btDetectDevices";
			this.btDetectDevices.Size = new System.Drawing.Size(303, 23);
			this.btDetectDevices.TabIndex = 2;
			this.btDetectDevices.Text = "Detect devices";
			this.btDetectDevices.Click += new System.EventHandler(this.btDetectDevices_Click);
			// 
			// nmFrom
			// 
			this.nmFrom.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.NumberGeneral;
			this.nmFrom.Location = new System.Drawing.Point(120, 9);
			this.nmFrom.Name = "nmFrom";
			this.nmFrom.Size = new System.Drawing.Size(34, 20);
			this.nmFrom.TabIndex = 0;
			this.nmFrom.Text = "0";
			this.nmFrom.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
			this.nmFrom.ValueType = Janus.Windows.GridEX.NumericEditValueType.Byte;
			// 
			// nmTo
			// 
			this.nmTo.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.NumberGeneral;
			this.nmTo.Location = new System.Drawing.Point(192, 9);
			this.nmTo.Name = "nmTo";
			this.nmTo.Size = new System.Drawing.Size(37, 20);
			this.nmTo.TabIndex = 1;
			this.nmTo.Text = "50";
			this.nmTo.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
			this.nmTo.ValueType = Janus.Windows.GridEX.NumericEditValueType.Byte;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(80, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 13);
			this.label1.TabIndex = 17;
			this.label1.Text = "From";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(160, 13);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(24, 13);
			this.label2.TabIndex = 18;
			this.label2.Text = "To";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 13);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 13);
			this.label3.TabIndex = 19;
			this.label3.Text = "Addresses";
			// 
			// dgFoundBoxes
			// 
			this.dgFoundBoxes.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.dgFoundBoxes.ColumnAutoResize = true;
			dgFoundBoxes_DesignTimeLayout.LayoutString = resources.GetString("dgFoundBoxes_DesignTimeLayout.LayoutString");
			this.dgFoundBoxes.DesignTimeLayout = dgFoundBoxes_DesignTimeLayout;
			this.dgFoundBoxes.GroupByBoxVisible = false;
			this.dgFoundBoxes.HideSelection = Janus.Windows.GridEX.HideSelection.Highlight;
			this.dgFoundBoxes.Hierarchical = true;
			this.dgFoundBoxes.Location = new System.Drawing.Point(8, 40);
			this.dgFoundBoxes.Name = "dgFoundBoxes";
			this.dgFoundBoxes.Size = new System.Drawing.Size(530, 184);
			this.dgFoundBoxes.TabIndex = 3;
			// 
			// btSetupDevice
			// 
			this.btSetupDevice.Location = new System.Drawing.Point(8, 232);
			this.btSetupDevice.Name = "btSetupDevice";
			this.btSetupDevice.Size = new System.Drawing.Size(149, 23);
			this.btSetupDevice.TabIndex = 4;
			this.btSetupDevice.Text = "Address && baudrate setup";
			this.btSetupDevice.Click += new System.EventHandler(this.btSetupDevice_Click);
			// 
			// btSetAnalogRanges
			// 
			this.btSetAnalogRanges.Location = new System.Drawing.Point(298, 232);
			this.btSetAnalogRanges.Name = "btSetAnalogRanges";
			this.btSetAnalogRanges.Size = new System.Drawing.Size(117, 23);
			this.btSetAnalogRanges.TabIndex = 7;
			this.btSetAnalogRanges.Text = "Set ranges of AI/AO";
			this.btSetAnalogRanges.Click += new System.EventHandler(this.btSetAnalogRanges_Click);
			// 
			// CaldelioSpecialFunctionsForm
			// 
			this.AcceptButton = this.btCancel;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(548, 263);
			this.Controls.Add(this.btSetAnalogRanges);
			this.Controls.Add(this.btSetupDevice);
			this.Controls.Add(this.dgFoundBoxes);
			this.Controls.Add(this.nmTo);
			this.Controls.Add(this.nmFrom);
			this.Controls.Add(this.btDetectDevices);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btAddDevices);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CaldelioSpecialFunctionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Caldelio configuration functions";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CaldelioSpecialFunctionsForm_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.dgFoundBoxes)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		/// <summary>
		/// Builds six read-only Int64 items named "0" to "5". Item i reads holding registers from
		/// register i, 6 - i registers long; for example, item 2 starts at register 2 and reads 4.
		/// Station 1 is a placeholder that SetModuleAddressesInList overwrites. The initial value
		/// Int64.MinValue is the "no reading" marker that GetDevice tests for. The order matters,
		/// because GetDevice reads items 0 to 5 by index.
		/// </summary>
		internal static UpdaterItemsList PrepareDetectionList()
		{
			UpdaterItemsList list = new UpdaterItemsList();

			for(int i = 0; i < 6; i++)
			{
				// XmlConvert gives culture-independent names, so the names are always the digits 0
				// to 5.
				Int64CommunicationVariable comm_var = new Int64CommunicationVariable(XmlConvert.ToString(i), "", ValueAccess.ReadOnly, Int64.MinValue);
				ModbusHWAddress hw_address = new ModbusHWAddress();
				hw_address.StationNumber = 1;
				hw_address.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
				hw_address.ReadStartingAddress = i;
				hw_address.ReadQuantityInputs = 6 - i;
				comm_var.CommunicationParameters = hw_address;
			
				list.Add(new UpdaterItem(comm_var));
			}

			return list;
		}

		/// <summary>
		/// Points every item at new_address and resets its value to Int64.MinValue with bad
		/// quality. Without the reset, a reading left from the previous address could be reported
		/// as a device at this one.
		/// </summary>
		private void SetModuleAddressesInList(UpdaterItemsList list, byte new_address)
		{
			foreach(UpdaterItem item in list)
			{
				((ModbusHWAddress) item.CommVariable.CommunicationParameters).StationNumber = new_address;
				item.CommVariable.SetInt64Value(ValueSelection.Variable, Int64.MinValue, RuntimeValueAttributes.NowAndBad, ValueTransformation.None);
			}
		}

		/// <summary>
		/// Needs the six-item list built by PrepareDetectionList. A device counts as present only
		/// when item 0's quality lacks the full Bad flag and its value is no longer the
		/// Int64.MinValue marker. The other five values are passed on without a quality check.
		/// Returns null when no device answered.
		/// </summary>
		private DetectedDevice GetDevice(ModbusUpdateDriver driver, UpdaterItemsList list)
		{
			CommunicationVariable cv0 = list[0].CommVariable;
			CommunicationVariable cv1 = list[1].CommVariable;
			CommunicationVariable cv2 = list[2].CommVariable;
			CommunicationVariable cv3 = list[3].CommVariable;
			CommunicationVariable cv4 = list[4].CommVariable;
			CommunicationVariable cv5 = list[5].CommVariable;

			RuntimeValueAttributes rva;
			Int64 device_id = cv0.GetInt64(ValueSelection.Variable, out rva, ValueTransformation.None);
			if(((rva.Quality & DataQualities.Bad) != DataQualities.Bad) && device_id != Int64.MinValue)
				return new DetectedDevice(driver, ((ModbusHWAddress) cv0.CommunicationParameters).StationNumber, device_id, 
					cv1.GetInt64(ValueSelection.Variable, out rva, ValueTransformation.None), 
					cv2.GetInt64(ValueSelection.Variable, out rva, ValueTransformation.None),
					cv3.GetInt64(ValueSelection.Variable, out rva, ValueTransformation.None),
					cv4.GetInt64(ValueSelection.Variable, out rva, ValueTransformation.None),
					cv5.GetInt64(ValueSelection.Variable, out rva, ValueTransformation.None)
					);

			return null;
		}

		/// <summary>
		/// Returns the found DetectedDevice objects, or null when there is no channel info, the
		/// driver is not a ModbusUpdateDriver, or the channel reported an error during init (that
		/// error is shown). If From is greater than To, the loop never runs and an empty list is
		/// returned. Cancelling the progress form keeps the devices found so far.
		/// </summary>
		private ArrayList DetectDevices()
		{
			if(m_channel_info != null)
			{
				ModbusUpdateDriver driver = m_channel_info.Driver as ModbusUpdateDriver;

				try
				{
					m_channel_error_during_detection = null;
					// Subscribes before InitDriver so that errors raised during init are captured.
					// The outer finally unsubscribes on every path.
					m_channel_info.Channel.OnError	+= new ErrorDelegate(Channel_OnError);

					if(driver  != null)
					{
						// The channel is switched to the controlling host before the driver is
						// started.
						m_channel_info.Channel.Host = HostType.Controlling; 
						driver.InitDriver(null);

						if(m_channel_error_during_detection == null)
						{
							UpdaterItemsList list = PrepareDetectionList();
							try
							{
								ArrayList result_list = new ArrayList();
								// Both edit boxes are of type Byte, so the range is limited to
								// 0–255.
								byte search_start = (byte) nmFrom.Value;
								byte search_end   = (byte) nmTo.Value; 

								using (ProgressDetectionForm ft = new ProgressDetectionForm(this))
								{
									ft.pbDeviceDetection.Minimum = search_start;
									ft.pbDeviceDetection.Value   = search_start;
									ft.pbDeviceDetection.Maximum = search_end;
									ft.lbLastFound.Text			 = "";
									ft.Show();

									// An int counter is used because a byte counter would wrap
									// from 255 to 0 and never leave the loop when To is 255.
									for(int i = search_start; i <= search_end; i++)
									{
										driver.RegisterData(list);

										ft.pbDeviceDetection.Value = i;
										ft.lbAddress.Text          = XmlConvert.ToString(i);
										// Lets the progress form repaint and handle a cancel
										// click. The DialogResult check right after acts on that
										// click before the next address is polled.
										Application.DoEvents();
								
										if(ft.DialogResult != DialogResult.None) break;
										// The items are retargeted and reset first, and then only
										// item 0 is polled; its six registers cover registers 0 to
										// 5.
										SetModuleAddressesInList(list, (byte) i);
										driver.UpdateItem(list[0]);
								
										DetectedDevice device = GetDevice(driver, list);
										if(device != null)
										{
											ft.lbLastFound.Text = string.Format("[{0}] {1}", device.Address, device.Device);
											result_list.Add(device);
										}
									}
								}

								return result_list;
							}
							finally
							{
								// Runs on normal return, cancel or exception, so the driver is
								// never left running after a scan.
								driver.StopDriver();
							}
						}
						else
							MessageBox.Show(m_channel_error_during_detection, 
								"JalmeDor AlvoTix",
								MessageBoxButtons.OK,
								MessageBoxIcon.Error,
								MessageBoxDefaultButton.Button1);
					}
				}
				finally
				{
					// Delegates compare equal by target and method, so this new delegate removes
					// the handler added above.
					m_channel_info.Channel.OnError -= new ErrorDelegate(Channel_OnError);
				}
			}

			return null;
		}

		/// <summary>
		/// Records only the message. If the channel raises several errors, the last one wins.
		/// </summary>
		private void Channel_OnError(IDataUpdateChannel channel, Exception exception)
		{
			m_channel_error_during_detection = exception.Message;
		}

		/// <summary>
		/// Static, so the range survives between dialog instances in the same process. The defaults
		/// 0 and 50 match the designer text.
		/// </summary>
		static byte mNmFrom = 0;
		static byte mNmTo   = 50;
		private void btDetectDevices_Click(object sender, System.EventArgs e)
		{
			// The grid is cleared first so that old rows disappear. A null result from
			// DetectDevices leaves the grid empty.
			dgFoundBoxes.DataSource = null;
			ArrayList found = DetectDevices();
			dgFoundBoxes.DataSource = found;
		}

		/// <summary>
		/// Acts only on the first selected row. The driver is passed as null when the channel's
		/// driver is not a ModbusUpdateDriver.
		/// </summary>
		private void btSetupDevice_Click(object sender, System.EventArgs e)
		{
			if(dgFoundBoxes.SelectedItems.Count > 0)
			{
				GridEXSelectedItem item = dgFoundBoxes.SelectedItems[0];
				DetectedDevice device = item.GetRow().DataRow as DetectedDevice;
				if(device != null)
				{
					using (DeviceSetupForm dsf = new DeviceSetupForm(device, m_channel_info.Driver as ModbusUpdateDriver))
						dsf.ShowDialog();
				}
			}
		}

		private void btSetAnalogRanges_Click(object sender, System.EventArgs e)
		{
			SetAnalogRanges();
		}

		/// <summary>
		/// Requires at least one checked row. For every checked DetectedDevice it walks every
		/// configured device and chooses a setter by device type. The station number test inside
		/// each setter skips pairs that do not match. After the loop it runs detection again to
		/// refresh the grid.
		/// </summary>
		private void SetAnalogRanges()
		{
			Janus.Windows.GridEX.GridEXRow[] checked_rows = dgFoundBoxes.GetCheckedRows();
			if(checked_rows == null || checked_rows.Length <= 0)
			{
				MessageBox.Show("No devices selected - you must select devices that you want to set.",
					"JalmeDor AlvoTix",
					MessageBoxButtons.OK,
					MessageBoxIcon.Information,
					MessageBoxDefaultButton.Button1);
				return;
			}

			if(m_channel_info != null)
			{
				ModbusUpdateDriver driver = m_channel_info.Driver as ModbusUpdateDriver;

				try
				{
					m_channel_error_during_detection = null;
					m_channel_info.Channel.OnError	+= new ErrorDelegate(Channel_OnError);

					if(driver  != null)
					{
						m_channel_info.Channel.Host = HostType.Controlling; 
						driver.InitDriver(null);

						if(m_channel_error_during_detection == null)
						{
							ModbusHWAddress write_enabler_hw;
							ModbusHWAddress range_setter_hw1;
							ModbusHWAddress range_setter_hw2;
							// analog_list holds [0] the write enabler, [1] a setter for register 4
							// and [2] a setter for register 5. The out parameters are the same
							// address objects the items hold, so setting their StationNumber
							// retargets the items in place.
							UpdaterItemsList analog_list = PrepareAnalogRangeSetterList(out write_enabler_hw, out range_setter_hw1, out range_setter_hw2);

							ModbusHWAddress mxioSetter1;
							ModbusHWAddress mxioSetter2;
							ModbusHWAddress mxioSetter3;
							ModbusHWAddress mxioSetter4;
							// mxio_list reuses the same write-enabler variable as its item 0 and
							// adds setters for registers 6 to 9.
							UpdaterItemsList mxio_list = PrepareMxioAnalogRangeSetterList(analog_list[0].CommVariable, out mxioSetter1, out mxioSetter2, out mxioSetter3, out mxioSetter4);

							try
							{
								System.Collections.Generic.List<DeviceToolsAndVariables> devices = m_hw_editor_automation.GetAllDevicesOnChannel();
								if (devices != null)
								{
									for(int drow_index = 0; drow_index < checked_rows.Length; drow_index++)
									{
										DetectedDevice detected = checked_rows[drow_index].DataRow as DetectedDevice;
                                            
										if(detected != null)
										{
											for(int device_index = 0; device_index < devices.Count; device_index++ )
											{
												M500	m500	= devices[device_index].DeviceTool as M500;
												M504	m504	= devices[device_index].DeviceTool as M504;
												M550	m550	= devices[device_index].DeviceTool as M550;
												M560	m560	= devices[device_index].DeviceTool as M560;
												M580	m580	= devices[device_index].DeviceTool as M580;
												M610	m610	= devices[device_index].DeviceTool as M610;
												M620	m620	= devices[device_index].DeviceTool as M620;
												MMIO	mmio	= devices[device_index].DeviceTool as MMIO;
												MLIO	mlio	= devices[device_index].DeviceTool as MLIO;

												// M620, MMIO and M504 get 4 range channels; the
												// other types here get 8. MMIO's channels start at
												// ConnectedVariables index 11, the others at 0. For
												// example, MMIO uses indexes 11 to 14 and one setter
												// register, while M500 uses 0 to 7 and two.
												if (m500 != null || 
													m504 != null || 
													m550 != null || 
													m560 != null || 
													m580 != null || 
													m610 != null || 
													m620 != null || 
													mmio != null) 
												{
                                                    driver.RegisterData(analog_list);
                                                    SetRangesM500_M504_M550_M560_M580_M610_M620_MMIO(m620!=null||mmio!=null||m504!=null?4:8, mmio!=null?11:0, driver, detected.Address, devices[device_index].DeviceTool.GetType().Name, devices[device_index], analog_list, write_enabler_hw, range_setter_hw1, range_setter_hw2);
												}
												else if(mlio != null)
												{
													// Shown once for each checked row and each MLIO on
													// the channel, without any address check.
													MessageBox.Show("MLIO ranges are configured by HW switches on board. Check documentation.",
														"JalmeDor AlvoTix",
														MessageBoxButtons.OK,
														MessageBoxIcon.Information,
														MessageBoxDefaultButton.Button1);
												}
												else
												{
													MCIO mcio = devices[device_index].DeviceTool as MCIO;
													MCIO2 mcio2 = devices[device_index].DeviceTool as MCIO2;
													if(mcio != null || mcio2 != null)
													{
                                                        driver.RegisterData(analog_list);
                                                        SetRangesMCIO(driver, detected.Address, devices[device_index], analog_list, write_enabler_hw, range_setter_hw1, range_setter_hw2);
													}
													else
													{
														MXIO mxio = devices[device_index].DeviceTool as MXIO;

														if(mxio != null)
														{
                                                            // The MXIO list is registered in place of
                                                            // analog_list because it carries four setter
                                                            // registers.
                                                            driver.RegisterData(mxio_list);
															SetRangesMXIO(driver, detected.Address, mxio, devices[device_index], mxio_list, write_enabler_hw, mxioSetter1, mxioSetter2, mxioSetter3, mxioSetter4);
														}
													}
												}
											}
										}
									}
								}
                                                     
								// Runs a full new scan with its own progress form and driver start
								// and stop, so the grid shows the devices as they are now.
								btDetectDevices_Click(null, null);
							}
							finally
							{
								driver.StopDriver();
							}
						}
						else
							MessageBox.Show(m_channel_error_during_detection, 
								"JalmeDor AlvoTix",
								MessageBoxButtons.OK,
								MessageBoxIcon.Error,
								MessageBoxDefaultButton.Button1);
					}
				}
				finally
				{
					m_channel_info.Channel.OnError -= new ErrorDelegate(Channel_OnError);
				}
			}
		}

		/// <summary>
		/// The write enabler comes from DeviceSetupForm.CreateWriteEnabler. Both setters start with
		/// station 0, and callers set the station number on the returned addresses before writing.
		/// </summary>
		private UpdaterItemsList PrepareAnalogRangeSetterList(out ModbusHWAddress write_enabler_hw, out ModbusHWAddress range_setter_hw1, out ModbusHWAddress range_setter_hw2)
		{
			UpdaterItemsList list = new UpdaterItemsList();

			CommunicationVariable w = DeviceSetupForm.CreateWriteEnabler(0);
			UpdaterItem i = new UpdaterItem(w);
			list.Add(i);
			write_enabler_hw = w.CommunicationParameters as ModbusHWAddress;
			range_setter_hw1 = CreateSetter(4, list);
			range_setter_hw2 = CreateSetter(5, list);
			return list;
		}

        private UpdaterItemsList PrepareMxioAnalogRangeSetterList(CommunicationVariable write_enabler_hw, out ModbusHWAddress mxioSetter1, out ModbusHWAddress mxioSetter2, out ModbusHWAddress mxioSetter3, out ModbusHWAddress mxioSetter4)
        {
            UpdaterItemsList list = new UpdaterItemsList();

            UpdaterItem i = new UpdaterItem(write_enabler_hw);
            list.Add(i);
            mxioSetter1 = CreateSetter(6, list);
            mxioSetter2 = CreateSetter(7, list);
            mxioSetter3 = CreateSetter(8, list);
            mxioSetter4 = CreateSetter(9, list);
            return list;
        }

        /// <summary>
        /// Creates a read-write Int64 item that writes with WriteMultipleRegisters starting at the
        /// given register. The item is appended to the list, and its address object is returned so
        /// the caller can set the station later.
        /// </summary>
        private static ModbusHWAddress CreateSetter(int address, UpdaterItemsList list)
        {
            Int64CommunicationVariable comm = new Int64CommunicationVariable("range_id", "", ValueAccess.ReadWrite, 0);
            UpdaterItem i = new UpdaterItem(comm);
            ModbusHWAddress hw = new ModbusHWAddress();
            hw.StationNumber = 0;
            hw.WriteFunctionCode = FunctionCode.WriteMultipleRegisters;
            hw.WriteStartingAddress = address;
            i.CommVariable.CommunicationParameters = hw; 
            list.Add(i);
            return hw;
        }

        /// <summary>
        /// Requires at least baseIndex + numberOfVariables connected variables. The variable at
        /// baseIndex must carry the detected station number, or nothing is written. The range codes
        /// of four channels share one setter value, 4 bits each: codes 1,2,0,3 give 1 | 2&lt;&lt;4
        /// | 0&lt;&lt;8 | 3&lt;&lt;12 = 0x3021. Each code therefore has to fit in 0–15.
        /// </summary>
        private void SetRangesM500_M504_M550_M560_M580_M610_M620_MMIO(int numberOfVariables, int baseIndex, ModbusUpdateDriver driver, int address, string moduleType, DeviceToolsAndVariables dtv, UpdaterItemsList updater_list, ModbusHWAddress write_enabler_hw, ModbusHWAddress setter_1_hw, ModbusHWAddress setter_2_hw)
        {
            if (dtv.ConnectedVariables != null && dtv.ConnectedVariables.Count >= numberOfVariables + baseIndex)
            {
                ModbusHWAddress address1 = dtv.ConnectedVariables[baseIndex].CommunicationParameters as ModbusHWAddress;
                if (address1.StationNumber == address)
                {
                    write_enabler_hw.StationNumber = address1.StationNumber;
                    setter_1_hw.StationNumber      = address1.StationNumber;
                    setter_2_hw.StationNumber      = address1.StationNumber;
                    // Arms the write enabler. WriteItems writes it before every setter.
                    updater_list[0].CommVariable.SetBoolValue(ValueSelection.WriteRequest, true, RuntimeValueAttributes.NowAndGood, ValueTransformation.Inverse);

                    int setter_value = 0;
                    for (int i = 0; i < numberOfVariables; i++)
                    {
                        // Each group of four channels starts a new register value.
                        if ((i % 4) == 0)
                            setter_value = 0;
                        DoubleCommunicationVariable dcv = dtv.ConnectedVariables[baseIndex+i] as DoubleCommunicationVariable;
                        if (dcv != null)
                        {
                            ModbusHWAddress range_address = dcv.CommunicationParameters as ModbusHWAddress;
                            if (range_address != null)
                            {
                                int range;
                                string range_text;
                                CommonFunctions.GetDeviceExtensionFromTheAddress(range_address, out range, out range_text);
                                // A channel that is not a double variable or has no Modbus address
                                // adds nothing, which leaves its 4-bit field at 0.
                                setter_value |= range << ((i % 4) * 4);
                            }
                        }
                        // Only the fourth channel of a group stores the packed value, in setter 1
                        // + i/4. A partial last group would not be stored, but the counts passed
                        // here are 4 or 8.
                        if ((i % 4) == (4 - 1))
                            updater_list[1 + (i / 4)].CommVariable.SetInt64Value(ValueSelection.WriteRequest, setter_value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Inverse);
                    }

                    // Rounds up to whole registers: 8 channels give 2 writes and 4 channels give
                    // 1.
                    int update_count = numberOfVariables / 4;
                    if ((numberOfVariables % 4) > 0) update_count++;
                    bool write_result = WriteItems(driver, updater_list, update_count);
                    if (write_result)
                    {
                        string message =
                            string.Format("[{0}] {1} ranges successfully set. Reboot the device to take changes into account.",
                            address1.StationNumber, moduleType);

                        // For MMIO, the success text is shown in a dialog that also reminds the
                        // user to check the jumpers.
                        if (moduleType == typeof(MMIO).Name)
                        {
                            message += "\r\n\r\nDo not forget to check the jumpers according to your settings.";
                            using (MMIOJumperSettingsMessageBox mmio_settings = new MMIOJumperSettingsMessageBox(message))
                                mmio_settings.ShowDialog(this);
                        }
                        else
                        {
                            MessageBox.Show(message,
                            "JalmeDor AlvoTix",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information,
                            MessageBoxDefaultButton.Button1);
                        }
                    }
                    else
                    {
                        string message = string.Format("[{0}] {1} ranges could not be set.",
                            address1.StationNumber, moduleType);

                        MessageBox.Show(message,
                            "JalmeDor AlvoTix",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button1);
                    }
                }
            }
        }

		/// <summary>
		/// Writes the enabler and then setter i + 1, count times. For count 2 the order is enabler,
		/// setter 1, enabler, setter 2. Because of &amp;=, every write is still attempted after a
		/// failure, and any failure makes the result false. The list must hold at least count + 1
		/// items.
		/// </summary>
		private static bool WriteItems(ModbusUpdateDriver driver, UpdaterItemsList updater_list, int count)
		{
			bool write_result = true;
			for(int i = 0; i < count; i++)
			{
				write_result &= driver.WriteItem(updater_list[0]);
				write_result &= driver.WriteItem(updater_list[i + 1]);
			}
			return write_result;
		}

		/// <summary>
		/// MCIO ranges come from ConnectedVariables 16 to 23 and go into two registers (4 and 5).
		/// The guard checks only that the list is non-empty, while index 16 onward is read.
		/// </summary>
		private void SetRangesMCIO(ModbusUpdateDriver driver, int address, DeviceToolsAndVariables dtv, UpdaterItemsList updater_list, ModbusHWAddress write_enabler_hw, ModbusHWAddress setter_1_hw, ModbusHWAddress setter_2_hw)
		{
			if(dtv.ConnectedVariables != null && dtv.ConnectedVariables.Count > 0)
			{
				ModbusHWAddress address1 = dtv.ConnectedVariables[16].CommunicationParameters as ModbusHWAddress;
				if(address1.StationNumber == address)
				{
					write_enabler_hw.StationNumber = address1.StationNumber;
					setter_1_hw.StationNumber      = address1.StationNumber;
					setter_2_hw.StationNumber      = address1.StationNumber;
					updater_list[0].CommVariable.SetBoolValue(ValueSelection.WriteRequest, true, RuntimeValueAttributes.NowAndGood, ValueTransformation.Inverse);
					
					int setter_value = 0;
					for(int i = 0; i < 8; i++)
					{
						if((i % 4) == 0) 
							setter_value = 0;
						DoubleCommunicationVariable dcv = dtv.ConnectedVariables[16 + i] as DoubleCommunicationVariable;
						if(dcv != null)
						{
							ModbusHWAddress range_address = dcv.CommunicationParameters as ModbusHWAddress;
							if(range_address != null)
							{
								int range;
								string range_text;
								CommonFunctions.GetDeviceExtensionFromTheAddress(range_address, out range, out range_text);
								setter_value |= range << ((i % 4) * 4);
							}
						}
						if((i % 4) == (4 - 1))
							updater_list[1 + (i/4)].CommVariable.SetInt64Value(ValueSelection.WriteRequest, setter_value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Inverse);
					}

					bool write_result = WriteItems(driver, updater_list, 2);
					if(write_result)
					{
						MessageBox.Show(string.Format("[{0}] MCIO ranges successfully set. Reboot the device to take changes into account.", address1.StationNumber), 
							"JalmeDor AlvoTix",
							MessageBoxButtons.OK,
							MessageBoxIcon.Information,
							MessageBoxDefaultButton.Button1);
					}
					else
					{
						MessageBox.Show(string.Format("[{0}] MCIO ranges could not be set.", address1.StationNumber), 
							"JalmeDor AlvoTix",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button1);
					}
				}
			}
		}

		/// <summary>
		/// MXIO ranges come from ConnectedVariables 64 to 79 and go into four registers (6 to 9)
		/// through mxio_list. The station test uses index 64.
		/// </summary>
		private void SetRangesMXIO(ModbusUpdateDriver driver, int address, MXIO mxio, DeviceToolsAndVariables dtv, UpdaterItemsList updater_list, ModbusHWAddress write_enabler_hw, ModbusHWAddress mxioSetter1, ModbusHWAddress mxioSetter2, ModbusHWAddress mxioSetter3, ModbusHWAddress mxioSetter4)
		{
			if(dtv.ConnectedVariables != null && dtv.ConnectedVariables.Count > 0)
			{
				ModbusHWAddress address1 = dtv.ConnectedVariables[64].CommunicationParameters as ModbusHWAddress;                                                    
				if(address1.StationNumber == address)
				{
					// address1.StationNumber was just checked to equal address, so using address
					// gives the same station.
					write_enabler_hw.StationNumber = (byte) address;
					mxioSetter1.StationNumber      = (byte) address;
					mxioSetter2.StationNumber      = (byte) address;
					mxioSetter3.StationNumber      = (byte) address;
					mxioSetter4.StationNumber      = (byte) address;
					updater_list[0].CommVariable.SetBoolValue(ValueSelection.WriteRequest, true, RuntimeValueAttributes.NowAndGood, ValueTransformation.Inverse);
					
					int setter_value = 0;
					for(int i = 0; i < 16; i++) 
					{
						if((i % 4) == 0) 
							setter_value = 0;
						DoubleCommunicationVariable dcv = dtv.ConnectedVariables[64 + i] as DoubleCommunicationVariable;
						if(dcv != null)
						{
							ModbusHWAddress range_address = dcv.CommunicationParameters as ModbusHWAddress;
							if(range_address != null)
							{
								int range;
								string range_text;
								CommonFunctions.GetDeviceExtensionFromTheAddress(range_address, out range, out range_text);
								setter_value |= range << ((i % 4) * 4);
							}
						}
						if((i % 4) == (4 - 1))
							updater_list[1 + (i/4)].CommVariable.SetInt64Value(ValueSelection.WriteRequest, setter_value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Inverse);
					}

					// Four enabler and setter pairs, one for each register 6 to 9.
					bool write_result = WriteItems(driver, updater_list, 4);
					if(write_result)
					{
						MessageBox.Show(string.Format("[{0}] MXIO ranges successfully set. Reboot the device to take changes into account.", address1.StationNumber), 
							"JalmeDor AlvoTix",
							MessageBoxButtons.OK,
							MessageBoxIcon.Information,
							MessageBoxDefaultButton.Button1);
					}
					else
					{
						MessageBox.Show(string.Format("[{0}] MXIO ranges could not be set.", address1.StationNumber), 
							"JalmeDor AlvoTix",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button1);
					}
				}
			}
		}

		/// <summary>
		/// The button's DialogResult is OK, so the dialog closes on click. Setting None here keeps
		/// it open when no row is checked.
		/// </summary>
		private void btAddDevices_Click(object sender, System.EventArgs e)
		{
			if(dgFoundBoxes.GetCheckedRows().Length == 0)
			{
				MessageBox.Show("No devices have been selected. Use the check row to select the devices that should be added.",
					"JalmeDor AlvoTix",
					MessageBoxButtons.OK,
					MessageBoxIcon.Information,
					MessageBoxDefaultButton.Button1);
				DialogResult = DialogResult.None;
			}
		}

		/// <summary>
		/// Saves the current range so the next instance of the dialog starts with it.
		/// </summary>
		private void CaldelioSpecialFunctionsForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			mNmFrom = (byte) nmFrom.Value;
			mNmTo   = (byte) nmTo.Value;
		}
	}
}
