/*
 * Drop-down editor that lists the times in TouchEditTime.Times and stores the picked entry's
 * TimeInSec as the property value. EditValue refills the list and opens it through the editor
 * service on each call. A click closes the drop-down, which is why the service is kept in a field
 * for the click handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class TimeEditor : UITypeEditor
    {
        private IWindowsFormsEditorService edSvc = null;

        ListBox m_listBox = new ListBox();
        public TimeEditor()
        {
            m_listBox.BorderStyle = BorderStyle.None;
            m_listBox.Click += new EventHandler(m_listBox_Click);
        }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// If nothing is selected, the cast gives null, the exception is swallowed and the old
        /// value stays. Without an editor service, the value comes back as a string instead.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            m_listBox.Items.Clear();

            m_listBox.Items.AddRange(TouchEditTime.Times);
            m_listBox.Height = m_listBox.PreferredHeight;
           
            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (edSvc != null)
            {
                edSvc.DropDownControl(this.m_listBox);
                try
                {
                    value = (m_listBox.SelectedItem as TouchEditTime).TimeInSec;
                }
                catch { }
            }
            else
            {
                try
                {
                    return value.ToString();
                }
                catch { }
            }
            return value;
        }
        private void m_listBox_Click(object sender, EventArgs e)
        {
            edSvc.CloseDropDown();
        }


    }
}
