/*
 * Shows a modal dialog for editing the IO channels of one module: up to sixteen name/variable
 * rows, a module address, an optional sub address, and an embedded
 * ModbusWriteLimitationsAndTransforms panel with per-channel settings. The constructor gathers the
 * designer controls into index-ordered arrays, so FillTexts can reach channel i by position both
 * here and in the panel's own per-channel arrays. After construction, FillTexts (and
 * EnableSubAddress if wanted) configures the form before it is shown. OK and Cancel close it with
 * the matching DialogResult, and the text boxes, address spinners and panel are public or internal
 * so code outside the form can read them.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	public class CaldelioBoxEditorForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Index i holds the label for IO i+1; every label starts hidden and FillTexts reveals only
		/// the rows whose IO name is not null.
		/// </summary>
		private System.Windows.Forms.Label[] m_labels;
		/// <summary>
		/// Same indexing as m_labels, so m_tbs[i] holds the variable name for the row labelled by
		/// m_labels[i].
		/// </summary>
		public System.Windows.Forms.TextBox[] m_tbs;

		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Label lbIO1;
		private System.Windows.Forms.GroupBox gbParameters;
		private System.Windows.Forms.TextBox tbIO1;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox tbIO2;
		private System.Windows.Forms.TextBox tbIO4;
		private System.Windows.Forms.TextBox tbIO3;
		private System.Windows.Forms.TextBox tbIO6;
		private System.Windows.Forms.TextBox tbIO5;
		private System.Windows.Forms.TextBox tbIO8;
		private System.Windows.Forms.TextBox tbIO7;
		private System.Windows.Forms.Label lbIO2;
		private System.Windows.Forms.Label lbIO3;
		private System.Windows.Forms.Label lbIO6;
		private System.Windows.Forms.Label lbIO5;
		private System.Windows.Forms.Label lbIO4;
		private System.Windows.Forms.Label lbIO8;
		private System.Windows.Forms.Label lbIO7;
		/// <summary>
		/// Maximum 255 and starting value 1, both set in InitializeComponent.
		/// </summary>
		public Janus.Windows.GridEX.EditControls.IntegerUpDown nmModuleAddress;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Its per-channel control arrays are indexed the same way as m_labels and m_tbs, which
		/// FillTexts relies on.
		/// </summary>
		internal ModbusWriteLimitationsAndTransforms writeLimitationsAndTransforms;
		private System.Windows.Forms.TextBox tbIO16;
		private System.Windows.Forms.TextBox tbIO15;
		private System.Windows.Forms.TextBox tbIO14;
		private System.Windows.Forms.TextBox tbIO13;
		private System.Windows.Forms.TextBox tbIO12;
		private System.Windows.Forms.TextBox tbIO11;
		private System.Windows.Forms.TextBox tbIO10;
		private System.Windows.Forms.TextBox tbIO9;
		private System.Windows.Forms.Label lbIO13;
		private System.Windows.Forms.Label lbIO12;
		private System.Windows.Forms.Label lbIO14;
		private System.Windows.Forms.Label lbIO16;
		private System.Windows.Forms.Label lbIO15;
		private System.Windows.Forms.Label lbIO11;
		private System.Windows.Forms.Label lbIO9;
		private System.Windows.Forms.Label lbIO10;
		/// <summary>
		/// Hidden together with lbSubAddress until EnableSubAddress(true) is called.
		/// </summary>
		public Janus.Windows.GridEX.EditControls.IntegerUpDown nmSubAddress;
		private System.Windows.Forms.Label lbSubAddress;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CaldelioBoxEditorForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must run after InitializeComponent, since the fields are null before it; the element
			// order fixes which row shows which channel, so reordering it would shift names onto
			// the wrong rows.
			m_labels = new Label[] {lbIO1, lbIO2, lbIO3, lbIO4, lbIO5, lbIO6, lbIO7, lbIO8, 
									lbIO9, lbIO10, lbIO11, lbIO12, lbIO13, lbIO14, lbIO15, lbIO16};
			m_tbs = new TextBox[] {tbIO1, tbIO2, tbIO3, tbIO4, tbIO5, tbIO6, tbIO7, tbIO8,
				tbIO9, tbIO10, tbIO11, tbIO12, tbIO13, tbIO14, tbIO15, tbIO16};
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
            this.btOK = new System.Windows.Forms.Button();
            this.lbIO1 = new System.Windows.Forms.Label();
            this.lbIO2 = new System.Windows.Forms.Label();
            this.lbIO3 = new System.Windows.Forms.Label();
            this.lbIO6 = new System.Windows.Forms.Label();
            this.lbIO5 = new System.Windows.Forms.Label();
            this.lbIO4 = new System.Windows.Forms.Label();
            this.lbIO8 = new System.Windows.Forms.Label();
            this.lbIO7 = new System.Windows.Forms.Label();
            this.gbParameters = new System.Windows.Forms.GroupBox();
            this.nmSubAddress = new Janus.Windows.GridEX.EditControls.IntegerUpDown();
            this.lbSubAddress = new System.Windows.Forms.Label();
            this.tbIO16 = new System.Windows.Forms.TextBox();
            this.tbIO15 = new System.Windows.Forms.TextBox();
            this.tbIO14 = new System.Windows.Forms.TextBox();
            this.tbIO13 = new System.Windows.Forms.TextBox();
            this.tbIO12 = new System.Windows.Forms.TextBox();
            this.tbIO11 = new System.Windows.Forms.TextBox();
            this.tbIO10 = new System.Windows.Forms.TextBox();
            this.tbIO9 = new System.Windows.Forms.TextBox();
            this.lbIO13 = new System.Windows.Forms.Label();
            this.lbIO12 = new System.Windows.Forms.Label();
            this.lbIO14 = new System.Windows.Forms.Label();
            this.lbIO16 = new System.Windows.Forms.Label();
            this.lbIO15 = new System.Windows.Forms.Label();
            this.lbIO11 = new System.Windows.Forms.Label();
            this.lbIO9 = new System.Windows.Forms.Label();
            this.lbIO10 = new System.Windows.Forms.Label();
            this.writeLimitationsAndTransforms = new RALROVO.AlvoTix.HW.Interface.Editors.Caldelio.ModbusWriteLimitationsAndTransforms();
            this.label1 = new System.Windows.Forms.Label();
            this.nmModuleAddress = new Janus.Windows.GridEX.EditControls.IntegerUpDown();
            this.tbIO8 = new System.Windows.Forms.TextBox();
            this.tbIO7 = new System.Windows.Forms.TextBox();
            this.tbIO6 = new System.Windows.Forms.TextBox();
            this.tbIO5 = new System.Windows.Forms.TextBox();
            this.tbIO4 = new System.Windows.Forms.TextBox();
            this.tbIO3 = new System.Windows.Forms.TextBox();
            this.tbIO2 = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tbIO1 = new System.Windows.Forms.TextBox();
            this.gbParameters.SuspendLayout();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(474, 472);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 10;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(392, 472);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 9;
            this.btOK.Text = "OK";
            // 
            // lbIO1
            // 
            this.lbIO1.Location = new System.Drawing.Point(16, 66);
            this.lbIO1.Name = "lbIO1";
            this.lbIO1.Size = new System.Drawing.Size(128, 16);
            this.lbIO1.TabIndex = 5;
            this.lbIO1.Text = "IO1";
            this.lbIO1.Visible = false;
            // 
            // lbIO2
            // 
            this.lbIO2.Location = new System.Drawing.Point(16, 90);
            this.lbIO2.Name = "lbIO2";
            this.lbIO2.Size = new System.Drawing.Size(128, 16);
            this.lbIO2.TabIndex = 6;
            this.lbIO2.Text = "IO2";
            this.lbIO2.Visible = false;
            // 
            // lbIO3
            // 
            this.lbIO3.Location = new System.Drawing.Point(16, 114);
            this.lbIO3.Name = "lbIO3";
            this.lbIO3.Size = new System.Drawing.Size(128, 16);
            this.lbIO3.TabIndex = 7;
            this.lbIO3.Text = "IO3";
            this.lbIO3.Visible = false;
            // 
            // lbIO6
            // 
            this.lbIO6.Location = new System.Drawing.Point(16, 186);
            this.lbIO6.Name = "lbIO6";
            this.lbIO6.Size = new System.Drawing.Size(128, 16);
            this.lbIO6.TabIndex = 10;
            this.lbIO6.Text = "IO6";
            this.lbIO6.Visible = false;
            // 
            // lbIO5
            // 
            this.lbIO5.Location = new System.Drawing.Point(16, 162);
            this.lbIO5.Name = "lbIO5";
            this.lbIO5.Size = new System.Drawing.Size(128, 16);
            this.lbIO5.TabIndex = 9;
            this.lbIO5.Text = "IO5";
            this.lbIO5.Visible = false;
            // 
            // lbIO4
            // 
            this.lbIO4.Location = new System.Drawing.Point(16, 138);
            this.lbIO4.Name = "lbIO4";
            this.lbIO4.Size = new System.Drawing.Size(128, 16);
            this.lbIO4.TabIndex = 8;
            this.lbIO4.Text = "IO4";
            this.lbIO4.Visible = false;
            // 
            // lbIO8
            // 
            this.lbIO8.Location = new System.Drawing.Point(16, 234);
            this.lbIO8.Name = "lbIO8";
            this.lbIO8.Size = new System.Drawing.Size(128, 16);
            this.lbIO8.TabIndex = 12;
            this.lbIO8.Text = "IO8";
            this.lbIO8.Visible = false;
            // 
            // lbIO7
            // 
            this.lbIO7.Location = new System.Drawing.Point(16, 210);
            this.lbIO7.Name = "lbIO7";
            this.lbIO7.Size = new System.Drawing.Size(128, 16);
            this.lbIO7.TabIndex = 11;
            this.lbIO7.Text = "IO7";
            this.lbIO7.Visible = false;
            // 
            // gbParameters
            // 
            this.gbParameters.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.gbParameters.Controls.Add(this.nmSubAddress);
            this.gbParameters.Controls.Add(this.lbSubAddress);
            this.gbParameters.Controls.Add(this.tbIO16);
            this.gbParameters.Controls.Add(this.tbIO15);
            this.gbParameters.Controls.Add(this.tbIO14);
            this.gbParameters.Controls.Add(this.tbIO13);
            this.gbParameters.Controls.Add(this.tbIO12);
            this.gbParameters.Controls.Add(this.tbIO11);
            this.gbParameters.Controls.Add(this.tbIO10);
            this.gbParameters.Controls.Add(this.tbIO9);
            this.gbParameters.Controls.Add(this.lbIO13);
            this.gbParameters.Controls.Add(this.lbIO12);
            this.gbParameters.Controls.Add(this.lbIO14);
            this.gbParameters.Controls.Add(this.lbIO16);
            this.gbParameters.Controls.Add(this.lbIO15);
            this.gbParameters.Controls.Add(this.lbIO11);
            this.gbParameters.Controls.Add(this.lbIO9);
            this.gbParameters.Controls.Add(this.lbIO10);
            this.gbParameters.Controls.Add(this.writeLimitationsAndTransforms);
            this.gbParameters.Controls.Add(this.label1);
            this.gbParameters.Controls.Add(this.nmModuleAddress);
            this.gbParameters.Controls.Add(this.tbIO8);
            this.gbParameters.Controls.Add(this.tbIO7);
            this.gbParameters.Controls.Add(this.tbIO6);
            this.gbParameters.Controls.Add(this.tbIO5);
            this.gbParameters.Controls.Add(this.tbIO4);
            this.gbParameters.Controls.Add(this.tbIO3);
            this.gbParameters.Controls.Add(this.tbIO2);
            this.gbParameters.Controls.Add(this.label8);
            this.gbParameters.Controls.Add(this.tbIO1);
            this.gbParameters.Controls.Add(this.lbIO5);
            this.gbParameters.Controls.Add(this.lbIO4);
            this.gbParameters.Controls.Add(this.lbIO6);
            this.gbParameters.Controls.Add(this.lbIO8);
            this.gbParameters.Controls.Add(this.lbIO7);
            this.gbParameters.Controls.Add(this.lbIO3);
            this.gbParameters.Controls.Add(this.lbIO1);
            this.gbParameters.Controls.Add(this.lbIO2);
            this.gbParameters.Location = new System.Drawing.Point(8, 8);
            this.gbParameters.Name = "gbParameters";
            this.gbParameters.Size = new System.Drawing.Size(544, 454);
            this.gbParameters.TabIndex = 13;
            this.gbParameters.TabStop = false;
            this.gbParameters.Text = "Caldelio parameters";
            // 
            // nmSubAddress
            // 
            this.nmSubAddress.Location = new System.Drawing.Point(232, 24);
            this.nmSubAddress.Maximum = 255;
            this.nmSubAddress.Name = "nmSubAddress";
            this.nmSubAddress.Size = new System.Drawing.Size(48, 20);
            this.nmSubAddress.TabIndex = 37;
            this.nmSubAddress.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.nmSubAddress.Value = 1;
            this.nmSubAddress.Visible = false;
            // 
            // lbSubAddress
            // 
            this.lbSubAddress.Location = new System.Drawing.Point(179, 26);
            this.lbSubAddress.Name = "lbSubAddress";
            this.lbSubAddress.Size = new System.Drawing.Size(47, 16);
            this.lbSubAddress.TabIndex = 36;
            this.lbSubAddress.Text = "P-BUS";
            this.lbSubAddress.Visible = false;
            // 
            // tbIO16
            // 
            this.tbIO16.Location = new System.Drawing.Point(112, 424);
            this.tbIO16.Name = "tbIO16";
            this.tbIO16.Size = new System.Drawing.Size(168, 20);
            this.tbIO16.TabIndex = 16;
            this.tbIO16.Visible = false;
            // 
            // tbIO15
            // 
            this.tbIO15.Location = new System.Drawing.Point(112, 400);
            this.tbIO15.Name = "tbIO15";
            this.tbIO15.Size = new System.Drawing.Size(168, 20);
            this.tbIO15.TabIndex = 15;
            this.tbIO15.Visible = false;
            // 
            // tbIO14
            // 
            this.tbIO14.Location = new System.Drawing.Point(112, 376);
            this.tbIO14.Name = "tbIO14";
            this.tbIO14.Size = new System.Drawing.Size(168, 20);
            this.tbIO14.TabIndex = 14;
            this.tbIO14.Visible = false;
            // 
            // tbIO13
            // 
            this.tbIO13.Location = new System.Drawing.Point(112, 352);
            this.tbIO13.Name = "tbIO13";
            this.tbIO13.Size = new System.Drawing.Size(168, 20);
            this.tbIO13.TabIndex = 13;
            this.tbIO13.Visible = false;
            // 
            // tbIO12
            // 
            this.tbIO12.Location = new System.Drawing.Point(112, 328);
            this.tbIO12.Name = "tbIO12";
            this.tbIO12.Size = new System.Drawing.Size(168, 20);
            this.tbIO12.TabIndex = 12;
            this.tbIO12.Visible = false;
            // 
            // tbIO11
            // 
            this.tbIO11.Location = new System.Drawing.Point(112, 304);
            this.tbIO11.Name = "tbIO11";
            this.tbIO11.Size = new System.Drawing.Size(168, 20);
            this.tbIO11.TabIndex = 11;
            this.tbIO11.Visible = false;
            // 
            // tbIO10
            // 
            this.tbIO10.Location = new System.Drawing.Point(112, 280);
            this.tbIO10.Name = "tbIO10";
            this.tbIO10.Size = new System.Drawing.Size(168, 20);
            this.tbIO10.TabIndex = 10;
            this.tbIO10.Visible = false;
            // 
            // tbIO9
            // 
            this.tbIO9.Location = new System.Drawing.Point(112, 256);
            this.tbIO9.Name = "tbIO9";
            this.tbIO9.Size = new System.Drawing.Size(168, 20);
            this.tbIO9.TabIndex = 9;
            this.tbIO9.Visible = false;
            // 
            // lbIO13
            // 
            this.lbIO13.Location = new System.Drawing.Point(16, 354);
            this.lbIO13.Name = "lbIO13";
            this.lbIO13.Size = new System.Drawing.Size(128, 16);
            this.lbIO13.TabIndex = 32;
            this.lbIO13.Text = "IO13";
            this.lbIO13.Visible = false;
            // 
            // lbIO12
            // 
            this.lbIO12.Location = new System.Drawing.Point(16, 330);
            this.lbIO12.Name = "lbIO12";
            this.lbIO12.Size = new System.Drawing.Size(128, 16);
            this.lbIO12.TabIndex = 31;
            this.lbIO12.Text = "IO12";
            this.lbIO12.Visible = false;
            // 
            // lbIO14
            // 
            this.lbIO14.Location = new System.Drawing.Point(16, 378);
            this.lbIO14.Name = "lbIO14";
            this.lbIO14.Size = new System.Drawing.Size(128, 16);
            this.lbIO14.TabIndex = 33;
            this.lbIO14.Text = "IO14";
            this.lbIO14.Visible = false;
            // 
            // lbIO16
            // 
            this.lbIO16.Location = new System.Drawing.Point(16, 426);
            this.lbIO16.Name = "lbIO16";
            this.lbIO16.Size = new System.Drawing.Size(128, 16);
            this.lbIO16.TabIndex = 35;
            this.lbIO16.Text = "IO16";
            this.lbIO16.Visible = false;
            // 
            // lbIO15
            // 
            this.lbIO15.Location = new System.Drawing.Point(16, 402);
            this.lbIO15.Name = "lbIO15";
            this.lbIO15.Size = new System.Drawing.Size(128, 16);
            this.lbIO15.TabIndex = 34;
            this.lbIO15.Text = "IO15";
            this.lbIO15.Visible = false;
            // 
            // lbIO11
            // 
            this.lbIO11.Location = new System.Drawing.Point(16, 306);
            this.lbIO11.Name = "lbIO11";
            this.lbIO11.Size = new System.Drawing.Size(128, 16);
            this.lbIO11.TabIndex = 28;
            this.lbIO11.Text = "IO11";
            this.lbIO11.Visible = false;
            // 
            // lbIO9
            // 
            this.lbIO9.Location = new System.Drawing.Point(16, 258);
            this.lbIO9.Name = "lbIO9";
            this.lbIO9.Size = new System.Drawing.Size(128, 16);
            this.lbIO9.TabIndex = 25;
            this.lbIO9.Text = "IO9";
            this.lbIO9.Visible = false;
            // 
            // lbIO10
            // 
            this.lbIO10.Location = new System.Drawing.Point(16, 282);
            this.lbIO10.Name = "lbIO10";
            this.lbIO10.Size = new System.Drawing.Size(128, 16);
            this.lbIO10.TabIndex = 26;
            this.lbIO10.Text = "IO10";
            this.lbIO10.Visible = false;
            // 
            // writeLimitationsAndTransforms
            // 
            this.writeLimitationsAndTransforms.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.writeLimitationsAndTransforms.Location = new System.Drawing.Point(287, 11);
            this.writeLimitationsAndTransforms.Name = "writeLimitationsAndTransforms";
            this.writeLimitationsAndTransforms.Size = new System.Drawing.Size(248, 437);
            this.writeLimitationsAndTransforms.TabIndex = 19;
            this.writeLimitationsAndTransforms.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Standard;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(112, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 16);
            this.label1.TabIndex = 16;
            this.label1.Text = "Variable name";
            // 
            // nmModuleAddress
            // 
            this.nmModuleAddress.Location = new System.Drawing.Point(112, 24);
            this.nmModuleAddress.Maximum = 255;
            this.nmModuleAddress.Name = "nmModuleAddress";
            this.nmModuleAddress.Size = new System.Drawing.Size(48, 20);
            this.nmModuleAddress.TabIndex = 15;
            this.nmModuleAddress.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.nmModuleAddress.Value = 1;
            // 
            // tbIO8
            // 
            this.tbIO8.Location = new System.Drawing.Point(112, 232);
            this.tbIO8.Name = "tbIO8";
            this.tbIO8.Size = new System.Drawing.Size(168, 20);
            this.tbIO8.TabIndex = 8;
            this.tbIO8.Visible = false;
            // 
            // tbIO7
            // 
            this.tbIO7.Location = new System.Drawing.Point(112, 208);
            this.tbIO7.Name = "tbIO7";
            this.tbIO7.Size = new System.Drawing.Size(168, 20);
            this.tbIO7.TabIndex = 7;
            this.tbIO7.Visible = false;
            // 
            // tbIO6
            // 
            this.tbIO6.Location = new System.Drawing.Point(112, 184);
            this.tbIO6.Name = "tbIO6";
            this.tbIO6.Size = new System.Drawing.Size(168, 20);
            this.tbIO6.TabIndex = 6;
            this.tbIO6.Visible = false;
            // 
            // tbIO5
            // 
            this.tbIO5.Location = new System.Drawing.Point(112, 160);
            this.tbIO5.Name = "tbIO5";
            this.tbIO5.Size = new System.Drawing.Size(168, 20);
            this.tbIO5.TabIndex = 5;
            this.tbIO5.Visible = false;
            // 
            // tbIO4
            // 
            this.tbIO4.Location = new System.Drawing.Point(112, 136);
            this.tbIO4.Name = "tbIO4";
            this.tbIO4.Size = new System.Drawing.Size(168, 20);
            this.tbIO4.TabIndex = 4;
            this.tbIO4.Visible = false;
            // 
            // tbIO3
            // 
            this.tbIO3.Location = new System.Drawing.Point(112, 112);
            this.tbIO3.Name = "tbIO3";
            this.tbIO3.Size = new System.Drawing.Size(168, 20);
            this.tbIO3.TabIndex = 3;
            this.tbIO3.Visible = false;
            // 
            // tbIO2
            // 
            this.tbIO2.Location = new System.Drawing.Point(112, 88);
            this.tbIO2.Name = "tbIO2";
            this.tbIO2.Size = new System.Drawing.Size(168, 20);
            this.tbIO2.TabIndex = 2;
            this.tbIO2.Visible = false;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(16, 26);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(90, 16);
            this.label8.TabIndex = 14;
            this.label8.Text = "Module address";
            // 
            // tbIO1
            // 
            this.tbIO1.Location = new System.Drawing.Point(112, 64);
            this.tbIO1.Name = "tbIO1";
            this.tbIO1.Size = new System.Drawing.Size(168, 20);
            this.tbIO1.TabIndex = 1;
            this.tbIO1.Visible = false;
            // 
            // CaldelioBoxEditorForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(554, 501);
            this.Controls.Add(this.gbParameters);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CaldelioBoxEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Caldelio IO module";
            this.gbParameters.ResumeLayout(false);
            this.gbParameters.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Shows or hides the P-BUS label and the sub address spinner as a pair; both start hidden.
		/// </summary>
		public void EnableSubAddress(bool enable)
		{
			lbSubAddress.Visible = enable;
			nmSubAddress.Visible = enable;
		}

		/// <summary>
		/// io_names, variable_names and comm_vars are parallel arrays indexed by channel. io_names
		/// may hold at most sixteen entries, the size of m_labels, and variable_names and a
		/// non-null comm_vars must be at least as long as io_names.
		/// </summary>
		public void FillTexts(IDeviceTool device_tool, DeviceType deviceType, object[] io_names, string[] variable_names, CommunicationVariable[] comm_vars, bool show_write_limitations, bool hysteresis_applicable, bool show_analog_transformation, bool show_digital_transformation, HelperEditDelegates editDelegates)
		{
			// The dialog title carries the tool's device name.
			this.Text = string.Format("Caldelio {0} module", device_tool.DeviceName);
			// With fewer than nine variable names only rows 1 to 8 are in use, so the form
			// shrinks; the anchored group box and bottom-anchored buttons follow the new height.
			if (variable_names.Length < 9)
				this.Height = 344;

			// The transformation combos are filled for the device type before any tab pages are
			// removed below.
			writeLimitationsAndTransforms.FillTransformationCombos(deviceType);
			// Each disabled category removes its whole tab page once, before the per-channel loop.
			if(!show_write_limitations)
			{
				writeLimitationsAndTransforms.tbExtraProperties.TabPages.Remove(writeLimitationsAndTransforms.pgWriteLimitations);
			}
			if(!show_analog_transformation)
			{
				writeLimitationsAndTransforms.tbExtraProperties.TabPages.Remove(writeLimitationsAndTransforms.pgAnalogTransformations);
			}
			if(!show_digital_transformation)
			{
				writeLimitationsAndTransforms.tbExtraProperties.TabPages.Remove(writeLimitationsAndTransforms.pgDigitalTransformations);
			}
			writeLimitationsAndTransforms.AnalogVariables = comm_vars;
			writeLimitationsAndTransforms.EditDelegates = editDelegates;
			// A null IO name leaves that row hidden, so gaps are allowed: names {"A", null, "C"}
			// show rows 1 and 3 only.
			for (int i = 0; i < io_names.Length; ++i)
			{
				if (io_names[i] != null)
				{
					m_labels[i].Visible = true;
					m_labels[i].Text = io_names[i].ToString();
					m_tbs[i].Visible = true;
					m_tbs[i].Text = variable_names[i];
					if (show_write_limitations)
					{
						writeLimitationsAndTransforms.m_chk_freq[i].Visible = true;
						writeLimitationsAndTransforms.m_nm_frequencies[i].Visible = true;
						// The hysteresis column header is a single label, shown once any visible
						// channel needs hysteresis.
						if (hysteresis_applicable)
						{
							writeLimitationsAndTransforms.lbWriteHysteresis.Visible = true;
							writeLimitationsAndTransforms.m_chk_hysteresis[i].Visible = true;
							writeLimitationsAndTransforms.m_nm_hysteresies[i].Visible = true;
						}
					}
					if (show_analog_transformation)
					{
						writeLimitationsAndTransforms.m_trans_combos[i].Visible = true;
						writeLimitationsAndTransforms.m_input_buttons[i].Visible = true;
					}
					if (show_digital_transformation)
					{
						writeLimitationsAndTransforms.m_chk_negate[i].Visible = true;
					}
					// Without communication variables, only names are shown and the per-channel
					// settings keep their designer defaults.
					if (comm_vars != null)
					{
						// The frequency is shown in seconds, and its checkbox is ticked only above
						// zero: a 2.5 s interval gives 2.5 and checked, a zero interval gives 0
						// and unchecked.
						writeLimitationsAndTransforms.m_nm_frequencies[i].Value = comm_vars[i].MaximalWriteFrequency.TotalSeconds;
						writeLimitationsAndTransforms.m_chk_freq[i].Checked = comm_vars[i].MaximalWriteFrequency.TotalSeconds > 0;
						writeLimitationsAndTransforms.m_nm_hysteresies[i].Value = comm_vars[i].WriteHysteresis;
						// -1 marks hysteresis as off; any other value, including 0, ticks the
						// checkbox.
						writeLimitationsAndTransforms.m_chk_hysteresis[i].Checked = !(comm_vars[i].WriteHysteresis == -1);

						// M500 and M504 share M500's transformation list; the choice is then
						// matched to the variable's Modbus address, and the "as" cast yields null
						// when the parameters are not a ModbusHWAddress.
						if (deviceType == DeviceType.M500 || deviceType == DeviceType.M504)
						{
							M500 m500 = device_tool as M500;
							M504 m504 = device_tool as M504;
							if (m500 != null || m504 != null)
							{
								writeLimitationsAndTransforms.m_trans_combos[i].Items.AddRange(M500.GetTransformationWrappers());
								if (comm_vars[i] != null)
									CommonFunctions.SelectMeasurementType(writeLimitationsAndTransforms.m_trans_combos[i], comm_vars[i].CommunicationParameters as RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress);
							}
						}
						if (deviceType == DeviceType.M550)
						{
							M550 m550 = device_tool as M550;
							if (m550 != null)
							{
								writeLimitationsAndTransforms.m_trans_combos[i].Items.AddRange(m550.GetTransformationWrappers());
								if (comm_vars[i] != null)
									CommonFunctions.SelectMeasurementType(writeLimitationsAndTransforms.m_trans_combos[i], comm_vars[i].CommunicationParameters as RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress);
							}
						}
						if (deviceType == DeviceType.M560)
						{
							M560 m560 = device_tool as M560;
							if (m560 != null)
							{
								writeLimitationsAndTransforms.m_trans_combos[i].Items.AddRange(M560.GetTransformationWrappers());
								if (comm_vars[i] != null)
									CommonFunctions.SelectMeasurementType(writeLimitationsAndTransforms.m_trans_combos[i], comm_vars[i].CommunicationParameters as RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress);
							}
						}
						if (deviceType == DeviceType.M580)
						{
							M580 m580 = device_tool as M580;
							if (m580 != null)
							{
								writeLimitationsAndTransforms.m_trans_combos[i].Items.AddRange(m580.GetTransformationWrappers());
								if (comm_vars[i] != null)
									CommonFunctions.SelectMeasurementType(writeLimitationsAndTransforms.m_trans_combos[i], comm_vars[i].CommunicationParameters as RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress);
							}
						}
						if (deviceType == DeviceType.M610)
						{
							M610 m610 = device_tool as M610;
							if (m610 != null)
							{
								writeLimitationsAndTransforms.m_trans_combos[i].Items.AddRange(m610.GetTransformationWrappers());
								if (comm_vars[i] != null)
									CommonFunctions.SelectMeasurementType(writeLimitationsAndTransforms.m_trans_combos[i], comm_vars[i].CommunicationParameters as RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress);
							}
						}
						if (deviceType == DeviceType.M620)
						{
							M620 m620 = device_tool as M620;
							if (m620 != null)
							{
								writeLimitationsAndTransforms.m_trans_combos[i].Items.AddRange(m620.GetTransformationWrappers());
								if (comm_vars[i] != null)
									CommonFunctions.SelectMeasurementType(writeLimitationsAndTransforms.m_trans_combos[i], comm_vars[i].CommunicationParameters as RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.ModbusHWAddress);
							}
						}
						// For M700 and M710 the first transformation is preselected instead of
						// being matched from the stored address.
						if (deviceType == DeviceType.M700)
						{
							M700 mod700 = device_tool as M700;
							if (mod700 != null)
							{
								writeLimitationsAndTransforms.m_trans_combos[i].Items.AddRange(mod700.GetTransformationWrappers());
								if (writeLimitationsAndTransforms.m_trans_combos[i].Items.Count > 0)
									writeLimitationsAndTransforms.m_trans_combos[i].SelectedIndex = 0;
							}
						}
						if (deviceType == DeviceType.M710)
						{
							M710 mod710 = device_tool as M710;
							if (mod710 != null)
							{
								writeLimitationsAndTransforms.m_trans_combos[i].Items.AddRange(mod710.GetTransformationWrappers());
								if (writeLimitationsAndTransforms.m_trans_combos[i].Items.Count > 0)
									writeLimitationsAndTransforms.m_trans_combos[i].SelectedIndex = 0;
							}
						}
						// The negate state is loaded even when the digital transformation page is
						// hidden, so the checkbox still carries the stored value.
						writeLimitationsAndTransforms.m_chk_negate[i].Checked = comm_vars[i].BoolNegated;
					}
				}
			}
		}
	}

}
