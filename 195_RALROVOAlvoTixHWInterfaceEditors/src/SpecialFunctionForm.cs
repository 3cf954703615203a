/*
 * Dialog of special functions for one Landis channel. It checks each communication variable of the
 * channel against the driver's ADR text files and rewrites the variable's telegram type and
 * numeric address from the matching ADR line. Each variable that fails is listed as a ListItem
 * that carries its LandisHWAddress. A double-click or the edit button reads that address back and
 * opens it in LandisAddressForm. The ChannelInfo given to the constructor is the shared state both
 * paths read.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using RALROVO.AlvoTix.Engine.Shared;
using static RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Landis;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Landis
{
	/// <summary>
	/// Special functions of the channel.
	/// </summary>
	public class SpecialFunctionForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		#region Fabric

		/// <summary>
		/// Resources use.
		/// </summary>
		/// <param name="disposing">Manual.</param>
        protected override void Dispose(bool disposing)
		{
			// Components are released only on an explicit Dispose, not when called from a
			// finalizer.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer Generated Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btClose = new System.Windows.Forms.Button();
			this.btCheckAddresses = new System.Windows.Forms.Button();
			this.lbLog = new System.Windows.Forms.ListBox();
			this.btEditSelected = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btClose
			// 
			this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btClose.Location = new System.Drawing.Point(431, 202);
			this.btClose.Name = "btClose";
			this.btClose.Size = new System.Drawing.Size(75, 23);
			this.btClose.TabIndex = 0;
			this.btClose.Text = "Close";
			this.btClose.UseVisualStyleBackColor = true;
			// 
			// btCheckAddresses
			// 
			this.btCheckAddresses.Location = new System.Drawing.Point(13, 13);
			this.btCheckAddresses.Name = "btCheckAddresses";
			this.btCheckAddresses.Size = new System.Drawing.Size(158, 23);
			this.btCheckAddresses.TabIndex = 1;
			this.btCheckAddresses.Text = "Check addresses from *.adr";
			this.btCheckAddresses.UseVisualStyleBackColor = true;
			this.btCheckAddresses.Click += new System.EventHandler(this.btCheckAddresses_Click);
			// 
			// lbLog
			// 
			this.lbLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.lbLog.FormattingEnabled = true;
			this.lbLog.Location = new System.Drawing.Point(13, 48);
			this.lbLog.Name = "lbLog";
			this.lbLog.Size = new System.Drawing.Size(493, 147);
			this.lbLog.TabIndex = 2;
			this.lbLog.DoubleClick += new System.EventHandler(this.lbLog_DoubleClick);
			// 
			// btEditSelected
			// 
			this.btEditSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btEditSelected.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btEditSelected.Location = new System.Drawing.Point(13, 201);
			this.btEditSelected.Name = "btEditSelected";
			this.btEditSelected.Size = new System.Drawing.Size(98, 23);
			this.btEditSelected.TabIndex = 0;
			this.btEditSelected.Text = "Edit selected";
			this.btEditSelected.UseVisualStyleBackColor = true;
			this.btEditSelected.Click += new System.EventHandler(this.btEditSelected_Click);
			// 
			// SpecialFunctionForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btClose;
			this.ClientSize = new System.Drawing.Size(518, 237);
			this.Controls.Add(this.lbLog);
			this.Controls.Add(this.btCheckAddresses);
			this.Controls.Add(this.btEditSelected);
			this.Controls.Add(this.btClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SpecialFunctionForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "SpecialFunctionForm";
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="channel_info">Original data.</param>
		public SpecialFunctionForm(ChannelInfo channel_info)
		{
			InitializeComponent();

			// Kept for both the address check and the edit handlers; nothing else is set up here.
			m_channel_info = channel_info;
		}

		#region Generated data
		/// <summary>
		/// Check addresses.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btCheckAddresses_Click(object sender, EventArgs e)
		{
			int all_count = 0;
			int ok_count = 0;
			int error_count = 0;
			try
			{
				// Any cast or file failure from here on ends the scan through the empty catch
				// below, and the summary still shows the counts gathered so far.
				LandisDriver driver = m_channel_info.Driver as LandisDriver;
				LandisDriverParameters pars = driver.DriverParameters as LandisDriverParameters;

				lbLog.Items.Clear();

				// Load adr

				string[] data_adr = new string[pars.AdrFiles.Count];
				// The array position matches LandisHWAddress.AdrIndex, and each file is decoded
				// with the code page named by AdrEncoding.
				for (int i = 0; i < data_adr.Length; i++)
				{
					data_adr[i] = "";
					using (TextReader sr = new StreamReader((string)pars.AdrFiles[i], Encoding.GetEncoding(pars.AdrEncoding)))
					{
						data_adr[i] = sr.ReadToEnd();
						sr.Close();
					}
				}

				// Analize

                foreach (CommunicationVariable cv in m_channel_info.DataList)
				{
					LandisHWAddress address = cv.CommunicationParameters as LandisHWAddress;

					// An AdrIndex outside the loaded files is logged and counted as wrong without
					// searching any text.
					if (address.AdrIndex < 0 || address.AdrIndex >= data_adr.Length)
					{
						lbLog.Items.Add(new ListItem("ERROR, Item '" + cv.Name + "' - not defined ADR", address));
						error_count++;
						all_count++;
						continue;
					}

					string data = data_adr[address.AdrIndex];

					int index_pr = data.IndexOf(address.Pr);
					if (index_pr >= 0)
					{
						int index_sp = data.IndexOf(address.Sp, index_pr);
						// Sp belongs to the partition only if it comes before the next "{" after
						// Pr; when no brace follows, any Sp after Pr is accepted.
						int index_block = data.IndexOf("{",index_pr+1);

						bool good_sp = index_sp >= 0 && (index_block < 0 || index_block > index_sp);
						if (good_sp)
						{
							good_sp = false;
							int pos;
							// Looks for Fn as a whole token: space or tab (or start of text)
							// before it, and space or tab after it unless it ends the text. For
							// example, with Fn "F1" in "xF1 F1 ", the first hit is skipped and the
							// second accepted.
							for (pos = index_sp; pos < data.Length; )
							{
								pos = data.IndexOf(address.Fn, pos);
								if (pos < 0) break;

								if (pos > 0)
								{
									if (data[pos-1] == ' ' || data[pos-1] == '\t') good_sp = true;
								}
								else good_sp = true;

								if (pos + address.Fn.Length < data.Length)
								{
									int pos_2 = pos + address.Fn.Length;
									good_sp = good_sp && (data[pos_2] == ' ' || data[pos_2] == '\t');
								}

								if (good_sp) break;

								pos = pos + address.Fn.Length;
							}

							if (good_sp)
							{
								// tmp keeps the rest of the function's line, from Fn up to but not
								// including "\n".
								string tmp = data.Substring(pos);
								int tmp_pos = data.IndexOf("\n", pos);
								if (tmp_pos >= 0)
								{
									tmp = tmp.Substring(0, tmp_pos - pos);
								}

								// Update telegram type
								TelegramType ttype = TelegramType.None;
								bool delta_time_long = false;
								bool delta_time = false;
								
								delta_time_long = tmp.IndexOf("DELTATIMELONG") >= 0;
								// DELTATIME is tested only when DELTATIMELONG is absent, because
								// the longer keyword contains the shorter one.
								if (!delta_time_long) delta_time = tmp.IndexOf("DELTATIME") >= 0;
								
								int pa = tmp.IndexOf("PAValue");
								int kl = tmp.IndexOf("KLValue");

								// Whichever of PAValue and KLValue comes first supplies the
								// address, and KLValue marks ValueOnly. With neither present,
								// pos_addr stays -1 and only the telegram type is updated.
								int pos_addr = -1;
								if (pa >= 0 && kl >= 0)
								{
									if (pa < kl) 
									{
										pos_addr = pa;
									}
									else
									{
										pos_addr = kl;
										ttype = TelegramType.ValueOnly;
									}
								}
								else if (pa >= 0) 
								{
									pos_addr = pa;
								}
								else 
								{
									pos_addr = kl;
									ttype = TelegramType.ValueOnly;
								}

								if (delta_time_long) ttype = TelegramType.DeltaTimeLong;


								// Example: "KLValue 12 DELTATIME" gives ValueOnly, then
								// ValueRelative. "PAValue 5 DELTATIME" keeps None, then becomes
								// DeltaTimeRelative.
								if (delta_time) 
								{
									if (ttype == TelegramType.None) 
									{
										ttype = TelegramType.DeltaTimeRelative;
									}
									else 
									{
										ttype = TelegramType.ValueRelative;
									}
								}

								if (address.TelegramType != ttype) address.TelegramType = ttype;

								if (pos_addr >= 0) 
								{
									// Skips the seven-letter keyword plus one separator character,
									// then counts consecutive digits. In "KLValue 12", this lands
									// on '1' and reads "12".
									pos_addr += 8;

									tmp.Substring(pos_addr);
									int count = 0;
									for (; pos_addr + count < tmp.Length && (tmp[pos_addr + count] >= '0' && tmp[pos_addr + count] <= '9'); count++);
									
									try
									{
										// With no digits, the empty string fails to convert. The
										// error is logged as a plain string, so that line cannot
										// be opened for editing.
										int new_addr = XmlConvert.ToInt32(tmp.Substring(pos_addr, count));
										if (address.Address != new_addr)
											address.Address = new_addr;
									}
									catch
									{
										lbLog.Items.Add("Error " + cv.Name + " failed to convert address");
									}
								}

								all_count++;
								ok_count++;
								continue;
							}
							lbLog.Items.Add(new ListItem("ERROR, Item '" + cv.Name + "' - not found function in ADR", address));
							error_count++;
							all_count++;
							continue;
						}
						lbLog.Items.Add(new ListItem("ERROR, Item '" + cv.Name + "' - not found block in ADR", address));
						error_count++;
					}
					else
					{
						lbLog.Items.Add(new ListItem("ERROR, Item '" + cv.Name + "' - not found partition in ADR", address));
						error_count++;
					}
                    all_count++;
				}
			}
			catch {}

			// Shown even after an aborted scan. Total counts every variable visited, identified
			// counts those whose function was found.
			MessageBox.Show("Items total: " + all_count + "\nItems identified: " + ok_count + "\nWrong items: " + error_count, "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Open data in editor.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lbLog_DoubleClick(object sender, EventArgs e)
		{
			if (lbLog.SelectedIndex >= 0)
			{
				// Plain string log lines give a null item here and are ignored.
				ListItem item = lbLog.Items[lbLog.SelectedIndex] as ListItem;
				LandisHWAddress address = item != null ? item.Address : null;
				if (address != null)
				{
					LandisDriverParameters pars = m_channel_info.Driver.DriverParameters as LandisDriverParameters;

					// Changes reach the address only when the dialog closes with OK and GetData
					// runs.
					using (LandisAddressForm lhd = new LandisAddressForm(address, pars))
					{
						if (lhd.ShowDialog() == DialogResult.OK)
						{
							lhd.GetData();
						}
					}
				}
			}
		}

		/// <summary>
		/// Edit selected.
		/// </summary>
		/// <param name="sender">Edit button</param>
		/// <param name="e">Arguments</param>
		private void btEditSelected_Click(object sender, EventArgs e)
		{
			// Shares the double-click path, so it also needs a selected ListItem line.
			lbLog_DoubleClick(sender, e);
		}
		#endregion

		#region SpecialFunctionForm members
		/// <summary>
		/// Channel data.
		/// </summary>
		private ChannelInfo m_channel_info;

		/// <summary>
		/// Close Button.
		/// </summary>
		private Button btClose;

        private Button btCheckAddresses;
        private ListBox lbLog;
        private Button btEditSelected;
		#endregion
	}
}
