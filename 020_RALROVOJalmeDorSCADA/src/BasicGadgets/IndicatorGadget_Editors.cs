/*
 * Two dropdown editors for the PropertyGrid. StringFormatEditor offers preset numeric and
 * date-time format strings, and UnitEditor offers preset units. Each one fills its ListBox from a
 * fixed array when editing starts and opens it through IWindowsFormsEditorService; a click closes
 * the dropdown. The selected text then becomes the new value, or the old value is kept if nothing
 * was picked.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    #region StringFormatEditor
    public class StringFormatEditor : UITypeEditor
    {
        private IWindowsFormsEditorService edSvc = null;
        /// <summary>
        /// Numeric patterns suit Value and date patterns suit IsDateTime mode. The unit is still
        /// added by ComposeFormatString, so "H:mm:ss" with unit °C becomes "H:mm:ss °C".
        /// </summary>
        private string[] FORMATS = new string[]{
            "0",
            "0.0",
            "0.00",
            "0.00000",
            "0.#",
            "0.##",
            "0.#####",
            "dd.MM.yyyy",
            "dd.MM.yyyy H:mm:ss",
            "H:mm:ss"
        };

        private ListBox m_listBox = new ListBox();

        public StringFormatEditor()
        {
            m_listBox.BorderStyle = BorderStyle.None;
            m_listBox.Click += new EventHandler(m_listBox_Click);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {

            // Clearing first keeps repeated edits from appending the list again, and
            // PreferredHeight sizes the box to show every entry.
            m_listBox.Items.Clear();
            m_listBox.Items.AddRange(FORMATS);
            m_listBox.Height = m_listBox.PreferredHeight;
            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (edSvc != null)
            {
                // DropDownControl blocks until the click handler calls CloseDropDown or the user
                // dismisses the dropdown. If nothing is selected, SelectedItem is null and the
                // catch keeps the old value.
                edSvc.DropDownControl(m_listBox);
                try
                {
                    value = m_listBox.SelectedItem.ToString();
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    // Without the editor service no list is shown; a null value throws here, and
                    // the catch returns it still null.
                    value = value.ToString();
                }
                catch
                {
                }
            }
            return value;
        }

        private void m_listBox_Click(object sender, EventArgs e)
        {
            // Any click closes the dropdown, even one on empty space below the items; edSvc was
            // set by EditValue before the list opened.
            edSvc.CloseDropDown();
        }
    }
    #endregion

    #region UnitEditor
    public class UnitEditor : UITypeEditor
    {
        private IWindowsFormsEditorService edSvc = null;
        /// <summary>
        /// The "\%" entry already carries its backslash, so ComposeFormatString leaves it as it is
        /// and the sign prints literally. "%RH" gets its backslash added by TagCharInString.
        /// </summary>
        private string[] UNITS = new string[]{
            "°C",
            "\\%",
            "m",
            "m2",
            "m3",
            "cm",
            "Ph",
            "%RH",
            "mg/l",
            "V",
            "mV",
            "kW",
            "kWh",
            "GJ",
            "MJ",
            "kPa",
            "MPa",
            "Hz"             
        };

        private ListBox m_listBox = new ListBox();

        public UnitEditor()
        {
            m_listBox.BorderStyle = BorderStyle.None;
            m_listBox.Click += new EventHandler(m_listBox_Click);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {

            // Same flow as StringFormatEditor.EditValue, but with the unit list.
            m_listBox.Items.Clear();
            m_listBox.Items.AddRange(UNITS);
            m_listBox.Height = m_listBox.PreferredHeight;
            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (edSvc != null)
            {
                edSvc.DropDownControl(m_listBox);
                try
                {
                    value = m_listBox.SelectedItem.ToString();
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    value = value.ToString();
                }
                catch
                {
                }
            }
            return value;
        }

        private void m_listBox_Click(object sender, EventArgs e)
        {
            edSvc.CloseDropDown();
        }
    }
    #endregion
}
