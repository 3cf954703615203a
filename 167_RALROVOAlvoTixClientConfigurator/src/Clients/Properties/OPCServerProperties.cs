/*
 * Provides a panel for OPC server settings and exposes each setting as a property that reads or
 * writes its control directly, so no value is stored outside the controls. The variable selection
 * maps between combo-box text and the VariableSelection enum. The browse button picks a definition
 * file through an open-file dialog kept as a field and reused on each click.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;

namespace RALROVO.AlvoTix.Client.Configurator.Clients.Properties
{
	public class OPCServerProperties : System.Windows.Forms.UserControl
	{
		#region Private declarations

		private System.Windows.Forms.GroupBox gbOPCSettings;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox cbUseLocalTime;
		private System.Windows.Forms.CheckBox cbForceRefresh;
		private System.Windows.Forms.ComboBox cmbVariablesSelect;
		private System.Windows.Forms.TextBox tbOPCNamePrefix;
		private System.Windows.Forms.TextBox tbDefinitonFile;
		private System.Windows.Forms.Button btBrowseDefinitionFile;
		/// <summary>
		/// Created once in InitializeComponent with the *.opcdef filter and RestoreDirectory set,
		/// so the same dialog is shown on every browse.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog dgOpenFile;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox cmbOPCBranchSeparator;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox cbCreateTypedFakeValues;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.CheckBox chkExportAlsoShortTPG;

		#endregion

		#region Public properties

		public RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableSelection VariablesSelect
		{
			get { 
				try
				{
					// Case-insensitive parse of the combo text. If nothing is selected the text is
					// empty and Enum.Parse throws.
					return (RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableSelection)Enum.Parse(typeof(RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableSelection), cmbVariablesSelect.Text, true); 
				}
				catch
				{
					// Any parse failure, including an empty selection, falls back to All.
					return RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableSelection.All; 
				}
			}
			// Matches the enum name against the items "All", "OPC" and "Used". A name not in the
			// list gives IndexOf -1, which clears the selection.
			set { cmbVariablesSelect.SelectedIndex	= cmbVariablesSelect.Items.IndexOf(value.ToString()); }
		}

		public string OPCTagNamePrefix
		{
			// The text box is disabled in the designer, so this value changes only through the
			// setter.
			get { return tbOPCNamePrefix.Text; }
			set { tbOPCNamePrefix.Text = value; }
		}

		public string OPCBranchSeparator
		{
			// The combo keeps the default editable style, so the text may be any string, not only
			// "." or "_"; it starts as ".".
			get { return cmbOPCBranchSeparator.Text; }
			set { cmbOPCBranchSeparator.Text = value; }
		}

		public string OPCDefinitionFile
		{
			get { return tbDefinitonFile.Text; }
			set { tbDefinitonFile.Text = value; }
		}

		public bool UseLocalTime
		{
			get{ return cbUseLocalTime.Checked; }
			set{ cbUseLocalTime.Checked = value; }
		}

		public bool ForceRefresh
		{
			get{ return cbForceRefresh.Checked; }
			set{ cbForceRefresh.Checked = value; }
		}

		public bool CreateTypedFakeValues
		{
			get{ return cbCreateTypedFakeValues.Checked; }
			set{ cbCreateTypedFakeValues.Checked = value; }
		}

		public bool ExportShortTPG
		{
			get{ return chkExportAlsoShortTPG.Checked; }
			set{ chkExportAlsoShortTPG.Checked = value; }
		}

		#endregion

		#region Public methods

		public OPCServerProperties()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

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
			this.gbOPCSettings = new System.Windows.Forms.GroupBox();
			this.cbCreateTypedFakeValues = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.cmbOPCBranchSeparator = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.btBrowseDefinitionFile = new System.Windows.Forms.Button();
			this.tbDefinitonFile = new System.Windows.Forms.TextBox();
			this.tbOPCNamePrefix = new System.Windows.Forms.TextBox();
			this.cmbVariablesSelect = new System.Windows.Forms.ComboBox();
			this.cbForceRefresh = new System.Windows.Forms.CheckBox();
			this.cbUseLocalTime = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.dgOpenFile = new System.Windows.Forms.OpenFileDialog();
			this.chkExportAlsoShortTPG = new System.Windows.Forms.CheckBox();
			this.gbOPCSettings.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbOPCSettings
			// 
			this.gbOPCSettings.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.chkExportAlsoShortTPG,
																						this.cbCreateTypedFakeValues,
																						this.label5,
																						this.cmbOPCBranchSeparator,
																						this.label4,
																						this.btBrowseDefinitionFile,
																						this.tbDefinitonFile,
																						this.tbOPCNamePrefix,
																						this.cmbVariablesSelect,
																						this.cbForceRefresh,
																						this.cbUseLocalTime,
																						this.label3,
																						this.label2,
																						this.label1});
			this.gbOPCSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbOPCSettings.Location = new System.Drawing.Point(0, 0);
			this.gbOPCSettings.Name = "gbOPCSettings";
			this.gbOPCSettings.Size = new System.Drawing.Size(640, 229);
			this.gbOPCSettings.TabIndex = 0;
			this.gbOPCSettings.TabStop = false;
			this.gbOPCSettings.Text = "OPC server settings";
			// 
			// cbCreateTypedFakeValues
			// 
			this.cbCreateTypedFakeValues.Location = new System.Drawing.Point(16, 176);
			this.cbCreateTypedFakeValues.Name = "cbCreateTypedFakeValues";
			this.cbCreateTypedFakeValues.Size = new System.Drawing.Size(503, 24);
			this.cbCreateTypedFakeValues.TabIndex = 7;
			this.cbCreateTypedFakeValues.Text = "Create typed fake values when not connected";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Enabled = false;
			this.label5.Location = new System.Drawing.Point(304, 26);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(154, 13);
			this.label5.TabIndex = 10;
			this.label5.Text = "(equal to the connection name)";
			// 
			// cmbOPCBranchSeparator
			// 
			this.cmbOPCBranchSeparator.Items.AddRange(new object[] {
																	   ".",
																	   "_"});
			this.cmbOPCBranchSeparator.Location = new System.Drawing.Point(144, 72);
			this.cmbOPCBranchSeparator.Name = "cmbOPCBranchSeparator";
			this.cmbOPCBranchSeparator.Size = new System.Drawing.Size(56, 21);
			this.cmbOPCBranchSeparator.TabIndex = 2;
			this.cmbOPCBranchSeparator.Text = ".";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(16, 74);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(112, 13);
			this.label4.TabIndex = 9;
			this.label4.Text = "OPC branch separator";
			// 
			// btBrowseDefinitionFile
			// 
			this.btBrowseDefinitionFile.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.btBrowseDefinitionFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btBrowseDefinitionFile.Location = new System.Drawing.Point(592, 103);
			this.btBrowseDefinitionFile.Name = "btBrowseDefinitionFile";
			this.btBrowseDefinitionFile.Size = new System.Drawing.Size(32, 23);
			this.btBrowseDefinitionFile.TabIndex = 4;
			this.btBrowseDefinitionFile.Text = "...";
			this.btBrowseDefinitionFile.Click += new System.EventHandler(this.btBrowseDefinitionFile_Click);
			// 
			// tbDefinitonFile
			// 
			this.tbDefinitonFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbDefinitonFile.Location = new System.Drawing.Point(144, 104);
			this.tbDefinitonFile.Name = "tbDefinitonFile";
			this.tbDefinitonFile.Size = new System.Drawing.Size(432, 20);
			this.tbDefinitonFile.TabIndex = 3;
			// 
			// tbOPCNamePrefix
			// 
			this.tbOPCNamePrefix.Enabled = false;
			this.tbOPCNamePrefix.Location = new System.Drawing.Point(144, 24);
			this.tbOPCNamePrefix.Name = "tbOPCNamePrefix";
			this.tbOPCNamePrefix.Size = new System.Drawing.Size(152, 20);
			this.tbOPCNamePrefix.TabIndex = 0;
			// 
			// cmbVariablesSelect
			// 
			this.cmbVariablesSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbVariablesSelect.Items.AddRange(new object[] {
																	"All",
																	"OPC",
																	"Used"});
			this.cmbVariablesSelect.Location = new System.Drawing.Point(144, 48);
			this.cmbVariablesSelect.Name = "cmbVariablesSelect";
			this.cmbVariablesSelect.Size = new System.Drawing.Size(152, 21);
			this.cmbVariablesSelect.TabIndex = 1;
			// 
			// cbForceRefresh
			// 
			this.cbForceRefresh.Location = new System.Drawing.Point(16, 152);
			this.cbForceRefresh.Name = "cbForceRefresh";
			this.cbForceRefresh.Size = new System.Drawing.Size(104, 24);
			this.cbForceRefresh.TabIndex = 6;
			this.cbForceRefresh.Text = "Force refresh";
			// 
			// cbUseLocalTime
			// 
			this.cbUseLocalTime.Location = new System.Drawing.Point(16, 128);
			this.cbUseLocalTime.Name = "cbUseLocalTime";
			this.cbUseLocalTime.Size = new System.Drawing.Size(104, 24);
			this.cbUseLocalTime.TabIndex = 5;
			this.cbUseLocalTime.Text = "Use local time";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(16, 106);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(90, 13);
			this.label3.TabIndex = 2;
			this.label3.Text = "OPC definition file";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Enabled = false;
			this.label2.Location = new System.Drawing.Point(16, 26);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "OPC tag name prefix";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 50);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(81, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Variables select";
			// 
			// dgOpenFile
			// 
			this.dgOpenFile.DefaultExt = "*.opcdef";
			this.dgOpenFile.Filter = "AlvoTix OPC defnition (*.opcdef)|*.opcdef|All files (*.*)|*.*";
			this.dgOpenFile.RestoreDirectory = true;
			// 
			// chkExportAlsoShortTPG
			// 
			this.chkExportAlsoShortTPG.Location = new System.Drawing.Point(16, 200);
			this.chkExportAlsoShortTPG.Name = "chkExportAlsoShortTPG";
			this.chkExportAlsoShortTPG.Size = new System.Drawing.Size(597, 24);
			this.chkExportAlsoShortTPG.TabIndex = 8;
			this.chkExportAlsoShortTPG.Text = "Export TPG in a short form as well  (usable in Citect for example)";
			// 
			// OPCServerProperties
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.gbOPCSettings});
			this.Name = "OPCServerProperties";
			this.Size = new System.Drawing.Size(640, 229);
			this.gbOPCSettings.ResumeLayout(false);
			this.gbOPCSettings.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#endregion
		
		#region Private methods

		/// <summary>
		/// The try block keeps an invalid typed path from stopping the dialog; the start location
		/// is then simply left as it was.
		/// </summary>
		private void btBrowseDefinitionFile_Click(object sender, System.EventArgs e)
		{
			if (tbDefinitonFile.Text != "" )
			{
				try
				{
					dgOpenFile.InitialDirectory		= System.IO.Path.GetFullPath(tbDefinitonFile.Text);
				}
				catch{}
			}
			// The text is replaced only on OK, and cancelling keeps the old path.
			if(dgOpenFile.ShowDialog() == DialogResult.OK)
				tbDefinitonFile.Text				= dgOpenFile.FileName;
		}
		
		#endregion
	}
}
