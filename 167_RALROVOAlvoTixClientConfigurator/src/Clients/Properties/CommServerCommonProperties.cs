/*
 * Provides a panel with one text box for a variable-mapping configuration file path and a browse
 * button that fills it from an open-file dialog. The text box is internal, so other code in the
 * same assembly can read or set the path directly.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients.Properties
{
	public class CommServerCommonProperties : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox gbWebServerSettings;
		private System.Windows.Forms.Button btOpenVariableMappingConfigfile;
		internal System.Windows.Forms.TextBox tbVariableMappingConfigFile;
		private System.Windows.Forms.Label label9;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CommServerCommonProperties()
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
			this.gbWebServerSettings = new System.Windows.Forms.GroupBox();
			this.btOpenVariableMappingConfigfile = new System.Windows.Forms.Button();
			this.tbVariableMappingConfigFile = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.gbWebServerSettings.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbWebServerSettings
			// 
			this.gbWebServerSettings.Controls.AddRange(new System.Windows.Forms.Control[] {
																							  this.btOpenVariableMappingConfigfile,
																							  this.tbVariableMappingConfigFile,
																							  this.label9});
			this.gbWebServerSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbWebServerSettings.Location = new System.Drawing.Point(0, 0);
			this.gbWebServerSettings.Name = "gbWebServerSettings";
			this.gbWebServerSettings.Size = new System.Drawing.Size(496, 384);
			this.gbWebServerSettings.TabIndex = 3;
			this.gbWebServerSettings.TabStop = false;
			this.gbWebServerSettings.Text = "Communication server settings";
			// 
			// btOpenVariableMappingConfigfile
			// 
			this.btOpenVariableMappingConfigfile.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right));
			this.btOpenVariableMappingConfigfile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btOpenVariableMappingConfigfile.Location = new System.Drawing.Point(432, 40);
			this.btOpenVariableMappingConfigfile.Name = "btOpenVariableMappingConfigfile";
			this.btOpenVariableMappingConfigfile.Size = new System.Drawing.Size(40, 23);
			this.btOpenVariableMappingConfigfile.TabIndex = 10;
			this.btOpenVariableMappingConfigfile.Text = "...";
			this.btOpenVariableMappingConfigfile.Click += new System.EventHandler(this.btOpenVariableMappingConfigfile_Click);
			// 
			// tbVariableMappingConfigFile
			// 
			this.tbVariableMappingConfigFile.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right));
			this.tbVariableMappingConfigFile.Location = new System.Drawing.Point(32, 40);
			this.tbVariableMappingConfigFile.Name = "tbVariableMappingConfigFile";
			this.tbVariableMappingConfigFile.Size = new System.Drawing.Size(392, 20);
			this.tbVariableMappingConfigFile.TabIndex = 7;
			this.tbVariableMappingConfigFile.Text = "";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(16, 24);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(178, 16);
			this.label9.TabIndex = 6;
			this.label9.Tag = "";
			this.label9.Text = "Variable mapping configuration file";
			// 
			// CommServerCommonProperties
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.gbWebServerSettings});
			this.Name = "CommServerCommonProperties";
			this.Size = new System.Drawing.Size(496, 384);
			this.gbWebServerSettings.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Opens a dialog filtered to *.mmc files and disposes it when done. Cancelling leaves the
		/// current text unchanged.
		/// </summary>
		private void btOpenVariableMappingConfigfile_Click(object sender, System.EventArgs e)
		{
			using(OpenFileDialog f = new OpenFileDialog())
			{
				f.Filter		= "Modbus mapping configuration files (*.mmc)|*.mmc|All files (*.*)|*.*";
				f.DefaultExt	= "*.mmc";
				// Sets a start location only when a path is already typed, using the full path
				// built from that text.
				if (tbVariableMappingConfigFile.Text != "")
					f.InitialDirectory = System.IO.Path.GetFullPath(tbVariableMappingConfigFile.Text);

				if (f.ShowDialog() == DialogResult.OK)
					tbVariableMappingConfigFile.Text = f.FileName;
			}
		}
	}
}
