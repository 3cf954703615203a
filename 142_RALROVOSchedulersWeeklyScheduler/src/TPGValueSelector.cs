/*
 * A Windows Forms control for picking one value under a TPG setup, using a text box for numbers
 * and an ItemSelector of buttons. Applying a setup, whether from the property, from XML or from
 * the built-in default, enables and places both parts, rebuilds the buttons, resizes the control
 * and then reads the current value. ReadNewActiveTPGItemValues turns the on-screen state into
 * m_actual_item according to the setup type and raises ActualValueChanged. Button selection and
 * text box validation both trigger that read. SetActiveItem pushes a stored item back into the
 * text box and selector, and GenerateEventString formats an item for display.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	public class TPGValueSelector : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Receives the freshly read item at the end of every ReadNewActiveTPGItemValues call,
        /// whether or not any field changed.
        /// </summary>
        public delegate void OnActualValueChanged(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGItem actual_value);
        /// <summary>
        /// Called on a text box click with the currently parsed number; the handler returns the new
        /// value, or NaN to leave the text unchanged.
        /// </summary>
        public delegate double OnEnterDoubleValue(double old_value);

        public event OnActualValueChanged ActualValueChanged;
        public event OnEnterDoubleValue EnterDoubleValue;


        private System.Windows.Forms.TextBox tbValue;
		private System.Windows.Forms.Label lbVAlue;
        private ItemSelector itemSelector;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        #region Public properties

        /// <summary>
        /// The setup that every type switch in this class reads; it is replaced by the property
        /// setter, the XML overload and CreateDefaultGeneralTPG.
        /// </summary>
        RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup m_tpg_setup;
        /// <summary>
        /// The field is assigned before SetUpTPGControl runs because that method takes the type
        /// from m_tpg_setup, not from its argument.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup TPG_setup
        {
            get { return m_tpg_setup; }
            set
            {
                m_tpg_setup = value;
                SetUpTPGControl(value);
            }
        }

        /// <summary>
        /// Returns the last value built by ReadNewActiveTPGItemValues or set by SetActiveItem;
        /// reading it does not re-read the controls.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGItem ActualItem
        {
            get { return m_actual_item; }
        }
        #endregion

        /// <summary>
        /// Starts with an empty setup and a default item, so no buttons exist until a setup is
        /// applied.
        /// </summary>
        public TPGValueSelector()
		{
			InitializeComponent();

            m_tpg_setup = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup();
            m_actual_item = default(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGItem);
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
            this.tbValue = new System.Windows.Forms.TextBox();
            this.lbVAlue = new System.Windows.Forms.Label();
            this.itemSelector = new RALROVO.Schedulers.WeeklyScheduler.ItemSelector();
            this.SuspendLayout();
            // 
            // tbValue
            // 
            this.tbValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tbValue.Location = new System.Drawing.Point(8, 32);
            this.tbValue.Name = "tbValue";
            this.tbValue.Size = new System.Drawing.Size(75, 20);
            this.tbValue.TabIndex = 10;
            this.tbValue.Text = "0";
            this.tbValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbValue.Click += new System.EventHandler(this.tbValue_Click);
            this.tbValue.Validating += new System.ComponentModel.CancelEventHandler(this.tbValue_Validating);
            // 
            // lbVAlue
            // 
            this.lbVAlue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lbVAlue.Location = new System.Drawing.Point(8, 16);
            this.lbVAlue.Name = "lbVAlue";
            this.lbVAlue.Size = new System.Drawing.Size(56, 23);
            this.lbVAlue.TabIndex = 12;
            this.lbVAlue.Text = "Value";
            // 
            // itemSelector
            // 
            this.itemSelector.ButtonSize = new System.Drawing.Size(64, 40);
            this.itemSelector.Location = new System.Drawing.Point(96, 8);
            this.itemSelector.Name = "itemSelector";
            this.itemSelector.Size = new System.Drawing.Size(336, 56);
            this.itemSelector.TabIndex = 13;
            this.itemSelector.ItemSelected += new RALROVO.Schedulers.WeeklyScheduler.ItemSelector.OnItemSelected(this.itemSelector_ItemSelected);
            // 
            // TPGValueSelector
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.itemSelector);
            this.Controls.Add(this.tbValue);
            this.Controls.Add(this.lbVAlue);
            this.Name = "TPGValueSelector";
            this.Size = new System.Drawing.Size(440, 72);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion


        #region Private methods

        /// <summary>
        /// Builds a Universal setup with two unlabeled selector items, true in green and false in
        /// red, and applies it.
        /// </summary>
        public void CreateDefaultGeneralTPG()
        {
            m_tpg_setup = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup();
            m_tpg_setup.Type = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Universal;
            m_tpg_setup.SelectorItems.Add(new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.SelectorItem(true, "", Color.Green.ToArgb()));
            m_tpg_setup.SelectorItems.Add(new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.SelectorItem(false, "", Color.Red.ToArgb()));
            SetUpTPGControl(m_tpg_setup);
        }

        /// <summary>
        /// Parses the XML into a setup, stores it, applies it to the controls and returns the
        /// parsed setup to the caller.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup SetUpTPGControl(string xml_doc)
        {
            m_tpg_setup = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.LoadTPGSetupItems(xml_doc);
            SetUpTPGControl(m_tpg_setup);
            return m_tpg_setup;
        }

        /// <summary>
        /// The text box is enabled only for Double and Universal types. Its starting text is 0
        /// clamped to the applied bounds: with Min 2 and Max 10 applied, 0 is below 2, so the text
        /// becomes "2". When tpg_setup is null, only the resize and the read run, and they use the
        /// stored setup.
        /// </summary>
        public void SetUpTPGControl( RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup tpg_setup )
        {
            if (tpg_setup != null)
            {
                this.tbValue.Enabled = m_tpg_setup.Type == RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Double ||
                    m_tpg_setup.Type == RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Universal;
                double newValue = 0;
                if (tpg_setup.MinApplied && newValue < tpg_setup.Min)
                {
                    newValue = tpg_setup.Min;
                }
                if (tpg_setup.MaxApplied && newValue > tpg_setup.Max)
                {
                    newValue = tpg_setup.Max;
                }
                this.tbValue.Text = newValue.ToString();
                this.lbVAlue.Enabled = this.tbValue.Enabled;

                //update location of itemSelector - based on usage of tbValue
                this.itemSelector.Left = this.tbValue.Enabled ? (this.tbValue.Right + 10) : this.tbValue.Left;
                // The selector is hidden only for the Double type, where the value comes from the
                // text box alone.
                this.itemSelector.Visible = !(m_tpg_setup.Type == RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Double);
                //initialize itemSelector - based on its usage
                if (itemSelector.Enabled)
                {
                    // Buttons are built in SelectorItems order, and each one carries the item's
                    // value, label and ARGB color.
                    ArrayList AL = new ArrayList();
                    foreach (RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.SelectorItem item in m_tpg_setup.SelectorItems)
                    {
                        AL.Add(new ItemSelector.Item(item.Value, item.Label, Color.FromArgb(item.ColorARGB)));
                    }
                    this.itemSelector.GenerateButtons(AL);
                }
                else
                {
                    this.itemSelector.RemoveAllButtons();
                }
            }

            SetUpControlSize();
            this.ReadNewActiveTPGItemValues();
        }

        /// <summary>
        /// The width spans from the text box's left edge to the selector's right edge, plus 20. If
        /// the selector stays 336 wide at left 93, that gives 93+336-8+20=441.
        /// </summary>
        private void SetUpControlSize()
        {
            this.Width = this.itemSelector.Right - this.tbValue.Left + 20;
            this.itemSelector.Top = 5;
            this.lbVAlue.Top = 10;
            // Keeps the text box directly under its label.
            this.tbValue.Top = this.lbVAlue.Bottom;
            this.Height = this.itemSelector.Height + 10;
        }
        
        /// <summary>
        /// Fills all four representations so consumers can read whichever they need. A
        /// NullReferenceException anywhere in the switch is swallowed, which leaves the fields
        /// written before it in place, and the event still fires.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGItem ReadNewActiveTPGItemValues()
        {
            try
            {
                switch (m_tpg_setup.Type)
                {
                    case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Bool:
                        // The active button's value must be a boxed bool; any other type throws
                        // InvalidCastException, which is not caught here. For example, true gives
                        // 1 for both numeric fields.
                        bool itemSelector_val = (bool)itemSelector.ActiveItem.Value;
                        m_actual_item.BoolValue = itemSelector_val;
                        m_actual_item.DoubleValue = itemSelector_val ? 1 : 0;
                        m_actual_item.Int64Value = itemSelector_val ? 1 : 0;
                        m_actual_item.StringValue = this.itemSelector.ActiveItem.Label;
                        break;
                    case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Int:
                        int int_val = (int)this.itemSelector.ActiveItem.Value;
                        // BoolValue is true only for the int value 1; for example, 2 gives false.
                        m_actual_item.BoolValue = int_val == 1;
                        m_actual_item.DoubleValue = int_val;
                        m_actual_item.Int64Value = int_val;
                        m_actual_item.StringValue = this.itemSelector.ActiveItem.Label;
                        break;
                    case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Double:
                        try
                        {
                            // If the text does not parse, every field keeps its previous value.
                            double double_val = double.Parse(this.tbValue.Text);
                            m_actual_item.BoolValue = (double_val == 1);
                            m_actual_item.DoubleValue = double_val;
                            // The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes
                            // -2.
                            m_actual_item.Int64Value = (long)double_val;
                            m_actual_item.StringValue = double_val.ToString();
                        }
                        catch (FormatException) { }
                        break;
                    case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Universal:
                        // BoolValue is written before the parse, so bad text still updates the
                        // bool but keeps the old numbers and string. Good text gives a string such
                        // as "True, 2.5".
                        bool itemSelector_val_a = (bool)itemSelector.ActiveItem.Value;
                        m_actual_item.BoolValue = itemSelector_val_a;
                        try
                        {
                            double val = double.Parse(this.tbValue.Text);
                            m_actual_item.DoubleValue = val;
                            m_actual_item.Int64Value = (long)val;
                            m_actual_item.StringValue = String.Format("{0}, {1}", itemSelector_val_a.ToString(), val.ToString());
                        }
                        catch (FormatException) { }
                        break;
                    default:
                        break;
                }
            }
            catch (NullReferenceException)
            {
            }
            if( this.ActualValueChanged != null ) { this.ActualValueChanged( m_actual_item ); }
            return m_actual_item;
        }

        /// <summary>
        /// The text box always shows DoubleValue. The selector button is chosen by BoolValue for
        /// Universal and Bool, and by Int64Value cast to int for Int. Double updates only the text.
        /// </summary>
        public void SetActiveItem(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGItem new_active_item)
        {
            tbValue.Text = new_active_item.DoubleValue.ToString();
            this.m_actual_item = new_active_item;
            if (m_tpg_setup != null)
            {
                switch (m_tpg_setup.Type)
                {
                    case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Double:
                        break;
                    case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Universal:
                    case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Bool:
                        itemSelector.SetActiveButton(new_active_item.BoolValue);
                        break;
                    case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Int:
                        itemSelector.SetActiveButton((int)new_active_item.Int64Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Ignores the passed value and re-reads the whole control state instead.
        /// </summary>
        private void itemSelector_ItemSelected(object selected_value)
        {
            this.ReadNewActiveTPGItemValues();
        }

        /// <summary>
        /// Empty text passes without a read. A lone "-" counts as 0 for range checking, but the
        /// read then fails to parse it, so the item keeps its old values. The range check's result
        /// is ignored: with Max 100, entering 150 shows a message, writes "100" and the read picks
        /// up 100. Parse errors cancel validation and keep focus in the box.
        /// </summary>
        private void tbValue_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.tbValue.Text == "")
            {
                return;
            }
            try
            {
                double val;
                if (this.tbValue.Text == "-") { val = 0; }
                else { val = double.Parse(this.tbValue.Text); }
                ValidateDoubleValue(val);
                this.ReadNewActiveTPGItemValues();
            }
            catch (FormatException)
            {
                System.Windows.Forms.MessageBox.Show("Invalide number format.");
                e.Cancel = true;
                this.tbValue.Select();
            }
            catch (OverflowException)
            {
                System.Windows.Forms.MessageBox.Show("Invalide number format.");
                e.Cancel = true;
                this.tbValue.Select();
            }
        }

        /// <summary>
        /// Max is checked before Min. On a violation it shows the bound, writes that bound into the
        /// text box and returns false.
        /// </summary>
        private bool ValidateDoubleValue(double val)
        {
            if (m_tpg_setup.MaxApplied)
            {
                if (val > m_tpg_setup.Max) 
                {
                    System.Windows.Forms.MessageBox.Show("Maximal value is " + m_tpg_setup.Max.ToString());
                    this.tbValue.Text = m_tpg_setup.Max.ToString();
                    return false;
                }
            }
            if (m_tpg_setup.MinApplied)
            {
                if (val < m_tpg_setup.Min)
                {
                    System.Windows.Forms.MessageBox.Show("Minimal value is " + m_tpg_setup.Min.ToString());
                    this.tbValue.Text = m_tpg_setup.Min.ToString();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs only if a handler is attached. Unparseable text is passed as 0 because TryParse
        /// sets its output to 0 on failure. An out-of-range result leaves the bound written by
        /// ValidateDoubleValue. The item itself is refreshed later, when tbValue_Validating runs.
        /// </summary>
        private void tbValue_Click(object sender, System.EventArgs e)
        {
            if (EnterDoubleValue != null)
            {
                double old_value;
                double.TryParse(this.tbValue.Text, out old_value);
                double result = EnterDoubleValue(old_value);
                if (double.IsNaN(result) == false && this.ValidateDoubleValue(result))
                {
                    this.tbValue.Text = result.ToString();
                }
            }
        }
		#endregion

        /// <summary>
        /// Double gives the number, Bool and Int give the selector label, and Universal or any
        /// other type gives "number, label", for example "2.5, Run". That order is the reverse of
        /// the string built for Universal in ReadNewActiveTPGItemValues.
        /// </summary>
        public string GenerateEventString(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGItem tpg_item)
        {
            switch (m_tpg_setup.Type)
            {
                case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Double:
                    return tpg_item.DoubleValue.ToString();
                case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Bool:
                case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Int:
                    return GetSelectorLabel(tpg_item);
                case RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.TPGType.Universal:
                default:
                    return String.Format("{0}, {1}", tpg_item.DoubleValue.ToString(), GetSelectorLabel(tpg_item));
            }
        }

        /// <summary>
        /// Returns the label of the first selector item whose value is a bool equal to BoolValue or
        /// an int equal to Int64Value. For example, an item with Int64Value 3 matches a selector
        /// holding int 3. With no match, or no selector list, it falls back to the item's own
        /// StringValue.
        /// </summary>
        private string GetSelectorLabel(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGItem tpg_item)
        {
            if (m_tpg_setup.SelectorItems != null)
            {
                foreach (RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup.SelectorItem tpg_selector in m_tpg_setup.SelectorItems)
                {
                    if ( ( ( tpg_selector.Value is bool ) && ( (bool)tpg_selector.Value == tpg_item.BoolValue ) ) ||
                        ( ( tpg_selector.Value is int ) && ( (int)tpg_selector.Value == tpg_item.Int64Value ) ) )
                    {
                        return tpg_selector.Label;
                    }
                }
            }
            return tpg_item.StringValue;
        }

        /// <summary>
        /// The current value, which ReadNewActiveTPGItemValues overwrites field by field and
        /// SetActiveItem replaces whole.
        /// </summary>
        private RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGItem m_actual_item;
}
}
