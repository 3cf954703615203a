/*
 * Supplies a drop-down list of repeat counts for a property grid. EditValue refills the list,
 * opens it through the editor service and converts the clicked entry with RepeatStringToInt. A
 * click on the list closes the drop-down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace RALROVO.JalmeDor.SCADA.Prototype.Components.VariablesAccess {
    public class RepeatUnitEditor : UITypeEditor {
        IWindowsFormsEditorService edSvc;
        ListBox m_listBox = new ListBox();

        /// <summary>
        /// Shown in this order; "Infinite" maps to -1, and every other entry parses as an integer.
        /// </summary>
        String[] PREDEFINED_VALUES = new String[] { "1", "2", "3", "5", "10", "20", "Infinite" };


        public RepeatUnitEditor() {
            m_listBox.BorderStyle = BorderStyle.None;
            m_listBox.Click += new EventHandler(m_listBox_Click);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
            m_listBox.Items.Clear();

            m_listBox.Items.AddRange(PREDEFINED_VALUES);

            m_listBox.Height = m_listBox.PreferredHeight;

            // Without the editor service, the incoming value is returned unchanged.
            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            if (edSvc != null) {
                edSvc.DropDownControl(m_listBox);
				try
				{
                    // DropDownControl blocks until the list closes. If nothing was selected,
                    // SelectedItem is null, the call throws, and the catch keeps the old value.
                    return RepeatStringToInt(m_listBox.SelectedItem.ToString());
				}
				catch
				{
					return value;
				}
            }
            else {
				try
				{
					return value;
				}
				catch
				{
					return value;
				}
            }
        }

        void m_listBox_Click(object sender, EventArgs e) {
            edSvc.CloseDropDown();
        }

        /// <summary>
        /// Any text that is neither "Infinite" nor an integer yields 0.
        /// </summary>
        private Int32 RepeatStringToInt(String repeat_string) {
            if (repeat_string == "Infinite") {
                return -1;
            }

            try {
                return Int32.Parse(repeat_string);
            }
            catch {
            }

            return 0;
        }
    }
}
