using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.AlarmsRepository;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;

namespace RALROVO.AlvoTix.Touchscreen
{
	/// <summary>
	/// Panel with a button that opens the time program editor.
	/// </summary>
	public class TPGSetter : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Called on accept.
		/// </summary>
		public event OnTPGSetDelegate OnTPGSet;

		private TPGSetterGadget m_tpg_gadget;
		private bool m_show_windowed;
		public System.Windows.Forms.Button btShowTPG;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Drawing.Size m_window_size;

		/// <summary>
		/// The gadget which provides actual value.
		/// </summary>
		public TPGSetterGadget TPGGadget
		{
			set
			{
				m_tpg_gadget = value;
			}
		}

		/// <summary>
		/// Default contructor.
		/// </summary>
		/// <param name="show_windowed">True to show windowed form.</param>
		/// <param name="window_size">Size of the window.</param>
		public TPGSetter(bool show_windowed, Size window_size)
		{
			InitializeComponent();
			m_show_windowed = show_windowed;
			m_window_size = window_size;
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btShowTPG = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btShowTPG
			// 
			this.btShowTPG.BackColor = System.Drawing.SystemColors.Control;
			this.btShowTPG.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btShowTPG.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btShowTPG.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btShowTPG.Location = new System.Drawing.Point(0, 0);
			this.btShowTPG.Name = "btShowTPG";
			this.btShowTPG.Size = new System.Drawing.Size(88, 32);
			this.btShowTPG.TabIndex = 0;
			this.btShowTPG.Text = "TPG";
			this.btShowTPG.Click += new System.EventHandler(this.btShowTPG_Click);
			// 
			// TPGSetter
			// 
			this.Controls.Add(this.btShowTPG);
			this.Name = "TPGSetter";
			this.Size = new System.Drawing.Size(88, 32);
			this.ResumeLayout(false);

		}
		#endregion


		internal void btShowTPG_Click(object sender, EventArgs e)
		{
			// m_tpg_gadget must be set through TPGGadget before the button is clicked.
			VariableImage image = m_tpg_gadget.ValueProvider.GetValueImage(m_tpg_gadget.ValueName);
			VariableImage description = m_tpg_gadget.ValueProvider.GetValueImage(m_tpg_gadget.DescriptionTextName);
			string desc = "";
			if (description != null)
			{
				desc = description.Value.ToString();
			}
			// The editor opens only for a variable of TPG type; otherwise the click does nothing.
			if (image != null && image.VariableType == VariableType.TPG)
			{
				using (TPGForm form = new TPGForm((TPGValue)image.Value, desc, m_tpg_gadget.ValueProvider.AllowOperate))
				{
					if (m_show_windowed)
					{
						form.WindowState = FormWindowState.Normal;
						form.StartPosition = FormStartPosition.CenterParent;
						form.Size = m_window_size;
						form.FormBorderStyle = FormBorderStyle.FixedDialog;
					}
					else
					{
						// Full screen mode makes the main touchscreen form the owner and copies
						// its TopMost flag, so the editor is not hidden behind it.
						form.WindowState = FormWindowState.Maximized;
						form.Owner = TouchscreenForm.TouchscreenMainForm;
						form.TopMost = TouchscreenForm.TouchscreenMainForm.TopMost;
					}
					form.TranslateForm((TouchscreenForm.TouchscreenMainForm as TouchscreenForm).mLocalizationDictionary);
					// OnTPGSet is raised only on OK; cancelling discards the edited schedule.
					if (form.ShowDialog() == DialogResult.OK)
					{
						if (OnTPGSet != null)
						{
							OnTPGSet(this, form.EditedTPGValue);
						}
					}
				}
			}
		}
	}

}
