/*
 * Edits an AuroraHWAddress in a modal dialog: a station address, a command, and one packed integer
 * Content whose bit layout depends on the command. The constructor binds the command list, loads
 * the saved values and shows only the controls the saved command uses. Picking another command
 * later runs cmbCommand_SelectedValueChanged, which swaps the visible controls and rebinds the
 * sub-lists. Nothing is written back until the caller runs GetData after the dialog closes with
 * OK. GetData packs the visible controls into Content again, so it and the constructor must agree
 * on the layout for each command.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Aurora.Editor
{
    public class AuroraAddressForm : Form
    {
        private IContainer components = null;
        private Button btCancel;
        private Button btOK;
        private Label label1;
        private GroupBox groupBox1;
        private Label label10;
        private ComboBox cmbCommand;
        private NumericUpDown udAddress;
        private ComboBox cmbSelect;
        private NumericUpDown udSelect;
        private ComboBox cmbSelect2;
        private Label label2;
        private CheckBox cbGlobal;
        private NumericUpDown udSelect3;
        private NumericUpDown udSelect2;

        /// <summary>
        /// The address edited in place: GetData overwrites its StationAddress, Command and Content.
        /// When it is null the form still opens, but it loads nothing and GetData saves nothing.
        /// </summary>
        private AuroraHWAddress mAuroraAddress;
        private AuroraDriverParameters mAuroraParams;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// udSelect and cmbSelect sit at the same spot (100,73), and udSelect2 and cmbSelect2 both
        /// sit at (235,73), so only the visibility set for each command decides which of them
        /// shows; all of them start hidden. The OK and Cancel buttons carry DialogResult values and
        /// are the form's Accept and Cancel buttons, so ShowDialog returns OK or Cancel, also on
        /// Enter or Esc, without click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.btCancel = new Button();
            this.btOK = new Button();
            this.label1 = new Label();
            this.groupBox1 = new GroupBox();
            this.cbGlobal = new CheckBox();
            this.cmbSelect2 = new ComboBox();
            this.udSelect = new NumericUpDown();
            this.cmbSelect = new ComboBox();
            this.udAddress = new NumericUpDown();
            this.label2 = new Label();
            this.label10 = new Label();
            this.cmbCommand = new ComboBox();
            this.udSelect2 = new NumericUpDown();
            this.udSelect3 = new NumericUpDown();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)(this.udSelect)).BeginInit();
            ((ISupportInitialize)(this.udAddress)).BeginInit();
            ((ISupportInitialize)(this.udSelect2)).BeginInit();
            ((ISupportInitialize)(this.udSelect3)).BeginInit();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Location = new Point(301, 156);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(75, 23);
            this.btCancel.TabIndex = 13;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btOK.DialogResult = DialogResult.OK;
            this.btOK.Location = new Point(220, 156);
            this.btOK.Name = "btOK";
            this.btOK.Size = new Size(75, 23);
            this.btOK.TabIndex = 12;
            this.btOK.Text = "OK";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(4, 24);
            this.label1.Name = "label1";
            this.label1.Size = new Size(80, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Station address";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.udSelect3);
            this.groupBox1.Controls.Add(this.udSelect2);
            this.groupBox1.Controls.Add(this.cbGlobal);
            this.groupBox1.Controls.Add(this.cmbSelect2);
            this.groupBox1.Controls.Add(this.udSelect);
            this.groupBox1.Controls.Add(this.cmbSelect);
            this.groupBox1.Controls.Add(this.udAddress);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.cmbCommand);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new Point(9, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(371, 138);
            this.groupBox1.TabIndex = 18;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Communication parameters";
            // 
            // cbGlobal
            // 
            this.cbGlobal.AutoSize = true;
            this.cbGlobal.Location = new Point(100, 101);
            this.cbGlobal.Name = "cbGlobal";
            this.cbGlobal.Size = new Size(56, 17);
            this.cbGlobal.TabIndex = 20;
            this.cbGlobal.Text = "Global";
            this.cbGlobal.UseVisualStyleBackColor = true;
            this.cbGlobal.Visible = false;
            // 
            // cmbSelect2
            // 
            this.cmbSelect2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSelect2.FormattingEnabled = true;
            this.cmbSelect2.Items.AddRange(new object[] {
            "PA",
            "KL",
            "PA_DELTATIME",
            "KL_DELTATIME",
            "KL_DELTATIMELONG"});
            this.cmbSelect2.Location = new Point(235, 73);
            this.cmbSelect2.Name = "cmbSelect2";
            this.cmbSelect2.Size = new Size(129, 21);
            this.cmbSelect2.TabIndex = 19;
            this.cmbSelect2.Visible = false;
            // 
            // udSelect
            // 
            this.udSelect.Location = new Point(100, 73);
            this.udSelect.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.udSelect.Name = "udSelect";
            this.udSelect.Size = new Size(129, 20);
            this.udSelect.TabIndex = 18;
            this.udSelect.Visible = false;
            // 
            // cmbSelect
            // 
            this.cmbSelect.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSelect.FormattingEnabled = true;
            this.cmbSelect.Location = new Point(100, 73);
            this.cmbSelect.Name = "cmbSelect";
            this.cmbSelect.Size = new Size(162, 21);
            this.cmbSelect.TabIndex = 17;
            this.cmbSelect.Visible = false;
            // 
            // udAddress
            // 
            this.udAddress.Location = new Point(100, 22);
            this.udAddress.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.udAddress.Name = "udAddress";
            this.udAddress.Size = new Size(129, 20);
            this.udAddress.TabIndex = 16;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(4, 76);
            this.label2.Name = "label2";
            this.label2.Size = new Size(63, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Parameters:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(4, 48);
            this.label10.Name = "label10";
            this.label10.Size = new Size(57, 13);
            this.label10.TabIndex = 14;
            this.label10.Text = "Command:";
            // 
            // cmbCommand
            // 
            this.cmbCommand.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbCommand.FormattingEnabled = true;
            this.cmbCommand.Items.AddRange(new object[] {
            "PA",
            "KL",
            "PA_DELTATIME",
            "KL_DELTATIME",
            "KL_DELTATIMELONG"});
            this.cmbCommand.Location = new Point(100, 45);
            this.cmbCommand.Name = "cmbCommand";
            this.cmbCommand.Size = new Size(186, 21);
            this.cmbCommand.TabIndex = 15;
            this.cmbCommand.SelectedValueChanged += new EventHandler(this.cmbCommand_SelectedValueChanged);
            // 
            // udSelect2
            // 
            this.udSelect2.Location = new Point(235, 73);
            this.udSelect2.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.udSelect2.Name = "udSelect2";
            this.udSelect2.Size = new Size(51, 20);
            this.udSelect2.TabIndex = 21;
            this.udSelect2.Visible = false;
            // 
            // udSelect3
            // 
            this.udSelect3.Location = new Point(292, 73);
            this.udSelect3.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.udSelect3.Name = "udSelect3";
            this.udSelect3.Size = new Size(72, 20);
            this.udSelect3.TabIndex = 22;
            this.udSelect3.Visible = false;
            // 
            // AuroraAddressForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new Size(388, 191);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "AuroraAddressForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PowerOne Aurora communication parameters";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((ISupportInitialize)(this.udSelect)).EndInit();
            ((ISupportInitialize)(this.udAddress)).EndInit();
            ((ISupportInitialize)(this.udSelect2)).EndInit();
            ((ISupportInitialize)(this.udSelect3)).EndInit();
            this.ResumeLayout(false);
        }

        public AuroraAddressForm(AuroraHWAddress auroraAddress, AuroraDriverParameters auroraParams)
        {
            InitializeComponent();

            mAuroraAddress = auroraAddress;
            mAuroraParams = auroraParams;
            // The list is filled before the early return, so the command box has items even when
            // no address is given.
            cmbCommand.DataSource = Enum.GetValues(typeof(Command));

            if (mAuroraAddress == null)
                return;

            // udAddress accepts 0 to 255, and a NumericUpDown throws ArgumentOutOfRangeException
            // when given a value outside its range.
            udAddress.Value = mAuroraAddress.StationAddress;
            // This can raise SelectedValueChanged, which rebinds the sub-lists. The switch below
            // runs afterwards so the saved sub-selections are not lost to that rebinding.
            // (Mono clears the selection for a command the list lacks, e.g. a new address's 0; .NET keeps the first.)
            if (cmbCommand.Items.Contains(mAuroraAddress.Command)) cmbCommand.SelectedItem = mAuroraAddress.Command;

            // Clears the variable controls before the switch shows the ones the saved command
            // needs.
            cmbSelect.Visible = false;
            cmbSelect2.Visible = false;
            udSelect.Visible = false;
            cbGlobal.Visible = false;

            switch ((Command)mAuroraAddress.Command)
            {
                case Command.GET_METEO_DATA:
                    cmbSelect.Visible = true;
                    cmbSelect.DataSource = Enum.GetValues(typeof(StateRequest));
                    cmbSelect.SelectedItem = (StateRequest)mAuroraAddress.Content;
                    break;

                case Command.GET_DSP_DATA:
                    cmbSelect.Visible = true;
                    cmbSelect.DataSource = Enum.GetValues(typeof(DspReading));
                    // For DSP data the reading sits in the low byte and the Global flag in bit 24;
                    // for example, Content 0x01000005 selects reading 5 with Global checked.
                    cmbSelect.SelectedItem = (DspReading)(mAuroraAddress.Content & 0xFF);
                    cbGlobal.Visible = true;
                    cbGlobal.Checked = ((mAuroraAddress.Content >> 24) != 0);
                    break;

                case Command.GET_FLOAT_ENERGY:
                    cmbSelect.Visible = true;
                    cmbSelect.DataSource = Enum.GetValues(typeof(CumulatedFloatEnergy));
                    cmbSelect.SelectedItem = (CumulatedFloatEnergy)(mAuroraAddress.Content & 0xFF);
                    cbGlobal.Visible = true;
                    cbGlobal.Checked = ((mAuroraAddress.Content >> 24) != 0);
                    break;

                case Command.GET_CUMULATED_ENERGY:
                    cmbSelect.Visible = true;
                    cmbSelect.DataSource = Enum.GetValues(typeof(CumulatedEnergy));
                    cmbSelect.SelectedItem = (CumulatedEnergy)(mAuroraAddress.Content & 0xFF);
                    break;

                case Command.GET_TIMER_VALUE:
                    cmbSelect.Visible = true;
                    cmbSelect.DataSource = Enum.GetValues(typeof(TimerCounter));
                    cmbSelect.SelectedItem = (TimerCounter)(mAuroraAddress.Content & 0xFF);
                    break;

                case Command.GET_MONITORING:
                    udSelect.Visible = true;
                    udSelect.Value = mAuroraAddress.Content;
                    break;

                case Command.GET_WIND_TABLE_PARAMETER:
                    udSelect.Visible = true;
                    // The low byte is the index shown in udSelect, and the bits from 8 upward hold
                    // the WindTableParameter value; for example, Content 0x0203 gives index 3 and
                    // parameter 2.
                    udSelect.Value = mAuroraAddress.Content & 0xFF;
                    cmbSelect2.Visible = true;
                    cmbSelect2.DataSource = Enum.GetValues(typeof(WindTableParameter));
                    cmbSelect2.SelectedItem = (WindTableParameter)(mAuroraAddress.Content >> 8);
                    break;

                case Command.GET_VFDINFO:
                    udSelect.Visible = true;
                    udSelect2.Visible = true;
                    udSelect3.Visible = true;
                    udSelect.Value = mAuroraAddress.Content & 0xFF;
                    udSelect2.Value = (mAuroraAddress.Content >> 8) & 0xFF;
                    {
                        // The top 16 bits hold udSelect3 with its two bytes swapped, so they are
                        // swapped back for display: stored bits 0x3412 give l3 = 0x3412 and show
                        // 0x1234 (4660).
                        int l3 = (int)((mAuroraAddress.Content >> 16) & 0xFFFF);
                        int reverse = ((l3 >> 8) & 0xFF) | ((l3 << 8) & 0xFF00);
                        udSelect3.Value = reverse;
                    }
                    break;

                case Command.GET_JUNCTION_BOX_PARAMETER:
                    udSelect.Visible = true;
                    udSelect.Value = mAuroraAddress.Content & 0xFF;
                    cmbSelect2.Visible = true;
                    cmbSelect2.DataSource = Enum.GetValues(typeof(JunctionBoxParam));
                    cmbSelect2.SelectedItem = (JunctionBoxParam)(mAuroraAddress.Content >> 8);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Packs the visible controls back into the address, using the same layout per command that
        /// the constructor reads. Call it only after the dialog returned OK, because it writes
        /// straight into the caller's address object. A command with no case here leaves Content as
        /// it was.
        /// </summary>
        public void GetData()
        {
            if (mAuroraAddress != null)
            {
                mAuroraAddress.StationAddress = (int)udAddress.Value;
                // SelectedItem holds a boxed Command value, because the list is bound to
                // Enum.GetValues.
                mAuroraAddress.Command = (Command)cmbCommand.SelectedItem;

                switch ((Command)mAuroraAddress.Command)
                {
                    case Command.GET_METEO_DATA:
                        mAuroraAddress.Content = (int)cmbSelect.SelectedItem;
                        break;

                    case Command.GET_DSP_DATA:
                    case Command.GET_FLOAT_ENERGY:
                        // The Global box sets bit 24; for example, reading 5 with Global checked
                        // packs to 0x01000005, and unchecked to 0x00000005.
                        mAuroraAddress.Content = ((int)cmbSelect.SelectedItem) | ((cbGlobal.Checked ? 1 : 0) << 24);
                        break;

                    case Command.GET_TIMER_VALUE:
                        mAuroraAddress.Content = (int)cmbSelect.SelectedItem;
                        break;

                    case Command.GET_WIND_TABLE_PARAMETER:
                        mAuroraAddress.Content = ((int)udSelect.Value) | (((int)cmbSelect2.SelectedItem) << 8);
                        break;

                    case Command.GET_VFDINFO:
                        {
                            int reverse = (int)udSelect3.Value;
                            // Swaps the two bytes so the constructor's swap restores them: 0x1234
                            // becomes 0x3412, and that is stored in bits 16 to 31 above the two
                            // low bytes.
                            reverse = ((reverse >> 8) & 0xFF) | ((reverse << 8) & 0xFF00);
                            mAuroraAddress.Content = ((int)udSelect.Value) | (((int)udSelect2.Value) << 8) | (reverse << 16);
                        }
                        break;

                    case Command.GET_CUMULATED_ENERGY:
                        mAuroraAddress.Content = (int)cmbSelect.SelectedItem;
                        break;

                    case Command.GET_MONITORING:
                        mAuroraAddress.Content = (int)udSelect.Value;
                        break;

                    case Command.GET_JUNCTION_BOX_PARAMETER:
                        mAuroraAddress.Content = ((int)udSelect.Value) | (((int)cmbSelect2.SelectedItem) << 8);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs whenever the selected command changes, also while the constructor sets the saved
        /// one. It hides every variable control, then shows only those the new command uses. Each
        /// new DataSource starts its list at its first value, and the numeric boxes keep whatever
        /// value they last held.
        /// </summary>
        private void cmbCommand_SelectedValueChanged(object sender, EventArgs e)
        {
            cmbSelect.Visible = false;
            cmbSelect2.Visible = false;
            udSelect.Visible = false;
            cbGlobal.Visible = false;

            udSelect2.Visible = false;
            udSelect3.Visible = false;

            // A command without a case leaves every variable control hidden.
            switch ((Command)cmbCommand.SelectedItem)
            {
                case Command.GET_METEO_DATA:
                    cmbSelect.Visible = true;
                    cmbSelect.DataSource = Enum.GetValues(typeof(StateRequest));
                    break;

                case Command.GET_CUMULATED_ENERGY:
                    cmbSelect.Visible = true;
                    cmbSelect.DataSource = Enum.GetValues(typeof(CumulatedEnergy));
                    break;

                case Command.GET_TIMER_VALUE:
                    cmbSelect.Visible = true;
                    cmbSelect.DataSource = Enum.GetValues(typeof(TimerCounter));
                    break;

                case Command.GET_MONITORING:
                    udSelect.Visible = true;
                    break;

                case Command.GET_WIND_TABLE_PARAMETER:
                    udSelect.Visible = true;
                    cmbSelect2.Visible = true;
                    cmbSelect2.DataSource = Enum.GetValues(typeof(WindTableParameter));
                    break;

                case Command.GET_FLOAT_ENERGY:
                    cmbSelect.Visible = true;
                    cbGlobal.Visible = true;
                    cmbSelect.DataSource = Enum.GetValues(typeof(CumulatedFloatEnergy));
                    break;

                case Command.GET_DSP_DATA:
                    cmbSelect.Visible = true;
                    cbGlobal.Visible = true;
                    cmbSelect.DataSource = Enum.GetValues(typeof(DspReading));
                    break;

                case Command.GET_VFDINFO:
                    udSelect.Visible = true;
                    udSelect2.Visible = true;
                    udSelect3.Visible = true;
                    break;

                case Command.GET_JUNCTION_BOX_PARAMETER:
                    udSelect.Visible = true;
                    cmbSelect2.Visible = true;
                    cmbSelect2.DataSource = Enum.GetValues(typeof(JunctionBoxParam));
                    break;

                default:
                    break;
            }
        }
    }
}
