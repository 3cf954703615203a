/*
 * Shows a fixed-size dialog with three sorted list boxes for what the IDE automation object
 * reports as installed: function block libraries, communication channels and communication
 * drivers. The constructor builds the controls, keeps the automation reference and fills every
 * list once. No other shown code refills the lists. The OK button is both the accept and the
 * cancel button, so Enter and Escape both close the dialog with OK.
 */
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.AlvoTix.IDE.Automation;

namespace RALROVO.AlvoTix.IDE
{
	public class InstalledComponentsForm : Form
	{
		IIDEAutomation m_ide_automation;

		private Button btOK;
		private GroupBox gbFunctionBlocks;
		private ListBox lbFunctionBlocks;
		private GroupBox gbCommChannels;
		private ListBox lbCommChannels;
		private GroupBox gbCommDrivers;
		private ListBox lbCommDrivers;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public InstalledComponentsForm(IIDEAutomation ide_automation)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must be set before FillControls, because each fill method reads its collection from
			// this reference.
			m_ide_automation = ide_automation;

			FillControls();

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
			this.btOK = new System.Windows.Forms.Button();
			this.gbFunctionBlocks = new System.Windows.Forms.GroupBox();
			this.lbFunctionBlocks = new System.Windows.Forms.ListBox();
			this.gbCommChannels = new System.Windows.Forms.GroupBox();
			this.lbCommChannels = new System.Windows.Forms.ListBox();
			this.gbCommDrivers = new System.Windows.Forms.GroupBox();
			this.lbCommDrivers = new System.Windows.Forms.ListBox();
			this.gbFunctionBlocks.SuspendLayout();
			this.gbCommChannels.SuspendLayout();
			this.gbCommDrivers.SuspendLayout();
			this.SuspendLayout();
			// 
			// btOK
			// 
			this.btOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(434, 210);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 23);
			this.btOK.TabIndex = 0;
			this.btOK.Text = "OK";
			// 
			// gbFunctionBlocks
			// 
			this.gbFunctionBlocks.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left)));
			this.gbFunctionBlocks.Controls.Add(
				this.lbFunctionBlocks);
			this.gbFunctionBlocks.Location = new System.Drawing.Point(8, 8);
			this.gbFunctionBlocks.Name = "gbFunctionBlocks";
			this.gbFunctionBlocks.Size = new System.Drawing.Size(160, 192);
			this.gbFunctionBlocks.TabIndex = 3;
			this.gbFunctionBlocks.TabStop = false;
			this.gbFunctionBlocks.Text = "Function blocks";
			// 
			// lbFunctionBlocks
			// 
			this.lbFunctionBlocks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbFunctionBlocks.Location = new System.Drawing.Point(3, 16);
			this.lbFunctionBlocks.Name = "lbFunctionBlocks";
			this.lbFunctionBlocks.Size = new System.Drawing.Size(154, 173);
			this.lbFunctionBlocks.Sorted = true;
			this.lbFunctionBlocks.TabIndex = 1;
			// 
			// gbCommChannels
			// 
			this.gbCommChannels.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left)));
			this.gbCommChannels.Controls.Add(
				this.lbCommChannels);
			this.gbCommChannels.Location = new System.Drawing.Point(344, 8);
			this.gbCommChannels.Name = "gbCommChannels";
			this.gbCommChannels.Size = new System.Drawing.Size(160, 192);
			this.gbCommChannels.TabIndex = 4;
			this.gbCommChannels.TabStop = false;
			this.gbCommChannels.Text = "Communication channels";
			// 
			// lbCommChannels
			// 
			this.lbCommChannels.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbCommChannels.Location = new System.Drawing.Point(3, 16);
			this.lbCommChannels.Name = "lbCommChannels";
			this.lbCommChannels.Size = new System.Drawing.Size(154, 173);
			this.lbCommChannels.Sorted = true;
			this.lbCommChannels.TabIndex = 3;
			// 
			// gbCommDrivers
			// 
			this.gbCommDrivers.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left)));
			this.gbCommDrivers.Controls.Add(
				this.lbCommDrivers);
			this.gbCommDrivers.Location = new System.Drawing.Point(176, 8);
			this.gbCommDrivers.Name = "gbCommDrivers";
			this.gbCommDrivers.Size = new System.Drawing.Size(160, 192);
			this.gbCommDrivers.TabIndex = 5;
			this.gbCommDrivers.TabStop = false;
			this.gbCommDrivers.Text = "Communication drivers";
			// 
			// lbCommDrivers
			// 
			this.lbCommDrivers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbCommDrivers.Location = new System.Drawing.Point(3, 16);
			this.lbCommDrivers.Name = "lbCommDrivers";
			this.lbCommDrivers.Size = new System.Drawing.Size(154, 173);
			this.lbCommDrivers.Sorted = true;
			this.lbCommDrivers.TabIndex = 2;
			// 
			// InstalledComponentsForm
			// 
			this.AcceptButton = this.btOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btOK;
			this.ClientSize = new System.Drawing.Size(514, 239);
			this.Controls.Add(
				this.gbCommDrivers);
			this.Controls.Add(
				this.gbCommChannels);
			this.Controls.Add(
				this.gbFunctionBlocks);
			this.Controls.Add(
				this.btOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InstalledComponentsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Installed components";
			this.gbFunctionBlocks.ResumeLayout(false);
			this.gbCommChannels.ResumeLayout(false);
			this.gbCommDrivers.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		void FillFunctionBlocks()
		{
			// Clearing first means a second fill replaces the entries rather than duplicating
			// them.
			lbFunctionBlocks.Items.Clear();
			foreach (EvaluationEngine.FBD.BoxLibrary box_lib in m_ide_automation.BoxPlugins)
			{
				lbFunctionBlocks.Items.Add(box_lib.LibraryAccessor.LibraryName);
			}
		}

		void FillCommChannels()
		{
			lbCommChannels.Items.Clear();

			foreach (DictionaryEntry de in m_ide_automation.HWChannels)
			{
				// Entries whose value is not a ChannelInfo fail the cast and are skipped without
				// notice.
				JalmeDor.SCADA.Runtime.Shared.Channels.ChannelsManager.ChannelInfo channel_info =
					de.Value as JalmeDor.SCADA.Runtime.Shared.Channels.ChannelsManager.ChannelInfo;
				if (channel_info != null)
				{
					lbCommChannels.Items.Add(channel_info.FactoryInstance.Description);
				}
			}
		}

		void FillCommDrivers()
		{
			lbCommDrivers.Items.Clear();

			foreach (DictionaryEntry de in m_ide_automation.HWDrivers)
			{
				// Uses the same skip-on-failed-cast rule as channels, but lists the factory's
				// DriverDescription.
				JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager.DriverInfo driver_info =
					de.Value as JalmeDor.SCADA.Runtime.Shared.Drivers.DriversManager.DriverInfo;
				if (driver_info != null)
				{
					lbCommDrivers.Items.Add(driver_info.FactoryInstance.DriverDescription);
				}
			}
		}

		void FillControls()
		{
			FillFunctionBlocks();
			FillCommChannels();
			FillCommDrivers();
		}
	}
}
