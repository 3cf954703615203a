/*
 * Lets a user edit the JESY hardware address stored on a communication variable through a modal
 * dialog. SetCommunicationParameters makes sure the variable carries a JESYHWAddress and passes
 * that same object to JESYAddressEditor. The form copies the address into its controls when it is
 * built. Only when the user confirms with OK does GetData write the station address, parameter
 * letter and index back into the shared object.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.JESY.Editor
{
	/// <summary>
	/// Summary description for JESYEditor.
	/// </summary>
	public class JESYEditor : IDriverEditor
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public JESYEditor()
		{
		}
		#region IDriverEditor Members

		public Guid EditorGUID
		{
			get
			{
				// Returns the driver's own GUID, so this editor is identified with
				// JESYUpdateDriver.
				return JESYUpdateDriver.DriverGUID;
			}
		}

		public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
		{
			bool ret = false;
			// The "as" cast yields null both when no parameters are set and when they are of
			// another type, and both cases get a fresh address. That address is attached before
			// the dialog opens, so it stays on the variable even if the user cancels.
			JESYHWAddress hw_address = comm_params.CommunicationParameters as JESYHWAddress;
			if(hw_address == null)
			{
				hw_address = new JESYHWAddress();
				comm_params.CommunicationParameters = hw_address;
			}
			// GetData must run inside this block, while the form and its controls are still alive.
			using(JESYAddressEditor dlg = new JESYAddressEditor(hw_address))
			{
				if(dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// Writes into hw_address, which is the same object held by comm_params, so no
					// reassignment is needed.
					dlg.GetData();
					ret = true;
				}
			}
			return ret;
		}

		public bool HasDriverParameters
		{
			get
			{
				// There are no driver parameters, so SetDriverParameter has nothing to do.
				return false;
			}
		}
		public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
		{
		}
		#endregion
	}

    /// <summary>
    /// Summary description for JESYAddressEditor.
    /// </summary>
    public class JESYAddressEditor : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lbRegAddr;
        private System.Windows.Forms.NumericUpDown udRegAddr;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Label lbAddress;
        private System.Windows.Forms.NumericUpDown udAddress;
        private System.Windows.Forms.Label lbLetter;
        private System.Windows.Forms.ComboBox cmbLetter;
        /// <summary>
        /// The caller's object, not a copy, so GetData changes it in place.
        /// </summary>
        private JESYHWAddress m_hw_address;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="address">JESY hardware address.</param>
        public JESYAddressEditor(JESYHWAddress address)
        {
            // The controls must exist before FillData writes into them.
            InitializeComponent();
            m_hw_address = address;
            FillData();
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

        /// <summary>
        /// Fill form with data
        /// </summary>
        private void FillData()
        {
            // The NumericUpDown Value setter throws if the value lies outside Minimum..Maximum,
            // which is 0..9999 for this control.
            udRegAddr.Value = m_hw_address.StationAddress;
            // Each letter maps to the combo index in the order of its Items list; for example 'K'
            // becomes 1, "Time value". Any other letter selects 4, and GetData turns index 4 back
            // into 'T', so an unknown letter is saved as 'T' after OK.
            switch(m_hw_address.Parameter)
            {
                case 'A':
                    cmbLetter.SelectedIndex = 0;
                    break;
                case 'K':
                    cmbLetter.SelectedIndex = 1;
                    break;
                case 'P':
                    cmbLetter.SelectedIndex = 2;
                    break;
                case 'S':
                    cmbLetter.SelectedIndex = 3;
                    break;
                default:
                    cmbLetter.SelectedIndex = 4;
                    break;
            }
            // udAddress keeps the default range of 0..100, so a larger Index makes this setter
            // throw.
            udAddress.Value = m_hw_address.Index;
        }

        /// <summary>
        /// Retrieves data from form
        /// </summary>
        internal void GetData()
        {
            // The controls show no decimal places, so the cast to int drops nothing.
            m_hw_address.StationAddress = (int)udRegAddr.Value;
            switch(cmbLetter.SelectedIndex)
            {
                case 0:
                    m_hw_address.Parameter = 'A';
                    break;
                case 1:
                    m_hw_address.Parameter = 'K';
                    break;
                case 2:
                    m_hw_address.Parameter = 'P';
                    break;
                case 3:
                    m_hw_address.Parameter = 'S';
                    break;
                default:
                    m_hw_address.Parameter = 'T';
                    break;
            }
            m_hw_address.Index = (int)udAddress.Value;
        }

        private void ShowAddress()
        {
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.lbRegAddr = new System.Windows.Forms.Label();
			this.udRegAddr = new System.Windows.Forms.NumericUpDown();
			this.lbAddress = new System.Windows.Forms.Label();
			this.udAddress = new System.Windows.Forms.NumericUpDown();
			this.lbLetter = new System.Windows.Forms.Label();
			this.cmbLetter = new System.Windows.Forms.ComboBox();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.udRegAddr)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udAddress)).BeginInit();
			this.SuspendLayout();
			// 
			// lbRegAddr
			// 
			this.lbRegAddr.AutoSize = true;
			this.lbRegAddr.Location = new System.Drawing.Point(8, 16);
			this.lbRegAddr.Name = "lbRegAddr";
			this.lbRegAddr.Size = new System.Drawing.Size(96, 13);
			this.lbRegAddr.TabIndex = 0;
			this.lbRegAddr.Text = "Regulator address:";
			// 
			// udRegAddr
			// 
			this.udRegAddr.Location = new System.Drawing.Point(121, 14);
			this.udRegAddr.Maximum = new System.Decimal(new int[] {
																	  9999,
																	  0,
																	  0,
																	  0});
			this.udRegAddr.Name = "udRegAddr";
			this.udRegAddr.Size = new System.Drawing.Size(119, 20);
			this.udRegAddr.TabIndex = 0;
			// 
			// lbAddress
			// 
			this.lbAddress.AutoSize = true;
			this.lbAddress.Location = new System.Drawing.Point(8, 69);
			this.lbAddress.Name = "lbAddress";
			this.lbAddress.Size = new System.Drawing.Size(58, 13);
			this.lbAddress.TabIndex = 2;
			this.lbAddress.Text = "Parameter:";
			// 
			// udAddress
			// 
			this.udAddress.Location = new System.Drawing.Point(121, 62);
			this.udAddress.Name = "udAddress";
			this.udAddress.Size = new System.Drawing.Size(119, 20);
			this.udAddress.TabIndex = 2;
			// 
			// lbLetter
			// 
			this.lbLetter.AutoSize = true;
			this.lbLetter.Location = new System.Drawing.Point(8, 43);
			this.lbLetter.Name = "lbLetter";
			this.lbLetter.Size = new System.Drawing.Size(81, 13);
			this.lbLetter.TabIndex = 3;
			this.lbLetter.Text = "Parameter kind:";
			// 
			// cmbLetter
			// 
			this.cmbLetter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbLetter.Items.AddRange(new object[] {
														   "Actuator",
														   "Time value",
														   "Faults",
														   "State",
														   "Temperature"});
			this.cmbLetter.Location = new System.Drawing.Point(121, 38);
			this.cmbLetter.Name = "cmbLetter";
			this.cmbLetter.Size = new System.Drawing.Size(119, 21);
			this.cmbLetter.TabIndex = 1;
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(170, 93);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 11;
			this.btCancel.Text = "Cancel";
			// 
			// btOK
			// 
			this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(89, 93);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 23);
			this.btOK.TabIndex = 10;
			this.btOK.Text = "OK";
			// 
			// JESYAddressEditor
			// 
			this.AcceptButton = this.btOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(248, 120);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btCancel,
																		  this.btOK,
																		  this.cmbLetter,
																		  this.lbLetter,
																		  this.lbAddress,
																		  this.udRegAddr,
																		  this.lbRegAddr,
																		  this.udAddress});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "JESYAddressEditor";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "JESY address definition";
			((System.ComponentModel.ISupportInitialize)(this.udRegAddr)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udAddress)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
        #endregion
    } 
}
