/*
 * A WinForms user control that edits per-variable write settings for up to eight rows, spread over
 * three tab pages. The pages hold the maximum write frequency and write hysteresis, the K and Q
 * coefficients of y = K * x + Q, and a negate flag. The designer creates every row control hidden.
 * The constructor then gathers them into public arrays indexed 0 to 7, so row i+1 sits at index i.
 * Two shared CheckedChanged handlers use each checkbox's Tag to find its row and enable or reset
 * the paired editor. SetupTransformations copies one row's values onto a CommunicationVariable.
 */
#region Using directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

#endregion

namespace RALROVO.AlvoTix.HW.Interface.Editors
{
	/// <summary>
	/// Editor for write limitations and value transformations of up to eight variables.
	/// </summary>
	public class WriteLimitationsAndTransforms : System.Windows.Forms.UserControl
	{

		/// <summary>
		/// Each box's Tag holds its row index into m_nm_frequencies. Checking a box enables the
		/// editor, and unchecking it resets the value to 0.
		/// </summary>
		public CheckBox[] m_chk_freq;
		public Janus.Windows.GridEX.EditControls.NumericEditBox[] m_nm_frequencies;

		/// <summary>
		/// These work like m_chk_freq, with the Tag indexing m_nm_hysteresies, except that
		/// unchecking resets the value to -1.
		/// </summary>
		public CheckBox[] m_chk_hysteresis;
		public Janus.Windows.GridEX.EditControls.NumericEditBox[] m_nm_hysteresies;

		public Label[] m_labels_k;
		/// <summary>
		/// The K editors start at 1 and the Q editors at 0, so an untouched row maps x to x.
		/// </summary>
		public Janus.Windows.GridEX.EditControls.NumericEditBox[] m_nm_k;

		public Label[] m_labels_q;
		public Janus.Windows.GridEX.EditControls.NumericEditBox[] m_nm_q;

		/// <summary>
		/// These have no handler, and SetupTransformations reads only their Checked state.
		/// </summary>
		public CheckBox[] m_chk_negate;

		/// <summary>
		/// The tab control hosts the write-limitation, analog-transformation and
		/// digital-transformation pages.
		/// </summary>
		public Janus.Windows.UI.Tab.UITab tbExtraProperties;
		public Janus.Windows.UI.Tab.UITabPage pgWriteLimitations;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH7;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF7;
		private System.Windows.Forms.CheckBox chkMF7;
		private System.Windows.Forms.CheckBox chkWH7;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH6;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF6;
		private System.Windows.Forms.CheckBox chkMF6;
		private System.Windows.Forms.CheckBox chkWH6;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH5;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF5;
		private System.Windows.Forms.CheckBox chkMF5;
		private System.Windows.Forms.CheckBox chkWH5;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH4;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF4;
		private System.Windows.Forms.CheckBox chkMF4;
		private System.Windows.Forms.CheckBox chkWH4;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH3;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF3;
		private System.Windows.Forms.CheckBox chkMF3;
		private System.Windows.Forms.CheckBox chkWH3;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH2;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF2;
		private System.Windows.Forms.CheckBox chkMF2;
		private System.Windows.Forms.CheckBox chkWH2;
		public System.Windows.Forms.Label lbWriteHysteresis;
		private System.Windows.Forms.Label label2;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH1;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF1;
		private System.Windows.Forms.CheckBox chkMF1;
		private System.Windows.Forms.CheckBox chkWH1;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmWH8;
		private System.Windows.Forms.CheckBox chkMF8;
		private System.Windows.Forms.CheckBox chkWH8;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmMF8;
		private System.Windows.Forms.Label lbK8;
		private System.Windows.Forms.Label lbQ8;
		private System.Windows.Forms.Label lbK7;
		private System.Windows.Forms.Label lbQ7;
		private System.Windows.Forms.Label lbK6;
		private System.Windows.Forms.Label lbQ6;
		private System.Windows.Forms.Label lbK5;
		private System.Windows.Forms.Label lbQ5;
		private System.Windows.Forms.Label lbK4;
		private System.Windows.Forms.Label lbQ4;
		private System.Windows.Forms.Label lbK3;
		private System.Windows.Forms.Label lbQ3;
		private System.Windows.Forms.Label lbK2;
		private System.Windows.Forms.Label lbQ2;
		private System.Windows.Forms.Label lbK1;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label lbQ1;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmQ8;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmK8;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmQ7;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmK7;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmQ6;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmK6;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmQ5;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmK5;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmQ4;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmK4;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmQ3;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmK3;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmQ2;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmK2;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmQ1;
		private Janus.Windows.GridEX.EditControls.NumericEditBox nmK1;
		public Janus.Windows.UI.Tab.UITabPage pgAnalogTransformations;
		public Janus.Windows.UI.Tab.UITabPage pgDigitalTransformations;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The arrays must be built after InitializeComponent, because until then every designer
		/// field is null.
		/// </summary>
		public WriteLimitationsAndTransforms()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Initialize label, transformation and filter arrays
			m_labels_k = new Label[8]{lbK1, lbK2, lbK3, lbK4, lbK5, lbK6, lbK7, lbK8};
			m_nm_k = new Janus.Windows.GridEX.EditControls.NumericEditBox[8]{nmK1, nmK2, nmK3, nmK4, nmK5, nmK6, nmK7, nmK8};

			m_labels_q = new Label[8]{lbQ1, lbQ2, lbQ3, lbQ4, lbQ5, lbQ6, lbQ7, lbQ8};
			m_nm_q = new Janus.Windows.GridEX.EditControls.NumericEditBox[8]{nmQ1, nmQ2, nmQ3, nmQ4, nmQ5, nmQ6, nmQ7, nmQ8};

			// The array order must match the designer Tags. For example, chkMF3 has Tag "2", which
			// selects index 2, which is nmMF3.
			m_chk_freq = new CheckBox[8]{chkMF1, chkMF2, chkMF3, chkMF4, chkMF5, chkMF6, chkMF7, chkMF8};
			m_nm_frequencies = new Janus.Windows.GridEX.EditControls.NumericEditBox[8]{nmMF1, nmMF2, nmMF3, nmMF4, nmMF5, nmMF6, nmMF7, nmMF8};	

			m_chk_hysteresis = new CheckBox[8]{chkWH1, chkWH2, chkWH3, chkWH4, chkWH5, chkWH6, chkWH7, chkWH8};
			m_nm_hysteresies = new Janus.Windows.GridEX.EditControls.NumericEditBox[8]{nmWH1, nmWH2, nmWH3, nmWH4, nmWH5, nmWH6, nmWH7, nmWH8};

			// The negate fields are declared at the end of the class but are assigned in
			// InitializeComponent, so they are already set here.
			m_chk_negate = new CheckBox[8]{this.chkNegate1, this.chkNegate2, this.chkNegate3, this.chkNegate4, this.chkNegate5,
											   this.chkNegate6, this.chkNegate7, this.chkNegate8};
		}
		
		/// <summary>
		/// This passes straight through to the tab control, which the designer sets to Office2003.
		/// </summary>
		public Janus.Windows.UI.Tab.TabVisualStyle VisualStyle
		{
			get {return tbExtraProperties.VisualStyle;}
			set {tbExtraProperties.VisualStyle = value;}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the container is disposed explicitly. The child controls go through
			// base.Dispose as members of Controls.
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
			this.tbExtraProperties = new Janus.Windows.UI.Tab.UITab();
			this.pgWriteLimitations = new Janus.Windows.UI.Tab.UITabPage();
			this.nmWH7 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmMF7 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.chkMF7 = new System.Windows.Forms.CheckBox();
			this.chkWH7 = new System.Windows.Forms.CheckBox();
			this.nmWH6 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmMF6 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.chkMF6 = new System.Windows.Forms.CheckBox();
			this.chkWH6 = new System.Windows.Forms.CheckBox();
			this.nmWH5 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmMF5 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.chkMF5 = new System.Windows.Forms.CheckBox();
			this.chkWH5 = new System.Windows.Forms.CheckBox();
			this.nmWH4 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmMF4 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.chkMF4 = new System.Windows.Forms.CheckBox();
			this.chkWH4 = new System.Windows.Forms.CheckBox();
			this.nmWH3 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmMF3 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.chkMF3 = new System.Windows.Forms.CheckBox();
			this.chkWH3 = new System.Windows.Forms.CheckBox();
			this.nmWH2 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmMF2 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.chkMF2 = new System.Windows.Forms.CheckBox();
			this.chkWH2 = new System.Windows.Forms.CheckBox();
			this.lbWriteHysteresis = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.nmWH1 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmMF1 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.chkMF1 = new System.Windows.Forms.CheckBox();
			this.chkWH1 = new System.Windows.Forms.CheckBox();
			this.nmWH8 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.chkMF8 = new System.Windows.Forms.CheckBox();
			this.chkWH8 = new System.Windows.Forms.CheckBox();
			this.nmMF8 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.pgAnalogTransformations = new Janus.Windows.UI.Tab.UITabPage();
			this.lbK8 = new System.Windows.Forms.Label();
			this.lbQ8 = new System.Windows.Forms.Label();
			this.lbK7 = new System.Windows.Forms.Label();
			this.lbQ7 = new System.Windows.Forms.Label();
			this.lbK6 = new System.Windows.Forms.Label();
			this.lbQ6 = new System.Windows.Forms.Label();
			this.lbK5 = new System.Windows.Forms.Label();
			this.lbQ5 = new System.Windows.Forms.Label();
			this.lbK4 = new System.Windows.Forms.Label();
			this.lbQ4 = new System.Windows.Forms.Label();
			this.lbK3 = new System.Windows.Forms.Label();
			this.lbQ3 = new System.Windows.Forms.Label();
			this.lbK2 = new System.Windows.Forms.Label();
			this.lbQ2 = new System.Windows.Forms.Label();
			this.lbK1 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.lbQ1 = new System.Windows.Forms.Label();
			this.nmQ8 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmK8 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmQ7 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmK7 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmQ6 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmK6 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmQ5 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmK5 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmQ4 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmK4 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmQ3 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmK3 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmQ2 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmK2 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmQ1 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.nmK1 = new Janus.Windows.GridEX.EditControls.NumericEditBox();
			this.pgDigitalTransformations = new Janus.Windows.UI.Tab.UITabPage();
			this.chkNegate8 = new System.Windows.Forms.CheckBox();
			this.chkNegate7 = new System.Windows.Forms.CheckBox();
			this.chkNegate6 = new System.Windows.Forms.CheckBox();
			this.chkNegate5 = new System.Windows.Forms.CheckBox();
			this.chkNegate4 = new System.Windows.Forms.CheckBox();
			this.chkNegate3 = new System.Windows.Forms.CheckBox();
			this.chkNegate2 = new System.Windows.Forms.CheckBox();
			this.chkNegate1 = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.tbExtraProperties)).BeginInit();
			this.tbExtraProperties.SuspendLayout();
			this.pgWriteLimitations.SuspendLayout();
			this.pgAnalogTransformations.SuspendLayout();
			this.pgDigitalTransformations.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbExtraProperties
			// 
			this.tbExtraProperties.Controls.Add(this.pgWriteLimitations);
			this.tbExtraProperties.Controls.Add(this.pgAnalogTransformations);
			this.tbExtraProperties.Controls.Add(this.pgDigitalTransformations);
			this.tbExtraProperties.Location = new System.Drawing.Point(0, 0);
			this.tbExtraProperties.Name = "tbExtraProperties";
			this.tbExtraProperties.Size = new System.Drawing.Size(248, 244);
			this.tbExtraProperties.TabIndex = 18;
			this.tbExtraProperties.TabPages.AddRange(new Janus.Windows.UI.Tab.UITabPage[] {
																							  this.pgWriteLimitations,
																							  this.pgAnalogTransformations,
																							  this.pgDigitalTransformations});
			this.tbExtraProperties.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Office2003;
			// 
			// pgWriteLimitations
			// 
			this.pgWriteLimitations.Controls.Add(this.nmWH7);
			this.pgWriteLimitations.Controls.Add(this.nmMF7);
			this.pgWriteLimitations.Controls.Add(this.chkMF7);
			this.pgWriteLimitations.Controls.Add(this.chkWH7);
			this.pgWriteLimitations.Controls.Add(this.nmWH6);
			this.pgWriteLimitations.Controls.Add(this.nmMF6);
			this.pgWriteLimitations.Controls.Add(this.chkMF6);
			this.pgWriteLimitations.Controls.Add(this.chkWH6);
			this.pgWriteLimitations.Controls.Add(this.nmWH5);
			this.pgWriteLimitations.Controls.Add(this.nmMF5);
			this.pgWriteLimitations.Controls.Add(this.chkMF5);
			this.pgWriteLimitations.Controls.Add(this.chkWH5);
			this.pgWriteLimitations.Controls.Add(this.nmWH4);
			this.pgWriteLimitations.Controls.Add(this.nmMF4);
			this.pgWriteLimitations.Controls.Add(this.chkMF4);
			this.pgWriteLimitations.Controls.Add(this.chkWH4);
			this.pgWriteLimitations.Controls.Add(this.nmWH3);
			this.pgWriteLimitations.Controls.Add(this.nmMF3);
			this.pgWriteLimitations.Controls.Add(this.chkMF3);
			this.pgWriteLimitations.Controls.Add(this.chkWH3);
			this.pgWriteLimitations.Controls.Add(this.nmWH2);
			this.pgWriteLimitations.Controls.Add(this.nmMF2);
			this.pgWriteLimitations.Controls.Add(this.chkMF2);
			this.pgWriteLimitations.Controls.Add(this.chkWH2);
			this.pgWriteLimitations.Controls.Add(this.lbWriteHysteresis);
			this.pgWriteLimitations.Controls.Add(this.label2);
			this.pgWriteLimitations.Controls.Add(this.nmWH1);
			this.pgWriteLimitations.Controls.Add(this.nmMF1);
			this.pgWriteLimitations.Controls.Add(this.chkMF1);
			this.pgWriteLimitations.Controls.Add(this.chkWH1);
			this.pgWriteLimitations.Controls.Add(this.nmWH8);
			this.pgWriteLimitations.Controls.Add(this.chkMF8);
			this.pgWriteLimitations.Controls.Add(this.chkWH8);
			this.pgWriteLimitations.Controls.Add(this.nmMF8);
			this.pgWriteLimitations.Location = new System.Drawing.Point(1, 21);
			this.pgWriteLimitations.Name = "pgWriteLimitations";
			this.pgWriteLimitations.Size = new System.Drawing.Size(246, 222);
			this.pgWriteLimitations.TabIndex = 0;
			this.pgWriteLimitations.Text = "Write limitations";
			// 
			// nmWH7
			// 
			this.nmWH7.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmWH7.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmWH7.DecimalDigits = 32;
			this.nmWH7.Enabled = false;
			this.nmWH7.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmWH7.Location = new System.Drawing.Point(176, 176);
			this.nmWH7.Name = "nmWH7";
			this.nmWH7.Size = new System.Drawing.Size(61, 20);
			this.nmWH7.TabIndex = 27;
			this.nmWH7.Text = "-1";
			this.nmWH7.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmWH7.Value = -1;
			this.nmWH7.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmWH7.Visible = false;
			// 
			// nmMF7
			// 
			this.nmMF7.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmMF7.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmMF7.DecimalDigits = 32;
			this.nmMF7.Enabled = false;
			this.nmMF7.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmMF7.Location = new System.Drawing.Point(48, 176);
			this.nmMF7.Name = "nmMF7";
			this.nmMF7.Size = new System.Drawing.Size(72, 20);
			this.nmMF7.TabIndex = 25;
			this.nmMF7.Text = "0";
			this.nmMF7.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmMF7.Value = 0;
			this.nmMF7.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmMF7.Visible = false;
			// 
			// chkMF7
			// 
			this.chkMF7.BackColor = System.Drawing.Color.Transparent;
			this.chkMF7.Location = new System.Drawing.Point(16, 176);
			this.chkMF7.Name = "chkMF7";
			this.chkMF7.Size = new System.Drawing.Size(21, 16);
			this.chkMF7.TabIndex = 24;
			this.chkMF7.Tag = "6";
			this.chkMF7.UseVisualStyleBackColor = false;
			this.chkMF7.Visible = false;
			this.chkMF7.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
			// 
			// chkWH7
			// 
			this.chkWH7.BackColor = System.Drawing.Color.Transparent;
			this.chkWH7.Location = new System.Drawing.Point(152, 176);
			this.chkWH7.Name = "chkWH7";
			this.chkWH7.Size = new System.Drawing.Size(13, 16);
			this.chkWH7.TabIndex = 26;
			this.chkWH7.Tag = "6";
			this.chkWH7.UseVisualStyleBackColor = false;
			this.chkWH7.Visible = false;
			this.chkWH7.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
			// 
			// nmWH6
			// 
			this.nmWH6.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmWH6.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmWH6.DecimalDigits = 32;
			this.nmWH6.Enabled = false;
			this.nmWH6.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmWH6.Location = new System.Drawing.Point(176, 152);
			this.nmWH6.Name = "nmWH6";
			this.nmWH6.Size = new System.Drawing.Size(61, 20);
			this.nmWH6.TabIndex = 23;
			this.nmWH6.Text = "-1";
			this.nmWH6.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmWH6.Value = -1;
			this.nmWH6.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmWH6.Visible = false;
			// 
			// nmMF6
			// 
			this.nmMF6.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmMF6.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmMF6.DecimalDigits = 32;
			this.nmMF6.Enabled = false;
			this.nmMF6.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmMF6.Location = new System.Drawing.Point(48, 152);
			this.nmMF6.Name = "nmMF6";
			this.nmMF6.Size = new System.Drawing.Size(72, 20);
			this.nmMF6.TabIndex = 21;
			this.nmMF6.Text = "0";
			this.nmMF6.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmMF6.Value = 0;
			this.nmMF6.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmMF6.Visible = false;
			// 
			// chkMF6
			// 
			this.chkMF6.BackColor = System.Drawing.Color.Transparent;
			this.chkMF6.Location = new System.Drawing.Point(16, 152);
			this.chkMF6.Name = "chkMF6";
			this.chkMF6.Size = new System.Drawing.Size(21, 16);
			this.chkMF6.TabIndex = 20;
			this.chkMF6.Tag = "5";
			this.chkMF6.UseVisualStyleBackColor = false;
			this.chkMF6.Visible = false;
			this.chkMF6.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
			// 
			// chkWH6
			// 
			this.chkWH6.BackColor = System.Drawing.Color.Transparent;
			this.chkWH6.Location = new System.Drawing.Point(152, 152);
			this.chkWH6.Name = "chkWH6";
			this.chkWH6.Size = new System.Drawing.Size(13, 16);
			this.chkWH6.TabIndex = 22;
			this.chkWH6.Tag = "5";
			this.chkWH6.UseVisualStyleBackColor = false;
			this.chkWH6.Visible = false;
			this.chkWH6.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
			// 
			// nmWH5
			// 
			this.nmWH5.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmWH5.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmWH5.DecimalDigits = 32;
			this.nmWH5.Enabled = false;
			this.nmWH5.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmWH5.Location = new System.Drawing.Point(176, 128);
			this.nmWH5.Name = "nmWH5";
			this.nmWH5.Size = new System.Drawing.Size(61, 20);
			this.nmWH5.TabIndex = 19;
			this.nmWH5.Text = "-1";
			this.nmWH5.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmWH5.Value = -1;
			this.nmWH5.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmWH5.Visible = false;
			// 
			// nmMF5
			// 
			this.nmMF5.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmMF5.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmMF5.DecimalDigits = 32;
			this.nmMF5.Enabled = false;
			this.nmMF5.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmMF5.Location = new System.Drawing.Point(48, 128);
			this.nmMF5.Name = "nmMF5";
			this.nmMF5.Size = new System.Drawing.Size(72, 20);
			this.nmMF5.TabIndex = 17;
			this.nmMF5.Text = "0";
			this.nmMF5.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmMF5.Value = 0;
			this.nmMF5.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmMF5.Visible = false;
			// 
			// chkMF5
			// 
			this.chkMF5.BackColor = System.Drawing.Color.Transparent;
			this.chkMF5.Location = new System.Drawing.Point(16, 128);
			this.chkMF5.Name = "chkMF5";
			this.chkMF5.Size = new System.Drawing.Size(21, 16);
			this.chkMF5.TabIndex = 16;
			this.chkMF5.Tag = "4";
			this.chkMF5.UseVisualStyleBackColor = false;
			this.chkMF5.Visible = false;
			this.chkMF5.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
			// 
			// chkWH5
			// 
			this.chkWH5.BackColor = System.Drawing.Color.Transparent;
			this.chkWH5.Location = new System.Drawing.Point(152, 128);
			this.chkWH5.Name = "chkWH5";
			this.chkWH5.Size = new System.Drawing.Size(13, 16);
			this.chkWH5.TabIndex = 18;
			this.chkWH5.Tag = "4";
			this.chkWH5.UseVisualStyleBackColor = false;
			this.chkWH5.Visible = false;
			this.chkWH5.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
			// 
			// nmWH4
			// 
			this.nmWH4.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmWH4.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmWH4.DecimalDigits = 32;
			this.nmWH4.Enabled = false;
			this.nmWH4.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmWH4.Location = new System.Drawing.Point(176, 104);
			this.nmWH4.Name = "nmWH4";
			this.nmWH4.Size = new System.Drawing.Size(61, 20);
			this.nmWH4.TabIndex = 15;
			this.nmWH4.Text = "-1";
			this.nmWH4.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmWH4.Value = -1;
			this.nmWH4.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmWH4.Visible = false;
			// 
			// nmMF4
			// 
			this.nmMF4.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmMF4.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmMF4.DecimalDigits = 32;
			this.nmMF4.Enabled = false;
			this.nmMF4.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmMF4.Location = new System.Drawing.Point(48, 104);
			this.nmMF4.Name = "nmMF4";
			this.nmMF4.Size = new System.Drawing.Size(72, 20);
			this.nmMF4.TabIndex = 13;
			this.nmMF4.Text = "0";
			this.nmMF4.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmMF4.Value = 0;
			this.nmMF4.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmMF4.Visible = false;
			// 
			// chkMF4
			// 
			this.chkMF4.BackColor = System.Drawing.Color.Transparent;
			this.chkMF4.Location = new System.Drawing.Point(16, 104);
			this.chkMF4.Name = "chkMF4";
			this.chkMF4.Size = new System.Drawing.Size(21, 16);
			this.chkMF4.TabIndex = 12;
			this.chkMF4.Tag = "3";
			this.chkMF4.UseVisualStyleBackColor = false;
			this.chkMF4.Visible = false;
			this.chkMF4.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
			// 
			// chkWH4
			// 
			this.chkWH4.BackColor = System.Drawing.Color.Transparent;
			this.chkWH4.Location = new System.Drawing.Point(152, 104);
			this.chkWH4.Name = "chkWH4";
			this.chkWH4.Size = new System.Drawing.Size(13, 16);
			this.chkWH4.TabIndex = 14;
			this.chkWH4.Tag = "3";
			this.chkWH4.UseVisualStyleBackColor = false;
			this.chkWH4.Visible = false;
			this.chkWH4.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
			// 
			// nmWH3
			// 
			this.nmWH3.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmWH3.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmWH3.DecimalDigits = 32;
			this.nmWH3.Enabled = false;
			this.nmWH3.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmWH3.Location = new System.Drawing.Point(176, 80);
			this.nmWH3.Name = "nmWH3";
			this.nmWH3.Size = new System.Drawing.Size(61, 20);
			this.nmWH3.TabIndex = 11;
			this.nmWH3.Text = "-1";
			this.nmWH3.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmWH3.Value = -1;
			this.nmWH3.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmWH3.Visible = false;
			// 
			// nmMF3
			// 
			this.nmMF3.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmMF3.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmMF3.DecimalDigits = 32;
			this.nmMF3.Enabled = false;
			this.nmMF3.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmMF3.Location = new System.Drawing.Point(48, 80);
			this.nmMF3.Name = "nmMF3";
			this.nmMF3.Size = new System.Drawing.Size(72, 20);
			this.nmMF3.TabIndex = 9;
			this.nmMF3.Text = "0";
			this.nmMF3.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmMF3.Value = 0;
			this.nmMF3.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmMF3.Visible = false;
			// 
			// chkMF3
			// 
			this.chkMF3.BackColor = System.Drawing.Color.Transparent;
			this.chkMF3.Location = new System.Drawing.Point(16, 80);
			this.chkMF3.Name = "chkMF3";
			this.chkMF3.Size = new System.Drawing.Size(21, 16);
			this.chkMF3.TabIndex = 8;
			this.chkMF3.Tag = "2";
			this.chkMF3.UseVisualStyleBackColor = false;
			this.chkMF3.Visible = false;
			this.chkMF3.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
			// 
			// chkWH3
			// 
			this.chkWH3.BackColor = System.Drawing.Color.Transparent;
			this.chkWH3.Location = new System.Drawing.Point(152, 80);
			this.chkWH3.Name = "chkWH3";
			this.chkWH3.Size = new System.Drawing.Size(13, 16);
			this.chkWH3.TabIndex = 10;
			this.chkWH3.Tag = "2";
			this.chkWH3.UseVisualStyleBackColor = false;
			this.chkWH3.Visible = false;
			this.chkWH3.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
			// 
			// nmWH2
			// 
			this.nmWH2.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmWH2.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmWH2.DecimalDigits = 32;
			this.nmWH2.Enabled = false;
			this.nmWH2.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmWH2.Location = new System.Drawing.Point(176, 56);
			this.nmWH2.Name = "nmWH2";
			this.nmWH2.Size = new System.Drawing.Size(61, 20);
			this.nmWH2.TabIndex = 7;
			this.nmWH2.Text = "-1";
			this.nmWH2.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmWH2.Value = -1;
			this.nmWH2.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmWH2.Visible = false;
			// 
			// nmMF2
			// 
			this.nmMF2.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmMF2.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmMF2.DecimalDigits = 32;
			this.nmMF2.Enabled = false;
			this.nmMF2.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmMF2.Location = new System.Drawing.Point(48, 56);
			this.nmMF2.Name = "nmMF2";
			this.nmMF2.Size = new System.Drawing.Size(72, 20);
			this.nmMF2.TabIndex = 5;
			this.nmMF2.Text = "0";
			this.nmMF2.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmMF2.Value = 0;
			this.nmMF2.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmMF2.Visible = false;
			// 
			// chkMF2
			// 
			this.chkMF2.BackColor = System.Drawing.Color.Transparent;
			this.chkMF2.Location = new System.Drawing.Point(16, 56);
			this.chkMF2.Name = "chkMF2";
			this.chkMF2.Size = new System.Drawing.Size(21, 16);
			this.chkMF2.TabIndex = 4;
			this.chkMF2.Tag = "1";
			this.chkMF2.UseVisualStyleBackColor = false;
			this.chkMF2.Visible = false;
			this.chkMF2.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
			// 
			// chkWH2
			// 
			this.chkWH2.BackColor = System.Drawing.Color.Transparent;
			this.chkWH2.Location = new System.Drawing.Point(152, 56);
			this.chkWH2.Name = "chkWH2";
			this.chkWH2.Size = new System.Drawing.Size(13, 16);
			this.chkWH2.TabIndex = 6;
			this.chkWH2.Tag = "1";
			this.chkWH2.UseVisualStyleBackColor = false;
			this.chkWH2.Visible = false;
			this.chkWH2.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
			// 
			// lbWriteHysteresis
			// 
			this.lbWriteHysteresis.AutoSize = true;
			this.lbWriteHysteresis.BackColor = System.Drawing.Color.Transparent;
			this.lbWriteHysteresis.Location = new System.Drawing.Point(149, 8);
			this.lbWriteHysteresis.Name = "lbWriteHysteresis";
			this.lbWriteHysteresis.Size = new System.Drawing.Size(81, 13);
			this.lbWriteHysteresis.TabIndex = 18;
			this.lbWriteHysteresis.Text = "Write hysteresis";
			this.lbWriteHysteresis.Visible = false;
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(128, 16);
			this.label2.TabIndex = 17;
			this.label2.Text = "Max. write frequency (s)";
			// 
			// nmWH1
			// 
			this.nmWH1.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmWH1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmWH1.DecimalDigits = 32;
			this.nmWH1.Enabled = false;
			this.nmWH1.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmWH1.Location = new System.Drawing.Point(176, 30);
			this.nmWH1.Name = "nmWH1";
			this.nmWH1.Size = new System.Drawing.Size(61, 20);
			this.nmWH1.TabIndex = 3;
			this.nmWH1.Text = "-1";
			this.nmWH1.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmWH1.Value = -1;
			this.nmWH1.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmWH1.Visible = false;
			// 
			// nmMF1
			// 
			this.nmMF1.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmMF1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmMF1.DecimalDigits = 32;
			this.nmMF1.Enabled = false;
			this.nmMF1.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmMF1.Location = new System.Drawing.Point(48, 30);
			this.nmMF1.Name = "nmMF1";
			this.nmMF1.Size = new System.Drawing.Size(72, 20);
			this.nmMF1.TabIndex = 1;
			this.nmMF1.Text = "0";
			this.nmMF1.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmMF1.Value = 0;
			this.nmMF1.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmMF1.Visible = false;
			// 
			// chkMF1
			// 
			this.chkMF1.BackColor = System.Drawing.Color.Transparent;
			this.chkMF1.Location = new System.Drawing.Point(16, 32);
			this.chkMF1.Name = "chkMF1";
			this.chkMF1.Size = new System.Drawing.Size(21, 16);
			this.chkMF1.TabIndex = 0;
			this.chkMF1.Tag = "0";
			this.chkMF1.UseVisualStyleBackColor = false;
			this.chkMF1.Visible = false;
			this.chkMF1.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
			// 
			// chkWH1
			// 
			this.chkWH1.BackColor = System.Drawing.Color.Transparent;
			this.chkWH1.Location = new System.Drawing.Point(152, 32);
			this.chkWH1.Name = "chkWH1";
			this.chkWH1.Size = new System.Drawing.Size(13, 16);
			this.chkWH1.TabIndex = 2;
			this.chkWH1.Tag = "0";
			this.chkWH1.UseVisualStyleBackColor = false;
			this.chkWH1.Visible = false;
			this.chkWH1.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
			// 
			// nmWH8
			// 
			this.nmWH8.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmWH8.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmWH8.DecimalDigits = 32;
			this.nmWH8.Enabled = false;
			this.nmWH8.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmWH8.Location = new System.Drawing.Point(176, 200);
			this.nmWH8.Name = "nmWH8";
			this.nmWH8.Size = new System.Drawing.Size(61, 20);
			this.nmWH8.TabIndex = 31;
			this.nmWH8.Text = "-1";
			this.nmWH8.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmWH8.Value = -1;
			this.nmWH8.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmWH8.Visible = false;
			// 
			// chkMF8
			// 
			this.chkMF8.BackColor = System.Drawing.Color.Transparent;
			this.chkMF8.Location = new System.Drawing.Point(16, 200);
			this.chkMF8.Name = "chkMF8";
			this.chkMF8.Size = new System.Drawing.Size(21, 16);
			this.chkMF8.TabIndex = 28;
			this.chkMF8.Tag = "7";
			this.chkMF8.UseVisualStyleBackColor = false;
			this.chkMF8.Visible = false;
			this.chkMF8.CheckedChanged += new System.EventHandler(this.chkMF1_CheckedChanged);
			// 
			// chkWH8
			// 
			this.chkWH8.BackColor = System.Drawing.Color.Transparent;
			this.chkWH8.Location = new System.Drawing.Point(152, 200);
			this.chkWH8.Name = "chkWH8";
			this.chkWH8.Size = new System.Drawing.Size(13, 16);
			this.chkWH8.TabIndex = 30;
			this.chkWH8.Tag = "7";
			this.chkWH8.UseVisualStyleBackColor = false;
			this.chkWH8.Visible = false;
			this.chkWH8.CheckedChanged += new System.EventHandler(this.chkWH1_CheckedChanged);
			// 
			// nmMF8
			// 
			this.nmMF8.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmMF8.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmMF8.DecimalDigits = 32;
			this.nmMF8.Enabled = false;
			this.nmMF8.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmMF8.Location = new System.Drawing.Point(48, 200);
			this.nmMF8.Name = "nmMF8";
			this.nmMF8.Size = new System.Drawing.Size(72, 20);
			this.nmMF8.TabIndex = 29;
			this.nmMF8.Text = "0";
			this.nmMF8.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmMF8.Value = 0;
			this.nmMF8.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmMF8.Visible = false;
			// 
			// pgAnalogTransformations
			// 
			this.pgAnalogTransformations.Controls.Add(this.lbK8);
			this.pgAnalogTransformations.Controls.Add(this.lbQ8);
			this.pgAnalogTransformations.Controls.Add(this.lbK7);
			this.pgAnalogTransformations.Controls.Add(this.lbQ7);
			this.pgAnalogTransformations.Controls.Add(this.lbK6);
			this.pgAnalogTransformations.Controls.Add(this.lbQ6);
			this.pgAnalogTransformations.Controls.Add(this.lbK5);
			this.pgAnalogTransformations.Controls.Add(this.lbQ5);
			this.pgAnalogTransformations.Controls.Add(this.lbK4);
			this.pgAnalogTransformations.Controls.Add(this.lbQ4);
			this.pgAnalogTransformations.Controls.Add(this.lbK3);
			this.pgAnalogTransformations.Controls.Add(this.lbQ3);
			this.pgAnalogTransformations.Controls.Add(this.lbK2);
			this.pgAnalogTransformations.Controls.Add(this.lbQ2);
			this.pgAnalogTransformations.Controls.Add(this.lbK1);
			this.pgAnalogTransformations.Controls.Add(this.label7);
			this.pgAnalogTransformations.Controls.Add(this.lbQ1);
			this.pgAnalogTransformations.Controls.Add(this.nmQ8);
			this.pgAnalogTransformations.Controls.Add(this.nmK8);
			this.pgAnalogTransformations.Controls.Add(this.nmQ7);
			this.pgAnalogTransformations.Controls.Add(this.nmK7);
			this.pgAnalogTransformations.Controls.Add(this.nmQ6);
			this.pgAnalogTransformations.Controls.Add(this.nmK6);
			this.pgAnalogTransformations.Controls.Add(this.nmQ5);
			this.pgAnalogTransformations.Controls.Add(this.nmK5);
			this.pgAnalogTransformations.Controls.Add(this.nmQ4);
			this.pgAnalogTransformations.Controls.Add(this.nmK4);
			this.pgAnalogTransformations.Controls.Add(this.nmQ3);
			this.pgAnalogTransformations.Controls.Add(this.nmK3);
			this.pgAnalogTransformations.Controls.Add(this.nmQ2);
			this.pgAnalogTransformations.Controls.Add(this.nmK2);
			this.pgAnalogTransformations.Controls.Add(this.nmQ1);
			this.pgAnalogTransformations.Controls.Add(this.nmK1);
			this.pgAnalogTransformations.Location = new System.Drawing.Point(1, 21);
			this.pgAnalogTransformations.Name = "pgAnalogTransformations";
			this.pgAnalogTransformations.Size = new System.Drawing.Size(246, 222);
			this.pgAnalogTransformations.TabIndex = 1;
			this.pgAnalogTransformations.Text = "Transformations";
			this.pgAnalogTransformations.Visible = false;
			// 
			// lbK8
			// 
			this.lbK8.AutoSize = true;
			this.lbK8.BackColor = System.Drawing.Color.Transparent;
			this.lbK8.Location = new System.Drawing.Point(8, 198);
			this.lbK8.Name = "lbK8";
			this.lbK8.Size = new System.Drawing.Size(14, 13);
			this.lbK8.TabIndex = 45;
			this.lbK8.Text = "K";
			this.lbK8.Visible = false;
			// 
			// lbQ8
			// 
			this.lbQ8.AutoSize = true;
			this.lbQ8.BackColor = System.Drawing.Color.Transparent;
			this.lbQ8.Location = new System.Drawing.Point(120, 198);
			this.lbQ8.Name = "lbQ8";
			this.lbQ8.Size = new System.Drawing.Size(15, 13);
			this.lbQ8.TabIndex = 44;
			this.lbQ8.Text = "Q";
			this.lbQ8.Visible = false;
			// 
			// lbK7
			// 
			this.lbK7.AutoSize = true;
			this.lbK7.BackColor = System.Drawing.Color.Transparent;
			this.lbK7.Location = new System.Drawing.Point(8, 174);
			this.lbK7.Name = "lbK7";
			this.lbK7.Size = new System.Drawing.Size(14, 13);
			this.lbK7.TabIndex = 41;
			this.lbK7.Text = "K";
			this.lbK7.Visible = false;
			// 
			// lbQ7
			// 
			this.lbQ7.AutoSize = true;
			this.lbQ7.BackColor = System.Drawing.Color.Transparent;
			this.lbQ7.Location = new System.Drawing.Point(120, 174);
			this.lbQ7.Name = "lbQ7";
			this.lbQ7.Size = new System.Drawing.Size(15, 13);
			this.lbQ7.TabIndex = 40;
			this.lbQ7.Text = "Q";
			this.lbQ7.Visible = false;
			// 
			// lbK6
			// 
			this.lbK6.AutoSize = true;
			this.lbK6.BackColor = System.Drawing.Color.Transparent;
			this.lbK6.Location = new System.Drawing.Point(8, 150);
			this.lbK6.Name = "lbK6";
			this.lbK6.Size = new System.Drawing.Size(14, 13);
			this.lbK6.TabIndex = 37;
			this.lbK6.Text = "K";
			this.lbK6.Visible = false;
			// 
			// lbQ6
			// 
			this.lbQ6.AutoSize = true;
			this.lbQ6.BackColor = System.Drawing.Color.Transparent;
			this.lbQ6.Location = new System.Drawing.Point(120, 150);
			this.lbQ6.Name = "lbQ6";
			this.lbQ6.Size = new System.Drawing.Size(15, 13);
			this.lbQ6.TabIndex = 36;
			this.lbQ6.Text = "Q";
			this.lbQ6.Visible = false;
			// 
			// lbK5
			// 
			this.lbK5.AutoSize = true;
			this.lbK5.BackColor = System.Drawing.Color.Transparent;
			this.lbK5.Location = new System.Drawing.Point(8, 126);
			this.lbK5.Name = "lbK5";
			this.lbK5.Size = new System.Drawing.Size(14, 13);
			this.lbK5.TabIndex = 33;
			this.lbK5.Text = "K";
			this.lbK5.Visible = false;
			// 
			// lbQ5
			// 
			this.lbQ5.AutoSize = true;
			this.lbQ5.BackColor = System.Drawing.Color.Transparent;
			this.lbQ5.Location = new System.Drawing.Point(120, 126);
			this.lbQ5.Name = "lbQ5";
			this.lbQ5.Size = new System.Drawing.Size(15, 13);
			this.lbQ5.TabIndex = 32;
			this.lbQ5.Text = "Q";
			this.lbQ5.Visible = false;
			// 
			// lbK4
			// 
			this.lbK4.AutoSize = true;
			this.lbK4.BackColor = System.Drawing.Color.Transparent;
			this.lbK4.Location = new System.Drawing.Point(8, 102);
			this.lbK4.Name = "lbK4";
			this.lbK4.Size = new System.Drawing.Size(14, 13);
			this.lbK4.TabIndex = 29;
			this.lbK4.Text = "K";
			this.lbK4.Visible = false;
			// 
			// lbQ4
			// 
			this.lbQ4.AutoSize = true;
			this.lbQ4.BackColor = System.Drawing.Color.Transparent;
			this.lbQ4.Location = new System.Drawing.Point(120, 102);
			this.lbQ4.Name = "lbQ4";
			this.lbQ4.Size = new System.Drawing.Size(15, 13);
			this.lbQ4.TabIndex = 28;
			this.lbQ4.Text = "Q";
			this.lbQ4.Visible = false;
			// 
			// lbK3
			// 
			this.lbK3.AutoSize = true;
			this.lbK3.BackColor = System.Drawing.Color.Transparent;
			this.lbK3.Location = new System.Drawing.Point(8, 78);
			this.lbK3.Name = "lbK3";
			this.lbK3.Size = new System.Drawing.Size(14, 13);
			this.lbK3.TabIndex = 25;
			this.lbK3.Text = "K";
			this.lbK3.Visible = false;
			// 
			// lbQ3
			// 
			this.lbQ3.AutoSize = true;
			this.lbQ3.BackColor = System.Drawing.Color.Transparent;
			this.lbQ3.Location = new System.Drawing.Point(120, 78);
			this.lbQ3.Name = "lbQ3";
			this.lbQ3.Size = new System.Drawing.Size(15, 13);
			this.lbQ3.TabIndex = 24;
			this.lbQ3.Text = "Q";
			this.lbQ3.Visible = false;
			// 
			// lbK2
			// 
			this.lbK2.AutoSize = true;
			this.lbK2.BackColor = System.Drawing.Color.Transparent;
			this.lbK2.Location = new System.Drawing.Point(8, 54);
			this.lbK2.Name = "lbK2";
			this.lbK2.Size = new System.Drawing.Size(14, 13);
			this.lbK2.TabIndex = 21;
			this.lbK2.Text = "K";
			this.lbK2.Visible = false;
			// 
			// lbQ2
			// 
			this.lbQ2.AutoSize = true;
			this.lbQ2.BackColor = System.Drawing.Color.Transparent;
			this.lbQ2.Location = new System.Drawing.Point(120, 54);
			this.lbQ2.Name = "lbQ2";
			this.lbQ2.Size = new System.Drawing.Size(15, 13);
			this.lbQ2.TabIndex = 20;
			this.lbQ2.Text = "Q";
			this.lbQ2.Visible = false;
			// 
			// lbK1
			// 
			this.lbK1.AutoSize = true;
			this.lbK1.BackColor = System.Drawing.Color.Transparent;
			this.lbK1.Location = new System.Drawing.Point(8, 30);
			this.lbK1.Name = "lbK1";
			this.lbK1.Size = new System.Drawing.Size(14, 13);
			this.lbK1.TabIndex = 16;
			this.lbK1.Text = "K";
			this.lbK1.Visible = false;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.BackColor = System.Drawing.Color.Transparent;
			this.label7.Location = new System.Drawing.Point(8, 8);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(66, 13);
			this.label7.TabIndex = 17;
			this.label7.Text = "y = K * x + Q";
			// 
			// lbQ1
			// 
			this.lbQ1.AutoSize = true;
			this.lbQ1.BackColor = System.Drawing.Color.Transparent;
			this.lbQ1.Location = new System.Drawing.Point(120, 30);
			this.lbQ1.Name = "lbQ1";
			this.lbQ1.Size = new System.Drawing.Size(15, 13);
			this.lbQ1.TabIndex = 15;
			this.lbQ1.Text = "Q";
			this.lbQ1.Visible = false;
			// 
			// nmQ8
			// 
			this.nmQ8.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmQ8.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmQ8.DecimalDigits = 32;
			this.nmQ8.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmQ8.Location = new System.Drawing.Point(136, 196);
			this.nmQ8.Name = "nmQ8";
			this.nmQ8.Size = new System.Drawing.Size(72, 20);
			this.nmQ8.TabIndex = 15;
			this.nmQ8.Text = "0";
			this.nmQ8.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmQ8.Value = 0;
			this.nmQ8.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmQ8.Visible = false;
			// 
			// nmK8
			// 
			this.nmK8.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmK8.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmK8.DecimalDigits = 32;
			this.nmK8.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmK8.Location = new System.Drawing.Point(24, 196);
			this.nmK8.Name = "nmK8";
			this.nmK8.Size = new System.Drawing.Size(72, 20);
			this.nmK8.TabIndex = 14;
			this.nmK8.Text = "1";
			this.nmK8.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmK8.Value = 1;
			this.nmK8.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmK8.Visible = false;
			// 
			// nmQ7
			// 
			this.nmQ7.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmQ7.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmQ7.DecimalDigits = 32;
			this.nmQ7.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmQ7.Location = new System.Drawing.Point(136, 172);
			this.nmQ7.Name = "nmQ7";
			this.nmQ7.Size = new System.Drawing.Size(72, 20);
			this.nmQ7.TabIndex = 13;
			this.nmQ7.Text = "0";
			this.nmQ7.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmQ7.Value = 0;
			this.nmQ7.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmQ7.Visible = false;
			// 
			// nmK7
			// 
			this.nmK7.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmK7.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmK7.DecimalDigits = 32;
			this.nmK7.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmK7.Location = new System.Drawing.Point(24, 172);
			this.nmK7.Name = "nmK7";
			this.nmK7.Size = new System.Drawing.Size(72, 20);
			this.nmK7.TabIndex = 12;
			this.nmK7.Text = "1";
			this.nmK7.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmK7.Value = 1;
			this.nmK7.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmK7.Visible = false;
			// 
			// nmQ6
			// 
			this.nmQ6.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmQ6.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmQ6.DecimalDigits = 32;
			this.nmQ6.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmQ6.Location = new System.Drawing.Point(136, 148);
			this.nmQ6.Name = "nmQ6";
			this.nmQ6.Size = new System.Drawing.Size(72, 20);
			this.nmQ6.TabIndex = 11;
			this.nmQ6.Text = "0";
			this.nmQ6.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmQ6.Value = 0;
			this.nmQ6.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmQ6.Visible = false;
			// 
			// nmK6
			// 
			this.nmK6.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmK6.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmK6.DecimalDigits = 32;
			this.nmK6.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmK6.Location = new System.Drawing.Point(24, 148);
			this.nmK6.Name = "nmK6";
			this.nmK6.Size = new System.Drawing.Size(72, 20);
			this.nmK6.TabIndex = 10;
			this.nmK6.Text = "1";
			this.nmK6.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmK6.Value = 1;
			this.nmK6.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmK6.Visible = false;
			// 
			// nmQ5
			// 
			this.nmQ5.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmQ5.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmQ5.DecimalDigits = 32;
			this.nmQ5.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmQ5.Location = new System.Drawing.Point(136, 124);
			this.nmQ5.Name = "nmQ5";
			this.nmQ5.Size = new System.Drawing.Size(72, 20);
			this.nmQ5.TabIndex = 9;
			this.nmQ5.Text = "0";
			this.nmQ5.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmQ5.Value = 0;
			this.nmQ5.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmQ5.Visible = false;
			// 
			// nmK5
			// 
			this.nmK5.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmK5.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmK5.DecimalDigits = 32;
			this.nmK5.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmK5.Location = new System.Drawing.Point(24, 124);
			this.nmK5.Name = "nmK5";
			this.nmK5.Size = new System.Drawing.Size(72, 20);
			this.nmK5.TabIndex = 8;
			this.nmK5.Text = "1";
			this.nmK5.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmK5.Value = 1;
			this.nmK5.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmK5.Visible = false;
			// 
			// nmQ4
			// 
			this.nmQ4.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmQ4.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmQ4.DecimalDigits = 32;
			this.nmQ4.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmQ4.Location = new System.Drawing.Point(136, 100);
			this.nmQ4.Name = "nmQ4";
			this.nmQ4.Size = new System.Drawing.Size(72, 20);
			this.nmQ4.TabIndex = 7;
			this.nmQ4.Text = "0";
			this.nmQ4.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmQ4.Value = 0;
			this.nmQ4.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmQ4.Visible = false;
			// 
			// nmK4
			// 
			this.nmK4.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmK4.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmK4.DecimalDigits = 32;
			this.nmK4.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmK4.Location = new System.Drawing.Point(24, 100);
			this.nmK4.Name = "nmK4";
			this.nmK4.Size = new System.Drawing.Size(72, 20);
			this.nmK4.TabIndex = 6;
			this.nmK4.Text = "1";
			this.nmK4.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmK4.Value = 1;
			this.nmK4.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmK4.Visible = false;
			// 
			// nmQ3
			// 
			this.nmQ3.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmQ3.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmQ3.DecimalDigits = 32;
			this.nmQ3.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmQ3.Location = new System.Drawing.Point(136, 76);
			this.nmQ3.Name = "nmQ3";
			this.nmQ3.Size = new System.Drawing.Size(72, 20);
			this.nmQ3.TabIndex = 5;
			this.nmQ3.Text = "0";
			this.nmQ3.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmQ3.Value = 0;
			this.nmQ3.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmQ3.Visible = false;
			// 
			// nmK3
			// 
			this.nmK3.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmK3.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmK3.DecimalDigits = 32;
			this.nmK3.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmK3.Location = new System.Drawing.Point(24, 76);
			this.nmK3.Name = "nmK3";
			this.nmK3.Size = new System.Drawing.Size(72, 20);
			this.nmK3.TabIndex = 4;
			this.nmK3.Text = "1";
			this.nmK3.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmK3.Value = 1;
			this.nmK3.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmK3.Visible = false;
			// 
			// nmQ2
			// 
			this.nmQ2.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmQ2.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmQ2.DecimalDigits = 32;
			this.nmQ2.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmQ2.Location = new System.Drawing.Point(136, 52);
			this.nmQ2.Name = "nmQ2";
			this.nmQ2.Size = new System.Drawing.Size(72, 20);
			this.nmQ2.TabIndex = 3;
			this.nmQ2.Text = "0";
			this.nmQ2.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmQ2.Value = 0;
			this.nmQ2.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmQ2.Visible = false;
			// 
			// nmK2
			// 
			this.nmK2.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmK2.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmK2.DecimalDigits = 32;
			this.nmK2.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmK2.Location = new System.Drawing.Point(24, 52);
			this.nmK2.Name = "nmK2";
			this.nmK2.Size = new System.Drawing.Size(72, 20);
			this.nmK2.TabIndex = 2;
			this.nmK2.Text = "1";
			this.nmK2.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmK2.Value = 1;
			this.nmK2.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmK2.Visible = false;
			// 
			// nmQ1
			// 
			this.nmQ1.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmQ1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmQ1.DecimalDigits = 32;
			this.nmQ1.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmQ1.Location = new System.Drawing.Point(136, 28);
			this.nmQ1.Name = "nmQ1";
			this.nmQ1.Size = new System.Drawing.Size(72, 20);
			this.nmQ1.TabIndex = 1;
			this.nmQ1.Text = "0";
			this.nmQ1.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmQ1.Value = 0;
			this.nmQ1.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmQ1.Visible = false;
			// 
			// nmK1
			// 
			this.nmK1.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.nmK1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.nmK1.DecimalDigits = 32;
			this.nmK1.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Default;
			this.nmK1.Location = new System.Drawing.Point(24, 28);
			this.nmK1.Name = "nmK1";
			this.nmK1.Size = new System.Drawing.Size(72, 20);
			this.nmK1.TabIndex = 0;
			this.nmK1.Text = "1";
			this.nmK1.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
			this.nmK1.Value = 1;
			this.nmK1.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
			this.nmK1.Visible = false;
			// 
			// pgDigitalTransformations
			// 
			this.pgDigitalTransformations.Controls.Add(this.chkNegate8);
			this.pgDigitalTransformations.Controls.Add(this.chkNegate7);
			this.pgDigitalTransformations.Controls.Add(this.chkNegate6);
			this.pgDigitalTransformations.Controls.Add(this.chkNegate5);
			this.pgDigitalTransformations.Controls.Add(this.chkNegate4);
			this.pgDigitalTransformations.Controls.Add(this.chkNegate3);
			this.pgDigitalTransformations.Controls.Add(this.chkNegate2);
			this.pgDigitalTransformations.Controls.Add(this.chkNegate1);
			this.pgDigitalTransformations.Location = new System.Drawing.Point(1, 21);
			this.pgDigitalTransformations.Name = "pgDigitalTransformations";
			this.pgDigitalTransformations.Size = new System.Drawing.Size(246, 222);
			this.pgDigitalTransformations.TabIndex = 2;
			this.pgDigitalTransformations.Text = "Transformations";
			// 
			// chkNegate8
			// 
			this.chkNegate8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkNegate8.BackColor = System.Drawing.Color.Transparent;
			this.chkNegate8.Location = new System.Drawing.Point(16, 200);
			this.chkNegate8.Name = "chkNegate8";
			this.chkNegate8.Size = new System.Drawing.Size(216, 16);
			this.chkNegate8.TabIndex = 8;
			this.chkNegate8.Tag = "0";
			this.chkNegate8.Text = "Negate";
			this.chkNegate8.UseVisualStyleBackColor = false;
			this.chkNegate8.Visible = false;
			// 
			// chkNegate7
			// 
			this.chkNegate7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkNegate7.BackColor = System.Drawing.Color.Transparent;
			this.chkNegate7.Location = new System.Drawing.Point(16, 176);
			this.chkNegate7.Name = "chkNegate7";
			this.chkNegate7.Size = new System.Drawing.Size(216, 16);
			this.chkNegate7.TabIndex = 7;
			this.chkNegate7.Tag = "0";
			this.chkNegate7.Text = "Negate";
			this.chkNegate7.UseVisualStyleBackColor = false;
			this.chkNegate7.Visible = false;
			// 
			// chkNegate6
			// 
			this.chkNegate6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkNegate6.BackColor = System.Drawing.Color.Transparent;
			this.chkNegate6.Location = new System.Drawing.Point(16, 152);
			this.chkNegate6.Name = "chkNegate6";
			this.chkNegate6.Size = new System.Drawing.Size(216, 16);
			this.chkNegate6.TabIndex = 6;
			this.chkNegate6.Tag = "0";
			this.chkNegate6.Text = "Negate";
			this.chkNegate6.UseVisualStyleBackColor = false;
			this.chkNegate6.Visible = false;
			// 
			// chkNegate5
			// 
			this.chkNegate5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkNegate5.BackColor = System.Drawing.Color.Transparent;
			this.chkNegate5.Location = new System.Drawing.Point(16, 128);
			this.chkNegate5.Name = "chkNegate5";
			this.chkNegate5.Size = new System.Drawing.Size(216, 16);
			this.chkNegate5.TabIndex = 5;
			this.chkNegate5.Tag = "0";
			this.chkNegate5.Text = "Negate";
			this.chkNegate5.UseVisualStyleBackColor = false;
			this.chkNegate5.Visible = false;
			// 
			// chkNegate4
			// 
			this.chkNegate4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkNegate4.BackColor = System.Drawing.Color.Transparent;
			this.chkNegate4.Location = new System.Drawing.Point(16, 104);
			this.chkNegate4.Name = "chkNegate4";
			this.chkNegate4.Size = new System.Drawing.Size(216, 16);
			this.chkNegate4.TabIndex = 4;
			this.chkNegate4.Tag = "0";
			this.chkNegate4.Text = "Negate";
			this.chkNegate4.UseVisualStyleBackColor = false;
			this.chkNegate4.Visible = false;
			// 
			// chkNegate3
			// 
			this.chkNegate3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkNegate3.BackColor = System.Drawing.Color.Transparent;
			this.chkNegate3.Location = new System.Drawing.Point(16, 80);
			this.chkNegate3.Name = "chkNegate3";
			this.chkNegate3.Size = new System.Drawing.Size(216, 16);
			this.chkNegate3.TabIndex = 3;
			this.chkNegate3.Tag = "0";
			this.chkNegate3.Text = "Negate";
			this.chkNegate3.UseVisualStyleBackColor = false;
			this.chkNegate3.Visible = false;
			// 
			// chkNegate2
			// 
			this.chkNegate2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkNegate2.BackColor = System.Drawing.Color.Transparent;
			this.chkNegate2.Location = new System.Drawing.Point(16, 56);
			this.chkNegate2.Name = "chkNegate2";
			this.chkNegate2.Size = new System.Drawing.Size(216, 16);
			this.chkNegate2.TabIndex = 2;
			this.chkNegate2.Tag = "0";
			this.chkNegate2.Text = "Negate";
			this.chkNegate2.UseVisualStyleBackColor = false;
			this.chkNegate2.Visible = false;
			// 
			// chkNegate1
			// 
			this.chkNegate1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkNegate1.BackColor = System.Drawing.Color.Transparent;
			this.chkNegate1.Location = new System.Drawing.Point(16, 32);
			this.chkNegate1.Name = "chkNegate1";
			this.chkNegate1.Size = new System.Drawing.Size(216, 16);
			this.chkNegate1.TabIndex = 1;
			this.chkNegate1.Tag = "0";
			this.chkNegate1.Text = "Negate";
			this.chkNegate1.UseVisualStyleBackColor = false;
			this.chkNegate1.Visible = false;
			// 
			// WriteLimitationsAndTransforms
			// 
			this.Controls.Add(this.tbExtraProperties);
			this.Name = "WriteLimitationsAndTransforms";
			this.Size = new System.Drawing.Size(248, 248);
			((System.ComponentModel.ISupportInitialize)(this.tbExtraProperties)).EndInit();
			this.tbExtraProperties.ResumeLayout(false);
			this.pgWriteLimitations.ResumeLayout(false);
			this.pgWriteLimitations.PerformLayout();
			this.pgAnalogTransformations.ResumeLayout(false);
			this.pgAnalogTransformations.PerformLayout();
			this.pgDigitalTransformations.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// This handler is shared by all eight frequency checkboxes. If the Tag is missing or not a
		/// number, or the index is outside 0 to 7, the exception is swallowed and the editor is
		/// left unchanged.
		/// </summary>
		private void chkMF1_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				CheckBox chk = sender as CheckBox;
				if(chk != null)
				{

					int index = int.Parse(chk.Tag.ToString());

					this.m_nm_frequencies[index].Enabled = chk.Checked;
					// The reset value of 0 becomes TimeSpan.Zero in SetupTransformations.
					if(!chk.Checked) this.m_nm_frequencies[index].Value = 0;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// This handler is shared by all eight hysteresis checkboxes and follows the same Tag
		/// lookup and silent failure as the frequency handler.
		/// </summary>
		private void chkWH1_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				CheckBox chk = sender as CheckBox;
				if(chk != null)
				{

					int index = int.Parse(chk.Tag.ToString());

					this.m_nm_hysteresies[index].Enabled = chk.Checked;
					// Unchecking restores -1, the same value the designer gives every hysteresis
					// editor.
					if(!chk.Checked) this.m_nm_hysteresies[index].Value = -1.0;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// This reads row index (0 to 7) whatever its visibility or checkbox state. An index
		/// outside that range throws IndexOutOfRangeException. For example, K = 2, Q = 5, frequency
		/// 2.5, unchecked hysteresis and a cleared negate box give KTransform 2, QTransform 5, a
		/// 2.5-second MaximalWriteFrequency, WriteHysteresis -1 and BoolNegated false.
		/// </summary>
		public void SetupTransformations(CommunicationVariable variable, int index)
		{
			variable.KTransform = (double)m_nm_k[index].Value;
			variable.QTransform = (double)m_nm_q[index].Value;
			// The frequency editor is read as seconds, matching the page's "Max. write frequency
			// (s)" caption.
			variable.MaximalWriteFrequency = TimeSpan.FromSeconds((double)m_nm_frequencies[index].Value);
			variable.WriteHysteresis = (double)m_nm_hysteresies[index].Value;
			variable.BoolNegated = m_chk_negate[index].Checked;
		}


		/// <summary>
		/// These negate checkboxes are created and laid out in InitializeComponent, and the
		/// constructor collects them into m_chk_negate.
		/// </summary>
		private System.Windows.Forms.CheckBox chkNegate1;
		private System.Windows.Forms.CheckBox chkNegate2;
		private System.Windows.Forms.CheckBox chkNegate3;
		private System.Windows.Forms.CheckBox chkNegate4;
		private System.Windows.Forms.CheckBox chkNegate5;
		private System.Windows.Forms.CheckBox chkNegate6;
		private System.Windows.Forms.CheckBox chkNegate7;
		private System.Windows.Forms.CheckBox chkNegate8;

	}
}
