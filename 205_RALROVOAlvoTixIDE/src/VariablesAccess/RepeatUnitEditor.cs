/*
 * Supplies a drop-down chooser for repeat counts. The grid calls EditValue, which refills a reused
 * list box with fixed choices, shows it through the editor service and converts the picked text to
 * an integer. A click on the list closes the drop-down, which lets DropDownControl return.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
    public class RepeatUnitEditor : UITypeEditor
    {
        /// <summary>
        /// Set in each EditValue call and read by the click handler, so clicks are expected only
        /// while a drop-down is open.
        /// </summary>
        IWindowsFormsEditorService edSvc;
        
        ListBox m_listBox = new ListBox();

        string[] PREDEFINED_VALUES = new string[] { "1", "2", "3", "5", "10", "20", 
                                                    "Infinite"};

        public RepeatUnitEditor() {
            m_listBox.BorderStyle = BorderStyle.None;
            m_listBox.Click += new EventHandler(m_listBox_Click);
        }

        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) {

            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, 
                                         IServiceProvider provider, 
                                         object value) {

            m_listBox.Items.Clear();

            m_listBox.Items.AddRange(PREDEFINED_VALUES);

            m_listBox.Height = m_listBox.PreferredHeight;

            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            
            if (edSvc != null) {
                // Blocks until CloseDropDown; if nothing was selected, SelectedItem is null, the
                // conversion throws and the old value is returned.
                edSvc.DropDownControl(m_listBox);
                try {
                    return RepeatStringToInt(m_listBox.SelectedItem.ToString());
                } catch {
                    return value;
                }
            } else {
                try {
                    return value;
                } catch {
                    return value;
                }
            }
        }

        void m_listBox_Click(object sender, EventArgs e) {
            edSvc.CloseDropDown();
        }

        /// <summary>
        /// "Infinite" maps to -1, numeric text such as "10" maps to 10, and text that fails to
        /// parse maps to 0.
        /// </summary>
        int RepeatStringToInt(string repeat_string) {
            if (repeat_string == "Infinite") {
                return -1;
            }
            try {
                return int.Parse(repeat_string);
            } catch {
            }
            return 0;
        }
    }
}
