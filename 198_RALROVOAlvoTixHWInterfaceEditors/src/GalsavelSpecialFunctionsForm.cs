/*
 * Scans a user-chosen range of device addresses on a channel and shows which addresses answered,
 * and with which device code, in a grid. Clicking the detect button calls DetectDevices and binds
 * its result to the grid. DetectDevices opens the channel itself and sends one ASCII request per
 * address. It shows a progress form during the scan and closes the channel when done. Channel
 * errors reach it through an OnError handler that stores the message in a shared field.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.Galsavel
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using static RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

		

	/// <summary>
	/// Summary description for GalsavelSpecialFunctionsForm.
	/// </summary>
	public class GalsavelSpecialFunctionsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btCancel;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmFrom;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btDetectDevices;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmTo;
		private System.Windows.Forms.Button btAddDevices;
		internal Janus.Windows.GridEX.GridEX dgFoundBoxes;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set by Channel_OnError while the handler is attached. DetectDevices resets it to null
		/// before opening, so null means no error was reported during this attempt.
		/// </summary>
		private string m_channel_error_during_detection= null;

		/// <summary>
		/// If this is null, or its Channel is not an IClientDataUpdateChannel, DetectDevices
		/// returns null.
		/// </summary>
		private ChannelInfo m_channel_info = null;

		public GalsavelSpecialFunctionsForm(ChannelInfo channel_info)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_channel_info = channel_info;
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
			Janus.Windows.GridEX.GridEXLayout dgFoundBoxes_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GalsavelSpecialFunctionsForm));
			this.btCancel = new System.Windows.Forms.Button();
			this.btAddDevices = new System.Windows.Forms.Button();
			this.btDetectDevices = new System.Windows.Forms.Button();
			this.nmFrom = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmTo = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.dgFoundBoxes = new Janus.Windows.GridEX.GridEX();
			((System.ComponentModel.ISupportInitialize)(this.dgFoundBoxes)).BeginInit();
			this.SuspendLayout();
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(272, 232);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 6;
			this.btCancel.Text = "Cancel";
			// 
			// btAddDevices
			// 
			this.btAddDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btAddDevices.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btAddDevices.Location = new System.Drawing.Point(120, 232);
			this.btAddDevices.Name = "btAddDevices";
			this.btAddDevices.Size = new System.Drawing.Size(144, 23);
			this.btAddDevices.TabIndex = 5;
			this.btAddDevices.Text = "Add devices to channel";
			// 
			// btDetectDevices
			// 
			this.btDetectDevices.Location = new System.Drawing.Point(224, 8);
			this.btDetectDevices.Name = "btDetectDevices";
			this.btDetectDevices.Size = new System.Drawing.Size(120, 23);
			this.btDetectDevices.TabIndex = 2;
			this.btDetectDevices.Text = "Detect devices";
			this.btDetectDevices.Click += new System.EventHandler(this.btDetectDevices_Click);
			// 
			// nmFrom
			// 
			this.nmFrom.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmFrom.Location = new System.Drawing.Point(120, 9);
			this.nmFrom.Name = "nmFrom";
			this.nmFrom.Size = new System.Drawing.Size(24, 20);
			this.nmFrom.TabIndex = 0;
			this.nmFrom.Text = "0";
			this.nmFrom.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
			this.nmFrom.ValueType = Janus.Windows.GridEX.NumericEditValueType.Byte;
			// 
			// nmTo
			// 
			this.nmTo.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmTo.Location = new System.Drawing.Point(192, 9);
			this.nmTo.Name = "nmTo";
			this.nmTo.Size = new System.Drawing.Size(24, 20);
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
			this.dgFoundBoxes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.dgFoundBoxes.ColumnAutoResize = true;
			dgFoundBoxes_DesignTimeLayout.LayoutString = resources.GetString("dgFoundBoxes_DesignTimeLayout.LayoutString");
			this.dgFoundBoxes.DesignTimeLayout = dgFoundBoxes_DesignTimeLayout;
			this.dgFoundBoxes.GroupByBoxVisible = false;
			this.dgFoundBoxes.Location = new System.Drawing.Point(8, 40);
			this.dgFoundBoxes.Name = "dgFoundBoxes";
			this.dgFoundBoxes.Size = new System.Drawing.Size(336, 184);
			this.dgFoundBoxes.TabIndex = 3;
			// 
			// GalsavelSpecialFunctionsForm
			// 
			this.AcceptButton = this.btCancel;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(354, 263);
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
			this.Name = "GalsavelSpecialFunctionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Caldelio configuration functions";
			((System.ComponentModel.ISupportInitialize)(this.dgFoundBoxes)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Returns the DetectedDevice list, or null when there is no usable channel, the channel
		/// was already open, or opening reported an error, which is shown in a message box.
		/// </summary>
		private ArrayList DetectDevices()
		{
			if(m_channel_info!=null)
			{
				IClientDataUpdateChannel channel = m_channel_info.Channel as IClientDataUpdateChannel;

				if(channel!=null)
				{
					channel.Host = HostType.Client;

					m_channel_error_during_detection = null;

					// Attached before Open so that errors raised while opening are recorded; the
					// outer finally detaches it on every path.
					channel.OnError += new ErrorDelegate(Channel_OnError);
					try
					{
						if(!channel.Opened)
						{

							// Exceptions thrown by Open are swallowed; only errors reported
							// through OnError stop the scan.
							try
							{
								channel.Open();
							}
							catch 
							{

							}

							if(m_channel_error_during_detection==null)
							{
								try
								{
									ArrayList detected_devices = new ArrayList();

									byte[] buffer = new byte[256];
									byte low_address = (byte)nmFrom.Value;
									byte high_address = (byte)nmTo.Value;

									using(ProgressDetectionForm pdf = new ProgressDetectionForm(this))
									{
										pdf.pbDeviceDetection.Minimum = low_address;
										pdf.pbDeviceDetection.Value = low_address;

										pdf.pbDeviceDetection.Maximum = high_address;
										pdf.lbLastFound.Text = "";

										pdf.Show();

										// From 0 to 50 this probes 51 addresses; if From is
										// greater than To, the loop never runs and an empty list
										// is returned.
										for(int addrs = low_address; addrs<=high_address;addrs++)
										{
											pdf.pbDeviceDetection.Value = addrs;
											pdf.lbAddress.Text = (addrs).ToString();

											// Lets the progress form repaint and handle its
											// buttons; any DialogResult set there ends the scan
											// and keeps the devices found so far.
											Application.DoEvents();

											if(pdf.DialogResult!=DialogResult.None)
												break;

											// For example, address 10 gives "$0AM\r".
											string request = string.Format("${0:X2}M\r", addrs);
											byte[] bytes = System.Text.Encoding.ASCII.GetBytes(request);

											// Clears leftover bytes so an earlier reply is not
											// read as this address's answer.
											channel.ClearInput();
											channel.Write(bytes, 0, bytes.Length);
											// Waits up to 100 ms for 8 bytes; a shorter read
											// counts as no device.
											int readed = channel.ReadBlock(buffer, 0, 8, TimeSpan.FromMilliseconds(100));

											if(readed==8)
											{
												if(buffer[0]=='!' && buffer[7]=='\r')
												{
													// The reply is laid out as '!', two hex address
													// digits, four hex device digits, '\r'. For example,
													// "!0A00FF\r" gives address 10 and device 255.
													int address = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(buffer, 1, 2), 16);
													int device = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(buffer, 3, 4), 16);

													DetectedDevice det = new DetectedDevice(Convert.ToByte(address), device);

													detected_devices.Add(det);
													pdf.lbLastFound.Text = string.Format("[{0}] {1}", det.Address, det.Device);
												}
											}
										}
									}
									return detected_devices;
								}
								finally
								{
									// Runs on a normal return, a cancel, or an exception while
									// parsing.
									channel.Close();
								}
							}
							else MessageBox.Show(m_channel_error_during_detection, "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
					finally
					{
						channel.OnError -= new ErrorDelegate(Channel_OnError);
					}
				}
			}
			return null;
		}

		private void Channel_OnError(IDataUpdateChannel channel, Exception exception)
		{
			// Only the latest message is kept.
			m_channel_error_during_detection = exception.Message;
		}

		private void btDetectDevices_Click(object sender, System.EventArgs e)
		{
			ArrayList devs = DetectDevices();

			// Each click replaces the grid's data source, including with null.
			dgFoundBoxes.DataSource = devs;
		}
	}
}
